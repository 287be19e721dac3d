/*
 * Turn advance and basic point changes on units. NextTurn moves to the next team and starts a new
 * round after the last one. It then fixes the active ally, clears stale targets, ages cooldowns
 * and effects, updates object visibility and refills AP for the new team's living units. Health,
 * AP and armor changes announce themselves through ChangeUnitPointsEvent and Damage events, which
 * ammunition effects skip.
 */
using System;
using UnityEngine;

public partial class IgCombat
{
    // Next turn.
    public void NextTurn()
    {
        // Increment turn.
        turnTeamId++;
        // turn counts full rounds. With 3 teams, moving past team 2 goes back to team 0 and adds 1
        // to turn.
        if (turnTeamId >= IgSingletonMonoBehaviour<IgGame>.i.teamsList.Length)
        {
            turnTeamId = 0;
            turn++;
        }

        if (activeAlly != null)
        {
            // A dead active ally, or one from another team, is replaced by the closest playable
            // unit of the new team.
            if (!activeAlly.alive || !IsTurnTeam(activeAlly))
            {
                activeAlly = IgUnit.FindClosestUnit(IgUnit.FindPlayableUnits(turnTeam), activeAlly);
            }
        }

        ClearInvalidTargetEnemies();

        UpdateSkillCooldowns();
        // Effects are updated with the new team already set, so effects owned by that team fire
        // now.
        UpdateSkillEffects();

        UpdateDropObjectsVisibility();

        foreach (IgUnit unit in IgUnit.FindAliveUnits(turnTeam))
            unit.SetupActionPoints(unit.fullAp);

        ClearSelectedCells();
    }

    public void ClearFastAIPermanents()
    {
        permanentFastAI = false;
        IgSingletonClassic<IgGameOptions>.i.permanentRunSpeed = null;
    }

    // Turn check. Useful for Interceptions.
    public bool IsTurnTeam(IgUnit unit)
    {
        return unit != null ? (unit.team == turnTeam) : false;
    }

    public void ChangeHealthEvents(IgUnit unit, int amount, IgSkill skill, bool thisIsReturnFire)
    {
        if (amount == 0)
            return;

        // Without a skill, a positive amount counts as major; with a skill, its major_hp flag
        // decides. The Damage event carries the negated amount, so an amount of 4 reports hp -4.
        bool isNegative = amount > 0;
        if (skill != null)
        {
            isNegative = skill.raw.major_hp;
        }
        if (skill == null || !skill.IsAmmunitionEffect())
            SendChangeUnitPointsEvent(unit, amount, isNegative ? IgUnit.ChangePoints.HealthMajor : IgUnit.ChangePoints.Health);

        if (skill != null && skill.IsAmmunitionEffect())
            return;

        IgGameEvent.Damage evt = new IgGameEvent.Damage();
        evt.attacker = (skill == null) ? null : skill.owner;
        evt.target = unit;
        evt.hp = -amount;
        evt.returnFire = thisIsReturnFire;
        IgGameEventDispatcher.Fire(evt);
    }

    public void ChangeAp(IgUnit unit, int amount, bool major, float delay)
    {
        ChangeAp(unit, amount, major, 1, delay);
    }

    public void ChangeAp(IgUnit unit, int amount, bool major, float period, float delay)
    {
        if (IgTutorialHacks.blockSpendActionPoints)
            return;

        if (IsDemoMode(unit))
            return;
        // The new value is clamped to 0..maxAp and applied as a difference: AP 5, max 6 and +3
        // gives +1. The points event is sent from the callback once the change has played.
        int addAp = Mathf.Clamp(unit.ap + amount, 0, unit.maxAp) - unit.ap;
        if (addAp != 0)
        {
            unit.ChangeActionPoints(
                unit.ap + addAp, 
                period,
                delay,
                () =>
                {
                    SendChangeUnitPointsEvent(unit, addAp, major ? IgUnit.ChangePoints.ActionMajor : IgUnit.ChangePoints.Action);
                });
        }
    }

    /// <summary>
    /// Positive amounts add extra armor, except for armor regen skills, which refill state armor up
    /// to max. Negative amounts remove at most the state armor: state 2 with -5 gives a change of
    /// -2. Units with fixed armor and zero amounts are left alone.
    /// </summary>
    public void ChangeArmor(IgUnit unit, int amount, IgSkill skill, bool thisIsReturnFire)
    {
        if (amount == 0)
            return;

        if (unit.isArmorFixed)
            return;

        int change;
        if (amount > 0)
        {
            if (skill == null || !skill.isArmorRegen)
                change = unit.AddAdditionalArmor(amount);
            else
            {    
                change = Mathf.Min(amount, unit.maxArmor - unit.baseArmor);
                unit.stateArmor += change;
                unit.CheckArmor();
            }
        }
        else
        {
            change = Mathf.Max(amount, -unit.stateArmor);

            unit.RemoveAdditinalArmor(-change);
            unit.stateArmor += change;
            unit.CheckArmor();
        }

        if (change == 0)
            return;

        if (skill == null || !skill.IsAmmunitionEffect())
            SendChangeUnitPointsEvent(unit, change, IgUnit.ChangePoints.Armor);

        if (skill != null && skill.IsAmmunitionEffect())
            return;

        IgGameEvent.Damage evt = new IgGameEvent.Damage();
        evt.attacker = (skill == null) ? null : skill.owner;
        evt.target = unit;
        evt.armor = -change;
        evt.returnFire = thisIsReturnFire;
        IgGameEventDispatcher.Fire(evt);
    }

    /// <summary>
    /// The game and AI are told only about living units; the unit itself always switches.
    /// </summary>
    public void ChangeTeam(IgUnit unit, IgTeam newTeam)
    {
        // Do nothing if unit has the same team.
        if (newTeam == unit.team)
            return;

        if (unit.alive)
        {
            IgSingletonMonoBehaviour<IgGame>.instance.OnUnitChangeTeam(unit, newTeam);

            if (IgSingletonMonoBehaviour<IgAi>.isInstantiated &&
                IgSingletonMonoBehaviour<IgAi>.instance.enableAi &&
                !unit.nonPlayerCharacter)
            {
                IgSingletonMonoBehaviour<IgAi>.instance.OnUnitChangeTeam(unit, newTeam);
            }
        }

        unit.ChangeTeam(newTeam);
    }

    /// <summary>
    /// Ownerless skills are refused unless they are World skills. The cast cell is the owner's
    /// cell, or invalid for world skills.
    /// </summary>
    public IgCombat.CantUseSkill CanUseSkill(IgSkill _skill, IgUnit _target, IgCoord _cell)
    {
        if (_skill == null)
            throw new ArgumentNullException("skill");

        if (_skill.owner == null && _skill.type != IgSkill.Type.World)
            return CantUseSkill.Other;

        return CanUseSkillFrom(_skill, _target, _skill.owner == null ? IgCoord.invalid : _skill.owner.coord, _cell);
    }
}
