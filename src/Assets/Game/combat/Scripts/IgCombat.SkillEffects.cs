/*
 * Keeps lasting skill effects and defines the saved SkillEffect and DropObject records. An effect
 * lists its targets, its skill, the tick it ends on and its remaining uses. It lives both in
 * skillEffects and in each target's list in skillEffectsPerUnit, and both must be updated
 * together. OnAddSkillEffect applies the skill's health, AP, move, range and armor changes to each
 * target, and OnRemoveSkillEffect subtracts them again, so each add needs a matching remove.
 * Gunlayer effects are linked in pairs, and removing one side also removes the other.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class IgCombat
{
    /// <summary>
    /// validUntilTick is compared with tick, which counts team turns. useCount -1 means unlimited
    /// uses.
    /// </summary>
    [SaveGameSerialize]
    public class SkillEffect
    {
        public IgUnit[] targets;
        public IgSkill skill;
        public int validUntilTick;
        public int useCount;
        public DropObject dropObject;
    }

    /// <summary>
    /// A placed object. The skill, placing team, cells and pose are saved; the model and effects
    /// are rebuilt after loading. The blocked arrays hold the node indices it added to the combat's
    /// block counts.
    /// </summary>
    [SaveGameSerialize]
    public class DropObject
    {
        public DropObject(IgSkill _skill,
                          IgTeam _team, IgCoord[] _coords,
                          Vector3 _pos, float _angle)
        {
            skill = _skill;
            coords = _coords;
            position = _pos;
            angle = _angle;
            setByTeam = _team;
            activated = true;
            modelIndex = -1;
        }
        DropObject()
        {
        }
        [Serialize]
        public IgSkill skill { get; private set; }
        [DoNotSerialize]
        public IgSkill.DropObject desc { get { return skill.dropObject; } }
        [Serialize]
        public IgTeam setByTeam { get; private set; }
        [Serialize]
        public Vector3 position { get; private set; }
        [Serialize]
        public float angle { get; private set; }
        [Serialize]
        public IgCoord[] coords { get; private set; }
        [Serialize]
        public bool activated { get; private set; }
        [Serialize]
        public int modelIndex { get; private set; }
        [DoNotSerialize]
        public GameObject model;
        [DoNotSerialize]
        bool changedShadowFactor;
        [DoNotSerialize]
        public GameObject fx;
        [DoNotSerialize]
        public IgFading fading;
        /// <summary>
        /// Null when the object blocks nothing of that kind. RemoveDropObject and OnDeserialized
        /// use that to decide which counts to change.
        /// </summary>
        public int[] blockedWalkable = null;
        public int[] blockedFenceWalkable = null;
        public int[] blockedVisibility = null;
        /// <summary>
        /// Set once the object has reacted, so AffectObjects will not process it again.
        /// </summary>
        public bool processed = false;
        public bool blockAIVisibility = true;

        public int turns = 0;

        public bool isBonus
        {
            get
            {
                IgSkill onActivate = skill.dropObject.onActivate;
                if (onActivate == null) return false;
                return onActivate.raw.bonus != IgDatabase.Skill.BonusType.NONE;
            }
        }

        /// <summary>
        /// Picks a random prefab when there are several; modelIndex -1 means there is none to show.
        /// </summary>
        public void SelectDropModel()
        {
            var d = skill.dropObject;
            modelIndex = -1;
            if (d.prefabs == null)
                return;
            if (d.prefabs.Length <= 0)
                return;

            if (d.prefabs.Length > 1)
                modelIndex = UnityEngine.Random.Range(0, d.prefabs.Length);
            else
                modelIndex = 0;
        }

        /// <summary>
        /// Builds the visible model once. Non-Single zones get an empty parent with one prefab
        /// piece per blocked visibility node, placed relative to the first cell; Single zones
        /// instantiate the prefab directly at the object's position. Objects that are hidden start
        /// invisible. Outside loading, objects with the activate setting start deactivated.
        /// </summary>
        public void CreateDropModel(bool onDeserialize)
        {
            if (model)
                return;

            IgSkill.DropObject d = skill.dropObject;
            if (d.prefabs == null)
                return;

            // A saved index that no longer fits the prefab list is picked again; a valid one is
            // kept, so a loaded game shows the same prefab.
            if (modelIndex < 0 || modelIndex >= d.prefabs.Length)
                SelectDropModel();

            if (modelIndex < 0)
                return;

            string path = "Prefabs/Objects/" + d.prefabs[modelIndex];
            if (d.zone != IgSkill.Zone.Single)
            {
                // Split into pieces.
                model = new GameObject("DropObject_" + d.id);
                model.transform.position = position;
                model.transform.eulerAngles = new Vector3(0, angle, 0);
                Vector3 center = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(coords[0]);
                if (blockedVisibility != null)
                    foreach (int id in blockedVisibility)
                    {
                        GameObject go = IgUtils.InstantiatePrefab(path, "zone_cell");
                        if (!go)
                            continue;

                        IgCoord coord = IgSingletonMonoBehaviour<IgGame>.i.visibility[id].coord;
                        go.SetParentRadical(model);
                        go.transform.localPosition = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(coord) - center;
                        changedShadowFactor |= SetShadowFactor(go.transform);
                        // Only the piece on the first cell plays sounds, so an object covering
                        // many cells is heard once.
                        if (coord == coords[0])
                            PlaySounds(go, onDeserialize);
                    }
            }
            else
            {
                // Build model at once.
                model = IgUtils.InstantiatePrefab(path, "DropObject_" + d.id);
                if (model)
                {
                    model.transform.position = position;
                    model.transform.eulerAngles = new Vector3(0, angle, 0);
                    changedShadowFactor |= SetShadowFactor(model.transform);
                    PlaySounds(model, onDeserialize);
                }
            }

            if (model && !isVisible)
                model.SetRenderableRecursively(false);

            // The activate setting means the object waits to be activated. When loading, the saved
            // state is kept.
            if (!onDeserialize)
                activated = !d.raw.activate;

            Activate(activated);
        }

        /// <summary>
        /// Darkens renderers that lie in shadow: _LightFactor becomes 1 minus the shadow factor, so
        /// 0.25 gives 0.75. Returns true only when a factor was applied.
        /// </summary>
        static bool SetShadowFactor(Transform t)
        {
            if (!IgSingletonClassic<IgGameOptions>.i.enableShadowMap)
                return false;

            var s = IgSingletonMonoBehaviour<IgGame>.i.shadowmap.GetShadowFactor(t.position);
            if (s <= 0)
                return false;

            t.gameObject.SetMaterialFactorResursively("_LightFactor", 1 - s);
            return true;
        }

        /// <summary>
        /// With shadows off, the factor is reset to 1 and false is returned.
        /// </summary>
        static bool UpdateShadowFactor(Transform t)
        {
            if (IgSingletonClassic<IgGameOptions>.i.enableShadowMap)
                return SetShadowFactor(t);

            t.gameObject.SetMaterialFactorResursively("_LightFactor", 1);
            return false;
        }

        /// <summary>
        /// Does nothing when shadows are off and no piece was darkened. Otherwise it refreshes
        /// every piece and remembers whether any is still darkened, so switching shadows off resets
        /// them once.
        /// </summary>
        public void UpdateShadowFactor()
        {
            if (model == null)
                return;

            if (!IgSingletonClassic<IgGameOptions>.i.enableShadowMap && !changedShadowFactor)
                return;

            changedShadowFactor = false;
            IgSkill.DropObject d = skill.dropObject;
            if (d.zone != IgSkill.Zone.Single)
            {
                // Split into pieces.
                for (int i = 0; i < model.transform.ChildCount(); ++i)
                    changedShadowFactor |= UpdateShadowFactor(model.transform.GetChild(i));
            }
            else
            {
                // Build model at once.
                changedShadowFactor |= UpdateShadowFactor(model.transform);
            }
        }

        /// <summary>
        /// Replaces any earlier effect. The new one is parented under the model at a local
        /// position, and components that need a camera are given one. Without a model or a name, no
        /// effect is made.
        /// </summary>
        public void CreateFX(string fxName, Vector3 pos)
        {
            IgUtils.SafeDestroy(ref fx);
            if (model == null)
                return;
            if (fxName == null)
                return;

            string path = "Prefabs/FX/" + fxName;
            fx = IgUtils.InstantiatePrefab(path, "FX");
            if (fx == null)
                return;

            var comps = fx.GetComponentsInChildren<Component>(true);
            if (comps != null)
            {
                foreach (var c in comps)
                {
                    var uc = c as IUseCamera;
                    if (uc != null)
                        uc.SetCamera(IgCamera.getCamera);
                }
            }

            // make fx a child of this object
            fx.SetParentRadical(model);

            fx.transform.localPosition = pos;
        }

        /// <summary>
        /// Looping sources always start. One-shot sources that do not play on awake start only for
        /// a newly placed object, not when loading.
        /// </summary>
        static void PlaySounds(GameObject obj, bool onDeserialize)
        {
            var starters = obj.GetComponentsInChildren<IgAudioSourceStarter>();
            if (starters != null)
                foreach (var starter in starters)
                {
                    var a = starter.GetComponentIfExist<AudioSource>();
                    if (a == null)
                        continue;

                    if (a.loop || (!a.playOnAwake && !onDeserialize))
                        a.Play();
                }
        }

        /// <summary>
        /// True if any of the object's cells is in the list. A null or empty list never matches.
        /// </summary>
        public bool OccupyOneOfCells(IgCoord[] cells)
        {
            if (cells == null || cells.Length == 0)
                return false;

            foreach (var c in coords)
                if (Array.IndexOf(cells, c) >= 0)
                    return true;

            return false;
        }

        public bool OccupyCell(IgCoord cell)
        {
            return Array.IndexOf(coords, cell) >= 0;
        }

        /// <summary>
        /// Every object stores the flag, but only objects with the activate setting show their
        /// FX_Activated child and play or stop its particles.
        /// </summary>
        public void Activate(bool mode)
        {
            activated = mode;
            if (!desc.raw.activate)
                return;

            if (model == null)
                return;

            var fxActivate = model.FindChild("FX_Activated");
            if (fxActivate == null)
                return;

            Util.SetActiveRecursivelySafe(fxActivate, activated);

            var ps = fxActivate.GetComponentIfExist<ParticleSystem>();
            if (ps != null)
            {
                if (activated)
                    ps.Play();
                else
                    ps.Stop();
            }
        }

        /// <summary>
        /// Outside a running single-player game, an object placed by a team whose description sets
        /// visibleToOwner can be hidden from other teams.
        /// </summary>
        public bool canBeInvisible
        {
            get
            {
                if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
                    return false;

                if (!desc.raw.visibleToOwner)
                    return false;

                if (setByTeam == null) 
                    return false;

                return true;
            }
        }

        /// <summary>
        /// A hideable object shows only during its placing team's turn.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (!canBeInvisible)
                    return true;

                return setByTeam == IgSingletonMonoBehaviour<IgCombat>.i.turnTeam;
            }
        }

        /// <summary>
        /// Ally and Enemy are measured from the placing team, so ownerless objects match only All.
        /// </summary>
        public bool IsTargetTeam(IgTeam team)
        {
            switch (desc.raw.target)
            {
                case IgDatabase.DropObject.Target.All:
                    return true;

                case IgDatabase.DropObject.Target.Ally:
                    return setByTeam != null && setByTeam.RelationTo(team) == IgTeam.Relation.Ally;

                case IgDatabase.DropObject.Target.Enemy:
                    return setByTeam != null && setByTeam.RelationTo(team) == IgTeam.Relation.Enemy;
            }

            return false;
        }

        /// <summary>
        /// Same rules as IsTargetTeam, but read from the remove setting. Matching units clear the
        /// object instead of triggering it.
        /// </summary>
        public bool IsRemoveTeam(IgTeam team)
        {
            switch (desc.raw.remove)
            {
                case IgDatabase.DropObject.Target.All:
                    return true;

                case IgDatabase.DropObject.Target.Ally:
                    return setByTeam != null && setByTeam.RelationTo(team) == IgTeam.Relation.Ally;

                case IgDatabase.DropObject.Target.Enemy:
                    return setByTeam != null && setByTeam.RelationTo(team) == IgTeam.Relation.Enemy;
            }

            return false;
        }
    }

    /// <summary>
    /// Armor actually added by ammunition effects with negative pierce, kept per effect and target
    /// as {max armor gain, state armor gain}. Removal subtracts these, so the cap of 9 never makes
    /// it take back more than was given. It is not saved.
    /// </summary>
    [DoNotSerialize]
    Dictionary<KeyValuePair<SkillEffect, IgUnit>, int[]> ammunitionArmorGains = new Dictionary<KeyValuePair<SkillEffect, IgUnit>, int[]>();

    /// <summary>
    /// Returns the first effect with this exact skill object, or null.
    /// </summary>
    public IgCombat.SkillEffect GetSkillEffect(IgSkill skill)
    {
        foreach (var e in skillEffects)
        {
            if (e.skill == skill)
                return e;
        }
        return null;
    }

    /// <summary>
    /// Searches only this unit's effects, by skill id; the first match wins.
    /// </summary>
    public IgCombat.SkillEffect FindSkillEffect(string skillID, IgUnit u)
    {
        List<SkillEffect> effects = GetSkillEffects(u);
        foreach (var effect in effects)
        {
            if (effect.skill.id == skillID)
            {
                return effect;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the stored list itself. Callers that remove effects while walking it copy it first
    /// with ToArray.
    /// </summary>
    public List<SkillEffect> GetSkillEffects(IgUnit unit)
    {
        List<SkillEffect> list;
        if (skillEffectsPerUnit.TryGetValue(unit, out list))
            return list;
        else
            return new List<SkillEffect>();
    }

    public bool CheckSkillEffect(IgUnit unit, System.Predicate<IgCombat.SkillEffect> check)
    {
        List<SkillEffect> list;
        if (skillEffectsPerUnit.TryGetValue(unit, out list))
            if(list.Exists(check))
                return true;
        return false;
    }

    /// <summary>
    /// Matches by the skill's database entry, so separate skill objects of one type count as the
    /// same.
    /// </summary>
    public bool CheckSkillEffect(IgUnit unit, IgDatabase.Skill effect)
    {
        return CheckSkillEffect(unit, x => x.skill.raw == effect);
    }

    /// <summary>
    /// Matches by id, ignoring case.
    /// </summary>
    public bool CheckSkillEffect(IgUnit unit, string effect)
    {
        return CheckSkillEffect(unit, x => x.skill.id.Equals(effect, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Cell skills that place objects create one effect per cell, holding the owner as target and
    /// the new object; no stat changes are applied to the owner. For unit skills, dead units and
    /// units that deny the skill are dropped, and effects that cannot coexist with the new skill
    /// are removed first. Then either one shared effect covers all targets or, with a replace
    /// logic, each target gets its own; Replace removes that unit's older effect of the same skill
    /// first.
    /// </summary>
    void AddSkillEffects(IgSkill skill, IgUnit[] targets, IgCoord[] targetCells, bool directCall)
    {
        if (skill.useOnCell && skill.dropObject != null && targetCells != null)
        {
            IgUtils.Assert(skill.raw.replaceLogic == IgSkill.ReplaceLogic.None);

            IgUnit[] owner = (skill.owner == null) ? new IgUnit[] { } : new IgUnit[] { skill.owner };
            foreach (var targetCell in targetCells)
            {
                // Create drop object.
                CreateSkillEffect(skill, owner, targetCell);
            }
        }
        else
        {
            // Ignore dead and not allied units.
            IgUnit[] alive = targets.Clone() as IgUnit[];
            // The clone keeps the caller's array unchanged.
            IgUtils.ArrayRemoveIf(ref alive, u => u.dead || u.isDeny(skill));
            if (alive != null && alive.Length > 0)
            {
                foreach (var unit in alive)
                {
                    IgCombat.SkillEffect[] effects = GetSkillEffects(unit).ToArray();
                    foreach (var effect in effects)
                    {
                        // Coexistence is checked by skill name against every effect the unit
                        // already has.
                        if (IgSingletonClassic<IgDatabase>.i.CheckSkillsCoexistence(skill.name, effect.skill.name) == IgDatabase.SkillsCoexistenceMode.Remove)
                        {
                            RemoveSkillEffectFromUnit(effect, unit);
                        }
                    }
                }
                if (skill.raw.replaceLogic == IgSkill.ReplaceLogic.None)
                {
                    // Create skill effects on the targets
                    OnAddSkillEffect(CreateSkillEffect(skill, alive, IgCoord.invalid), directCall);
                }
                else
                {
                    IgUtils.Assert(skill.dropObject == null);
                    foreach (var u in alive)
                    {
                        var effect = FindSkillEffect(skill.id, u);
                        if (effect != null)
                        {
                            switch (skill.raw.replaceLogic)
                            {
                                case IgSkill.ReplaceLogic.Replace:
                                    RemoveSkillEffectFromUnit(effect, u);
                                    break;

                                default:
                                    break;
                            }
                        }
                        OnAddSkillEffect(CreateSkillEffect(skill, new IgUnit[] { u }, IgCoord.invalid), directCall);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates and registers an effect. Duration is counted in ticks, doubled: created at tick 10
    /// with limitedDuration 3, it expires at tick 16 and may fire 3 times. A duration of 0 never
    /// expires and has unlimited uses. A valid cell places the object now.
    /// </summary>
    SkillEffect CreateSkillEffect(IgSkill skill, IgUnit[] effectTargets, IgCoord cell)
    {
        SkillEffect skillEffect = new SkillEffect();
        skillEffect.skill = skill;
        skillEffect.targets = effectTargets;
        if (skill.limitedDuration == 0)
        {
            skillEffect.validUntilTick = Int32.MaxValue;
            skillEffect.useCount = -1;
        }
        else
        {
            skillEffect.validUntilTick = tick + skill.limitedDuration * 2;
            skillEffect.useCount = skill.limitedDuration;
        }
        if (cell.isValid)
        {
            skillEffect.dropObject = AddDropObject(skillEffect.skill, cell);
        }
        IgUtils.ArrayAppend(ref skillEffects, skillEffect);

        // Each target's list gets the same effect object, so GetSkillEffects sees it.
        foreach (var unit in effectTargets)
        {
            List<SkillEffect> value;
            if (!skillEffectsPerUnit.TryGetValue(unit, out value))
                skillEffectsPerUnit.Add(unit, value = new List<SkillEffect>());
            value.Add(skillEffect);
        }
        return skillEffect;
    }

    /// <summary>
    /// Runs at each turn change. Expired effects are finished. Live effects with uses left fire
    /// during their team's turn: the owner's team, or for ownerless effects the last team in the
    /// list.
    /// </summary>
    void UpdateSkillEffects()
    {
        for (int i = 0; i < skillEffects.Length; )
        {
            SkillEffect effect = skillEffects[i];
            if (tick >= effect.validUntilTick)
            {
                FinishSkillEffect(effect);
                // FinishSkillEffect removes the entry at i, so i is not advanced.
                continue;
            }    
            IgTeam effectAffectedTeam = (effect.skill.owner != null) ? effect.skill.owner.team : IgSingletonMonoBehaviour<IgGame>.i.teamsList[IgSingletonMonoBehaviour<IgGame>.i.teamsList.Length - 1];
            if ((effect.useCount != 0) && (effectAffectedTeam == turnTeam))
            {
                UseSkillEffects(effect);
            }    
            ++i;
        }
    }

    /// <summary>
    /// Undoes the effect on all targets, then drops it from every per-unit list and from the main
    /// array.
    /// </summary>
    public void FinishSkillEffect(SkillEffect effect)
    {
        OnRemoveSkillEffect(effect);
        foreach (var kvp in skillEffectsPerUnit)
        {
            kvp.Value.Remove(effect);
        }
        IgUtils.ArrayRemove(ref skillEffects, effect);
    }

    /// <summary>
    /// Applies an effect's changes to each target and fires a SkillEffect add event for each. For
    /// sub-skills, the parent's major_ap flag and damage delay drive the AP change. The effect's
    /// placed object, return-fire bonus and damage-change notices follow after the loop.
    /// </summary>
    void OnAddSkillEffect(SkillEffect skillEffect, bool directCall)
    {
        IgSkill skillOnAdd = skillEffect.skill.parent == null ? skillEffect.skill : skillEffect.skill.parent;

        for (int i = 0; i < skillEffect.targets.Length; i++)
        {
            IgUnit target = skillEffect.targets[i];

            // healthChange is the lasting modifier. directCall, used for ammunition applied
            // outside the damage task, also moves current health.
            target.healthChange += skillEffect.skill.health_change;
            if (directCall)
                target.SetupHealth(target.health + skillEffect.skill.health_change);
            target.ClampHealth();

            var apMax = skillEffect.skill.ApChangeMax(target);
            var apCurrent = skillEffect.skill.ApChangeCurrent(target);

            // A max-AP change raises the cap, and may also change current AP. Otherwise only
            // current AP changes, recorded in apChangeCurrent so removal can undo the record.
            if (apMax != 0)
            {
                target.apChange += apMax;
                if (apCurrent != 0)
                    ChangeAp(target, apCurrent, skillOnAdd.raw.major_ap, skillOnAdd.damageDelay);
            }
            else
            {
                target.apChangeCurrent += apCurrent;
                ChangeAp(target, apCurrent, skillOnAdd.raw.major_ap, skillOnAdd.damageDelay);
            }

            target.moveCostChange += skillEffect.skill.moveChange;
            target.rangeChanged += skillEffect.skill.rangeChange;

            target.AddSkillEffectChanges(skillEffect);

            if (skillEffect.skill.ammunitionEffect)
            {
                // Negative pierce on ammunition raises max and state armor, each capped at 9, and
                // stores the real gain. Example: max 8 with pierce -3 becomes 9, so the saved gain
                // is 1.
                if (skillEffect.skill.pierce < 0)
                {
                    int oldMaxArmor = target.parms.maxArmor;
                    int oldStateArmor = target.stateArmor;
                    target.parms.maxArmor = Mathf.Min(target.parms.maxArmor - skillEffect.skill.pierce, 9);
                    target.stateArmor = Mathf.Min(target.stateArmor - skillEffect.skill.pierce, 9);     
                    ammunitionArmorGains[new KeyValuePair<SkillEffect, IgUnit>(skillEffect, target)] = new int[] { target.parms.maxArmor - oldMaxArmor, target.stateArmor - oldStateArmor };
                }
            }

            if (skillEffect.skill.parent != null && !string.IsNullOrEmpty(skillEffect.skill.raw.use_effect_target))
            {
                target.AddSkillFX(skillEffect.skill, skillEffect.skill.raw.use_effect_target);
            }

            // Moves the target to the owner's team; OnRemoveSkillEffect returns it to its original
            // team.
            if (skillEffect.skill.isTeamChange)
            {
                ChangeTeam(target, skillEffect.skill.owner.team);
            }

            // Disable idle animations when unit is under the skill effect.
            if (skillEffect.skill.raw.disable_special_idle)
                target.animator.disableSpecialIdle += skillEffect;

            var e = new IgGameEvent.SkillEffect();
            e.unit = target;
            e.skill = skillEffect.skill;
            e.add = true;
            IgGameEventDispatcher.Fire(e);
        }

        // An effect that carries an object places it under its first target.
        if (skillEffect.skill.dropObject != null && skillEffect.targets.Length > 0)
        {
            // Create drop object.
            skillEffect.dropObject = AddDropObject(skillEffect.skill, skillEffect.targets[0].coord);
        }

        if (skillEffect.skill.isAdditionalReturnFire)
            foreach (var target in skillEffect.targets)
                SendChangeUnitPointsEvent(target, 1, IgUnit.ChangePoints.ReturnFire);

        // These blocks only send UI change events with the difference the effect makes to the
        // primary attack's damage. For example, a base of 4 changed to 6 sends +2.
        if (skillEffect.skill.targetDamageChange != IgExpression.zero)
            foreach (var target in skillEffect.targets)
            {
                int oldvalue = target.parms.primary != null ? target.parms.primary.target_damage : 0;
                int value = IgUnit.CalculateExpressionChangeByEffects(oldvalue, "target_damage", skillEffect.skill.targetDamageChange) - oldvalue;
                if (!skillEffect.skill.IsAmmunitionEffect())
                    SendChangeUnitPointsEvent(target, value, IgUnit.ChangePoints.Damage);
            }

        if (skillEffect.skill.splashDamageChange != IgExpression.zero)
            foreach (var target in skillEffect.targets)
            {
                int oldvalue = target.parms.primary != null ? target.parms.primary.splash_damage : 0;
                int value = IgUnit.CalculateExpressionChangeByEffects(oldvalue, "splash_damage", skillEffect.skill.splashDamageChange) - oldvalue;
                if (!skillEffect.skill.IsAmmunitionEffect())
                    SendChangeUnitPointsEvent(target, value, IgUnit.ChangePoints.Damage);
            }
    }

    /// <summary>
    /// Removes every effect from the unit except ammunition effects.
    /// </summary>
    public void RemoveSkillEffectsFromUnit(IgUnit unit)
    {
        var effects = GetSkillEffects(unit).ToArray();
        foreach (var effect in effects)
        {
            if (effect.skill == null || !effect.skill.IsAmmunitionEffect())
                RemoveSkillEffectFromUnit(effect, unit);
        }
    }


    public void RemoveSkillEffectFromUnit(IgUnit unit, IgSkill skill)
    {
        var effects = GetSkillEffects(unit).ToArray();
        foreach (var effect in effects)
        {
            if (effect.skill == skill)
                RemoveSkillEffectFromUnit(effect, unit);
        }
    }

    /// <summary>
    /// Undoes the effect on all targets and drops the owner's FX. Any placed object is removed as
    /// used, which skips its remove effect.
    /// </summary>
    void OnRemoveSkillEffect(SkillEffect skillEffect)
    {
        for (int i = 0; i < skillEffect.targets.Length; i++)
        {
            IgUnit target = skillEffect.targets[i];
            OnRemoveSkillEffect(skillEffect, target);
        }

        if (skillEffect.skill.owner != null)
            skillEffect.skill.owner.RemoveSkillFX(skillEffect.skill);

        if (skillEffect.skill.dropObject != null)
        {
            RemoveDropObject(ref skillEffect, true);
        }
    }

    /// <summary>
    /// Mirror of OnAddSkillEffect for one target. Only the health modifier is taken away; health is
    /// then clamped, not restored.
    /// </summary>
    void OnRemoveSkillEffect(SkillEffect skillEffect, IgUnit target)
    {
        target.healthChange -= skillEffect.skill.health_change;
        target.ClampHealth();

        var apMax = skillEffect.skill.ApChangeMax(target);
        var apCurrent = skillEffect.skill.ApChangeCurrent(target);
        if (apMax != 0)
            target.apChange -= apMax;
        else
            target.apChangeCurrent -= apCurrent;

        target.moveCostChange -= skillEffect.skill.moveChange;
        target.rangeChanged -= skillEffect.skill.rangeChange;

        if (skillEffect.skill.ammunitionEffect && skillEffect.skill.pierce < 0)
        {
            var armorKey = new KeyValuePair<SkillEffect, IgUnit>(skillEffect, target);
            int[] armorGain;
            // Uses the recorded gain when there is one. Without a record, for example after
            // loading since the record is not saved, it subtracts the pierce amount instead,
            // floored at 0.
            if (ammunitionArmorGains.TryGetValue(armorKey, out armorGain))
            {
                ammunitionArmorGains.Remove(armorKey);
                target.parms.maxArmor = Mathf.Max(target.parms.maxArmor - armorGain[0], 0);
                target.stateArmor = Mathf.Max(target.stateArmor - armorGain[1], 0);
            }
            else
            {
                target.parms.maxArmor = Mathf.Max(target.parms.maxArmor + skillEffect.skill.pierce, 0);
                target.stateArmor = Mathf.Max(target.stateArmor + skillEffect.skill.pierce, 0);
            }
        }

        target.RemoveSkillEffectChanges(skillEffect);

        if (skillEffect.skill.isTeamChange)
        {
            // Only units still in the game go back to their original team.
            if (target.UnitInGame)
                ChangeTeam(target, target.originalTeam);
        }

        // Disable idle animations when unit is under the skill effect.
        if (skillEffect.skill.raw.disable_special_idle)
            target.animator.disableSpecialIdle -= skillEffect;

        target.RemoveSkillFX(skillEffect.skill);

        if (!string.IsNullOrEmpty(skillEffect.skill.raw.on_remove_skill_effect))
        {
            // For the s_gunlayer skill, the remove effect plays only on living targets.
            if (skillEffect.skill.id != "s_gunlayer" || target.alive)
            {
                IgParticleUtils.PlayParticleEffect(target, "Prefabs/FX/" + skillEffect.skill.raw.on_remove_skill_effect, "RemoveSkillEffect " + skillEffect.skill.id, target.position, Vector3.forward);
            }
        }

        var e = new IgGameEvent.SkillEffect();
        e.unit = target;
        e.skill = skillEffect.skill;
        IgGameEventDispatcher.Fire(e);
    }

    /// <summary>
    /// Removes one target from an effect and undoes its changes; nothing happens if the unit was
    /// not a target. The effect leaves the main list once it has no targets and no object; one with
    /// an object stays until it is finished. For gunlayer effects, the linked effect with a single
    /// target is removed as well, through this same method.
    /// </summary>
    public void RemoveSkillEffectFromUnit(IgCombat.SkillEffect skillEffect, IgUnit target)
    {
        if (!IgUtils.ArrayRemoveIf(ref skillEffect.targets, x => x == target))
            return;

        if (skillEffect.targets.Length == 0 && skillEffect.dropObject == null)
            IgUtils.ArrayRemove(ref skillEffects, skillEffect);

        OnRemoveSkillEffect(skillEffect, target);

        // Remove skill effect if cell is empty.
        if (skillEffect.skill.owner == target)
        {
            skillEffect.skill.owner.RemoveSkillFX(skillEffect.skill);
        }
        List<SkillEffect> value;
        if (skillEffectsPerUnit.TryGetValue(target, out value))
            value.Remove(skillEffect);

        if (skillEffect.skill.isGunlayer && skillEffects != null)
        {
            // Remove gunlayer effect.
            if (skillEffect.skill.parent != null)
            {
                var gunlayerEffectTarget = Array.Find(skillEffects, x => x != null && x.skill != null && x.skill.isGunlayer && x.skill.parent == null && x.skill.owner == target);
                if (gunlayerEffectTarget != null && gunlayerEffectTarget.targets != null && gunlayerEffectTarget.targets.Length == 1)
                {
                    var unit = gunlayerEffectTarget.targets[0];
                    // A busy partner is stopped mid-move and given a 1.5 wait before its effect
                    // ends.
                    if (unit.IsBusy())
                    {
                        unit.InterruptFollowPath();
                        unit.InterruptMoveSpecial();
                        unit.taskQueue.AddTask(new IgAiTaskWait(unit, 1.5f));
                    }
                    RemoveSkillEffectFromUnit(gunlayerEffectTarget, gunlayerEffectTarget.targets[0]);
                }
            }
            else
            {
                var gunlayerEffect = Array.Find(skillEffects, x =>
                    x != null && x.skill != null && x.skill.isGunlayer && x.skill.parent == skillEffect.skill);
                if (gunlayerEffect != null && gunlayerEffect.targets != null && gunlayerEffect.targets.Length == 1)
                    RemoveSkillEffectFromUnit(gunlayerEffect, gunlayerEffect.targets[0]);
            }
        }
    }

    /// <summary>
    /// Returns the unit the gunlayer is linked to, found through the gunlayer's own top-level
    /// gunlayer effect. Returns null unless that effect has exactly one target.
    /// </summary>
    public IgUnit FindGunlayerTarget(IgUnit gunlayer)
    {
        if (skillEffects == null)
            return null;

        var gunlayerEffect = Array.Find(skillEffects, x =>
            x != null && x.skill != null && x.skill.isGunlayer && x.skill.parent == null && x.skill.owner == gunlayer);

        if (gunlayerEffect == null)
            return null;

        if (gunlayerEffect.targets == null || gunlayerEffect.targets.Length != 1)
            return null;

        return gunlayerEffect.targets[0];
    }
}
