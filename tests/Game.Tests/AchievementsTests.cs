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

	// A prefab of the centre's lists: its named parts
	static GameObject Prefab(GameObject holder, string name, params string[] parts)
	{
		GameObject prefab = Views.Child(holder, name);
		prefab.AddComponent<UIListItemContainer>();
		foreach (string part in parts)
		{
			if (part == "btn")
				Views.Button(prefab, part);
			else if (part.EndsWith("name") || part == "status")
				Views.Label(prefab, part);
			else if (part == "progress" || part == "score" || part == "ctime")
				Views.Child<SpriteText>(prefab, part);
			else
				Views.Child<IgAutoSetupIcon>(prefab, part);
		}
		return prefab;
	}

	// The achievement centre as the menu holds it (its lists with their prefabs, the panels of each tab, the tabs): it
	// opens on the achievements; its challenges tab counts the player's challenge points to the next mark of the data
	[Fact]
	public void AchievementCentresChallengesTabCountsToTheNextMark()
	{
		StartProfile();
		Views.GuiManager();
		// a player who has seen the hint about the achievements, with the first campaign open (as the missions screen
		// opens it)
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.ACHIEVEMENTCENTER_ABOUT);
		IgPlayerProfile.i.UpdatePackProgress();
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject root = new GameObject("AchievementCenter");
		root.SetActive(false);
		IgAchievementCenter centre = root.AddComponent<IgAchievementCenter>();
		centre.tripleAchPrefab = Prefab(holder, "Pair", "left", "right");
		centre.btnAchPrefab = Prefab(holder, "Achievement", "btn", "icon", "progress", "aname", "score", "money_icon");
		centre.prefabChallengeBtn = Prefab(holder, "Challenge", "btn", "mod", "ctime", "cname", "status", "diff", "money_icon");
		centre.generalPanels = new[] { Views.Child<UIPanel>(root, "General") };
		// the tabs' panels stay active when dismissed
		UIPanel achievements = Views.Child<UIPanel>(root, "Achievements");
		UIPanel challenges = Views.Child<UIPanel>(root, "Challenges");
		achievements.deactivateAllOnDismiss = challenges.deactivateAllOnDismiss = false;
		centre.statePanels = new[]
		{
			new IgAchievementCenter.StatePanels { state = IgAchievementCenter.State.ACHIEVEMENTS, panels = new[] { achievements } },
			new IgAchievementCenter.StatePanels { state = IgAchievementCenter.State.CHALLENGES, panels = new[] { challenges } },
		};
		centre.tabs = new[]
		{
			new IgAchievementCenter.Tab { btn = Views.Button(root, "AchievementsTab"), tabState = IgAchievementCenter.State.ACHIEVEMENTS },
			new IgAchievementCenter.Tab { btn = Views.Button(root, "ChallengesTab"), tabState = IgAchievementCenter.State.CHALLENGES },
		};
		centre.challengeBtnObjects = new GameObject[0];
		centre.achList = Views.Child<UIScrollList>(root, "AchievementsList");
		centre.achList.slider = Views.Child<UISlider>(centre.achList.gameObject, "Slider");
		Views.Fill(centre);
		centre.tSAPrefab = centre.scrollArrowsParent = null;
		root.SetActive(true);
		EngineHost.RunFrames(1);

		centre.ShowAchievementCenter();
		Views.Run(1f);
		Assert.Equal(IgAchievementCenter.State.ACHIEVEMENTS, centre.currentState);
		// the challenges were rolled anew a moment ago: the tab counts down to the next roll
		IgPlayerProfile.i.SetChallengesLastRelolTime(System.DateTimeOffset.Now);
		Views.Tap(centre.tabs[1].btn);
		Views.Run(1f);
		Assert.Equal(IgAchievementCenter.State.CHALLENGES, centre.currentState);
		Assert.Equal("0 / " + IgDatabase.i.challengeMarks[0].progress, centre.challengeBulletsCount.Text);
		Assert.True(centre.relolTimer.gameObject.activeSelf);
		Assert.Matches(@"^29[: ]\d\d$", centre.relolTimer.Text);
	}
}
