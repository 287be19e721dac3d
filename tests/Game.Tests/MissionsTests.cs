using UnityEngine;
using Xunit;

public class MissionsTests : GameTest
{
	IgMissions_Logic missions;
	int nextClicks;

	// The missions screen in the scene, with the fade behind dialogs
	void BuildScene()
	{
		// Cleared first so the GO check reads only the parameters that press set, not ones left
		// from an earlier run.
		IgMissionLoader.Parameters = null;
		MenuViews.SceneServices();
		MenuViews.Background();
		missions = MenuScene.Missions(new GameObject("Menu"));
		// GO only bumps this counter, so the test sees the press without the team page being
		// built.
		missions.MissionsNextClick = () => nextClicks++;
		missions.MissionBackClick = () => { };
		// Two frames let the screen start before it is shown.
		EngineHost.RunFrames(2);
	}

	void Show()
	{
		missions.ShowMissions();
		// Sixty frames let the show finish before the list, marks and texts are read.
		EngineHost.RunFrames(60);
	}

	IgGUIInputHelper MissionButton(int index)
	{
		return ((Component)missions.missionlist.GetItem(index)).GetComponentInChildren<IgGUIInputHelper>();
	}

	string MissionMark(int index)
	{
		return ((Component)missions.missionlist.GetItem(index)).GetComponentInChildren<IgAutoSetupIcon>().icontag;
	}

	static string Loc(string tag)
	{
		return MenuViews.Loc(new IgLocalizationTag(tag));
	}

	// A new player opens the missions: the first campaign is selected with its missions listed, the first one open
	// (new) and selected, the next one locked; GO takes the selected mission with the default team on to the team page
	[Fact]
	public void GoTakesTheSelectedMissionToTheTeam()
	{
		BuildScene();
		Show();
		Assert.True(missions.listpanel.gameObject.activeSelf);
		Assert.Equal(26, missions.missionlist.Count);
		Assert.Equal("NEW_RED", MissionMark(0));
		Assert.Equal("CAP", MissionMark(1));
		Assert.True(MissionButton(0).Tap);
		Assert.Equal("Bandits have taken the village. Drive them out.", missions.idesc.Text);
		Assert.Equal("First contact", missions.ititle.Text);

		MenuViews.Press(missions.goButton);
		Assert.Equal(1, nextClicks);
		IgMissionParameters parameters = IgMissionLoader.Parameters;
		Assert.Equal("ELDEDEX_1", parameters.mission.ident);
		Assert.Equal(new[] { "CHA_Grenade_1", "CHA_Assault_1", "CHA_Sniper_1" }, IgPlayerProfile.i.team);
		Assert.False(parameters.IsTeamEmpty());
	}

	// A mission whose previous one is not done says so; a campaign whose condition is not met can be unlocked for
	// coins: without enough coins the no-money message comes, with them the campaign opens on its first mission
	[Fact]
	public void LockedMissionSaysWhyAndALockedCampaignIsUnlockedForCoins()
	{
		IgPlayerProfile profile = IgPlayerProfile.i;
		// Spends every coin, so the player starts at zero and the first buy press must meet the
		// no-money message.
		profile.SpentMoney(profile.money, IgReasonForSpending.UnlockMissionPack);
		BuildScene();
		Show();

		MenuViews.Press(MissionButton(1));
		Assert.Equal(Loc("GUI_MISSION_EXC_PREV_NO_COMPLITE"), missions.idesc.Text);

		// Button 1 is the KNDR campaign, as the availability checks below show.
		MenuViews.Press(missions.packButtons[1].obj.GetComponentInChildren<IgGUIInputHelper>());
		Assert.Equal(5, missions.missionlist.Count);
		Assert.Equal("CAP", MissionMark(0));
		// The pack's condition text, filled with 0 and 2, is followed by the unlock message.
		Assert.Equal(string.Format(Loc("GUI_MISSION_EXC_PACK_CAP"), 0, 2) + "\n" + Loc("GUI_MISSION_PACK_UNL_MESS"), missions.idesc.Text);
		Assert.True(missions.buyPanel.gameObject.activeSelf);
		Assert.Equal("5000", missions.priceUnlock.count.Text);
		Assert.Equal(Loc("GUI_MP_UNLOCK"), MenuViews.TextOf(missions.buyLocalize));

		MenuViews.Press(missions.buyButton);
		Assert.True(missions.noMoneyMessage.IsShow);
		Assert.Equal(Loc("MESS_NO_COINS"), MenuViews.TextOf(missions.noMoneyMessage.message));
		// The buy panel hides while the no-money message is up and comes back once it is
		// dismissed.
		Assert.False(missions.buyPanel.gameObject.activeSelf);
		Assert.True(UIManager.instance.Tap(missions.noMoneyMessage.noBtn));
		EngineHost.RunFrames(60);
		Assert.False(missions.noMoneyMessage.IsShow);
		Assert.True(missions.buyPanel.gameObject.activeSelf);
		Assert.False(profile.IsMissionPackAvailable(IgDatabase.MissionPack.Ident.KNDR));

		// From zero coins, 6000 less the 5000 price leaves the 1000 checked next.
		profile.AddMoney(6000);
		MenuViews.Press(missions.buyButton);
		Assert.Equal(1000, profile.money);
		Assert.True(profile.IsMissionPackAvailable(IgDatabase.MissionPack.Ident.KNDR));
		Assert.Equal("NEW_RED", MissionMark(0));
		Assert.True(MissionButton(0).Tap);
		Assert.Equal("Moro's lab must be near. Clear the way.", missions.idesc.Text);
		Assert.Equal("The lab", missions.ititle.Text);
		Assert.False(missions.buyPanel.gameObject.activeSelf);
	}

	// KNDR won, the SOMA campaign opens on its first mission, new, which GO takes on; SAM_1 won, SAM_2 opens after it
	[Fact]
	public void SomaCampaignOpensOnItsFirstMissionOnceKndrIsWon()
	{
		IgPlayerProfile profile = IgPlayerProfile.i;
		// Winning these meets SOMA's condition, so its campaign opens without coins.
		foreach (string won in new[] { "ELDEDEX_1", "ELDEDEX_2", "KNDR_1" })
			profile.SetMissionCompleted(won, IgMissionDifficulty.EASY);
		BuildScene();
		Show();

		// Button 2 is the SOMA campaign.
		MenuViews.Press(missions.packButtons[2].obj.GetComponentInChildren<IgGUIInputHelper>());
		Assert.True(profile.IsMissionPackAvailable(IgDatabase.MissionPack.Ident.SOMA));
		Assert.Equal("NEW_RED", MissionMark(0));
		Assert.Equal("CAP", MissionMark(1));
		MenuViews.Press(MissionButton(0));
		MenuViews.Press(missions.goButton);
		Assert.Equal("SAM_1", IgMissionLoader.Parameters.mission.ident);

		// Winning SAM_1 opens only SAM_2; SAM_3 stays locked until SAM_2 is won.
		profile.SetMissionCompleted("SAM_1", IgMissionDifficulty.EASY);
		Assert.True(profile.IsMissionAvailable("SAM_2"));
		Assert.False(profile.IsMissionAvailable("SAM_3"));
	}
}
