using UnityEngine;
using Xunit;

// The elite soldiers' skills of slots A and B, used as their buttons use them, and the achievements that count them
public class EliteSkillTests : GameTest
{
	// The achievement's points once the manager has gone through the achievements after the uses
	static int Points(string id)
	{
		// The cast truncates, so the extra frame makes sure the full 1.5 s of game time has passed
		// (at 1/30 s per frame, 45 frames plus one).
		EngineHost.RunFrames((int)(1.5f / EngineHost.frameTime) + 1);
		return IgAchievementsManager.i.GetAchievementById(id).points;
	}

	// Lola charms the far bandit over to her team until her next turn, and stuns the one beside her for his turn
	[Fact]
	public void ScoutCharmsOneBanditAndStunsTheOneBesideHer()
	{
		// The scout is on the top row with the hooded bandit straight below her and the fat bandit
		// three rows further down in the first column.
		var level = new BattleLevel(new[] { ".P.", ".H.", "...", "F.." }, new[] { "CHA_Scout_2" });
		IgUnit scout = level.Unit("CHA_Scout_2");
		IgUnit hood = level.Unit("ENM_BanditHood");
		IgUnit fat = level.Unit("ENM_BanditFat");
		// This is kept before the charm, because fat.team is the scout's team until the charm runs
		// out.
		IgTeam enemies = fat.team;

		Assert.True(level.combat.TryUseSkill(scout.parms.secondaryA, fat));
		level.RunUntilIdle();
		Assert.Equal(scout.team, fat.team);
		// The stun is cast on the scout herself and reaches the hooded bandit beside her, not the
		// charmed one.
		Assert.True(level.combat.TryUseSkill(scout.parms.secondaryB, scout));
		level.RunUntilIdle();

		// The first end of turn gives the enemies their turn, where the stunned bandit has no AP.
		// The second returns the turn to the player and ends the charm.
		level.EndTurn();
		Assert.Equal(0, hood.ap);
		level.EndTurn();
		Assert.Equal(enemies, fat.team);
		// One use of each skill counts one point.
		Assert.Equal(1, Points("ACH_RESISTENCE_IS_USELESS"));
		Assert.Equal(1, Points("ACH_STOP"));
	}

	// Thor, his armour shot away and wounded, works up an armour point, then robs the fat bandit through his armour of
	// the health the bandit's return fire cannot take (it hits the new armour)
	[Fact]
	public void HeavyGunnerWorksUpArmourAndRobsHealth()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".F." }, new[] { "CHA_Machinegun_2" });
		IgUnit thor = level.Unit("CHA_Machinegun_2");
		IgUnit bandit = level.Unit("ENM_BanditFat");
		// The player's turn is ended so the bandit gets to fire the two shots at Thor.
		level.EndTurn();
		for (int shot = 0; shot < 2; ++shot)
		{
			Assert.True(level.combat.TryUseSkill(bandit.parms.primary, thor));
			level.RunUntilIdle();
		}
		level.EndTurn();
		// 14 is Thor's full health here: the two shots cost his armour and 2 health.
		Assert.Equal(14 - 2, thor.health);

		Assert.True(level.combat.TryUseSkill(thor.parms.secondaryB, thor));
		level.RunUntilIdle();
		// His armour goes from 0 to 1.
		Assert.Equal(1, thor.actualArmor);
		Assert.True(level.combat.TryUseSkill(thor.parms.secondaryA, bandit));
		level.RunUntilIdle();
		// The rob takes 2 of the bandit's 9 health and gives them to Thor, back to 14. The return
		// fire only takes the new armour point.
		Assert.Equal(9 - 2, bandit.health);
		Assert.Equal(14, thor.health);
		Assert.Equal(1, Points("ACH_GOOD_FIGHT_REFRESHES"));
		Assert.Equal(1, Points("ACH_IN_ARMOR_AND_WOUNDS"));
	}

	// Katya's aimed next shot kills the hooded bandit; the next turn her gunner mode hits the fat one through his armour
	// and holds her in place
	[Fact]
	public void SniperAimsHerNextShotAndFiresInGunnerMode()
	{
		// The hooded bandit is two rows below Katya and the fat one six rows below.
		var level = new BattleLevel(new[] { ".P.", "...", ".H.", "...", "...", "...", ".F." }, new[] { "CHA_Sniper_2" });
		IgUnit katya = level.Unit("CHA_Sniper_2");
		IgUnit hood = level.Unit("ENM_BanditHood");
		IgUnit fat = level.Unit("ENM_BanditFat");

		// The aim is cast on herself and applies to the primary shot that follows.
		Assert.True(level.combat.TryUseSkill(katya.parms.secondaryB, katya));
		level.RunUntilIdle();
		Assert.True(level.combat.TryUseSkill(katya.parms.primary, hood));
		level.RunUntilIdle();
		Assert.Equal(0, hood.health);
		Assert.Equal(4, katya.parms.primary.actualTargetDamage);

		// A whole round passes, both sides' turns, so she has her AP again.
		level.EndRound();
		Assert.True(level.combat.TryUseSkill(katya.parms.secondaryA, fat));
		level.RunUntilIdle();
		// Gunner mode takes 5 of the fat bandit's 9 health through his armour.
		Assert.Equal(9 - 5, fat.health);
		// Gunner mode holds her, so the walk leaves her where she stood.
		level.Walk(katya, new IgCoord(0, 0));
		Assert.Equal(new IgCoord(0, 1), katya.coord);
		Assert.Equal(1, Points("ACH_KATYA_SPECIAL_ATTACK_50"));
		Assert.Equal(1, Points("ACH_KATYA_SPECIAL_SKILL_50"));
	}
}
