/*
 * Entry points that UI and AI use to act: using a skill or an item, and building or following a
 * movement path. BuildPath finds a graph route from the unit's position to a grid cell and records
 * two limits, the first drop object the unit would trigger and the steps its AP pays for;
 * FollowPath later walks the shorter of the two. Item use changes the player profile and fires an
 * ItemUse event only after the skill has succeeded.
 */
using UnityEngine;
using System;

public partial class IgCombat
{
    public bool TryUseSkill(IgSkill skill, IgUnit targetUnit)
    {
        return TryUseSkill(skill, targetUnit, IgCoord.invalid);
    }

    public bool TryUseSkill(IgSkill skill, IgCoord targetCoord)
    {
        return TryUseSkill(skill, null, targetCoord);
    }

    public bool TryUseSkill(IgSkill skill, IgUnit targetUnit, IgCoord targetCoord)
    {
        // Every overload ends here. Failing checks make it return false without spending anything.
        return UseSkill(skill, targetUnit, targetCoord, false);
    }

    /// <summary>
    /// Uses the item in slot idx on its user. On success it clears the slot, writes the unit's new
    /// item list to the saved profile, lowers the shop count by one and fires an ItemUse event.
    /// Non-player characters cannot use items.
    /// </summary>
    public bool TryUseItem(IgUnit user, int idx)
    {
        IgUtils.Assert((idx < user.parms.items.Length));
        if (user.nonPlayerCharacter)
            return false;

        IgSkill skill = user.parms.items[idx];
        if (!UseSkill(skill, user, false))
            return false;

        user.SetItem(null, idx);

        // Apply changes for storage.
        IgPlayerProfile.UnitInfo unitInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(user.statId);
        unitInfo.desc.items = user.GetUnitItems();

        IgSingletonClassic<IgPlayerProfile>.instance.SpentShopItem(skill.id, 1);

        user.Modified();

        var evt = new IgGameEvent.ItemUse();
        evt.item = skill;
        evt.owner = user;
        evt.target = user;
        IgGameEventDispatcher.Fire(evt);
        return true;
    }

    /// <summary>
    /// Shop variant: the skill is not taken from a slot. The shop count is checked first, and one
    /// item is spent only after the skill has worked.
    /// </summary>
    public bool TryUseItem(IgUnit user, IgSkill itemSkill, string itemId)
    {
        if (IgSingletonClassic<IgPlayerProfile>.i.GetShopItemCount(itemId) <= 0)
            return false;

        if (user.nonPlayerCharacter)
            return false;

        if (!UseSkill(itemSkill, user, false))
            return false;

        IgSingletonClassic<IgPlayerProfile>.instance.SpentShopItem(itemId, 1);

        user.Modified();

        var evt = new IgGameEvent.ItemUse();
        evt.item = itemSkill;
        evt.owner = user;
        evt.target = user;
        IgGameEventDispatcher.Fire(evt);
        return true;
    }

    /// <summary>
    /// The walk's result is ignored, so this always reports true.
    /// </summary>
    public bool TryFollowPath(IgUnit unit, PathDetails pathDetails)
    {
        FollowPath(unit, pathDetails, false, false);
        return true;
    }

    public bool BuildPath(IgUnit unit, IgCoord targetCell, PathDetails pathDetails)
    {
        // An invalid cell becomes index -1, which gives a one-node path at the unit's own
        // position.
        return BuildPath(unit, !targetCell.isValid ? -1 : IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(targetCell.id), pathDetails);
    }

    /// <summary>
    /// Returns false for a missing or stationary unit and for a unit off the graph. When no route
    /// is found, the path holds only the start node, so both step limits allow no movement.
    /// </summary>
    public bool BuildPath(IgUnit unit, int targetCellIndex, PathDetails pathDetails)
    {
        pathDetails.Clear();
        if (unit == null || unit.isStationary)
            return false;

        IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
        IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;

        int[] path = new int[0];

        bool pathFound = false;
        if (targetCellIndex != -1)
            pathFound = graph.FindPath(unit.position, grid.CalcCellCenterByIndex(targetCellIndex), out path);

        if (!pathFound)
        {
            // Just use unit centered position (typical when action is ended in unit move cluster).
            int startNodeIndex = graph.FindNodeIndexAt(unit.position);
            if (startNodeIndex != -1)
                path = new int[] { startNodeIndex };
            else
                return false; // unit moved manually to invalid position
        }

        pathDetails.unit = unit;
        pathDetails.path = path;
        pathDetails.stepsToDropObject = CheckPathDropObjects(unit, path);
        pathDetails.stepsAvailable = CalcMaxPathSteps(unit, path);

        return true;
    }

    /// <summary>
    /// Returns the path index of the first node where the walk must stop because of a drop object,
    /// or path.Length when there is none. Index 0 is the start node and is never checked. Example:
    /// a 5-node path with a triggering object at index 2 returns 2, so FollowPath walks nodes 0 to
    /// 2 and stops on the object.
    /// </summary>
    public int CheckPathDropObjects(IgUnit unit, int[] path, bool nonunit = false)
    {
        int pathLen = path.Length;
        // Mover that is not a unit: any cell holding objects ends the walk, unless one of its
        // triggering objects lies under a unit. Past such a cell, the walk ends at the next cell
        // that has no object and no unit.
        if (nonunit)
        {
            int workingObstacle = -1;
            for (int i = 1; i < path.Length; i++)
            {
                IgCoord curCoord = IgSingletonMonoBehaviour<IgGame>.instance.graph[path[i]].coord;
                DropObject[] objs = Array.FindAll(dropObjects, (DropObject obj) =>
                {
                    return obj.OccupyCell(curCoord);
                });

                if (objs == null || objs.Length == 0)
                {
                    // continue standing on obstacle for obstacleunit
                    if (workingObstacle != -1 &&  IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(curCoord) == null)
                        return i;
                }
                else
                {
                    for (int k = 0; k < objs.Length; k++)
                    {
                        if (!CheckDropObjectAffectByPath(unit, objs[k]))
                            continue;

                        if (IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(curCoord) != null)
                        {
                            workingObstacle = i;
                            break;
                        }
                        return i;
                    }
                    if (workingObstacle < i)
                        return i;
                }
            }
        }
        else
        {
            // Unit mode: each affecting object's earliest cell on the path is found, and the
            // smallest index across all objects wins.
            foreach (DropObject obj in dropObjects)
            {
                if (!CheckDropObjectAffectByPath(unit, obj))
                    continue;

                for (int i = 1; i < pathLen; ++i)
                {
                    if (obj.OccupyCell(IgSingletonMonoBehaviour<IgGame>.instance.graph[path[i]].coord))
                    {
                        pathLen = Mathf.Min(pathLen, i);
                        break;
                    }
                }
            }
        }

        return pathLen;
    }

    /// <summary>
    /// An object stops a path only if it is active, reacts on entry, and its skill can affect the
    /// unit.
    /// </summary>
    public bool CheckDropObjectAffectByPath(IgUnit unit, DropObject obj)
    {
        return (unit != null
                && obj != null
                && obj.skill != null
                && obj.skill.dropObject != null
                && obj.activated
                && obj.skill.dropObject.onActivate != null
                && (obj.skill.dropObject.activateOnEnter)
                && obj.skill.dropObject.onActivate.IsAffectUnit(unit));
    }

    public DropObject FindDropObjectAt(IgCoord coord)
    {
        // Objects with noPlace are ignored, so they never make a cell count as taken for
        // placement.
        return Array.Find(dropObjects, e => e.OccupyCell(coord) && !e.skill.dropObject.noPlace);
    }
}
