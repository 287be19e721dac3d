using System.Collections.Generic;
using Xunit;

public class DeathTests : GameTest
{
	// The sniper kills a bandit; the body lies with its loot until the sniper walks over it, burying it and taking the loot
	[Fact]
	public void KilledEnemyIsBuriedByTheSoldierWalkingOverHim()
	{
		var level = new BattleLevel(new[] { ".P.", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		IgUnit bandit = level.Unit("ENM_BanditHood");
		var deaths = new List<IgGameEvent.Death>();
		var pickups = new List<IgGameEvent.PickupLoot>();
		// Registered before the shots, so the death is caught.
		IgGameEventDispatcher.AddHandler(e =>
		{
			if (e is IgGameEvent.Death d)
				deaths.Add(d);
			if (e is IgGameEvent.PickupLoot p)
				pickups.Add(p);
		});

		// Two rifle shots kill the bandit.
		for (int shot = 0; shot < 2; ++shot)
		{
			Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
			level.RunUntilIdle();
		}

		Assert.True(bandit.dead);
		Assert.Equal(bandit, deaths[0].victim);
		Assert.Equal(sniper, deaths[0].killer);
		// A dead unit leaves the playable units but keeps its loot until buried.
		Assert.DoesNotContain(bandit, IgUnit.FindPlayableUnits());
		Assert.NotNull(bandit.loot);
		Assert.False(bandit.isBuried);

		level.EndRound();
		// The body's cell can be walked onto: the sniper ends on it.
		level.Walk(sniper, bandit.coord);

		Assert.Equal(bandit.coord, sniper.coord);
		Assert.True(bandit.isBuried);
		Assert.Null(bandit.loot);
		Assert.Equal(sniper, pickups[0].gravedigger);
	}

	// A soldier of the player falls wounded: he can be saved for the mission's countdown of turns, then he is dead and
	// buried, the burial told by its game event (which a mission hears in OnGameEvent(Bury))
	[Fact]
	public void FallenSoldierDiesWhenHisCountdownRunsOut()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		ShootDown(level, sniper, level.Unit("ENM_BanditHood"));
		var buried = new List<IgUnit>();
		IgGameEventDispatcher.AddHandler(e =>
		{
			if (e is IgGameEvent.Bury b)
				buried.Add(b.unit);
		});

		Assert.True(sniper.dead);
		// Two rounds to save him: 2 now, 1 after the first round, completely dead after the
		// second.
		Assert.Equal(2, sniper.deathCountdown);
		Assert.Equal(sniper, level.game.FindResurrectUnitInCell(sniper.coord));
		Assert.False(sniper.isBuried);

		level.EndRound();
		Assert.Equal(1, sniper.deathCountdown);
		Assert.True(sniper.canResurrect);
		Assert.Empty(buried);

		level.EndRound();
		// The burial is checked only after the queued actions have run.
		level.RunUntilIdle();
		Assert.True(sniper.completelyDead);
		Assert.Null(level.game.FindResurrectUnitInCell(sniper.coord));
		Assert.True(sniper.isBuried);
		// Buried once, with exactly one Bury event.
		Assert.Equal(new[] { sniper }, buried);
	}

	// His comrade next to him brings the fallen sniper back, spending all his action points; where nobody lies it is useless
	[Fact]
	public void FallenSoldierIsResurrectedByHisComrade()
	{
		var level = new BattleLevel(new[] { "PP.", "...", ".H." }, new[] { "CHA_Assault_1", "CHA_Sniper_1" });
		IgUnit assault = level.Unit("CHA_Assault_1");
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		// The row is the first index: (0, 0) is the left cell of the first row, and (0, 2) its
		// empty right cell.
		Assert.Equal(new IgCoord(0, 0), sniper.coord);
		ShootDown(level, sniper, level.Unit("ENM_BanditHood"));
		level.EndRound();

		// the player selects the assault and taps the cell where the sniper lies
		level.game.SelectAlly(assault, false);
		level.combat.SelectActiveCell(level.Cell(new IgCoord(0, 2)));
		// Where nobody lies, the skill is refused as Useless.
		Assert.Equal(IgCombat.CantUseSkill.Useless, level.combat.CanUseSkill(assault.parms.resurrect, null, new IgCoord(0, 2)));
		level.combat.SelectActiveCell(level.Cell(sniper.coord));
		Assert.True(level.combat.TryUseSkill(assault.parms.resurrect, sniper.coord));
		level.RunUntilIdle();

		Assert.True(sniper.alive);
		// Brought back with at least 3 health.
		Assert.InRange(sniper.health, 3, sniper.maxHealth);
		// -1: no countdown runs.
		Assert.Equal(-1, sniper.deathCountdown);
		Assert.Equal(0, assault.ap);
		// Back in his own cell.
		Assert.Equal(sniper, level.game.FindUnitInCell(new IgCoord(0, 0)));
	}

	// The sniper's shot is returned, then in the bandits' turn the bandit shoots him down
	static void ShootDown(BattleLevel level, IgUnit sniper, IgUnit bandit)
	{
		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, bandit));
		level.RunUntilIdle();
		level.EndTurn();
		// Three bandit shots bring the sniper down; the bandit lives through one rifle shot, while
		// two kill him.
		for (int shot = 0; shot < 3; ++shot)
		{
			Assert.True(level.combat.TryUseSkill(bandit.parms.primary, sniper));
			level.RunUntilIdle();
		}
	}
}
