using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void StartStopsAtTheLicenceMessageWhoseOkQuits()
	{
		EngineHost.levels.Add("Start");
		EngineHost.scenes["Start"] = Program.StartScene;
		EngineHost.LoadScene("Start");
		IgStartGame start = Object.FindObjectOfType<IgStartGame>();
		EngineHost.RunFrames(60);

		Assert.True(IgApp.isInstantiated);
		Assert.True(IgGameOptions.isInstantiated);
		Assert.True(IgLocalization.isInstantiated);
		Assert.True(IgPlayerProfile.isInstantiated);
		Assert.True(IgUtils.waitSystemMessage);
		Assert.False(IgLoadingUI.isInstantiated);
		Assert.Equal("Start", Application.loadedLevelName);
		Assert.False(EngineHost.hasQuit);

		IgMessageBoxDialog.Create(start.messageBoxPrefab);
		EngineHost.RunFrames(2);
		IgMessageBoxDialog box = IgMessageBoxDialog.i;
		Assert.True(box.IsShow);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_ERROR_LICENSE_CHECK), box.text.GetComponent<SpriteText>().text);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_CONTINUE), box.dialogButons[0].yesText.GetComponent<SpriteText>().text);
		Assert.False(EngineHost.hasQuit);

		box.dialogButons[0].yesBtn.Click();
		EngineHost.RunFrames(120);
		Assert.True(EngineHost.hasQuit);
		Assert.False(IgUtils.waitSystemMessage);
	}

	// The Start scene played behind the licence check (which refuses, and which nothing passes): the start's own
	// coroutine is stopped at the check's answer and the start goes on as GameStart goes on after it: the loading screen
	// (in art mode) and the message box come, the statistics session starts, the cloud is set up, and the private
	// LoadingResources readies the bundles and goes on (a saved battle, the main menu)
	internal static IgStartGame StartBehindTheLicence()
	{
		EngineHost.levels.Add("Start");
		EngineHost.levels.Add(MenuScene.name);
		EngineHost.scenes["Start"] = Program.StartScene;
		EngineHost.scenes[MenuScene.name] = () => MenuScene.MainMenu();
		EngineHost.LoadScene("Start");
		IgStartGame start = Object.FindObjectOfType<IgStartGame>();
		EngineHost.RunFrame();
		start.StopAllCoroutines();
		Assert.True(IgPlayerProfile.isInstantiated);

		BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
		typeof(IgStartGame).GetMethod("CreateLoadingUI", own).Invoke(start, null);
		typeof(IgStartGame).GetMethod("CreateMessageBox", own).Invoke(start, null);
		IgLoadingUI.i.SwitchArtMode(true, true);
		System.Type statistics = typeof(IgApp).Assembly.GetType("IgStatistics");
		statistics.GetMethod("StartSession").Invoke(null, null);
		statistics.GetMethod("SendInstallEvent").Invoke(null, null);
		IgGameCloud.Init();
		start.StartCoroutine((IEnumerator)typeof(IgStartGame).GetMethod("LoadingResources", own).Invoke(start, null));
		return start;
	}

	// The errors the game logs from now on
	internal static List<string> Errors()
	{
		var errors = new List<string>();
		Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
		return errors;
	}

	// Behind the licence check the start readies the resources (their version, StreamingAssets/version.txt, is the
	// build's, Data/BuildVersion.txt) and loads the main menu; the views it copies are the scene's own, none an asset
	[Fact]
	public void BehindTheLicenceCheckTheStartReadiesTheResourcesAndLoadsTheMainMenu()
	{
		List<string> errors = Errors();
		StartBehindTheLicence();
		EngineHost.RunFrames(300);
		bool cloud = IgCloudManager.isCloudServicePresent;

		Assert.False(IgUtils.waitSystemMessage);
		Assert.NotEqual(string.Empty, typeof(IgApp).Assembly.GetType("IgStatistics").GetField("sessionUUID").GetValue(null));
		Assert.True(cloud);
		Assert.True(IgResources.i.isReady);
		Assert.False(IgResources.i.isError);
		Assert.Equal(1, PlayerPrefs.GetInt("CachedBundleVersion", -1));
		Assert.True(IgPreload.isInstantiated);
		Assert.Equal(MenuScene.name, Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType<IgMainMenu_Logic>());
		Assert.True(IgLoadingUI.isInstantiated);
		Assert.DoesNotContain(errors, e => e.Contains("Destroying assets"));
	}

	// A battle saved and its continue not come through: the start dismisses the loading screen and brings up the
	// continue panel; its Continue restores the battle, its Main menu loads the menu
	[Theory]
	[InlineData("Continue", "ELDEDEX_Mission_1")]
	[InlineData("MainMenu", MenuScene.name)]
	public void SavedBattleBringsTheContinuePanel(string button, string level)
	{
		SaveGameTests.PlayToSecondTurn();
		string scene, mission;
		IgGame.ContinueGameLoad(0, out scene, out mission);
		NextRun();
		IgStartGame start = StartBehindTheLicence();
		for (int frame = 0; frame < 600 && !start.dialog.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.True(start.dialog.gameObject.activeSelf);

		Assert.True(Views.Tap(start.dialog.transform.Find(button)));
		for (int frame = 0; frame < 600 && Application.loadedLevelName != level; ++frame)
			EngineHost.RunFrame();
		EngineHost.RunFrames(30);
		Assert.Equal(level, Application.loadedLevelName);
		if (level == MenuScene.name)
			Assert.False(IgGame.CheckCanContinueGame());
		else
			Assert.Equal(IgGameState.COMBAT, IgGame.i.gameState);
	}

	// A damaged profile: behind the licence the start brings the cloud restore dialog, and a tap on its Continue goes on
	// to the menu with a new profile
	[Fact]
	public void DamagedProfileIsLeftByTheRestoreDialogsContinue()
	{
		IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, "damaged");
		StartBehindTheLicence();
		for (int frame = 0; frame < 600 && !IgCloudRestoreDialog.isInstantiated; ++frame)
			EngineHost.RunFrame();
		EngineHost.RunFrames(30);
		Assert.True(Views.Tap(IgCloudRestoreDialog.i.onRestoreButton));
		for (int frame = 0; frame < 600 && Application.loadedLevelName != MenuScene.name; ++frame)
			EngineHost.RunFrame();
		Assert.Equal(MenuScene.name, Application.loadedLevelName);
		Assert.True(IgPlayerProfile.i.wasSuccessLoaded);
	}
}
