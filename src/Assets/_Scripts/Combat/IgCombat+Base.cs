/*
 * Turn and selection state of combat. turn counts rounds and turnTeamId the team acting in the
 * round; tick numbers every team turn in order and is what effect expiry uses. Each team keeps its
 * own selected ally in teamStates. The target enemy, active cell and target cell are read through
 * that ally, and change events fire when selections change.
 */
using UnityEngine;

public partial class IgCombat
{
    /// <summary>
    /// Flags combine: a failure can carry several reasons, and 0 means the skill can be used.
    /// </summary>
    public enum CantUseSkill
    {
        Ok              = 0,
        WrongTarget     = 0x00000001,
        NotEnoughAP     = 0x00000002,
        Cooldown        = 0x00000004,
        NoPlace         = 0x00000008,
        OutOfRange      = 0x00000010,
        OutOfVisibility = 0x00000020,
        OwnerIsDead     = 0x00000040,
        TargetIsDead    = 0x00000080,
        Useless         = 0x00000100,
        Immune          = 0x00000200,
        Deny            = 0x00000400,
        Other           = 0x00000800,
        Blocked         = 0x00001000,
        NotEnoughLevel  = 0x00002000,
        NoGrindZone     = 0x00004000,
    }

    [SaveGameSerialize]
    class TeamState
    {
        public IgUnit ally;
    }

    [Serialize]
    public int turn { get; private set; }
    [Serialize]
    int turnTeamId;

    public IgTeam turnTeam
    {
        get
        {
            return IgSingletonMonoBehaviour<IgGame>.i.teamsList[turnTeamId];
        }
    }

    public IgTeam nextTurnTeam
    {
        get
        {
            return IgSingletonMonoBehaviour<IgGame>.i.teamsList[(turnTeamId + 1) % IgSingletonMonoBehaviour<IgGame>.i.teamsList.Length];
        }
    }

    /// <summary>
    /// Example: 2 teams, turn 3, team 1 gives tick 7.
    /// </summary>
    public int tick
    {
        get
        {
            return turn * IgSingletonMonoBehaviour<IgGame>.i.teamsList.Length + turnTeamId;
        }
    }

    [Serialize]
    TeamState[] teamStates;
    TeamState teamState
    {
        get
        {
            return teamStates[turnTeamId];
        }
    }

    public void SetAlly(IgUnit unit, int teamId)
    {
        teamStates[teamId].ally = unit;
    }

    /// <summary>
    /// Reads and writes the current team's ally. ChangeActiveAllyEvent fires only on a real change.
    /// </summary>
    [DoNotSerialize]
    public IgUnit activeAlly
    {
        get
        {
            return teamStates == null ? null : teamState.ally;
        }
        set
        {
            if (teamStates != null && teamState.ally != value)
            {
                teamState.ally = value;
                if (ChangeActiveAllyEvent!=null)
                    ChangeActiveAllyEvent();
            }
        }
    }

    /// <summary>
    /// Always the first team's ally, whichever team is acting.
    /// </summary>
    public IgUnit lastActiveAlly
    {
        get
        {
            return teamStates == null ? null : teamStates[0].ally;
        }
    }

    /// <summary>
    /// Null when the ally's selected enemy is no longer valid; targetEnemyRaw returns it anyway.
    /// </summary>
    [DoNotSerialize]
    public IgUnit targetEnemy
    {
        get
        {
            return activeAlly != null && activeAlly.selectedEnemyIsValid
                       ? activeAlly.selectedEnemy
                       : null;
        }
    }

    [DoNotSerialize]
    public IgUnit targetEnemyRaw
    {
        get
        {
            return activeAlly != null ? activeAlly.selectedEnemy : null;
        }
    }

    public void SelectTargetEnemy(IgUnit unit)
    {
        if (activeAlly == null)
            return;

        if (activeAlly.selectedEnemy == unit)
            return;

        activeAlly.selectedEnemy = unit;
        if (ChangeTargetEnemyEvent!=null)
            ChangeTargetEnemyEvent();
    }

    [DoNotSerialize]
    public int activeCell
    {
        get
        {
            return activeAlly != null ? activeAlly.selectedCell : -1;
        }
    }

    /// <summary>
    /// Cell ids outside the grid give an invalid coordinate.
    /// </summary>
    [DoNotSerialize]
    public IgCoord activeCellCoord
    {
        get
        {
            if (activeAlly == null)
                return IgCoord.invalid;

            int id = activeAlly.selectedCell;
            if (id < 0 || id >= IgSingletonMonoBehaviour<IgGrid>.i.cellCount)
                return IgCoord.invalid;

            return IgSingletonMonoBehaviour<IgGrid>.i[id].coord;
        }
    }

    public void SelectActiveCell(int cell)
    {
        if (activeAlly == null)
            return;

        if (activeAlly.selectedCell == cell)
            return;

        activeAlly.selectedCell = cell;
        if (ChangeActiveCellEvent!=null)
            ChangeActiveCellEvent();
    }

    /// <summary>
    /// Resets selections for both playing and non-game units.
    /// </summary>
    public void ClearSelectedCells()
    {
        foreach (var unit in IgUnit.units)
            unit.selectedCell = -1;
        foreach (var unit in IgUnit.nongameUnits)
            unit.selectedCell = -1;
    }

    public void ClearInvalidTargetEnemies()
    {
        foreach (var unit in IgUnit.units)
            if (!unit.selectedEnemyIsValid)
                unit.selectedEnemy = null;
        foreach (var unit in IgUnit.nongameUnits)
            if (!unit.selectedEnemyIsValid)
                unit.selectedEnemy = null;
    }

    /// <summary>
    /// A valid target enemy's cell wins over the selected cell.
    /// </summary>
    [DoNotSerialize]
    public IgCoord targetCell
    {
        get
        {
            return targetEnemy != null ? targetEnemy.coord
                       : ((activeCell == -1) ? IgCoord.invalid : IgSingletonMonoBehaviour<IgGrid>.i[activeCell].coord);
        }
    }

    [Serialize]
    int levelSeed;
}
