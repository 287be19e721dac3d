using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MainMenuTests : GameTest
{
	IgMainMenu_Logic menu;

	static bool Shown(Component view)
	{
		return view.gameObject.activeInHierarchy;
	}

	// The main menu scene loaded after the start: the loading screen goes, the main screen comes with its title and
	// buttons and the player's characters; Play opens the missions (with the money panel, the chest and shop
	// buttons), GO there the team page, whose back button returns to the missions, whose back button returns to the
	// main screen
	[Fact]
	public void PlayOpensTheMissionsAndBackReturns()
	{
		menu = MenuScene.Load();
		EngineHost.RunFrames(200);
		IgDemoMainMenu_Logic demo = menu.demoLogic;
		Assert.Equal(IgMainMenu_Logic.SCREEN.MAIN, menu.state);
		Assert.True(demo.isIdle);
		Assert.True(Shown(demo.playbtn));
		Assert.False(IgLoadingUI.i.panel.gameObject.activeSelf);
		Assert.NotNull(GameObject.Find("CHA_Assault_1").GetComponent<IgUnit>().body);

		MenuViews.Press(demo.playbtn);
		Assert.Equal(IgMainMenu_Logic.SCREEN.MISSIONS, menu.state);
		Assert.True(Shown(menu.missionsLogic.listpanel));
		Assert.True(menu.noMainPanels[0].gameObject.activeSelf);
		Assert.True(IgMainMenu_Logic_MoneyGemsPanel.i.isShow);
		Assert.True(IgChestStorageButton.i.IsShow);
		Assert.False(Shown(demo.playbtn));

		MenuViews.Press(menu.missionsLogic.goButton);
		Assert.Equal(IgMainMenu_Logic.SCREEN.TEAM, menu.state);
		Assert.Equal("ELDEDEX_1", IgMissionLoader.Parameters.mission.ident);
		Assert.True(Shown(menu.teamLogic.goButton));
		Assert.True(menu.teamLogic.charCam.enabled);
		Assert.False(Shown(menu.missionsLogic.listpanel));

		MenuViews.Press(MenuViews.Part<IgGUIInputHelper>(menu.teamLogic, "backButton"));
		Assert.Equal(IgMainMenu_Logic.SCREEN.MISSIONS, menu.state);
		Assert.False(menu.teamLogic.charCam.enabled);
		Assert.True(Shown(menu.missionsLogic.listpanel));

		MenuViews.Press(menu.missionsLogic.backButton);
		Assert.Equal(IgMainMenu_Logic.SCREEN.MAIN, menu.state);
		Assert.False(Shown(menu.missionsLogic.listpanel));
		Assert.True(Shown(demo.playbtn));
	}

	// Options from the main screen: the options screen comes in place of the buttons, its back button brings them
	// back; with no open hot-seat mission in the game data (its only one locked) the hot-seat button is gone
	[Fact]
	public void OptionsComeAndGoAndNoHotSeatWithoutItsMissions()
	{
		IgDatabase.i.GetMissionByIdentificator("ELDEDEX_HS_1").locked = true;
		menu = MenuScene.Load();
		EngineHost.RunFrames(200);
		IgDemoMainMenu_Logic demo = menu.demoLogic;
		Assert.True(demo.playHSbtn == null);
		Assert.True(GameObject.Find("HotSeat") == null);

		MenuViews.Press(demo.options);
		Assert.True(IgOptionsMenu.i.IsShow);
		Assert.True(IgOptionsMenu.i.generalPanels[0].gameObject.activeSelf);
		Assert.False(Shown(demo.playbtn));
		Assert.False(demo.CharMainCam.enabled);

		MenuViews.Press(IgOptionsMenu.i.backBtn);
		Assert.False(IgOptionsMenu.i.IsShow);
		Assert.True(Shown(demo.playbtn));
		Assert.True(demo.CharMainCam.enabled);
		Assert.Equal(IgMainMenu_Logic.SCREEN.MAIN, menu.state);
	}

	// The back key on the main screen asks whether to quit the game; "yes" quits it, going back to Start on the way
	[Fact]
	public void EscapeOnTheMainScreenAsksToQuitAndYesQuits()
	{
		EngineHost.levels.Add("Start");
		EngineHost.scenes["Start"] = Program.StartScene;
		menu = MenuScene.Load();
		IgMessageBoxDialog box = MessageBoxTests.Dialog();
		EngineHost.RunFrames(200);
		Assert.False(box.IsShow);
		List<string> errors = StartTests.Errors();

		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames(30);
		Assert.True(box.IsShow);
		Assert.Equal(MenuViews.Loc(IgLocTag.GUI_EXIT_TEXT), MenuViews.TextOf(box.text));
		Assert.Equal(MenuViews.Loc(IgLocTag.GUI_DIALOG_YES), MenuViews.TextOf(box.dialogButons[0].yesText));

		MenuViews.Press(box.dialogButons[0].yesBtn);
		EngineHost.RunFrames(300);
		Assert.True(EngineHost.hasQuit);
		// the game went back to Start on its way out, which let its views go
		Assert.Equal("Start", Application.loadedLevelName);
		Assert.Null(Object.FindObjectOfType<IgStartGame>());
		Assert.Empty(errors);
	}

	// Back from a mission the menu opens on the missions with that mission selected; the shop button there opens the
	// item shop in place of the missions (the money panel stays, the chest button goes), and its back button returns
	// to them
	[Fact]
	public void BackFromAMissionOnTheMissionsAndTheShopButtonOpensTheShop()
	{
		IgMissionParameters played = new IgMissionParameters();
		played.mission = IgDatabase.i.GetMissionByIdentificator("ELDEDEX_1");
		menu = MenuScene.Load(played);
		EngineHost.RunFrames(200);
		Assert.Equal(IgMainMenu_Logic.SCREEN.MISSIONS, menu.state);
		Assert.Equal("Bandits have taken the village. Drive them out.", menu.missionsLogic.idesc.Text);
		Assert.True(IgShopItemButton.i.IsShown());

		MenuViews.Press(IgShopItemButton.i.button);
		Assert.Equal(IgMainMenu_Logic.SCREEN.ITEMS_SHOP, menu.state);
		IgShopListItem shop = IgShopItemButton.i.shop;
		Assert.True(shop.isActive);
		Assert.True(Shown(shop.panelRight));
		Assert.False(Shown(menu.missionsLogic.listpanel));
		Assert.True(IgMainMenu_Logic_MoneyGemsPanel.i.isShow);
		Assert.False(IgChestStorageButton.i.IsShow);

		MenuViews.Press(shop.buttonBack);
		Assert.False(shop.isActive);
		Assert.Equal(IgMainMenu_Logic.SCREEN.MISSIONS, menu.state);
		Assert.True(Shown(menu.missionsLogic.listpanel));
	}

	// The rolling money counter as a menu holds it, its digits left-aligned: it rolls up from 138 to 1385 on waking,
	// and rolled down to 138 again its three digits stand where three digits go
	[Fact]
	public void MoneyCounterRolledDownToFewerDigitsPlacesTheDigitsLeft()
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject digit = new GameObject("Digit");
		digit.transform.SetParent(holder.transform, false);
		digit.AddComponent<SpriteText>();
		GameObject root = new GameObject("Counter");
		root.SetActive(false);
		var counter = root.AddComponent<IgMainMenu_Logic_CounterMoney>();
		counter.alig = IgMainMenu_Logic_CounterMoney.Alignment.left;
		counter.font = new[] { new IgMainMenu_Logic_CounterMoney.pr { prSpriteText = digit, width = 20, height = 30 } };
		counter.parent = Views.Child(root, "Digits");
		root.SetActive(true);
		Views.Run(6f);
		counter.Show(1385, 138, true);
		Views.Run(6f);

		float width = counter.font[0].width;
		var digits = new List<string>();
		foreach (SpriteText text in counter.parent.GetComponentsInChildren<SpriteText>())
			if (text.name != "child")
			{
				digits.Add(text.name + "=" + text.Text);
				Assert.Equal(width * (3.5f - int.Parse(text.name)), text.transform.localPosition.x, 3);
			}
		Assert.Equal(new[] { "0=8", "1=3", "2=1" }, digits);
	}
}
