using System.Collections.Generic;
using Xunit;

public class SkillTests : GameTest
{
	// The player's sniper fires at a bandit as the unit's attack button does: the rifle's damage, its action
	// points, and the bandit's pistol returning fire
	[Fact]
	public void AttackHitsTheEnemyWhoReturnsFire()
	{
		var level = new BattleLevel(new[] { ".P.", "...", "...", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");
		var returnFire = new List<IgGameEvent.ReturnFire>();
		IgGameEventDispatcher.AddHandler(e => { if (e is IgGameEvent.ReturnFire r) returnFire.Add(r); });

		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
		level.RunUntilIdle();

		Assert.Equal(6 - 4, bandit.health);
		Assert.Equal(24 - 9, sniper.ap);
		Assert.Equal(7 - 2, sniper.health);
		Assert.Equal(18 - 6, bandit.ap);
		Assert.Equal(bandit, returnFire[0].unit);
		Assert.Equal(sniper, returnFire[0].target);
	}

	// A wall between them hides the bandit from the rifle, the knife does not reach him; what is refused costs nothing
	[Fact]
	public void SkillIsRefusedOutOfSightOrOutOfRange()
	{
		var level = new BattleLevel(new[] { ".P.", ".#.", "...", ".H." }, new[] { "CHA_Assault_1" });
		IgUnit assault = level.Unit("CHA_Assault_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");

		Assert.Equal(IgCombat.CantUseSkill.OutOfVisibility, level.combat.CanUseSkill(assault.parms.primary, bandit, IgCoord.invalid));
		Assert.True((level.combat.CanUseSkill(assault.parms.secondaryA, bandit, IgCoord.invalid) & IgCombat.CantUseSkill.OutOfRange) != 0);
		Assert.False(level.combat.TryUseSkill(assault.parms.primary, bandit));
		Assert.False(level.combat.TryUseSkill(assault.parms.secondaryA, bandit));
		level.RunUntilIdle();

		Assert.Equal(24, assault.ap);
		Assert.Equal(6, bandit.health);

		// one step aside the line is clear
		level.Walk(assault, new IgCoord(0, 2));
		Assert.Equal(IgCombat.CantUseSkill.Ok, level.combat.CanUseSkill(assault.parms.primary, bandit, IgCoord.invalid));
	}

	// The fat bandit's armor stops the first shot, which pierces it; the second hurts; the third finds too few action points
	[Fact]
	public void ArmorStopsTheDamageUntilPiercedAndActionPointsLimitTheShots()
	{
		var level = new BattleLevel(new[] { ".P.", "...", "...", ".F." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditFat");

		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
		level.RunUntilIdle();
		Assert.Equal(9, bandit.health);
		Assert.Equal(0, bandit.actualArmor);

		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
		level.RunUntilIdle();
		Assert.Equal(9 - 4, bandit.health);
		Assert.Equal(24 - 9 - 9, sniper.ap);

		Assert.Equal(IgCombat.CantUseSkill.NotEnoughAP, level.combat.CanUseSkill(sniper.parms.primary, bandit, IgCoord.invalid));
		Assert.False(level.combat.TryUseSkill(sniper.parms.primary, bandit));
		level.RunUntilIdle();
		Assert.Equal(9 - 4, bandit.health);
	}

	// A step costs the assault five points: he walks three cells and still has the six for a shot
	[Fact]
	public void SoldierWalksThreeCellsAndStillShoots()
	{
		var level = new BattleLevel(new[] { "P.....", "......", "......", ".....H" }, new[] { "CHA_Assault_1" });
		IgUnit assault = level.Unit("CHA_Assault_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");

		level.Walk(assault, new IgCoord(0, 3));
		Assert.Equal(new IgCoord(0, 3), assault.coord);
		Assert.True(level.combat.TryUseSkill(assault.parms.primary, bandit));
		level.RunUntilIdle();
		Assert.Equal(6 - 3, bandit.health);
		Assert.Equal(24 - 3 * 5 - 6, assault.ap);
	}

	// The bandit's pistol pierces the assault's armor with its first shot and hurts him with the second
	[Fact]
	public void BanditPiercesTheArmorOfASoldierThenHurtsHim()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".H." }, new[] { "CHA_Assault_1" });
		IgUnit assault = level.Unit("CHA_Assault_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");

		level.EndTurn();
		Assert.True(level.combat.TryUseSkill(bandit.parms.primary, assault));
		level.RunUntilIdle();
		Assert.Equal(10, assault.health);
		Assert.Equal(0, assault.actualArmor);
		Assert.True(level.combat.TryUseSkill(bandit.parms.primary, assault));
		level.RunUntilIdle();
		Assert.Equal(10 - 2, assault.health);
	}

	// The blinding waits two turns after it is used
	[Fact]
	public void UsedSkillWaitsForItsCooldown()
	{
		var level = new BattleLevel(new[] { ".P.", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");
		IgSkill blind = sniper.parms.secondaryA;

		Assert.True(level.combat.TryUseSkill(blind, bandit));
		level.RunUntilIdle();
		Assert.Equal(2, level.combat.CooldownTurnsLeft(blind));
		Assert.Equal(IgCombat.CantUseSkill.Cooldown, level.combat.CanUseSkill(blind, bandit, IgCoord.invalid));

		level.EndRound();
		Assert.Equal(1, level.combat.CooldownTurnsLeft(blind));
		Assert.False(level.combat.TryUseSkill(blind, bandit));

		level.EndRound();
		Assert.Equal(0, level.combat.CooldownTurnsLeft(blind));
		Assert.True(level.combat.TryUseSkill(blind, bandit));
	}

	// No return fire from a rifle that is not made to shoot back, nor from beyond the pistol's range
	[Fact]
	public void ReturnFireOnlyFromATargetThatCanShootBack()
	{
		var level = new BattleLevel(new[] { ".P.", "...", "...", "...", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");

		level.EndTurn();
		Assert.True(level.combat.TryUseSkill(bandit.parms.primary, sniper));
		level.RunUntilIdle();
		Assert.Equal(7 - 2, sniper.health);
		Assert.Equal(6, bandit.health);
		Assert.Equal(24, sniper.ap);

		// the sniper steps out of the pistol's range and fires
		level.EndRound();
		level.Walk(sniper, new IgCoord(0, 0));
		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
		level.RunUntilIdle();
		Assert.Equal(6 - 4, bandit.health);
		Assert.Equal(7 - 2, sniper.health);
		Assert.Equal(18 - 6, bandit.ap);
	}

	// A grenade thrown at the armored assault hurts the soldier and the bandit next to him, not him
	[Fact]
	public void GrenadeSplashesTheCellsAroundItsTarget()
	{
		var level = new BattleLevel(new[] { "PP.", ".H.", "...", ".F." }, new[] { "CHA_Assault_1", "CHA_Sniper_1" });
		IgUnit assault = level.Unit("CHA_Assault_1");
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit hood = level.Unit("ENM_BanditHood");
		IgUnit fat = level.Unit("ENM_BanditFat");
		Assert.Equal(new IgCoord(0, 1), assault.coord);

		level.EndTurn();
		Assert.True(level.combat.TryUseSkill(fat.parms.secondaryA, assault));
		level.RunUntilIdle();

		Assert.Equal(10, assault.health);
		Assert.Equal(7 - 2, sniper.health);
		Assert.Equal(6 - 2, hood.health);
		Assert.Equal(9, fat.health);
		Assert.Equal(18 - 9, fat.ap);
	}

	// In a casual mission every enemy carries an effect for the whole mission: its shots do one point less
	[Fact]
	public void CasualMissionWeakensTheEnemiesShots()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".H." }, new[] { "CHA_Sniper_1" }, IgMissionDifficulty.CASUAL);
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");
		Assert.NotNull(level.combat.FindSkillEffect("p_casual", bandit));

		level.EndRound();
		level.EndTurn();
		Assert.True(level.combat.TryUseSkill(bandit.parms.primary, sniper));
		level.RunUntilIdle();
		Assert.Equal(7 - 1, sniper.health);
	}
}
