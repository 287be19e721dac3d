/*
 * Handles fading of corpses and placed objects, object visibility per turn, and phoenix revival.
 * UpdateFading takes the changed cells (null for all) and sets alpha. A corpse that can be revived
 * fades to 0.3 when something covers its cell, and a fade-enabled object fades to 0.3 while a unit
 * stands on it. Objects with a fade in progress are kept in fadingDropObjects and stepped every
 * frame until they finish. ResurrectAllUnits revives phoenix-eligible units in place, or moves
 * them to the nearest usable cell first.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public partial class IgCombat
{
    [Serialize]
    IgCoord[] fadeDeadBodiesCells;

    /// <summary>
    /// Shows hideable objects only during their placing team's turn; other objects are left as they
    /// are.
    /// </summary>
    void UpdateDropObjectsVisibility()
    {
        foreach (DropObject dropObject in dropObjects)
        {
            if (dropObject.model && dropObject.canBeInvisible)
                dropObject.model.SetRenderableRecursively(dropObject.isVisible);
        }
    }

    /// <summary>
    /// Compacts the array in place, keeping objects whose fade is still running. Finished ones lose
    /// their IgFading, and the array shrinks to count.
    /// </summary>
    void ProcessFadingDropObjects()
    {
        if (fadingDropObjects == null)
            return;

        int count = 0;
        for (int i = 0; i < fadingDropObjects.Length; i++)
        {
            DropObject dropObject = fadingDropObjects[i];
            if (dropObject.fading != null && dropObject.fading.Process())
                fadingDropObjects[count++] = dropObject;
            else
                dropObject.fading = null;
        }

        if (count < fadingDropObjects.Length)
            Array.Resize(ref fadingDropObjects, count);
    }

    public void OnGameEvent(IgGameEvent.UnitInCell e)
    {
        UpdateFading(new IgCoord[] { e.newCell, e.prevCell });
        IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();
    }

    public void OnGameEvent(IgGameEvent.StartTurn e)
    {
        IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();
    }

    public void UpdateFading(IgCoord[] cells)
    {
        UpdateResurrectUnits(cells);
        UpdateDropObjectsFading(cells);
    }

    /// <summary>
    /// A corpse that cannot be revived now fades out to 0. Others show fully unless an object that
    /// hides corpses covers them, the cell is marked for fading, or a unit stands there. The fade
    /// time scales with run speed: 0.3 at speed 1, 0.15 at speed 2.
    /// </summary>
    void UpdateResurrectUnits(IgCoord[] cells)
    {
        float fadeTime = 0.3f / IgSingletonClassic<IgGameOptions>.instance.runSpeed;
        foreach (IgUnit unit in IgUnit.units)
        {
            if (!unit.canResurrect)
                continue;

            if (cells != null && !IgUtils.ArrayContains(cells, unit.coord))
                continue;

            float alpha = 0f;
            if (unit.canResurrectNow)
            {
                var coveringObject = Array.Find(dropObjects, e => e.OccupyCell(unit.coord) && !e.skill.dropObject.notHideCorpse);
                bool fadeCell = IsFadeDeadBodiesCell(unit.coord);
                alpha = coveringObject == null && !fadeCell && IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(unit.coord) == null ? 1f : 0.3f;
            }
            unit.Fade(alpha, fadeTime);
        }
    }

    /// <summary>
    /// Living units, and corpses that cannot be revived now and are not buried, count as covering.
    /// An IgFading is created the first time an object is covered and kept afterwards, so it can
    /// fade back to 1.
    /// </summary>
    void UpdateDropObjectsFading(IgCoord[] cells)
    {
        if (dropObjects == null)
            return;

        float fadeTime = 0.3f / IgSingletonClassic<IgGameOptions>.instance.runSpeed;
        foreach (DropObject dropObject in dropObjects)
        {
            if (!dropObject.desc.raw.fade)
                continue;

            if (cells != null && !dropObject.OccupyOneOfCells(cells))
                continue;

            bool covered = false;
            foreach (IgCoord coord in dropObject.coords)
            {
                foreach (IgUnit unit in IgUnit.units)
                {
                    if (!unit.OccupyCell(coord))
                        continue;

                    if (!unit.alive && unit.canResurrectNow)
                        continue;

                    if (unit.isBuried)
                        continue;

                    covered = true;
                    break;
                }
                if (covered)
                    break;
            }

            if (covered && dropObject.fading == null)
            {
                dropObject.fading = new IgFading(dropObject.model);
                IgUtils.ArrayAppend(ref fadingDropObjects, dropObject);
            }

            if (dropObject.fading != null)
                dropObject.fading.Fade(covered ? 0.3f : 1f, fadeTime);
        }
    }

    /// <summary>
    /// Cells whose corpses are always drawn faded. Adding or removing one refreshes fading and the
    /// dead-body FX for that cell.
    /// </summary>
    public bool IsFadeDeadBodiesCell(IgCoord cell)
    {
        return IgUtils.ArrayContains(fadeDeadBodiesCells, cell);
    }

    public void AddFadeDeadBodiesCell(IgCoord cell)
    {
        IgUtils.ArrayAppend(ref fadeDeadBodiesCells, cell);
        UpdateFading(new IgCoord[] { cell });
        IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();
    }

    public void RemoveFadeDeadBodiesCell(IgCoord cell)
    {
        IgUtils.ArrayRemove(ref fadeDeadBodiesCells, cell);
        UpdateFading(new IgCoord[] { cell });
        IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();
    }

    /// <summary>
    /// Units whose corpse cell is free are revived in place; the others are moved first. A moved
    /// unit may take any node reachable from its corpse, except nodes used by units being revived,
    /// living bosses or living player units. The nearest free cell wins; failing that, the nearest
    /// cell held by an AI-team unit, which is killed and buried to make room. Ties go to the
    /// smaller direction angle. Revived units get full health and AP, and if the active ally is
    /// gone, the last one revived is selected.
    /// </summary>
    void ResurrectAllUnits(IgSkill skill)
    {
        var resurrectUnits = new List<IgUnit>();
        var relocateUnits = new List<IgUnit>();
        foreach (IgUnit unit in IgUnit.units)
        {
            if (!unit.canResurrectByPhoenix)
                continue;

            if (unit.canResurrectNow && IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(unit.coord) == null)
                resurrectUnits.Add(unit);
            else
                relocateUnits.Add(unit);
        }

        // Nodes blocked for movement bound the search; occupiedNodes marks the cells already taken
        // by revivals and protected units.
        HashSet<int> blockedNodes = IgSingletonMonoBehaviour<IgGame>.i.MakeBlockedMovementNodes(false, true);
        var occupiedNodes = new HashSet<int>();
        foreach (IgUnit unit in resurrectUnits)
            IgSingletonMonoBehaviour<IgGame>.i.AddUnitToBlockedNodes(occupiedNodes, unit);

        foreach (IgUnit unit in IgUnit.units)
        {
            if (unit.alive && (unit.isBoss || unit.team.isPlayerTeam))
                IgSingletonMonoBehaviour<IgGame>.i.AddUnitToBlockedNodes(occupiedNodes, unit);
        }

        foreach (IgUnit unit in relocateUnits)
        {
            // The large step limit lets the search reach any connected node.
            var reachableNodes = IgSingletonMonoBehaviour<IgGame>.i.graph.FindReachableNodes(unit.coord, 10000, id => blockedNodes.Contains(id));
            CellPriority bestFreeCell = null;
            CellPriority bestEnemyCell = null;
            foreach (int node in reachableNodes)
            {
                if (occupiedNodes.Contains(node))
                    continue;

                IgCoord coord = IgSingletonMonoBehaviour<IgGame>.i.graph[node].coord;
                var priority = new CellPriority();
                priority.coord = coord;
                priority.sqrDistance = coord.IntDistanceSqr(unit.coord);
                priority.angle = coord.DirectionAngle(unit.coord);

                IgUnit cellUnit = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(coord);
                if (cellUnit == null)
                {
                    if (priority.IsBetter(bestFreeCell))
                        bestFreeCell = priority;
                }
                else if (cellUnit.team.isAITeam && priority.IsBetter(bestEnemyCell))
                {
                    bestEnemyCell = priority;
                }
            }

            // A unit with no usable cell stays dead.
            if (bestFreeCell != null)
            {
                unit.SetupPositionCoord(bestFreeCell.coord);
            }
            else if (bestEnemyCell != null)
            {
                unit.SetupPositionCoord(bestEnemyCell.coord);
                IgUnit victim = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(bestEnemyCell.coord);
                victim.Kill(IgUnit.DieReason.Phoenix, true);
                victim.CreateBloodSpot(false);
                victim.BuryDeadBody(unit, true, false);
                victim.SetRenderableRecursively(false);
            }
            else
                continue;

            IgSingletonMonoBehaviour<IgGame>.i.AddUnitToBlockedNodes(occupiedNodes, unit);
            unit.SetResurrectPriority(1);
            resurrectUnits.Add(unit);
        }

        IgUnit lastResurrected = null;
        foreach (IgUnit unit in resurrectUnits)
        {
            unit.Resurrect(unit.maxHealth, unit.fullAp, true);
            if (!string.IsNullOrEmpty(skill.raw.use_effect_target))
                unit.AddSkillFX(skill, skill.raw.use_effect_target);
            lastResurrected = unit;
        }

        SendSkillUseEvents(skill, resurrectUnits.ToArray(), false);

        if (activeAlly == null || !activeAlly.alive)
        {
            if (lastResurrected != null)
                IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(lastResurrected, true);
        }
    }

    /// <summary>
    /// Applies only while the team still has a living unit; then none of its units can be revived
    /// by phoenix.
    /// </summary>
    public void ClearResurrectByPhoenix(IgTeam clearTeam)
    {
        IgUnit[] units = IgUnit.FindUnits(clearTeam);
        if (units == null || units.Length == 0)
            return;

        if (!units.Any(x => x.alive))
            return;

        foreach (IgUnit unit in units)
            unit.resurrectByPhoenix = false;
    }

    /// <summary>
    /// Ranks a candidate cell for revival: the smaller squared distance wins (2 beats 4), and equal
    /// distances go to the smaller angle. Any candidate beats null.
    /// </summary>
    class CellPriority
    {
        public IgCoord coord;
        public int sqrDistance;
        public float angle;

        public bool IsBetter(CellPriority other)
        {
            if (other == null)
                return true;

            if (sqrDistance < other.sqrDistance)
                return true;

            if (sqrDistance > other.sqrDistance)
                return false;

            return angle < other.angle;
        }
    }
}
