using System.Collections.Generic;

/// <summary>
/// Предпросмотр удара рейдового босса: клетки удара показываются по форме зоны его навыка,
/// а эффекты атаки навыков с такой зоной загружаются заранее.
/// </summary>
public static class IgRaidBossSkillPreview
{
	public enum PreviewType
	{
		Line = (int)IgSkill.Zone.Line,
		Cross = (int)IgSkill.Zone.Cross,
		Square = (int)IgSkill.Zone.Square,
		Area = (int)IgSkill.Zone.Area,
	}

	/// <summary>
	/// Префиксы эффектов атаки навыков, зона которых показывается этим типом предпросмотра.
	/// </summary>
	public static List<string> GetPreviewSkillEffectPrefixList(PreviewType previewType)
	{
		List<string> prefixes = new List<string>();

		IgDatabase.Skill[] skills = IgSingletonClassic<IgDatabase>.i.Skills();
		if (skills == null)
			return prefixes;

		foreach (IgDatabase.Skill skill in skills)
		{
			if (skill.zone != (IgSkill.Zone)previewType || string.IsNullOrEmpty(skill.on_attack_effect))
				continue;
			if (!prefixes.Contains(skill.on_attack_effect))
				prefixes.Add(skill.on_attack_effect);
		}
		return prefixes;
	}
}
