/*
 * Decides whether a skill can be used and why not. CanUseSkillFrom tests a skill as if cast from a
 * given cell and returns a set of CantUseSkill reason flags, where 0 means usable. Callers can
 * therefore show every failure at once or accept some, as return fire does with NotEnoughAP. Cell
 * targets and unit targets go through separate range, sight and targeting checks. check_useless
 * skills also run PositiveSkillIsUseless, which looks for any change the skill would make to the
 * unit.
 */
using System;
using UnityEngine;

public partial class IgCombat
{
    /// <summary>
    /// A few checks return a single reason at once: tutorial block, gunlayer primary and phoenix.
    /// The rest are combined with bitwise or, so out of range plus out of sight gives 0x30.
    /// </summary>
    public IgCombat.CantUseSkill CanUseSkillFrom(IgSkill _skill, IgUnit _target, IgCoord fromCell, IgCoord _cell)
    {
        if (_skill == null)
            throw new ArgumentNullException("skill");

        if (IgTutorialHacks.IsSkillBlocked(_skill))
            return CantUseSkill.Blocked;

        // A unit acting as gunlayer cannot use its primary attack.
        if (_skill.owner != null && _skill.owner.IsGunlayer() && _skill.type == IgSkill.Type.Primary)
            return CantUseSkill.Other;

        // Phoenix is usable when any unit anywhere can be revived by it; no other check applies.
        if (_skill.isPhoenix)
        {
            foreach (IgUnit unit in IgUnit.units)
            {
                if (unit.canResurrectByPhoenix)
                    return 0;
            }
            return CantUseSkill.Useless;
        }

        CantUseSkill retVal = 0;
        if (_skill.owner != null && _skill.owner.dead && _skill.type != IgSkill.Type.Mortal)
            retVal |= CantUseSkill.OwnerIsDead;

        if (_skill.owner != null && _skill.owner.ap < _skill.actualUseCost && _skill.actualUseCost > 0)
            retVal |= CantUseSkill.NotEnoughAP;

        if (IsSkillInCooldown(_skill))
            retVal |= CantUseSkill.Cooldown;

        if (_skill.isNotUseOnSmoke && IsNodeVisibilityBlocked(_cell))
            retVal |= CantUseSkill.Useless;

        // Custom and suicide skills skip all target checks.
        if (_skill.zone == IgSkill.Zone.Custom || _skill.isSuicide)
        {
        }
        else if (_skill.zone == IgSkill.Zone.Custom_Single)
        {
            // Custom_Single needs a unit on exactly that cell, and that cell must lie in the
            // custom zone.
            if (_target == null || _target.coord != _cell)
                retVal |= CantUseSkill.WrongTarget;
            IgZone ct = _skill.GetCustomZone();
            if (ct == null || !ct.Check(_cell))
                retVal |= CantUseSkill.WrongTarget;
        }
        else
        {
            if (_target == null)
            {
                // Without a unit, only cell skills, or primary attacks on a cell holding a
                // targetable object, may aim at a cell.
                if (!_skill.useOnCell && !(_skill.type == IgSkill.Type.Primary && IgSingletonMonoBehaviour<IgCombat>.i.CanAttackObjectInCell(_cell)))
                {
                    retVal |= CantUseSkill.WrongTarget;
                }
                else if (!_cell.isValid)
                {
                    retVal |= CantUseSkill.WrongTarget;
                }
                else
                {
                    // A skill cannot target the cell it is cast from.
                    if (_cell == fromCell)
                        retVal |= CantUseSkill.WrongTarget;

                    if (!CheckSkillRange(_skill, fromCell, _cell))
                        retVal |= CantUseSkill.OutOfRange;

                    var nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
                    // With targetIgnoreSmoke, smoke does not block sight for this one check.
                    using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (int id) => _skill.targetIgnoreSmoke ? false : nld(id)))
                        if (!_skill.ignoreVisibility)
                            if (!CheckVisibility(fromCell, _cell))
                                retVal |= CantUseSkill.OutOfVisibility;

                    // Resurrect needs a cell with no unit and, with check_useless, a revivable
                    // corpse there.
                    if (_skill.isResurrect)
                    {
                        if (IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(_cell) != null)
                            retVal |= CantUseSkill.WrongTarget;
                        else if (_skill.raw.check_useless)
                        {
                            if (IgSingletonMonoBehaviour<IgGame>.i.FindResurrectUnitInCell(_cell) == null)
                                retVal |= CantUseSkill.Useless;
                        }
                    }
                }

                // With needDropPlace, an object already on the cell blocks placement; noPlace
                // objects are ignored.
                if (_skill.needDropPlace)
                {
                    if (FindDropObjectAt(_cell) != null)
                        retVal |= CantUseSkill.NoPlace;
                }
            }
            else
            {
                // A skill on its own owner is never out of range. Allies need range but not sight,
                // and every other unit needs both.
                bool isAllyTarget = _skill.owner != null && _target.team.RelationTo(_skill.owner.team) == IgTeam.Relation.Ally;

                if (!_skill.IsTargetUnit(_target))
                    retVal |= CantUseSkill.WrongTarget;

                // With check_useless, a self-use fails if it would kill the owner or change
                // nothing.
                if (_skill.owner != null && _skill.owner == _target)
                {
                    if (_skill.raw.check_useless)
                    {
                        if (SkillCanKillOwner(_skill) || PositiveSkillIsUseless(_skill, _target))
                        {
                            retVal |= CantUseSkill.Useless;
                        }
                    }
                }
                else
                if (isAllyTarget)
                {
                    if (_skill.raw.check_useless)
                    {
                        if (SkillCanKillOwner(_skill) || PositiveSkillIsUseless(_skill, _target))
                        {
                            retVal |= CantUseSkill.Useless;
                        }
                    }
                    if (!CheckSkillRange(_skill, fromCell, _target))
                        retVal |= CantUseSkill.OutOfRange;
                }
                else
                {
                    if (_skill.raw.check_useless && SkillCanKillOwner(_skill))
                    {
                        retVal |= CantUseSkill.Useless;
                    }
                    if (!CheckSkillRange(_skill, fromCell, _target))
                        retVal |= CantUseSkill.OutOfRange;

                    var nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
                    using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (int id) => _skill.targetIgnoreSmoke ? false : nld(id)))
                        if (!_skill.ignoreVisibility)
                            if (!CheckVisibility(fromCell, _target))
                                retVal |= CantUseSkill.OutOfVisibility;
                }

                // For unit targets, free placement is checked at the caster's cell.
                if (_skill.needDropPlace)
                {
                    if (FindDropObjectAt(fromCell) != null)
                        retVal |= CantUseSkill.NoPlace;
                }

                if (_target.dead)
                    retVal |= CantUseSkill.TargetIsDead;

                if (_target.isImmune(_skill))
                    retVal |= CantUseSkill.Immune;

                if (_target.isOtherSkillsDeny(_skill))
                    retVal |= CantUseSkill.Deny;

                // A gunlayer skill is useless on a target without armor.
                if (_skill.isGunlayer && _skill.raw.check_useless && _target.actualArmor == 0)
                    retVal |= CantUseSkill.Useless;
            }
        }
        return retVal;
    }

    /// <summary>
    /// True when the skill's damage to its own owner would bring health to 0 or below, for example
    /// health 3 and damage -3. Only skills with positive target damage are checked.
    /// </summary>
    bool SkillCanKillOwner(IgSkill skill)
    {
        if (skill.actualTargetDamage > 0 && skill.owner != null)
        {
            int damage, armor;
            CalcDamage(skill, skill.owner, false, out damage, out armor);
            return skill.owner.health + damage <= 0;
        }
        return false;
    }

    /// <summary>
    /// Returns false as soon as it finds one real change the skill would make: a health gain,
    /// healing a hurt unit, AP below the cap, an armor gain, an affordable cheaper move, a cooldown
    /// change, extra return fire, or damage or cost changes. Otherwise it returns true. onAttack
    /// skills count too and are checked against the owner.
    /// </summary>
    bool PositiveSkillIsUseless(IgSkill skill, IgUnit unit)
    {
        if (skill.health_change > 0)
        {
            return false;
        }
        if (skill.actualTargetDamage < 0 && unit.health < unit.maxHealth)
        {
            return false;
        }
        int apS = skill.ApChangeCurrent(unit);
        int apM = skill.ApChangeMax(unit);
        // Extra AP helps only while current AP is below max plus the skill's max change. For
        // example, max 6 with a +1 change still helps a unit at 6.
        if (apS > 0 && unit.maxAp + apM > unit.ap)
        {
            return false;
        }
        if (skill.pierce < 0 && !unit.isArmorFixed)
        {
            // One-off armor regen helps only below max armor. Other armor gains help below the cap
            // of 9.
            if (skill.isOnceOnly && skill.isArmorRegen)
            {
                if (unit.baseArmor < unit.maxArmor)
                {
                    return false;
                }
            }
            else
            {
                if (unit.actualArmor < 9)
                {
                    return false;
                }
            }
        }
        if (skill.moveChange < 0)
        {
            // A unit already under a move cost reduction gains nothing. Otherwise the reduction
            // helps when the unit has AP and at least the reduced move cost.
            if (unit.moveCostChange < 0)
            {
                return true;
            }
            if (unit.ap > 0 && unit.ap >= unit.moveCost + skill.moveChange)
            {
                return false;
            }
        }
        if (skill.raw.cooldown_change != IgExpression.zero)
        {
            if (skill.isOnceOnly)
            {
                if (CheckChangeCooldownsBySkill(skill, unit))
                    return false;
            }
            else
            {
                // Lasting cooldown skills help if they would change any of the unit's cooldowns.
                foreach (IgSkill sk in unit.parms.skills)
                {
                    if (sk == null)
                        continue;

                    if (!sk.hasCooldown)
                        continue;

                    int oldValue = sk.actualCooldown;
                    if(IgUnit.CalculateExpressionChangeByEffects(oldValue, "cooldown", skill.raw.cooldown_change) != oldValue)
                        return false;
                }
            }
        }
        if (skill.isAdditionalReturnFire)
        {
            return false;
        }
        if (skill.targetDamageChange != IgExpression.zero)
            return false;

        if (skill.splashDamageChange != IgExpression.zero)
            return false;

        if (skill.raw.use_cost_change != IgExpression.zero)
            return false;

        if (skill.onAttack != null && skill.owner != null)
        {
            foreach (IgSkill onAttackSkill in skill.onAttack)
            {
                if (!PositiveSkillIsUseless(onAttackSkill, skill.owner))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
