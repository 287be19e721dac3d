using System.Collections;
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

	// Behind the licence check (which refuses, and which nothing passes) the start goes on as GameStart goes on after it:
	// the loading screen (in art mode) and the message box come, the statistics session starts, the cloud is set up, and
	// the private LoadingResources readies the bundles (their version, StreamingAssets/version.txt, is the build's,
	// Data/BuildVersion.txt) and loads the main menu. Here the start's own coroutine is stopped at the check's answer.
	[Fact]
	public void BehindTheLicenceCheckTheStartReadiesTheResourcesAndLoadsTheMainMenu()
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
		EngineHost.RunFrames(300);
		// the cloud manager is static: the next tests start without this cloud
		bool cloud = IgCloudManager.isCloudServicePresent;
		IgCloudManager.CloseCloud();

		Assert.False(IgUtils.waitSystemMessage);
		Assert.NotEqual(string.Empty, statistics.GetField("sessionUUID").GetValue(null));
		Assert.True(cloud);
		Assert.True(IgResources.i.isReady);
		Assert.False(IgResources.i.isError);
		Assert.Equal(1, PlayerPrefs.GetInt("CachedBundleVersion", -1));
		Assert.True(IgPreload.isInstantiated);
		Assert.Equal(MenuScene.name, Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType<IgMainMenu_Logic>());
		Assert.True(IgLoadingUI.isInstantiated);
	}
}
