/*
 * Frame updates, AI hand-over for player units, cooldown and range queries, visibility tests and
 * object reactions. Update steps the combat task queue and the object fades. Once the game is
 * idle, it starts the coroutine that lets the AI play units marked for temporary AI control. Range
 * checks pick the nearest cells of multi-cell units before measuring. Visibility is a line check
 * on the visibility graph, with an AI variant that counts only objects flagged to block AI sight.
 * AffectObjects makes objects in hit cells react and queues those that spread further in one task
 * per wave.
 */
using UnityEngine;
using System;

public partial class IgCombat
{
    [DoNotSerialize]
    public event Action<IgSkill, IgUnit> SkillUsedEvent;
    [DoNotSerialize]
    public event Action ChangeActiveAllyEvent;
    [DoNotSerialize]
    public event Action ChangeTargetEnemyEvent;
    [DoNotSerialize]
    public event Action ChangeActiveCellEvent;
    [DoNotSerialize]
    public event Action NeedClearPath;
    [DoNotSerialize]
    public event IgUnit.ChangePointsEvent ChangeUnitPointsEvent;


    /// <summary>
    /// True while any playable unit of the turn team can still act.
    /// </summary>
    public bool TeamHaveActionPoints()
    {
        foreach (IgUnit unit in IgUnit.FindPlayableUnits(turnTeam))
        {
            if (unit.CanAct())
                return true;
        }
        return false;
    }

    void Update()
    {
        // Process queue of time-based tasks.
        taskQueue.Update(UnityEngine.Time.deltaTime);

        // Process fading drop objects.
        ProcessFadingDropObjects();

        if (needProcessAIUnits != null)
        {
            // The pending list is cleared during the game's idle check and restored afterwards, so
            // the check sees no pending AI units.
            var pendingUnits = needProcessAIUnits;
            needProcessAIUnits = null;
            bool idle = IgSingletonMonoBehaviour<IgGame>.i.IsIdle(false, true);
            needProcessAIUnits = pendingUnits;
            if (idle)
                StartCoroutine(ProcessAIControlledUnits());
        }
    }

    [DoNotSerialize, HideInInspector]
    public IgTaskQueue taskQueue = new IgTaskQueue();

    [DoNotSerialize]
    IgUnit[] needProcessAIUnits;

    /// <summary>
    /// Ignored during a running single-player game and for AI teams or teams not in turn. It marks
    /// or unmarks the unit and adds it to or removes it from the pending list.
    /// </summary>
    public void OnUpdateAIControlledUnit(IgUnit _unit, bool _controlled)
    {
        if (_unit.team != turnTeam) return;
        if (_unit.team.isAITeam) return;
        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer) return;
        if (_unit.isTemporaryAI == _controlled) return;
        _unit.isTemporaryAI = _controlled;
        if (_controlled)
            IgUtils.ArrayAppend(ref needProcessAIUnits, _unit);
        else
            IgUtils.ArrayRemove(ref needProcessAIUnits, _unit);
    }

    /// <summary>
    /// Clears every temporary-AI mark and the pending list, then runs the AI update. Returns true
    /// when that left units pending.
    /// </summary>
    public bool SelectAIControlledUnits()
    {
        needProcessAIUnits = null;

        foreach (var unit in IgUnit.units)
            unit.isTemporaryAI = false;

        IgSingletonMonoBehaviour<IgAi>.i.Update();

        return needProcessAIUnits != null;
    }

    /// <summary>
    /// Takes the pending list and locks saving and scene actions. It lets the AI drive each unit
    /// that is still alive and marked, one at a time, yielding each frame until its callback sets
    /// finished. The locks are released at the end.
    /// </summary>
    public System.Collections.IEnumerator ProcessAIControlledUnits()
    {
        var selectedUnits = needProcessAIUnits;
        needProcessAIUnits = null;

        object lockQuitObj = new object();
        IgSingletonMonoBehaviour<IgGame>.i.lockSaveMission += lockQuitObj;
        IgSingletonMonoBehaviour<IgCombatUI>.i.DisableSceneActions(lockQuitObj);

        foreach (var unit in selectedUnits)
        {
            if (unit.alive && unit.isTemporaryAI)
            {
                IgSingletonMonoBehaviour<IgAi>.i.EnableUnitControl(turnTeam, true);

                bool finished = false;
                if (IgSingletonMonoBehaviour<IgAi>.i.SetFixedExecuteUnit(unit, () => finished = true, () => unit.alive && unit.isTemporaryAI))
                {
                    while (!finished)
                        yield return null;

                    IgSingletonMonoBehaviour<IgAi>.i.FinishFixedExecuteUnit();

                    IgSingletonMonoBehaviour<IgAi>.i.EnableUnitControl(turnTeam, false);
                }
            }
        }

        IgSingletonMonoBehaviour<IgGame>.i.lockSaveMission -= lockQuitObj;
        IgSingletonMonoBehaviour<IgCombatUI>.i.EnableSceneActions(lockQuitObj);
    }

    /// <summary>
    /// 0 when the skill has no entry or its time has passed.
    /// </summary>
    public int CooldownTurnsLeft(IgSkill skill)
    {
        int idx = System.Array.FindIndex(skillCooldowns, e => e.skill == skill);
        if (idx != -1)
            return Mathf.Max(0, skillCooldowns[idx].validUntilTurn - turn);

        return 0;
    }

    public bool IsSkillInCooldown(IgSkill skill)
    {
        return CooldownTurnsLeft(skill) > 0;
    }

    /// <summary>
    /// Custom zones are checked with the same shift as in IsCellInZone. Ownerless world skills are
    /// always in range. Other skills measure from the owner's cell nearest the target.
    /// </summary>
    public bool CheckSkillRange(IgSkill skill, IgCoord source, IgCoord target)
    {
        if (skill.zone == IgSkill.Zone.Custom || skill.zone == IgSkill.Zone.Custom_Single)
        {
            var zone = skill.GetCustomZone();
            if (zone != null)
                return zone.Check(target - (source - skill.owner.coord));
        }

        if (skill.owner == null && skill.type == IgSkill.Type.World)
            return true;

        IgCoord target2 = ManhattanNearestCell(skill.owner, source, target);
        return CheckRange(skill.owner, target2, target, skill.range);
    }

    public bool CheckSkillRange(IgSkill skill, IgCoord source, IgUnit target)
    {
        if (skill.zone == IgSkill.Zone.Custom || skill.zone == IgSkill.Zone.Custom_Single)
        {
            var zone = skill.GetCustomZone();
            if (zone != null)
                return target.unitZone != null ? IgZone.CheckIntersection(zone, target.unitZone, source)
                                               : zone.Check(target.coord - (source - skill.owner.coord));
        }

        if (skill.owner == null && skill.type == IgSkill.Type.World)
            return true;

        IgCoord ownerTarget;
        IgCoord skillTarget;
        ManhattanNearestCells(skill.owner, source, target, out ownerTarget, out skillTarget);
        return CheckRange(skill.owner, ownerTarget, skillTarget, skill.range);
    }

    /// <summary>
    /// Demo mode ignores range for the acting player.
    /// </summary>
    bool CheckRange(IgUnit owner, IgCoord source, IgCoord target, int range)
    {
        if (IsDemoMode(owner))
            return true;

        return source.IsCoordInRange(target, range);
    }


    public static bool CheckVisibility(IgUnit unit1, IgUnit unit2)
    {
        return CheckVisibility(unit1.coord, unit2);
    }

    /// <summary>
    /// A multi-cell target is visible when any of its cells is.
    /// </summary>
    public static bool CheckVisibility(IgCoord cell, IgUnit target)
    {
        if (target.unitZone == null)
            return CheckVisibility(cell, target.coord);

        foreach (IgCoord c in target.unitZone.cells)
        {
            if (CheckVisibility(cell, c))
                return true;
        }
        return false;
    }

    public static bool CheckVisibility(IgUnit unit, IgCoord target)
    {
        return CheckVisibility(unit.coord, target);
    }

    public static bool CheckVisibility(IgCoord cell, IgCoord target)
    {
        return IgSingletonMonoBehaviour<IgGame>.instance.visibility.CheckLine(cell, target);
    }

    public static bool CheckAIVisibility(IgUnit unit1, IgUnit unit2)
    {
        return CheckAIVisibility(unit1.coord, unit2);
    }


    public static bool CheckAIVisibility(IgCoord cell, IgUnit target)
    {
        if (target.unitZone == null)
            return CheckAIVisibility(cell, target.coord);

        foreach (IgCoord c in target.unitZone.cells)
        {
            if (CheckAIVisibility(cell, c))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Swaps the visibility graph's lock test to AI blocking for one line check. The finally block
    /// puts IsNodeVisibilityBlocked back even if CheckLine throws.
    /// </summary>
    public static bool CheckAIVisibility(IgCoord cell, IgCoord target)
    {
        try
        {
            IgGraph graph = IgSingletonMonoBehaviour<IgGame>.i.visibility;
            graph.SetNodeLockDelegate((i) => IgSingletonMonoBehaviour<IgCombat>.i.blockedAIVisibilityNodes.ContainsKey(i));

            return IgSingletonMonoBehaviour<IgGame>.i.visibility.CheckLine(cell, target);
        }
        finally
        {
            IgSingletonMonoBehaviour<IgGame>.i.visibility.SetNodeLockDelegate(IgSingletonMonoBehaviour<IgCombat>.i.IsNodeVisibilityBlocked);
        }
    }

    /// <summary>
    /// Non-AI units and null units see everything. AI units use their agent's visibility range.
    /// </summary>
    public bool CheckAiVisibility(IgUnit aiUnit, IgUnit otherUnit)
    {
        if (aiUnit == null)
            return true;

        if (!aiUnit.team.isAiControlled)
            return true;

        LORROTEC.FendeTia.AI.Units.IUnit aiAgent = IgSingletonMonoBehaviour<IgAi>.i.GetUnitByIgUnit(aiUnit);
        LORROTEC.FendeTia.AI.Units.IUnit otherAgent = IgSingletonMonoBehaviour<IgAi>.i.GetUnitByIgUnit(otherUnit);
        return aiAgent != null && otherAgent != null && aiAgent.CheckInVisibilityRange(otherAgent);
    }

    /// <summary>
    /// Returns living enemies of targetTeam that have the cell within their visibility range on the
    /// ground plane and in line of sight. Returns null when there are none or the cell is off the
    /// graph.
    /// </summary>
    public IgUnit[] GetEnemiesThatSeeTarget(IgCoord target, IgTeam targetTeam)
    {
        IgUnit[] result = new IgUnit[0];
        int targetNode = IgSingletonMonoBehaviour<IgGame>.i.visibility.FindNodeIndexAt(target);
        if (targetNode < 0) return null;
        Vector3 targetPos = IgSingletonMonoBehaviour<IgGame>.i.visibility[targetNode].position;
        foreach (IgUnit unit in IgUnit.units)
        {
            if (!unit.alive) continue;
            if (unit.team.RelationTo(targetTeam) != IgTeam.Relation.Enemy) continue;
            float visibilityRange = LORROTEC.FendeTia.AI.Units.Unit.CalculateVisibilityRange(unit);
            Vector2 delta = IgUtils.To2D(targetPos - unit.position);
            if (delta.sqrMagnitude < visibilityRange * visibilityRange && CheckVisibility(unit, target))
            {
                IgUtils.ArrayAppendUnique(ref result, unit);
            }
        }
        if (result.Length > 0)
        {
            return result;
        }
        return null;
    }


    /// <summary>
    /// Returns the steps the unit can pay for: 7 AP at move cost 2 on a 5-step path gives 3.
    /// Gunlayers cannot move. Demo mode, free moves, pathBuildIgnoreStepCost and the tutorial AP
    /// block allow the whole path.
    /// </summary>
    int CalcMaxPathSteps(IgUnit unit, int[] path)
    {
        if (unit.IsGunlayer())
            return 0;

        int stepsMax = path.Length - 1;

        int stepCost = unit.moveCost;
        if (IsDemoMode(unit) || stepCost <= 0 || pathBuildIgnoreStepCost || IgTutorialHacks.blockSpendActionPoints)
            return stepsMax;

        // How many steps in current ap.
        return Mathf.Max(0, Mathf.Min(unit.ap / stepCost, stepsMax));
    }

    public bool UseSkill(IgSkill skill, IgUnit targetUnit)
    {
        return UseSkill(skill, targetUnit, false);
    }

    public bool UseSkill(IgSkill skill, IgUnit targetUnit, bool thisIsReturnFire)
    {
        return UseSkill(skill, targetUnit, targetUnit.coord, thisIsReturnFire);
    }

    public bool UseSkillDropObject(IgSkill skill, IgUnit targetUnit, bool thisIsReturnFire, bool useCombatQueue = false)
    {
        return UseSkill(skill, targetUnit, targetUnit.coord, thisIsReturnFire, 0, useCombatQueue);
    }

    public bool UseSkill(IgSkill skill, IgCoord targetCell)
    {
        return UseSkill(skill, targetCell, 0);
    }

    public bool UseSkill(IgSkill skill, IgCoord targetCell, int wave)
    {
        return UseSkill(skill, null, targetCell, false, wave);
    }

    bool UseSkill(IgSkill skill, IgUnit targetUnit, IgCoord targetCell, bool thisIsReturnFire)
    {
        return UseSkill(skill, targetUnit, targetCell, thisIsReturnFire, 0);
    }

    public bool UseSkill(IgSkill skill, IgCoord[] targetCells)
    {
        return UseSkill(skill, targetCells, 0);
    }

    /// <summary>
    /// One SkillUse event for the whole use, then SkillUsedEvent once per affected unit.
    /// </summary>
    void SendSkillUseEvents(IgSkill skill, IgUnit[] affectedUnits, bool thisIsReturnFire)
    {
        var evt = new IgGameEvent.SkillUse();
        evt.skill = skill;
        evt.owner = skill.owner;
        evt.targets = affectedUnits;
        evt.returnFire = thisIsReturnFire;
        IgGameEventDispatcher.Fire(evt);

        foreach (IgUnit target in affectedUnits)
        {
            var e = SkillUsedEvent;
            if (e != null)
                e(skill, target);
        }
    }

    /// <summary>
    /// Matches bit masks: the object's affected_by_skills against the skill's affect_objects, so
    /// 0b0101 and 0b0100 match. Without a skill, any nonzero mask counts. Inactive objects never
    /// match.
    /// </summary>
    bool AffectedBy(DropObject obj, IgSkill affectorSkill)
    {
        if (!obj.activated)
            return false;

        if (affectorSkill == null)
            return obj.desc.raw.affected_by_skills != 0;

        return (obj.desc.raw.affected_by_skills & affectorSkill.raw.affect_objects) != 0;
    }

    // Without a skill the world affects every object in the cells, as the containers and doors do.
    public void AffectObjects(IgUnit affector, IgCoord[] cells, int wave)
    {
        AffectObjects(affector, cells, wave, true, null);
    }

    /// <summary>
    /// Works on a copy. Handled objects are swapped past affectedCount, so the front keeps the ones
    /// still to queue. Objects not hit are dropped. Inactive objects, objects without a skill, and
    /// all of them when only units may trigger are removed. Objects whose skill affects no others
    /// fire on their own cells at once. The rest are marked processed and queued.
    /// </summary>
    public void AffectObjects(IgUnit affector, IgCoord[] cells, int wave, bool affectAll, IgSkill affectorSkill)
    {
        var affectedObjects = IgUtils.ArrayClone(dropObjects);
        int affectedCount = affectedObjects.Length;

        bool unitTriggerOnly = (affector == null && !affectAll);
        if (affectorSkill != null && affectorSkill.IsWorldSkill(true))
            unitTriggerOnly = false;

        for (int i = 0; i < affectedCount;)
        {
            var obj = affectedObjects[i];

            // A swap brings the last unchecked object into slot i, so i is not advanced and that
            // object is checked next.
            if (obj.processed ||
                obj.desc.neverAffected ||
                !(AffectedBy(obj, affectorSkill) || affectAll) ||
                !obj.OccupyOneOfCells(cells))
                IgUtils.ArraySwap(affectedObjects, i, --affectedCount);
            else
                if (unitTriggerOnly || obj.skill == null || obj.skill.dropObject == null || obj.skill.dropObject.onActivate == null || !obj.activated)
            {
                // Inactive or missing skill.
                IgSingletonMonoBehaviour<IgCombat>.i.RemoveDropObject(obj, false);
                IgUtils.ArraySwap(affectedObjects, i, --affectedCount);
            }
            else
                if (obj.skill.dropObject.onActivate.raw.affect_objects == 0)
            {
                // Don't call the object's skill, use it directly.
                ProcessDropObjectOnCells(obj, obj.coords, 0);
                IgUtils.ArraySwap(affectedObjects, i, --affectedCount);
            }
            else
            {
                // It can affect other objects.
                obj.processed = true;
                ++i;
            }
        }

        if (affectedCount > 0)
        {
            System.Array.Resize(ref affectedObjects, affectedCount);

            var task = taskQueue.FindByType<IgAiTaskAffectObject>();
            // Objects of the same wave join the existing task instead of starting another.
            if (task != null && task.wave == wave)
                task.AddObjects(affectedObjects);
            else
                taskQueue.AddTask(new IgAiTaskAffectObject(affectedObjects, wave));
        }
    }

    public void SendChangeUnitPointsEvent(IgUnit unit, int amount, IgUnit.ChangePoints type)
    {
        if (ChangeUnitPointsEvent == null)
            return;

        ChangeUnitPointsEvent(unit, amount, type);
    }
}
