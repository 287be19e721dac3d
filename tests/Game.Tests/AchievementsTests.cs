using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AchievementsTests : GameTest
{
	static void StartProfile()
	{
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	// A new run of the game: the profile, its statistics and achievements are read again from the store
	static void RestartProfile()
	{
		typeof(IgSingletonClassic<IgPlayerProfile>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	static void RunSeconds(float seconds)
	{
		EngineHost.RunFrames((int)(seconds / EngineHost.frameTime) + 1);
	}

	static void Defeat()
	{
		IgGameEventDispatcher.Fire(new IgGameEvent.MissionEnd { victory = false, difficulty = IgMissionDifficulty.NORMAL });
	}

	static void Walk(int steps)
	{
		IgGameEventDispatcher.Fire(new IgGameEvent.Move { team = new IgTeam(true), steps = steps });
	}

	static IgAchievementInfo Achievement(string id)
	{
		return IgAchievementsManager.i.GetAchievementById(id);
	}

	[Fact]
	public void FiveDefeatsInARowEarnTheAchievementAndItIsKept()
	{
		StartProfile();
		var earned = new List<string>();
		IgAchievementsManager.i.onAchievement += a => earned.Add(a.id);

		for(int i = 0; i < 4; i++)
			Defeat();
		RunSeconds(1.5f);
		Assert.False(Achievement("ACH_ROT").complete);
		Assert.Equal(80, Achievement("ACH_ROT").perc);

		Defeat();
		RunSeconds(1.5f);
		Assert.True(Achievement("ACH_ROT").complete);
		// (the credits' event achievement keeps its static flag between tests: only ACH_ROT is looked at)
		Assert.Single(earned, "ACH_ROT");
		var unshown = new List<string>();
		IgAchievementsManager.i.ForeachUnshown(a => unshown.Add(a.id));
		Assert.Contains("ACH_ROT", unshown);

		IgPlayerProfile.i.SaveAll();
		RestartProfile();
		Assert.True(Achievement("ACH_ROT").complete);
		Assert.Equal(5, Achievement("ACH_ROT").points);
	}

	[Fact]
	public void ProgressShowsFromOnePercentMergesOnLoadAndIsRewardedAndSharedOnce()
	{
		StartProfile();
		IgAchievementsManager achievements = IgAchievementsManager.i;

		// a single step of 500 already shows as 1%
		Walk(1);
		RunSeconds(1.5f);
		Assert.Equal(1, Achievement("ACH_GRAND_TOUR").perc);

		// loading stored progress over the current one (as a restore from the cloud does) keeps the better of both
		Walk(99);
		RunSeconds(1.5f);
		IgPlayerProfile.i.SaveAll();
		Walk(100);
		RunSeconds(1.5f);
		Assert.Equal(200, Achievement("ACH_GRAND_TOUR").points);
		Assert.True(achievements.Load(true));
		Assert.Equal(200, Achievement("ACH_GRAND_TOUR").points);
		Assert.True(achievements.Load(false));
		Assert.Equal(100, Achievement("ACH_GRAND_TOUR").points);

		// 240 enemy turns: the score of the achievement counts once, and it is shared once a network
		int score = achievements.totalScore;
		for(int i = 0; i < 240; i++)
			IgGameEventDispatcher.Fire(new IgGameEvent.StartTurn { team = new IgTeam(false) });
		RunSeconds(1.5f);
		Assert.True(Achievement("ACH_FAN").complete);
		Assert.Equal(score + 5, achievements.totalScore);
		Assert.True(achievements.GetShared(SocialType.FACEBOOK, "ACH_GRAND_TOUR"));
		Assert.False(achievements.GetShared(SocialType.FACEBOOK, "ACH_FAN"));
		achievements.SetShared(SocialType.FACEBOOK, "ACH_FAN");
		achievements.Save();
		RestartProfile();
		Assert.True(IgAchievementsManager.i.GetShared(SocialType.FACEBOOK, "ACH_FAN"));
		Assert.False(IgAchievementsManager.i.GetShared(SocialType.TWITTER, "ACH_FAN"));
	}
}
