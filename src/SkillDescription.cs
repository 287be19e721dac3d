/*
 * Builds localized skill names and descriptions. It picks a localization tag from the skill's id,
 * or, for primary skills, from the owner's statId. It then fetches the text from the
 * IgLocalization singleton and fills the text's placeholders from the skill. Live IgSkill objects
 * are formatted with IgSkillFormatter, and database records with IgSkillRawFormatter. The last
 * three methods format nothing themselves; they bundle a tag, FormatSkill mode, the formatter's
 * parameters and UI components into an IgLocalizationTagInfo.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class IgSkillDescription
{
    public static string GetSkillNameString(IgSkill skill)
    {
        return IgSingletonClassic<IgLocalization>.i.GetString(GetSkillNameTag(skill));
    }

    public static IgLocalizationTag GetSkillNameTag(IgSkill skill)
    {
        if (skill == null ||
            string.IsNullOrEmpty(skill.id) || skill.raw == null)
            return IgLocalizationTag.space;

        // The primary naming needs a Primary type, an owner and non-null parms.primary; if any is
        // missing, the name falls back to "NAME_" plus the skill id.
        return GetSkillNameTag(skill.raw, skill.owner != null ? skill.owner.statId : string.Empty, skill.type == IgSkill.Type.Primary && skill.owner != null && skill.owner.parms.primary != null);
    }

    public static IgLocalizationTag GetSkillNameTag(IgDatabase.Skill skill, string ownerID, bool isPrimary)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id))
        {
            return IgLocalizationTag.space;
        }

        if (isPrimary)
            return new IgLocalizationTag("NAME_DAMAGE_" + ownerID.ToUpper());

        return new IgLocalizationTag("NAME_" + skill.id.ToUpper());
    }

    public static string GetSkillDescString(IgSkill skill)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id))
        {
            return string.Empty;
        }

        string desc = IgSingletonClassic<IgLocalization>.i.GetString(GetSkillDescTag(skill));
        return ParseSkill(skill, desc);
    }

    static IgLocalizationTag GetSkillDescTag(IgSkill skill)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id))
        {
            return IgLocalizationTag.space;
        }

        // Unlike the name tag, any Primary skill takes the damage form here, even without an
        // owner, in which case the tag is just "DESC_DAMAGE_".
        return GetSkillDescTag(skill.id, skill.owner == null ? string.Empty : skill.owner.statId, skill.type == IgSkill.Type.Primary);
    }

    static IgLocalizationTag GetSkillDescTag(string skillId, string ownerId, bool isPrimary)
    {
        if (isPrimary)
            return new IgLocalizationTag("DESC_DAMAGE_" + ownerId.ToUpper());

        return new IgLocalizationTag("DESC_" + skillId.ToUpper());
    }

    public static string GetSkillEffectDescString(IgSkill skill)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id))
        {
            return string.Empty;
        }

        string desc = IgSingletonClassic<IgLocalization>.i.GetString(new IgLocalizationTag("DESC_EFFECT_" + skill.id.ToUpper()));
        return ParseSkill(skill, desc);
    }

    public static string ParseSkill(IgSkill skill, string desc)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id) || string.IsNullOrEmpty(desc))
            return string.Empty;

        int oldLen = desc.Length;
        // Each "{" becomes "{0:", so "{damage}" turns into "{0:damage}", and the formatter
        // receives "damage" as the format for argument 0, the skill. Every replacement adds two
        // characters, so an unchanged length means there were no placeholders and string.Format is
        // skipped.
        desc = desc.Replace("{", "{0:");
        if (desc.Length == oldLen)
            return desc;

        return string.Format(new IgSkillFormatter(), desc, skill);
    }

    public static string GetSkillRawDescString(string skillId)
    {
        if (string.IsNullOrEmpty(skillId))
        {
            return string.Empty;
        }

        // Raw descriptions always use the plain DESC_ tag. If the database has no matching skill,
        // the localized text is returned with its placeholders left unfilled.
        string desc = IgSingletonClassic<IgLocalization>.i.GetString(GetSkillDescTag(skillId, string.Empty, false));
        IgDatabase.Skill skill = IgSingletonClassic<IgDatabase>.i.FindSkill(skillId);
        if (skill == null || string.IsNullOrEmpty(skill.id))
        {
            return desc;
        }

        return ParseSkillRaw(skill, desc);
    }

    public static string ParseSkillRaw(IgDatabase.Skill skill, string desc)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id) || string.IsNullOrEmpty(desc))
            return string.Empty;

        int oldLen = desc.Length;
        desc = desc.Replace("{", "{0:");
        if (desc.Length == oldLen)
            return desc;

        return string.Format(new IgSkillRawFormatter(), desc, skill);
    }

    public static IgLocalizationTagInfo GetSkillRawLocalizationTag(IgDatabase.Skill skill, params Component[] components)
    {
        if (skill == null || string.IsNullOrEmpty(skill.id))
            return null;

        // The parameters are taken from the record now, so the placeholders can be filled later
        // when the tag info is resolved.
        return new IgLocalizationTagInfo(GetSkillDescTag(skill.id, string.Empty, false), IgLocalizationTagMode.FormatSkill, IgSkillRawFormatter.GetAllParameters(skill), components);
    }

    public static IgLocalizationTagInfo GetSkillLocalizationTag(IgSkill skill, params Component[] components)
    {
        if (skill == null)
            return null;
        return new IgLocalizationTagInfo(GetSkillDescTag(skill), IgLocalizationTagMode.FormatSkill, IgSkillFormatter.GetAllParameters(skill), components);
    }

    public static IgLocalizationTagInfo GetEffectLocalizationTag(IgSkill skill, params Component[] components)
    {
        if (skill == null)
            return null;
        // This uses the same DESC_EFFECT_ tag as GetSkillEffectDescString, paired with the live
        // skill's parameters.
        return new IgLocalizationTagInfo(new IgLocalizationTag("DESC_EFFECT_" + skill.id.ToUpper()), IgLocalizationTagMode.FormatSkill, IgSkillFormatter.GetAllParameters(skill), components);
    }
}
