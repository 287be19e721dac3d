using System;
using UnityEngine;
using Xunit;

public class TeamTests : GameTest
{
	/// <summary>
	/// The page under test, built fresh by BuildScene for each test.
	/// </summary>
	IgTeam_Logic team;

	// The team page in the menu scene, reached from the missions screen with the chosen mission (the loading screen
	// of the start gone, as the menu takes it away when it comes)
	void BuildScene(string mission)
	{
		IgMissionParameters parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator(mission);
		// The mission goes into the loader's parameters before the scene is built, and the GO
		// asserts read the team back from these same Parameters.
		IgMissionLoader.Parameters = parameters;
		MenuViews.SceneServices();
		MenuScene.LoadingUI().Dismiss();
		MenuScene.ChallengePanel();
		team = MenuScene.Team(new GameObject("Menu"));
		EngineHost.RunFrames(2);
		team.backFromTeam = () => { };
	}

	IgUnit[] Models()
	{
		// The order is centre, right, left, so Models()[0] is always the centre place. Passing
		// true finds a unit even when it is inactive.
		return Array.ConvertAll(new GameObject[] { team.carousel.centerPoint, team.carousel.rightPoint, team.carousel.leftPoint }, p => p.GetComponentInChildren<IgUnit>(true));
	}

	// A new player's team page: the default team stands on the carousel, the icon list shows the characters with the
	// centre one tapped; a tap on a side place turns the carousel to that soldier; GO saves the team and loads the
	// mission with it
	[Fact]
	public void GoLoadsTheMissionWithTheTeam()
	{
		BuildScene("ELDEDEX_1");
		team.ShowTeam();
		EngineHost.RunFrames(60);
		// In the default team the grenadier stands in the centre, the assault soldier on the right
		// and the sniper on the left.
		Assert.Equal(new[] { "CHA_Grenade_1", "CHA_Assault_1", "CHA_Sniper_1" }, Array.ConvertAll(Models(), u => u.statId));
		Assert.NotNull(Models()[0].body);
		Assert.True(team.charCam.enabled);
		Assert.Equal(8, team.iconList.teamIconButtons.Length);
		Assert.True(Array.Find(team.iconList.teamIconButtons, b => b.stringId == "CHA_Grenade_1").IsTap);

		IgUnit assault = Models()[1];
		// The second place holds the right-hand unit, so this tap should bring the assault soldier
		// to the centre.
		Assert.True(UIManager.instance.Tap(team.slideHereElements[1].emptyBtn));
		EngineHost.RunFrames(30);
		Assert.Same(assault, team.carousel.centerPoint.GetComponentInChildren<IgUnit>());
		Assert.True(Array.Find(team.iconList.teamIconButtons, b => b.stringId == "CHA_Assault_1").IsTap);
		Assert.False(Array.Find(team.iconList.teamIconButtons, b => b.stringId == "CHA_Grenade_1").IsTap);

		// The mission's scene is added to the host's levels before GO so that its load can
		// complete.
		EngineHost.levels.Add("ELDEDEX_Mission_1");
		MenuViews.Press(team.goButton);
		EngineHost.RunFrames(200);
		Assert.Equal("ELDEDEX_Mission_1", Application.loadedLevelName);
		Assert.Equal("ELDEDEX_1", IgPlayerProfile.i.lastMission);
		string[] saved = IgPlayerProfile.i.team;
		// Only the set of saved soldiers is checked; sorting drops their order.
		Array.Sort(saved);
		Assert.Equal(new[] { "CHA_Assault_1", "CHA_Grenade_1", "CHA_Sniper_1" }, saved);
		// The team array may hold null slots, so only the filled ones are counted.
		Assert.Equal(3, Array.FindAll(IgMissionLoader.Parameters.team, d => d != null).Length);
	}

	// The player drags a unit on a carousel place up, out of the team
	static void DragUp(IgSlideHereElement place)
	{
		// Two drag events, at y 0 and then y 50, make an upward move of 50 before the release.
		foreach(float y in new float[] { 0f, 50f })
		{
			POINTER_INFO drag = new POINTER_INFO();
			drag.evt = POINTER_INFO.INPUT_EVENT.DRAG;
			drag.targetObj = place.emptyBtn;
			drag.pressObject = place.emptyBtn;
			drag.devicePos = new Vector3(0f, y, 0f);
			UIManager.instance.Send(ref drag);
		}
		UIManager.instance.Send(place.emptyBtn, POINTER_INFO.INPUT_EVENT.RELEASE);
		EngineHost.RunFrames(30);
	}

	UIStateToggleBtn Icon(string statId)
	{
		return Array.Find(team.iconList.teamIconButtons, b => b.stringId == statId).border;
	}

	// With every soldier dragged out the page says the team is empty and GO does not go; a soldier's icon tapped puts
	// him on the carousel, the message goes and GO takes the mission with him alone
	[Fact]
	public void EmptyTeamStopsGoUntilASoldierIsPicked()
	{
		BuildScene("ELDEDEX_1");
		team.ShowTeam();
		EngineHost.RunFrames(60);
		foreach(IgSlideHereElement place in team.slideHereElements)
			DragUp(place);
		// A unit off the carousel may have no body at all or only an inactive one; either way it
		// counts as gone.
		Assert.All(Models(), u => Assert.False(u.body != null && u.body.activeSelf));
		Assert.True(team.messagePanel.gameObject.activeSelf);
		Assert.Equal(MenuViews.Loc(new IgLocalizationTag("GOMISS_EXC_EMPTY_TEAM")), team.messageText.Text);

		EngineHost.levels.Add("ELDEDEX_Mission_1");
		MenuViews.Press(team.goButton);
		EngineHost.RunFrames(100);
		// With an empty team, GO neither loads the level nor records a last mission.
		Assert.NotEqual("ELDEDEX_Mission_1", Application.loadedLevelName);
		Assert.True(string.IsNullOrEmpty(IgPlayerProfile.i.lastMission));

		Assert.True(UIManager.instance.Tap(Icon("CHA_Scout_1")));
		EngineHost.RunFrames(60);
		Assert.Equal("CHA_Scout_1", Models()[0].statId);
		Assert.True(Models()[0].body.activeSelf);
		Assert.False(team.messagePanel.gameObject.activeSelf);
		// The profile keeps three slots and stores each empty one as "".
		Assert.Equal(new[] { "CHA_Scout_1", "", "" }, IgPlayerProfile.i.team);

		MenuViews.Press(team.goButton);
		EngineHost.RunFrames(200);
		Assert.Equal("ELDEDEX_Mission_1", Application.loadedLevelName);
		Assert.Equal(new[] { "CHA_Scout_1" }, Array.ConvertAll(Array.FindAll(IgMissionLoader.Parameters.team, d => d != null), d => d.statId));
	}
}
