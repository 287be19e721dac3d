using System.Collections.Generic;
using Xunit;

public class DropObjectTests : GameTest
{
	// The grenadier lays a mine; in the bandits' turn the armored bandit walking to him steps on it and it blows up
	// under him, through his armor
	[Fact]
	public void MineExplodesUnderAnEnemyWalkingOntoIt()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".F." }, new[] { "CHA_Grenade_1" });
		IgUnit grenadier = level.Unit("CHA_Grenade_1");
		IgUnit bandit = level.Unit("ENM_BanditFat");

		// secondaryB lays the mine on the cell between grenadier and bandit, for 6 of his 24
		// action points.
		Assert.True(level.combat.TryUseSkill(grenadier.parms.secondaryB, new IgCoord(1, 1)));
		level.RunUntilIdle();
		Assert.Equal(new IgCoord(1, 1), level.combat.FindDropObjectAt(new IgCoord(1, 1)).coords[0]);
		Assert.Equal(24 - 6, grenadier.ap);

		level.EndTurn();
		// Bound for (0, 0), the bandit stops on the mine's cell.
		level.Walk(bandit, new IgCoord(0, 0));

		Assert.Equal(new IgCoord(1, 1), bandit.coord);
		// 9 health less the mine's 4.
		Assert.Equal(9 - 4, bandit.health);
		// The mine is spent.
		Assert.Empty(level.combat.GetDropObjects());
	}

	// The mine waits for the enemies: its own team walks over it, and it keeps its place
	[Fact]
	public void MineSparesItsOwnTeam()
	{
		// The bandit stands five rows off.
		var level = new BattleLevel(new[] { ".P.", "...", "...", "...", "...", ".H." }, new[] { "CHA_Grenade_1" });
		IgUnit grenadier = level.Unit("CHA_Grenade_1");

		Assert.True(level.combat.TryUseSkill(grenadier.parms.secondaryB, new IgCoord(1, 1)));
		level.RunUntilIdle();
		// The grenadier walks onto his own mine in the same turn.
		level.Walk(grenadier, new IgCoord(1, 1));

		Assert.Equal(new IgCoord(1, 1), grenadier.coord);
		// Full health: nothing blew up.
		Assert.Equal(9, grenadier.health);
		Assert.Single(level.combat.GetDropObjects());
	}

	// Smoke thrown between the sniper and the bandit hides him until it clears, two rounds later
	[Fact]
	public void SmokeBlocksSightUntilItClears()
	{
		var level = new BattleLevel(new[] { "P.P", "...", "...", ".H." }, new[] { "CHA_Scout_1", "CHA_Sniper_1" });
		IgUnit scout = level.Unit("CHA_Scout_1");
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");

		// Smoke on (2, 1), one cell short of the bandit, between him and the sniper.
		Assert.True(level.combat.TryUseSkill(scout.parms.secondaryB, new IgCoord(2, 1)));
		level.RunUntilIdle();
		Assert.Equal(IgCombat.CantUseSkill.OutOfVisibility, level.combat.CanUseSkill(sniper.parms.primary, bandit, IgCoord.invalid));
		Assert.False(level.combat.TryUseSkill(sniper.parms.primary, bandit));

		// One round on, the bandit is still hidden.
		level.EndRound();
		Assert.Equal(IgCombat.CantUseSkill.OutOfVisibility, level.combat.CanUseSkill(sniper.parms.primary, bandit, IgCoord.invalid));

		level.EndRound();
		// After the second round the smoke is gone and the shot goes.
		Assert.Empty(level.combat.GetDropObjects());
		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
	}

	// In a casual mission a killed bandit always leaves his health bonus, found by the soldier who buries him
	[Fact]
	public void BonusOfAKilledEnemyHealsTheSoldierWhoBuriesHim()
	{
		var level = new BattleLevel(new[] { ".P.", ".H.", ".H." }, new[] { "CHA_Sniper_1" }, IgMissionDifficulty.CASUAL);
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit killed = level.game.FindUnitInCell(new IgCoord(1, 1));
		IgUnit other = level.game.FindUnitInCell(new IgCoord(2, 1));
		KillWithRifle(level, sniper, killed);
		Assert.IsType<IgLootBonus>(killed.loot);

		// the other bandit shoots three times (one point each in a casual mission)
		level.EndTurn();
		for (int shot = 0; shot < 3; ++shot)
		{
			Assert.True(level.combat.TryUseSkill(other.parms.primary, sniper));
			level.RunUntilIdle();
		}
		// 7 health, one lost while killing, three to the other bandit's shots.
		Assert.Equal(7 - 1 - 3, sniper.health);

		level.EndRound();
		level.Walk(sniper, new IgCoord(1, 1));
		Assert.True(killed.isBuried);
		// Burying heals 3.
		Assert.Equal(7 - 1 - 3 + 3, sniper.health);
		Assert.Empty(level.combat.GetDropObjects());
	}

	// A bandit who buries his fellow finds the bonus too and destroys it
	[Fact]
	public void BonusIsDestroyedByAnEnemySteppingOnIt()
	{
		var level = new BattleLevel(new[] { ".P.", ".H.", ".H." }, new[] { "CHA_Sniper_1" }, IgMissionDifficulty.CASUAL);
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit killed = level.game.FindUnitInCell(new IgCoord(1, 1));
		IgUnit other = level.game.FindUnitInCell(new IgCoord(2, 1));
		KillWithRifle(level, sniper, killed);
		var used = new List<string>();
		// The bonus's own skill, b_health_use, is watched to show it never fires.
		IgGameEventDispatcher.AddHandler(e => { if (e is IgGameEvent.SkillUse u) used.Add(u.skill.id); });

		level.EndTurn();
		level.Walk(other, new IgCoord(1, 1));
		Assert.Equal(new IgCoord(1, 1), other.coord);
		Assert.True(killed.isBuried);
		Assert.Null(killed.loot);
		Assert.Empty(level.combat.GetDropObjects());
		// The bandit destroys the bonus without being healed by it.
		Assert.DoesNotContain("b_health_use", used);
	}

	static void KillWithRifle(BattleLevel level, IgUnit sniper, IgUnit bandit)
	{
		for (int shot = 0; shot < 2; ++shot)
		{
			Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
			level.RunUntilIdle();
		}
		Assert.True(bandit.dead);
	}
}
