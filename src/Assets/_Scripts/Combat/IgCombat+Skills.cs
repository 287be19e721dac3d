/*
 * Restores combat state after loading and answers movement questions for attacks. OnDeserialized
 * rebuilds what is not saved (object models, block counts and the per-unit effect index) from the
 * saved arrays, then refreshes the graphs and fading. The attack-node and close-attack-cell
 * queries use the movement graph with temporary lock tests.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

public partial class IgCombat
{
    /// <summary>
    /// Block counts are added again from each object's saved node arrays. The per-unit effect index
    /// is rebuilt from the effect targets, so lookups work as before saving.
    /// </summary>
    void OnDeserialized()
    {
        // Re-create drop object models.
        foreach (DropObject dropObject in dropObjects)
        {
            dropObject.CreateDropModel(true);
            if (dropObject.blockedWalkable != null)
            {
                AddBlockedNodes(blockedWalkableNodes, dropObject.blockedWalkable);
            }
            if (dropObject.blockedFenceWalkable != null)
            {
                AddBlockedNodes(blockedFenceWalkableNodes, dropObject.blockedFenceWalkable);
            }
            if (dropObject.blockedVisibility != null)
            {
                AddBlockedNodes(blockedVisibilityNodes, dropObject.blockedVisibility);
                if(dropObject.blockAIVisibility)
                    AddBlockedNodes(blockedAIVisibilityNodes, dropObject.blockedVisibility);
            }
        }

        IgSingletonMonoBehaviour<IgGame>.instance.OnUpdateFences();
        IgSingletonMonoBehaviour<IgGame>.instance.UpdateMovementGraph();
        IgSingletonMonoBehaviour<IgGame>.instance.UpdateVisibilityGraph();

        foreach (var effect in skillEffects)
        {
            foreach (var target in effect.targets)
            {
                List<SkillEffect> value;
                if (!skillEffectsPerUnit.TryGetValue(target, out value))
                    skillEffectsPerUnit.Add(target, value = new List<SkillEffect>());
                value.Add(effect);
            }
        }

        UpdateFading(null);

        IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();
    }

    /// <summary>
    /// Returns the nodes from which the primary attack could be used: this turn, or with full AP
    /// when maxap is set. They are found within the steps left for attacking. The result is empty
    /// when the attack is blocked, cooling down or unaffordable. The start node never counts as
    /// locked.
    /// </summary>
    public IgIntSet getPossibleAttackNodes(IgUnit unit, bool maxap)
    {
        IgIntSet result = new IgIntSet();

        IgSkill attack = unit.parms.primary;
        if (attack == null)
            return result;

        if (attack.isBlocked)
            return result;

        if (IsSkillInCooldown(attack))
            return result;

        if ((maxap ? unit.maxAp : unit.ap) < attack.actualUseCost)
            return result;

        var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
        int startIndex = graph.FindNodeIndexAt(unit.coord);
        result = graph.FindReachableNodes(unit.coord, maxap ? unit.maxAvailableStepsForAttack : unit.availableStepsForAttack,
                nodeIndex => nodeIndex != startIndex && graph.GetNodeLockDelegate()(nodeIndex));

        return result;
    }

    /// <summary>
    /// Idle when no interception coroutine runs, no AI units are pending and the task queue is
    /// empty.
    /// </summary>
    public bool IsIdle()
    {
        return (!runningCoroutineIntercept) && (needProcessAIUnits == null) && taskQueue.IsEmpty;
    }

    /// <summary>
    /// Move cost changes on the active ally or the target enemy ask listeners to refresh, with a
    /// zero amount.
    /// </summary>
    public void OnGameEvent(IgGameEvent.SkillEffect ev)
    {
        if (ev.skill.moveChange != 0)
        {
            if ((ev.unit == activeAlly) || (ev.unit == targetEnemy))
            {
                if (!ev.skill.IsAmmunitionEffect())
                    SendChangeUnitPointsEvent(ev.unit, 0, IgUnit.ChangePoints.Update);
            }
        }
    }

    /// <summary>
    /// True when both cells are on the movement graph and the target node is not locked by the
    /// current lock test.
    /// </summary>
    bool IsNeighbourNodeReachable(IgCoord center, IgCoord coord)
    {
        int ownerIndex = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(center);
        if (ownerIndex == -1)
            return false;
        int coordIndex = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(coord);
        if (coordIndex == -1)
            return false;
        if (IgSingletonMonoBehaviour<IgGame>.i.graph.IsNodeLocked(coordIndex))
            return false;
        return true;
    }

    public IgCoord[] CloseAttackCells(IgCoord center)
    {
        return CloseAttackCells(center, true);
    }

    /// <summary>
    /// Returns the neighbours of center a unit could attack from: the four side cells, or all eight
    /// with special. A cell stays when it is on the grid, its node is not blocked for movement, and
    /// it is visible from center. With insmoke true, smoke does not block that sight.
    /// </summary>
    public IgCoord[] CloseAttackCells(IgCoord center, bool insmoke, bool special = false)
    {
        var nldInSmoke = IgSingletonMonoBehaviour<IgGame>.instance.visibility.GetNodeLockDelegate();
        using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (int id) => !insmoke && nldInSmoke(id)))
        {
            var blockedNodes = IgSingletonMonoBehaviour<IgGame>.i.MakeBlockedMovementNodes(false, true);
            using (new IgGraph.ReplaceNodeLockDelegate(
                IgSingletonMonoBehaviour<IgGame>.i.graph,
                (int id) => blockedNodes.Contains(id)
                ))
            {
                IgCoord[] res;
                if (special)
                    res = new[] { center.north, center.west, center.south, center.east, center.northEast, center.northWest, center.southEast, center.southWest };
                else
                    res = new[] { center.north, center.west, center.south, center.east };
                for (int i = 0; i < res.Length; i++)
                {
                    var coord = res[i];
                    if (IgSingletonMonoBehaviour<IgGame>.i.grid.FindCellIndexById(coord.id) != -1
                        && IsNeighbourNodeReachable(center, coord)
                        && CheckVisibility(center, coord))
                        continue;

                    res[i] = IgCoord.invalid;
                }

                IgUtils.ArrayRemoveIf(ref res, i => !i.isValid);

                return res;
            }
        }
    }
}
