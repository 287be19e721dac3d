using System;
using System.Collections;
using Xunit;

public class ExpressionTests : GameTest
{
	// A row of the game data as IgDatabase reads it: MiniJSON's table, its fields filled by IgDatabaseHelper
	static IgDatabase.Skill Skill(string json)
	{
		IgDatabase.Skill skill = new IgDatabase.Skill();
		// Single quotes become double ones, so the JSON in these tests cannot hold an apostrophe.
		IgDatabaseHelper.ReadObjectFields(skill, (Hashtable)MiniJSON.jsonDecode(json.Replace('\'', '"')));
		return skill;
	}

	[Fact]
	public void UpgradeFormulasEvaluateOnTheUnitsStats()
	{
		IgDatabase.UpgradeHS[] upgrades = IgDatabaseHelper.LoadObjectsArray<IgDatabase.UpgradeHS>(MiniJSON.jsonDecode(
			"[{'level':1,'health':'health * 1.5','ap':'AP + armor * 2','armor':'-(armor - 4) / 2'},{'level':2,'health':'(health + 2) * 0.25 + 1'}]".Replace('\'', '"')));
		// Worked below: 10 * 1.5 = 15; 6 + 2 * 2 = 10; -(2 - 4) / 2 = 1; (10 + 2) * 0.25 + 1 = 4.
		IgDatabase.Stat stat = new IgDatabase.Stat { health = 10, ap = 6, armor = 2 };

		Assert.Equal(15, IgUnitUpgradeHelper.EvaluateStatsExpression(stat, upgrades[0].health, "Health"));
		// "AP" resolves to the ap stat, so names are matched ignoring case.
		Assert.Equal(10, IgUnitUpgradeHelper.EvaluateStatsExpression(stat, upgrades[0].ap, "Ap"));
		Assert.Equal(1, IgUnitUpgradeHelper.EvaluateStatsExpression(stat, upgrades[0].armor, "Armor"));
		Assert.Equal(4, IgUnitUpgradeHelper.EvaluateStatsExpression(stat, upgrades[1].health, "Health"));
		// A dangling operator and an unclosed bracket both throw FormatException.
		Assert.Throws<FormatException>(() => IgExpression.Parse("health *"));
		Assert.Throws<FormatException>(() => IgExpression.Parse("(health + 2"));
	}

	[Fact]
	public void ChildSkillFormulasTakeTheValuesOfTheirParent()
	{
		// Shrapnel's formulas name the values of the skill that holds it: 12 / 2 + 1 = 7, and
		// use_cost is taken over as 4.
		IgDatabase.Skill shrapnelData = Skill("{'id':'shrapnel','target_damage':'target_damage / 2 + 1','use_cost':'use_cost','duration':'infinite'}");
		// target_damage is given as a string and use_cost as a number; both forms are read.
		IgDatabase.Skill grenadeData = Skill("{'id':'grenade','target_damage':'12','use_cost':4}");
		grenadeData.on_attack = new IgDatabase.SkillReference[] { new IgDatabase.SkillReference { skill = shrapnelData, probability = 100 } };
		IgSkill grenade = IgSkill.CreateSkill(grenadeData, IgSkill.Type.Primary);
		IgSkill shrapnel = grenade.onAttack[0];

		Assert.Equal(7, IgSkill.EvaluateSkillExpression(shrapnel, shrapnelData.target_damage, "target_damage"));
		Assert.Equal(4, IgSkill.EvaluateSkillExpression(shrapnel, shrapnelData.use_cost, "use_cost"));
		// "infinite" evaluates to -1.
		Assert.Equal(-1, IgSkill.EvaluateSkillExpression(shrapnel, shrapnelData.duration, "duration"));
		// a skill without a parent can not take its own value
		Assert.Throws<ArgumentException>(() => IgSkill.EvaluateSkillExpression(grenade, shrapnelData.use_cost, "use_cost"));
	}

	[Fact]
	public void ZeroFormulasAreTheOneZeroThatChangesNothing()
	{
		// '0', '', 0 and '2 - 2' all become the one shared zero, and so does the
		// splash_damage_change that is missing from the row.
		IgDatabase.Skill skill = Skill("{'id':'rest','ap_change_max':'0','ap_change_current':'','target_damage_change':0,'cooldown_change':'2 - 2','use_cost_change':'-1'}");

		Assert.Same(IgExpression.zero, skill.ap_change_max);
		Assert.Same(IgExpression.zero, skill.ap_change_current);
		Assert.Same(IgExpression.zero, skill.target_damage_change);
		Assert.Same(IgExpression.zero, skill.cooldown_change);
		Assert.Same(IgExpression.zero, skill.splash_damage_change);
		Assert.True(skill.ap_change_max.IsBaseExpression());
		Assert.False(skill.use_cost_change.IsBaseExpression());
		// an upgrade without the cell adds nothing
		Assert.Same(IgExpression.zero, skill.ap_change_max.Add(new IgDatabase.SecondaryUpgrade.Content().ap_change_max));
		// Adding to zero returns the other expression itself.
		Assert.Same(skill.use_cost_change, IgExpression.zero.Add(skill.use_cost_change));
	}

	[Fact]
	public void EffectsChangeAValueOneAfterAnother()
	{
		IgExpression[] effects = { IgExpression.Parse("-2"), IgExpression.Parse("-use_cost / 2") };

		// The effects apply in order, each seeing the last result: 10 - 2 = 8, then 8 - 8 / 2 = 4.
		// With both effects taken from 10 the answer would be 3.
		Assert.Equal(4, IgUnit.CalculateExpressionChangeByEffects(10, "use_cost", effects));
		// With no effects the value is returned unchanged.
		Assert.Equal(10, IgUnit.CalculateExpressionChangeByEffects(10, "use_cost", new IgExpression[0]));
	}
}
