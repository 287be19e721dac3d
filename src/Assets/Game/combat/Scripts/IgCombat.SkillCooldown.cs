/*
 * Tracks skills on cooldown by the turn each was last used. A cooldown holds while turn is below
 * lastUseTurn plus actualCooldown. UpdateSkillCooldowns drops expired entries, and
 * cooldown-changing skills shift lastUseTurn to shorten or lengthen the wait for the target's own
 * skills.
 */
using UnityEngine;

public partial class IgCombat
{
    [SaveGameSerialize]
    public struct SkillCooldown
    {
        public IgSkill skill;
        public int lastUseTurn;

        [DoNotSerialize]
        public int validUntilTurn { get { return lastUseTurn + skill.actualCooldown; } }
    }

    [Serialize]
    SkillCooldown[] skillCooldowns;

    bool IsDemoMode(IgUnit unit)
    {
        return demoMode && IsTurnTeam(unit) && unit.team.isPlayerControlled && !unit.isTemporaryAI;
    }

    /// <summary>
    /// Demo mode skips cooldowns for the acting player. Otherwise an existing entry is reused, so
    /// each skill appears once, and its use turn is reset to the current turn.
    /// </summary>
    private void AddSkillCooldown(IgSkill skill)
    {
        if (IsDemoMode(skill.owner))
        {
            IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(skill.owner, new IgLocString(new IgLocalizationTag("Demo mode!\nWithout cooldown!")));
            return;
        }
        int idx = System.Array.FindIndex(skillCooldowns, e => e.skill == skill);
        if (idx == -1)
        {
            SkillCooldown newCooldown = new SkillCooldown();
            newCooldown.skill = skill;
            idx = IgUtils.ArrayAppend(ref skillCooldowns, newCooldown);
        }
        skillCooldowns[idx].lastUseTurn = turn;
    }

    /// <summary>
    /// i advances only when nothing was removed, because a removal shifts the next entry into slot
    /// i.
    /// </summary>
    private void UpdateSkillCooldowns()
    {
        for (int i = 0; i < skillCooldowns.Length; )
        {
            if (turn >= skillCooldowns[i].validUntilTurn)
                IgUtils.ArrayRemoveAt(ref skillCooldowns, i);
            else
                ++i;
        }
    }

    public void RemoveSkillCooldown(IgSkill skill)
    {
        IgUtils.ArrayRemoveIf(ref skillCooldowns, x => x.skill == skill);
    }

    /// <summary>
    /// Only cooldowns of skills owned by the target change. The cooldown_change expression is
    /// evaluated with the variable "cooldown" bound to the turns left (any other variable reads 0)
    /// and rounded. For example, with 3 turns left, an expression equal to minus that variable
    /// gives -3, which ends the cooldown.
    /// </summary>
    int CalculateChangeCooldownBySkill(SkillCooldown cooldown, IgSkill skill, IgUnit target)
    {
        if (cooldown.skill.owner != target)
            return 0;

        var cooldownValue = cooldown.validUntilTurn - turn;

        if (cooldownValue <= 0)
            return 0;

        var delta = Mathf.RoundToInt(
            skill.raw.cooldown_change.Evaluate(va => va.ToLower() == "cooldown" ? cooldownValue : 0)
            );

        return delta;
    }

    private bool CheckChangeCooldownsBySkill(IgSkill skill, IgUnit target)
    {
        if (skillCooldowns == null)
            return false;

        for (int i = 0; i < skillCooldowns.Length; ++i)
            if (CalculateChangeCooldownBySkill(skillCooldowns[i], skill, target) != 0)
                return true;

        return false;
    }

    /// <summary>
    /// Adding the change to lastUseTurn moves validUntilTurn by the same amount. Entries this
    /// pushes into the past are removed by the final UpdateSkillCooldowns.
    /// </summary>
    private void ChangeCooldownsBySkill(IgSkill skill, IgUnit target)
    {
        if (skillCooldowns == null)
            return;

        for (int i = 0; i < skillCooldowns.Length; ++i)
        {
            var changeValue = CalculateChangeCooldownBySkill(skillCooldowns[i], skill, target);
            if (changeValue == 0)
                continue;

            target.Modified();

            skillCooldowns[i].lastUseTurn += changeValue;

            if (skill == null || !skill.IsAmmunitionEffect())
                SendChangeUnitPointsEvent(target, changeValue, IgUnit.ChangePoints.Cooldown);
        }

        UpdateSkillCooldowns();
    }
}
