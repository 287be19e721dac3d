/*
 * Decides whether an attacked unit shoots back. After an attack, OnAttackFinished asks
 * FindReturnFireSkill for a usable skill of the defender. When one exists, a return-fire task goes
 * on the attacker's queue, or a demo-mode balloon replaces it; when none exists, a ReturnFire
 * event is fired instead. Only units outside the turn team reply.
 */
using UnityEngine;

public partial class IgCombat
{
    public readonly bool returnFireEnabled = true;

    /// <summary>
    /// attackee is the unit that may reply. Note that CheckReturnFire takes the replying unit
    /// first.
    /// </summary>
    public void OnAttackFinished(IgUnit attacker, IgUnit attackee)
    {
        if (attackee != null)
        {
            if (attackee.team != IgSingletonMonoBehaviour<IgCombat>.i.turnTeam)
            {
                if (CheckReturnFire(attackee, attacker))
                {
                    if (!IsDemoMode(attackee))
                    {
                        attacker.taskQueue.AddTask(new IgAiTaskReturnFire(attacker, attackee));
                    }
                    else
                    {
                        IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(attackee, new IgLocString(new IgLocalizationTag("Demo mode!\nNo return fire!")));
                    }
                }
                else
                {
                    var evt = new IgGameEvent.ReturnFire();
                    evt.unit = attackee;
                    evt.target = attacker;
                    IgGameEventDispatcher.Fire(evt);
                }
            }
        }
    }

    public bool CheckReturnFire(IgUnit attacker, IgUnit attackee)
    {
        return FindReturnFireSkill(attacker, attackee) != null;
    }

    /// <summary>
    /// A skill qualifies if it can return fire, is not blocked, and could be used on the original
    /// attacker now. Lacking AP is accepted while the owner still has an additional return fire. A
    /// panicking unit never replies.
    /// </summary>
    bool CheckReturnFireSkill(IgUnit attacker, IgUnit attackee, IgSkill skill)
    {
        if (skill == null)
            return false;

        if (!skill.canReturnFire)
            return false;

        if (skill.isBlocked)
            return false;

        // Only Custom_Single skills are checked against the attacker's cell; the others pass an
        // invalid cell.
        var targetCoord = skill.zone == IgSkill.Zone.Custom_Single ? attackee.coord
            : IgCoord.invalid;

        var cantUse = CanUseSkill(skill, attackee, targetCoord);
        if (cantUse == CantUseSkill.NotEnoughAP)
        {
            bool free;
            if (!skill.owner.CheckAdditionalReturnFire(out free))
                return false;
        }
        else if (cantUse != 0)
            return false;

        if (CheckSkillEffect(attacker, x => x.skill.isPanic == true))
            return false;

        return true;
    }

    /// <summary>
    /// Here attacker is the unit firing back and attackee is the unit it replies to. Without
    /// special_rf skills, only the primary attack is tried; otherwise the first qualifying
    /// special_rf skill in array order wins.
    /// </summary>
    public IgSkill FindReturnFireSkill(IgUnit attacker, IgUnit attackee)
    {
        if (!returnFireEnabled || IgTutorialHacks.blockReturnFire)
            return null;

        if (attacker.dead || attackee.dead)
            return null;

        // no_return_fire stops the reply only when special_rf is null.
        if (attacker.parms.raw.no_return_fire && attacker.parms.special_rf == null)
            return null;

        if (attacker == attackee)
            return null;

        if (IgUtils.IsArrayNone(attacker.parms.special_rf))
        {
            if (CheckReturnFireSkill(attacker, attackee, attacker.parms.primary))
                return attacker.parms.primary;
            return null;
        }

        for (int i = 0; i < attacker.parms.special_rf.Length; ++i)
        {
            var skill = attacker.parms.special_rf[i];
            if (CheckReturnFireSkill(attacker, attackee, skill))
                return skill;
        }

        return null;
    }
}
