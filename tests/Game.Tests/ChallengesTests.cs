using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengesTests : GameTest
{
	/// <summary>
	/// The challenges a new player is drawn from. Completing all five opens the next tier.
	/// </summary>
	static readonly string[] firstTier = { "WALKER_1", "KILL_1", "USE_ITEM_1", "AP_THRIFTY_2", "HALFDEAD_3" };

	static void StartProfile()
	{
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	// The mission scene's IgGame holding the mission's parameters; its own start (the whole mission flow) is left out
	static IgGame MissionInProgress(bool challengesEnabled = true)
	{
		IgGame game = new GameObject("Game").AddComponent<IgGame>();
		game.enabled = false;
		game.missionParams = new IgMissionParameters { mission = new IgDatabase.Mission { ident = "m_challenges", challengesEnabled = challengesEnabled } };
		return game;
	}

	static string[] Current()
	{
		// Empty slots are skipped. A profile may hold fewer challenges than
		// CURRENT_CHALLENGES_NUM, as when the next tier has only two.
		return IgPlayerProfile.i.currentChallenges.Where(x => x != null).Select(x => x.id).ToArray();
	}

	static void Walk(int steps)
	{
		IgGameEventDispatcher.Fire(new IgGameEvent.Move { team = new IgTeam(true), steps = steps });
	}

	static void RunSeconds(float seconds)
	{
		// The cast truncates, so one more frame makes sure at least the asked time has run.
		EngineHost.RunFrames((int)(seconds / EngineHost.frameTime) + 1);
	}

	// The challenges button of the menu with the list it opens, as the list's prefab holds it: the scroll list and its
	// panel, the prefab of a challenge's button (toggle, name, mark, list item) and of the description it opens
	static IgChallengePanel ChallengeList()
	{
		IgChallengePanel panel = MenuScene.ChallengePanel();
		IgChallengeList list = panel.challengeList;
		list.list = Views.Child(list.gameObject, "List").AddComponent<UIScrollList>();
		list.panels = MenuViews.Panels(list.gameObject, "Panel");
		list.challBtnPref = MenuViews.Prefab("Challenge");
		list.challBtnPref.AddComponent<UIListItemContainer>();
		Views.Child(list.challBtnPref, "Button").AddComponent<UIStateToggleBtn>();
		Views.Label(list.challBtnPref, "Name");
		MenuViews.Sprite(list.challBtnPref, "Mark", "current", "complete");
		list.challInfoPref = MenuViews.Prefab("Description");
		list.challInfoPref.AddComponent<UIListItemContainer>();
		MenuViews.Panel(list.challInfoPref, "Panel");
		Views.Child(list.challInfoPref, "Button").AddComponent<UIStateToggleBtn>();
		MenuViews.Text(list.challInfoPref, "Text");
		list.gameObject.SetActive(true);
		return panel;
	}

	// A challenge tapped in the list opens its description under it; tapped again, it closes it
	[Fact]
	public void ASecondTapOnAChallengeClosesItsDescription()
	{
		StartProfile();
		MenuViews.SceneServices();
		IgChallengePanel panel = ChallengeList();
		EngineHost.RunFrames(1);
		MenuViews.Press(panel.challengeButton);
		UIScrollList list = panel.challengeList.list;
		int challenges = list.Count;
		UIStateToggleBtn first = list.GetItem(0).gameObject.GetComponentInChildren<UIStateToggleBtn>();

		Assert.True(UIManager.instance.Tap(first));
		EngineHost.RunFrames(30);
		Assert.Equal(challenges + 1, list.Count);
		Assert.Equal("tap", first.StateName);

		Assert.True(UIManager.instance.Tap(first));
		EngineHost.RunFrames(30);
		Assert.Equal(challenges, list.Count);
		Assert.Equal("untap", first.StateName);
	}

	[Fact]
	public void ANewPlayerGetsChallengesAndCompletesOneInAMission()
	{
		StartProfile();
		IgChallengesManager challenges = IgChallengesManager.i;

		// the main menu hands out the challenges of a new player
		challenges.UpdateProfileChallengesList();
		string[] given = Current();
		Assert.Equal(IgPlayerProfile.CURRENT_CHALLENGES_NUM, given.Length);
		Assert.Equal(given.Length, given.Distinct().Count());
		Assert.All(given, id => Assert.Contains(id, firstTier));
		// The draw picks CURRENT_CHALLENGES_NUM of the five, so WALKER_1 may be missing. Slot 0 is
		// then set to it so the walk below has a challenge to count.
		if(!given.Contains("WALKER_1"))
			IgPlayerProfile.i.SetCurrentChallenge(0, "WALKER_1");

		var completed = new List<string>();
		challenges.onChallengeComplete += info => completed.Add(info.id);
		MissionInProgress();
		challenges.OnStartMission();
		Walk(20);
		// Points are read only after 1.5 s of frames run past the event.
		RunSeconds(1.5f);
		Assert.Equal(20, challenges.GetChallengeInfo("WALKER_1").points);
		// At 20 points the challenge is still open.
		Assert.False(challenges.GetChallengeInfo("WALKER_1").complete);
		Walk(15);
		RunSeconds(1.5f);
		// The 20 + 15 = 35 steps are held at 30 points. Completion comes only with OnEndMission.
		Assert.Equal(30, challenges.GetChallengeInfo("WALKER_1").points);
		challenges.OnEndMission();

		Assert.Equal(new[] { "WALKER_1" }, completed);
		Assert.True(challenges.GetChallengeInfo("WALKER_1").complete);
		Assert.NotNull(IgPlayerProfile.i.GetCompleteChallenge("WALKER_1"));
		// WALKER_1 gives one challenge point, both to the profile and to the mission's changes.
		Assert.Equal(1, IgPlayerProfile.i.challengePoints);
		Assert.Equal(1, challenges.GetMissionChanges().challengePoints);

		// back in the menu the completed challenge gives way to a new one
		challenges.UpdateProfileChallengesList();
		string[] next = Current();
		Assert.Equal(IgPlayerProfile.CURRENT_CHALLENGES_NUM, next.Length);
		Assert.DoesNotContain("WALKER_1", next);
	}

	[Fact]
	public void NewChallengesComeFromTheNextTierOnlyWhenTheFirstIsDone()
	{
		StartProfile();
		IgChallengesManager challenges = IgChallengesManager.i;
		challenges.UpdateProfileChallengesList();

		// All of the first tier but HALFDEAD_3 is completed. It stays current and no next-tier
		// challenge shows up yet.
		foreach(string id in firstTier.Take(4))
			IgPlayerProfile.i.AddCompleteChallenge(id);
		challenges.UpdateProfileChallengesList();
		Assert.Contains("HALFDEAD_3", Current());

		IgPlayerProfile.i.AddCompleteChallenge("HALFDEAD_3");
		challenges.UpdateProfileChallengesList();
		string[] current = Current();
		// Only two next-tier challenges come in once the whole first tier is done. The remaining
		// slots stay empty.
		Assert.Equal(2, current.Length);
		Assert.Contains("ONE_TURN_KILL_2", current);
		Assert.Contains("LONE_HERO_3", current);
	}

	[Fact]
	public void AMissionLongChallengeFailsOnDefeatCompletesOnVictoryAndCountsOnlyWhereEnabled()
	{
		StartProfile();
		IgChallengesManager challenges = IgChallengesManager.i;
		IgPlayerProfile.i.InitCurrentChallenges();
		IgPlayerProfile.i.SetCurrentChallenge(0, "AP_THRIFTY_2");
		IgPlayerProfile.i.SetCurrentChallenge(1, "WALKER_1");
		var failed = new List<string>();
		challenges.onChallengeFailed += info => failed.Add(info.id);

		// a mission without challenges tracks none
		IgGame game = MissionInProgress(false);
		challenges.OnStartMission();
		// With challengesEnabled false, 30 steps leave WALKER_1 open.
		Walk(30);
		RunSeconds(1.5f);
		challenges.OnEndMission();
		Assert.False(challenges.GetChallengeInfo("WALKER_1").complete);
		Object.DestroyImmediate(game.gameObject);

		game = MissionInProgress();
		challenges.OnStartMission();
		IgGameEventDispatcher.Fire(new IgGameEvent.StartTurn { team = new IgTeam(false) });
		// A lost mission fails AP_THRIFTY_2. onChallengeFailed is reported once, at OnEndMission.
		IgGameEventDispatcher.Fire(new IgGameEvent.MissionEnd { victory = false });
		RunSeconds(1.5f);
		Assert.True(challenges.GetChallengeInfo("AP_THRIFTY_2").failed);
		challenges.OnEndMission();
		Assert.Equal(new[] { "AP_THRIFTY_2" }, failed);
		Assert.False(challenges.GetChallengeInfo("AP_THRIFTY_2").complete);
		Object.DestroyImmediate(game.gameObject);

		// the next mission gives it a new try
		game = MissionInProgress();
		challenges.OnStartMission();
		Assert.False(challenges.GetChallengeInfo("AP_THRIFTY_2").failed);
		IgGameEventDispatcher.Fire(new IgGameEvent.MissionEnd { victory = true });
		RunSeconds(1.5f);
		challenges.OnEndMission();
		Assert.True(challenges.GetChallengeInfo("AP_THRIFTY_2").complete);
		// No other challenge completed in this profile, so both points come from AP_THRIFTY_2.
		Assert.Equal(2, IgPlayerProfile.i.challengePoints);

		// shared once per network
		Assert.False(challenges.GetShared(SocialType.TWITTER, "AP_THRIFTY_2"));
		challenges.SetShared(SocialType.TWITTER, "AP_THRIFTY_2");
		Assert.True(challenges.GetShared(SocialType.TWITTER, "AP_THRIFTY_2"));
		Assert.False(challenges.GetShared(SocialType.FACEBOOK, "AP_THRIFTY_2"));
	}
}
