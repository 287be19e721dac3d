/*
 * Places and removes objects on map cells and keeps the movement, fence and visibility graphs in
 * step with them. Blocking is tracked as a count per node in five dictionaries. Overlapping
 * objects can then block the same node, and it stays blocked until the last of them goes; adding
 * raises the counts and refreshes the matching graph, and removing does the reverse. Contact
 * handling decides what happens when a unit stands on an object: a removing team clears it, and
 * otherwise the object's onActivate skill is used on the unit, with bonuses reported to statistics
 * and guide dialogs. Lookups find objects by cell or by ray and hand blocked nodes to pathing.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public partial class IgCombat
{
    /// <summary>
    /// Maps a movement node index to the number of objects blocking it. A node is blocked while it
    /// has a key.
    /// </summary>
    [NonSerialized, DoNotSerialize]
    readonly Dictionary<int, int> blockedWalkableNodes = new Dictionary<int, int>();

    [NonSerialized, DoNotSerialize]
    readonly Dictionary<int, int> blockedFenceWalkableNodes = new Dictionary<int, int>();

    /// <summary>
    /// Walkable nodes switched off through AddDisabledWalkableNodes. They are counted the same way
    /// as object blocking but kept apart from it.
    /// </summary>
    [NonSerialized, DoNotSerialize]
    readonly Dictionary<int, int> disabledWalkableNodes = new Dictionary<int, int>();

    [NonSerialized, DoNotSerialize]
    readonly Dictionary<int, int> blockedVisibilityNodes = new Dictionary<int, int>();

    /// <summary>
    /// Visibility nodes that block AI sight. Only objects with blockAIVisibility add to it, using
    /// the same node indices as blockedVisibilityNodes.
    /// </summary>
    [NonSerialized, DoNotSerialize]
    readonly Dictionary<int, int> blockedAIVisibilityNodes = new Dictionary<int, int>();

    public IgCombat.DropObject AddDropObject(IgSkill skill, IgCoord coord)
    {
        // Objects from ownerless skills get no placing team, so IsTargetTeam and IsRemoveTeam then
        // match only the All setting.
        return AddDropObject(skill, skill.owner == null ? null : skill.owner.team, coord);
    }

    public IgCombat.DropObject AddDropObject(IgSkill skill, IgTeam team, IgCoord coord)
    {
        // Places the object on one cell at that cell's centre, height included, with angle 0.
        return AddDropObject(skill, team, new IgCoord[] { coord }, IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(coord), 0f);
    }

    /// <summary>
    /// Creates and registers the object. For each of its description's flags, it computes the zone
    /// nodes on the matching graph, counts them as blocked and refreshes that graph. The model is
    /// built after this, because split models place one piece per blockedVisibility node. With
    /// process_on_add, units already standing on the object are processed at once.
    /// </summary>
    public IgCombat.DropObject AddDropObject(IgSkill skill, IgTeam team, IgCoord[] coords, Vector3 pos, float angle)
    {
        IgCombat.DropObject obj = new IgCombat.DropObject(skill, team, coords, pos, angle);
        IgUtils.ArrayAppend(ref dropObjects, obj);

        IgSkill.DropObject oldDrop = skill.dropObject;
        if (oldDrop.noPass)
        {
            obj.blockedWalkable = FindZoneCells(coords, oldDrop.zone, IgSingletonMonoBehaviour<IgGame>.instance.graph, false);
            AddBlockedNodes(blockedWalkableNodes, obj.blockedWalkable);
            IgSingletonMonoBehaviour<IgGame>.instance.UpdateMovementGraph();
        }
        if (oldDrop.noFencePass)
        {
            obj.blockedFenceWalkable = FindZoneCells(coords, oldDrop.zone, IgSingletonMonoBehaviour<IgGame>.instance.graph, false);
            AddBlockedNodes(blockedFenceWalkableNodes, obj.blockedFenceWalkable);
            IgSingletonMonoBehaviour<IgGame>.instance.OnUpdateFences();
        }
        if (oldDrop.noShoot)
        {
            // Sight blocking uses the visibility graph's node indices, while walking uses the
            // movement graph's; the two arrays are not interchangeable.
            obj.blockedVisibility = FindZoneCells(coords, oldDrop.zone, IgSingletonMonoBehaviour<IgGame>.instance.visibility, false);
            AddBlockedNodes(blockedVisibilityNodes, obj.blockedVisibility);
            IgSingletonMonoBehaviour<IgGame>.instance.UpdateVisibilityGraph();
            obj.blockAIVisibility = oldDrop.blockAIVisibility;
            if(obj.blockAIVisibility)
                AddBlockedNodes(blockedAIVisibilityNodes, obj.blockedVisibility);
        }

        // Passing false means the object is newly placed: sounds start, and the activation state
        // follows the description.
        obj.CreateDropModel(false);

        OnAddDropObject(obj);
        UpdateFading(obj.coords);

        // Units already on the cells get the effect without having to step on them.
        if (obj.desc.raw.process_on_add)
        {
            IgUnit[] contactUnits = CheckDropObjectContact(obj);
            if (contactUnits != null && contactUnits.Length > 0)
            {
                foreach (var u in contactUnits)
                {
                    ProcessDropObjectContact(obj, u, true);
                }
            }
        }

        return obj;
    }

    void RemoveDropObject(ref SkillEffect skillEffect, bool used)
    {
        // The effect's reference is cleared so it no longer points at the removed object.
        RemoveDropObject(skillEffect.dropObject, used);
        skillEffect.dropObject = null;
    }

    public void RemoveDropObject(IgCombat.DropObject obj)
    {
        RemoveDropObject(obj, false);
    }

    /// <summary>
    /// Removes exactly the counts the object added and refreshes each affected graph. It destroys
    /// the model and plays the remove effect only when the object leaves unused. A null object is
    /// ignored.
    /// </summary>
    public void RemoveDropObject(IgCombat.DropObject obj, bool used)
    {
        if (obj != null)
        {
            if (obj.blockedWalkable != null)
            {
                RemoveBlockedNodes(blockedWalkableNodes, obj.blockedWalkable);
                IgSingletonMonoBehaviour<IgGame>.instance.UpdateMovementGraph();
            }
            if (obj.blockedFenceWalkable != null)
            {
                RemoveBlockedNodes(blockedFenceWalkableNodes, obj.blockedFenceWalkable);
                IgSingletonMonoBehaviour<IgGame>.instance.OnUpdateFences();
            }
            if (obj.blockedVisibility != null)
            {
                RemoveBlockedNodes(blockedVisibilityNodes, obj.blockedVisibility);
                IgSingletonMonoBehaviour<IgGame>.instance.UpdateVisibilityGraph();
                if(obj.blockAIVisibility)
                    RemoveBlockedNodes(blockedAIVisibilityNodes, obj.blockedVisibility);
            }
            if (obj.model)
            {
                Util.DestroyImmediateSafe(obj.model);
                obj.model = null;

                // Used objects, such as a picked-up bonus, leave without the remove effect.
                if (!used)
                {
                    var soundName = obj.desc.raw.on_remove_fx;
                    if (!string.IsNullOrEmpty(soundName))
                    {
                        IgParticleUtils.PlayParticleEffect(this, "Prefabs/FX/" + soundName, "OnRemoveEffect_" + soundName, obj.position, Vector3.forward);
                    }
                }
            }
            IgUtils.ArrayRemove(ref dropObjects, obj);
            OnRemoveDropObject(obj);
            // Fading is recomputed for the freed cells, so corpses and objects that were under
            // this one show normally again.
            UpdateFading(obj.coords);
        }
    }

    public void AddDisabledWalkableNodes(IgCoord[] cells)
    {
        // Cells outside the movement graph are dropped before they are counted.
        AddBlockedNodes(disabledWalkableNodes,
            cells.Select(c => IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(c)).Where(c => c >= 0).ToArray()
            );
    }

    public void RemoveDisabledWalkableNodes(IgCoord[] cells)
    {
        RemoveBlockedNodes(disabledWalkableNodes,
            cells.Select(c => IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(c)).Where(c => c >= 0).ToArray()
            );
    }

    /// <summary>
    /// Raises each node's count by one. A node listed twice counts twice and needs two removals.
    /// </summary>
    void AddBlockedNodes(Dictionary<int, int> dict, int[] nodeIndices)
    {
        foreach (var idx in nodeIndices)
        {
            int value;
            if (dict.TryGetValue(idx, out value))
                dict[idx] = value + 1;
            else
                dict[idx] = 1;
        }
    }

    /// <summary>
    /// Lowers each count and drops the key at 1, so a node stays blocked while another object still
    /// holds it. Nodes with no entry are ignored.
    /// </summary>
    void RemoveBlockedNodes(Dictionary<int, int> dict, int[] nodeIndices)
    {
        foreach (var idx in nodeIndices)
        {
            int value;
            if (dict.TryGetValue(idx, out value))
            {
                if (value == 1)
                    dict.Remove(idx);
                else
                    dict[idx] = value - 1;
            }
        }
    }

    public bool IsNodeVisibilityBlocked(IgCoord coord)
    {
        // A cell outside the graph gives -1, which is never a key, so it reads as not blocked.
        int i = IgSingletonMonoBehaviour<IgGame>.instance.visibility.FindNodeIndexAt(coord);
        return blockedVisibilityNodes.ContainsKey(i);
    }

    public bool IsNodeVisibilityBlocked(int nodeIndex)
    {
        return blockedVisibilityNodes.ContainsKey(nodeIndex);
    }

    public bool IsNodeAIVisibilityBlocked(IgCoord coord)
    {
        int i = IgSingletonMonoBehaviour<IgGame>.instance.visibility.FindNodeIndexAt(coord);
        return blockedAIVisibilityNodes.ContainsKey(i);
    }

    void OnAddDropObject(IgCombat.DropObject dropObject)
    {
        var evt = new IgGameEvent.DropObject();
        evt.drop = dropObject;
        IgGameEventDispatcher.Fire(evt);
    }

    void OnRemoveDropObject(IgCombat.DropObject dropObject)
    {
        var evt = new IgGameEvent.DropObject();
        evt.drop = dropObject;
        evt.remove = true;
        IgGameEventDispatcher.Fire(evt);
    }

    public IgCombat.DropObject[] GetDropObjects()
    {
        return dropObjects;
    }

    /// <summary>
    /// True when a targetable object covers the cell. CanUseSkillFrom uses this to let a primary
    /// attack aim at an empty cell that holds one.
    /// </summary>
    public bool CanAttackObjectInCell(IgCoord cell)
    {
        if (!cell.isValid)
            return false;

        foreach (DropObject obj in dropObjects)
            if (obj.desc.isTarget && obj.OccupyCell(cell))
                return true;

        return false;
    }

    /// <summary>
    /// Returns the objects under the unit that react to entering: active ones whose target or
    /// remove setting includes the unit's team. Dead units trigger nothing.
    /// </summary>
    public IgCombat.DropObject[] CheckDropObjectContact(IgUnit unit, IgCoord unitCell)
    {
        IgCombat.DropObject[] result = new IgCombat.DropObject[0];
        if (unit.alive)
        {
            foreach (IgCombat.DropObject obj in dropObjects)
            {
                if (obj.OccupyCell(unitCell)
                    && obj.desc.activateOnEnter)
                {
                    if (obj.activated && (obj.IsTargetTeam(unit.team) || obj.IsRemoveTeam(unit.team)))
                        IgUtils.ArrayAppend(ref result, obj);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The reverse query: living units standing on the object that it would act on or be removed
    /// by. Unlike the other overload, it does not check whether the object is activated.
    /// </summary>
    public IgUnit[] CheckDropObjectContact(IgCombat.DropObject obj)
    {
        IgUnit[] result = new IgUnit[0];
        foreach (IgUnit unit in IgUnit.units)
        {
            if (unit.alive 
                && obj.desc.activateOnEnter 
                && obj.OccupyCell(unit.coord))
            {
                if (obj.IsTargetTeam(unit.team) || obj.IsRemoveTeam(unit.team))
                    IgUtils.ArrayAppend(ref result, unit);
            }
        }
        return result;
    }

    /// <summary>
    /// Handles one unit meeting one object. It returns true when the object reacted, even if its
    /// skill could not be used, and false when nothing happened. A unit of a removing team clears
    /// the object and gets false. checkedDropObject stops a lasting object from firing again while
    /// the same unit stays on it.
    /// </summary>
    public bool ProcessDropObjectContact(IgCombat.DropObject obj, IgUnit unit, bool useCombatQueue = false)
    {
        if (obj == null || unit == null || !obj.activated)
            return false;

        if (!obj.desc.activateOnEnter)
            return false;

        if (obj.IsRemoveTeam(unit.team))
        {
            // Bonus never get used by IsRemoveTeam.
            RemoveDropObject(obj, false);
            // processed is set after removal, so code still holding the object, such as
            // AffectObjects, skips it.
            obj.processed = true;
            return false;
        }

        if (unit.checkedDropObject == obj)
            return false;

        IgSkill skill = obj.skill.dropObject.onActivate;
        if (skill != null)
        {
            if (!skill.destroyParent) // Non-destroy drop object can activate afterwards.
                unit.checkedDropObject = obj;

            if (!skill.raw.singleton || !CheckSkillEffect(unit, skill.raw)) // Check if duplicate status effect.
            {
                // Bonus pickups may show a guide dialog: the pickup one for player teams, the
                // destroy one for anyone else.
                if (skill.raw.bonus != IgDatabase.Skill.BonusType.NONE)
                {
                    if (unit.team.isPlayerTeam)
                    {
                        if (IgGuideDialog.NeedShowPickupBonusDialog(skill))
                            IgGuideDialog.ShowPickupBonusDialog(skill);
                    }
                    else
                    {
                        if (IgGuideDialog.NeedShowDestroyBonusDialog())
                            IgGuideDialog.ShowDestroyBonusDialog(skill);
                    }
                }
                // If we can affect this unit by this skill?
                if (skill.IsAffectUnit(unit))
                {
                    // A bonus is skipped, not failed, when it does not target this unit, when
                    // check_useless finds it would change nothing, or when the unit is immune or
                    // another effect denies it.
                    bool ignore = false;
                    if (skill.raw.bonus != IgDatabase.Skill.BonusType.NONE)
                    {
                        if (!skill.IsTargetUnit(unit))
                            ignore = true;

                        else
                            if (skill.raw.check_useless && PositiveSkillIsUseless(skill, unit))
                            ignore = true;

                        else
                            if (unit.isImmune(skill))
                            ignore = true;

                        else
                            if (unit.isOtherSkillsDeny(skill))
                            ignore = true;
                    }
                    bool used = false;
                    // Check all skill parameters (target isn't used, resistances, etc).
                    if (!ignore && UseSkillDropObject(skill, unit, false, useCombatQueue))
                    {
                        ProcessDropObjectEffects(obj);
                        obj.processed = true;
                        used = true;
                    }
                    // The outcome is sent to statistics as used or lost.
                    SendBonusStatistics(skill, used);

                    if (used)
                        return true;
                }
            }
            // Destroy parent object if skill can't be used.
            if (skill.destroyParent)
            {
                RemoveDropObject(obj, false);
                obj.processed = true;
            }
            // An object whose skill could not be used still counts as reacted here.
            return true;
        }
        else
        {
            // An object without an onActivate skill clears the unit's remembered object.
            unit.checkedDropObject = null;
        }
        return false;
    }

    /// <summary>
    /// Drops the first bonus found in the cell as lost. Only bonuses whose skill has destroyParent
    /// are removed from the map.
    /// </summary>
    public void RemoveBonusAtCell(IgCoord coord)
    {
        foreach (var obj in dropObjects)
        {
            if (obj.OccupyCell(coord) && obj.isBonus)
            {
                IgSkill skill = obj.skill.dropObject.onActivate;
                SendBonusStatistics(skill, false);

                if (skill.destroyParent)
                {
                    RemoveDropObject(obj, false);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Statistics are sent only while a mission is set.
    /// </summary>
    static void SendBonusStatistics(IgSkill skill, bool used)
    {
        if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null)
        {
            IgStatistics.Event("Bonus", new string[] { "id", skill.id, "act", (!used)?"loosed":"used", "mission", IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident, "mission_uuid", IgGame.GameUUID()});
        }
    }

    /// <summary>
    /// Fires the object's onActivate skill as an attack on the given cells. It then plays the
    /// object's effects and marks it processed. Returns false for inactive objects and objects
    /// without that skill.
    /// </summary>
    public bool ProcessDropObjectOnCells(IgCombat.DropObject obj, IgCoord[] cells, int wave)
    {
        if (obj.skill == null || !obj.activated || obj.skill.dropObject == null || obj.skill.dropObject.onActivate == null)
            return false;

        UseSkill(obj.skill.dropObject.onActivate, cells, wave);

        ProcessDropObjectEffects(obj);

        obj.processed = true;
        return true;
    }

    /// <summary>
    /// Runs after an object activates. For a destroyParent skill, the object goes away: if a
    /// lasting effect owns it, that effect is finished and OnRemoveSkillEffect removes the object
    /// as used; otherwise the object is removed directly. The attack effect then plays at the
    /// object's spot, and the owner's pending damage task plays its skill effects.
    /// </summary>
    public void ProcessDropObjectEffects(IgCombat.DropObject obj)
    {
        if (!obj.activated)
            return;

        IgSkill skill = obj.skill.dropObject.onActivate;
        if (skill == null)
            return;

        if (skill.destroyParent)
        {
            // remove effect
            var f = Array.Find(skillEffects, x => x.dropObject == obj);
            if (f != null)
            {
                OnRemoveSkillEffect(f);
                foreach (var kvp in skillEffectsPerUnit)
                {
                    kvp.Value.Remove(f);
                }
                IgUtils.ArrayRemove(ref skillEffects, f);
            }
            // else drop object was placed by AffectObjects
            // remove
            else
                RemoveDropObject(obj, true);
        }
        // create fx
        PlayOnAttackEffect(skill, obj.position, obj.angle);

        if (skill.owner != null)
        {
            var task = skill.owner.taskQueue.FindByType<IgAiTaskDoDamage>();
            if (task != null)
                task.PlaySkillEffects();
        }
    }

    /// <summary>
    /// The direction comes from a yaw in degrees: 0 gives +z and 90 gives +x. The effect is
    /// attached to the owner, or to this component for ownerless skills.
    /// </summary>
    private void PlayOnAttackEffect(IgSkill skill, Vector3 pos, float angle)
    {
        if (!string.IsNullOrEmpty(skill.onAttackEffect))
        {
            MonoBehaviour ownerOrThis;

            if (skill.owner != null)
                ownerOrThis = skill.owner;
            else
                ownerOrThis = this;

            IgParticleUtils.PlayParticleEffect(ownerOrThis, "Prefabs/FX/" + skill.onAttackEffect, "OnAttackEffect_" + skill.onAttackEffect, pos, new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad)));
        }
    }

    /// <summary>
    /// cellIdx indexes the grid, not a graph. The first object covering that cell is returned, and
    /// a negative index gives null.
    /// </summary>
    public IgCombat.DropObject GetDropObjectAtCell(int cellIdx)
    {
        if (cellIdx >= 0)
        {
            IgCoord coord = IgSingletonMonoBehaviour<IgGrid>.i[cellIdx].coord;
            for (int i = 0; i < dropObjects.Length; ++i)
            {
                DropObject obj = dropObjects[i];
                if (obj.OccupyCell(coord))
                    return obj;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the nearest object whose collider the ray hits. Objects without a model or collider
    /// are skipped.
    /// </summary>
    public DropObject TraceDropObject(Ray ray)
    {
        DropObject result = null;
        float dist = Mathf.Infinity;
        RaycastHit hit;
        foreach (DropObject obj in dropObjects)
        {
            if (obj.model != null && obj.model.collider)
            {
                if (obj.model.collider.Raycast(ray, out hit, Mathf.Infinity) && IgMath.UpdateMin(ref dist, hit.distance))
                {
                    result = obj;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns a copy of the blocked node indices for pathing; the counts are not included.
    /// </summary>
    public int[] GetBlockedWalkableNodes()
    {
        Dictionary<int, int>.KeyCollection keys = blockedWalkableNodes.Keys;
        int[] result = new int[keys.Count];
        keys.CopyTo(result, 0);
        return result;
    }

    public bool IsBlockedFenceWalkableNodes(int nodeId)
    {
        return blockedFenceWalkableNodes.ContainsKey(nodeId);
    }

    public int[] GetDisabledWalkableNodes()
    {
        Dictionary<int, int>.KeyCollection keys = disabledWalkableNodes.Keys;
        int[] result = new int[keys.Count];
        keys.CopyTo(result, 0);
        return result;
    }

    public bool IsDisabledWalkableNode(int nodeId)
    {
        return disabledWalkableNodes.ContainsKey(nodeId);
    }
}
