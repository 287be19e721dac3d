using System;
using UnityEngine;
using Xunit;

public class TeamTests : GameTest
{
	IgTeam_Logic team;

	// The team page in the menu scene, reached from the missions screen with the chosen mission (the loading screen
	// of the start gone, as the menu takes it away when it comes)
	void BuildScene(string mission)
	{
		IgMissionParameters parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator(mission);
		IgMissionLoader.Parameters = parameters;
		MenuViews.SceneServices();
		MenuScene.LoadingUI().Dismiss();
		MenuScene.ChallengePanel();
		team = MenuScene.Team(new GameObject("Menu"));
		EngineHost.RunFrames(2);
		team.backFromTeam = () => { };
	}

	void Press(IgGUIInputHelper button)
	{
		Assert.True(MenuViews.Tap(button), button.name + " is not there to press");
		EngineHost.RunFrames(60);
	}

	IgUnit[] Models()
	{
		return Array.ConvertAll(new GameObject[] { team.carousel.centerPoint, team.carousel.rightPoint, team.carousel.leftPoint }, p => p.GetComponentInChildren<IgUnit>(true));
	}

	// A new player's team page: the default team stands on the carousel, the icon list shows the characters with the
	// centre one tapped; GO saves the team and loads the mission with it
	[Fact]
	public void GoLoadsTheMissionWithTheTeam()
	{
		BuildScene("ELDEDEX_1");
		team.ShowTeam();
		EngineHost.RunFrames(60);
		Assert.Equal(new[] { "CHA_Grenade_1", "CHA_Assault_1", "CHA_Sniper_1" }, Array.ConvertAll(Models(), u => u.statId));
		Assert.NotNull(Models()[0].body);
		Assert.True(team.charCam.enabled);
		Assert.Equal(8, team.iconList.teamIconButtons.Length);
		Assert.True(Array.Find(team.iconList.teamIconButtons, b => b.stringId == "CHA_Grenade_1").IsTap);

		EngineHost.levels.Add("ELDEDEX_Mission_1");
		Press(team.goButton);
		EngineHost.RunFrames(200);
		Assert.Equal("ELDEDEX_Mission_1", Application.loadedLevelName);
		Assert.Equal("ELDEDEX_1", IgPlayerProfile.i.lastMission);
		string[] saved = IgPlayerProfile.i.team;
		Array.Sort(saved);
		Assert.Equal(new[] { "CHA_Assault_1", "CHA_Grenade_1", "CHA_Sniper_1" }, saved);
		Assert.Equal(3, Array.FindAll(IgMissionLoader.Parameters.team, d => d != null).Length);
	}
}
