/*
 * Carries out skill use. UseSkill settles the target, checks whether top-level skills can be used,
 * puts them on cooldown and hands the attack to IgUnit.Attack; sub-skills (those with a parent)
 * skip the usability check. UseSkillAffect is the other half, called with the units hit. It
 * applies lasting effects or one-off AP, cooldown and resurrection changes, turns targets toward
 * the attacker, chains onAttack skills and fires the skill-use events.
 */
using System;
using UnityEngine;

public partial class IgCombat
{
    /// <summary>
    /// Resurrect skills aim at the currently selected target cell; self-used and Mortal skills aim
    /// at their owner. Return fire may go ahead without enough AP by spending an additional return
    /// fire. Returns false when the skill cannot be used.
    /// </summary>
    bool UseSkill(IgSkill skill, IgUnit targetUnit, IgCoord targetCell, bool thisIsReturnFire, int wave, bool useCombatQueue = false)
    {
        if (skill == null)
            return false;

        // The passed unit is ignored; the living unit is unknown until the corpse in the cell is
        // looked up below.
        if (skill.isResurrect)
        {
            targetUnit = null;
            targetCell = this.targetCell;
        }
        else
        if (skill.useOnSelf || skill.type == IgSkill.Type.Mortal)
        {
            targetUnit = skill.owner;
            targetCell = skill.owner.coord;
        }

        IgUtils.Assert(targetUnit != null || targetCell.isValid || skill.zone == IgSkill.Zone.Custom || skill.isPhoenix, "no skill target");

        if (!targetCell.isValid && targetUnit != null)
            targetCell = targetUnit.coord;

        bool needUpdateCooldown = false;
        IgGameEvent.ReturnFire.Mode returnFireMode = IgGameEvent.ReturnFire.Mode.Normal;
        // Only top-level skills are checked and put on cooldown. Sub-skills such as onAttack ones
        // run whenever their parent does.
        if (skill.parent == null)
        {
            var cantUse = CanUseSkill(skill, targetUnit, targetCell);
            if (cantUse != 0)
            {
                if (!thisIsReturnFire)
                    return false;

                if (cantUse != CantUseSkill.NotEnoughAP)
                    return false;

                if (skill.owner == null)
                    return false;

                bool free;
                if (!skill.owner.CheckAdditionalReturnFire(out free))
                    return false;

                // The mode tells listeners whether the extra reply came free through an item.
                returnFireMode = !free ? IgGameEvent.ReturnFire.Mode.Additional : IgGameEvent.ReturnFire.Mode.AdditionalByItem;

                // Use skill, spend AP.
                skill.owner.SpendAdditionalReturnFire();
            }
            else
            {
                // needUpdateCooldown is passed on to Attack; Mortal skills never set it.
                if (skill.type != IgSkill.Type.Mortal)
                    needUpdateCooldown = true;
            }

            if (skill.actualCooldown > 0)
                AddSkillCooldown(skill);
        }
        else
        {
            // CHECK for bonus
            if (targetUnit != null && skill.parent.dropObject != null && skill.parent.dropObject.onActivate == skill
                && targetUnit.isOtherSkillsDeny(skill))
                return false;

            // An ownerless sub-skill with check_side only hits units it targets.
            if (skill.raw.check_side && targetUnit != null && skill.owner == null &&
                !skill.IsTargetUnit(targetUnit))
                return false;
        }

        // Phoenix revives units across the map and does not attack.
        if (skill.isPhoenix)
        {
            ResurrectAllUnits(skill);
            return true;
        }

        if (skill.isResurrect)
        {
            targetUnit = IgSingletonMonoBehaviour<IgGame>.i.FindResurrectUnitInCell(targetCell);
            IgUtils.Assert(targetUnit != null);
        }

        IgUtils.Assert(!skill.useOnSelf || targetUnit == skill.owner,
            "wrong skill target (useOnSelf:" + skill.useOnSelf
            + " target:" + ((targetUnit) ? targetUnit.statId : null)
            + " owner:" + (skill.owner != null ? skill.owner.statId : "World"));

        IgUtils.Assert(targetUnit == null || targetUnit.coord == targetCell, "wrong targetCell");

        if (thisIsReturnFire)
        {
            var evt = new IgGameEvent.ReturnFire();
            evt.unit = skill.owner;
            evt.target = targetUnit;
            evt.mode = returnFireMode;
            IgGameEventDispatcher.Fire(evt);
        }

        IgUnit.Attack(skill.owner, targetUnit, new IgCoord[] { targetCell }, skill, skill.parent == null, thisIsReturnFire, true, wave, needUpdateCooldown, useCombatQueue);
        if (skill.parent == null)
        {
            if (targetUnit != null)
            {
                PlayOnAttackEffect(skill, targetUnit.position, 0f);
            }
        }
        return true;
    }

    /// <summary>
    /// Multi-cell variant. It goes ahead if at least one cell passes CanUseSkill, and has no target
    /// unit.
    /// </summary>
    bool UseSkill(IgSkill skill, IgCoord[] targetCells, int wave)
    {
        IgUtils.Assert(targetCells!=null && targetCells.Length>0, "no skill target");

        bool needUpdateCooldown = false;
        if (skill.parent == null)
        {
            bool ok = false;
            foreach (var targetCell in targetCells)
            {
                if (CanUseSkill(skill, null, targetCell) == 0)
                    ok = true;
            }
            if (!ok)
                return false;

            if (skill.type != IgSkill.Type.Mortal)
                needUpdateCooldown = true;

            if (skill.actualCooldown > 0)
                AddSkillCooldown(skill);
        }

        IgUnit.Attack(skill.owner, null, targetCells, skill, skill.parent == null, false, true, wave, needUpdateCooldown);
        return true;
    }

    // Called directly, not from the damage task (ammunition on the unit).
    public void UseSkillAffect(IgSkill skill, IgUnit[] affectedUnits, bool thisIsReturnFire, IgCoord[] targetCells)
    {
        UseSkillAffect(skill, affectedUnits, thisIsReturnFire, targetCells, true);
    }

    /// <summary>
    /// directCall true means the skill is applied outside the damage task; lasting effects then
    /// also move current health.
    /// </summary>
    public void UseSkillAffect(IgSkill skill, IgUnit[] affectedUnits, bool thisIsReturnFire, IgCoord[] targetCells, bool directCall)
    {
        IgUnit[] targets = IgUtils.ArrayClone(affectedUnits);
        // Dead units are dropped except for resurrect skills, which need them.
        if (!skill.isResurrect)
            IgUtils.ArrayRemoveIf(ref targets, u => u.dead);

        if (skill.isContinuous)
        {
            AddSkillEffects(skill, targets, targetCells, directCall);
        }
        else if (skill.isOnceOnly)
        {
            // Action Points.
            if (skill.SkillCanChangeAp(false))
            {
                // For one-off AP changes, the parent's major_ap and delay drive the change, as in
                // OnAddSkillEffect.
                IgSkill skillOnce = skill.parent == null ? skill : skill.parent;
                foreach (IgUnit u in targets)
                    ChangeAp(u, skill.ApChangeCurrent(u), skillOnce.raw.major_ap, skillOnce.damageDelay);
            }

            // Cooldown.
            if (skill.raw.cooldown_change != IgExpression.zero)
            {
                foreach (IgUnit u in targets)
                    ChangeCooldownsBySkill(skill, u);
            }

            // Resurrect.
            if (skill.isResurrect && targets != null)
            {
                // A unit is revived only when it can be revived now and the skill affects it. The
                // first argument is minus target_damage, so a target_damage of -5 passes 5.
                foreach (var u in targets)
                    if (u.canResurrectNow && skill.IsAffectUnit(u))
                        u.Resurrect(-skill.target_damage, 0, false);
            }
        }

        // Targets turn to face the owner's cell.
        if (skill.raw.look_at_attacker)
        {
            foreach (IgUnit u in targets)
                u.FaceTarget(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(skill.owner.coord));
        }

        // Process OnAttack skills.
        if (skill.onAttack != null)
            foreach (var onAttackSkill in skill.onAttack)
            {
                // Each onAttack skill rolls its probability once, then takes the first form that
                // fits. That is object placement on every target cell where it can be used,
                // self-use on the owner, use on each unit hit, or, when no unit was hit, a world
                // cell skill on all target cells.
                if (!onAttackSkill.CheckProbability())
                    continue;

                if (onAttackSkill.dropObject != null && onAttackSkill.useOnCell && targetCells != null && targetCells.Length > 0)
                {
                    for (int i = 0; i < targetCells.Length; ++i)
                        if (CanUseSkill(onAttackSkill, null, targetCells[i]) == 0)
                            UseSkill(onAttackSkill, targetCells[i]);
                }
                else
                    if (onAttackSkill.useOnSelf)
                        UseSkill(onAttackSkill, skill.owner, thisIsReturnFire);
                    else
                    if (targets != null && targets.Length > 0)
                        foreach (var target in targets)
                            UseSkill(onAttackSkill, target, thisIsReturnFire);
                    else
                        if (onAttackSkill.type == IgSkill.Type.World && onAttackSkill.useOnCell && targetCells != null && targetCells.Length > 0)
                            UseSkill(onAttackSkill, targetCells);
            }

        // Events list the units actually affected: the dead are removed unless the skill
        // resurrects.
        SendSkillUseEvents(skill, targets, thisIsReturnFire);
    }
}
