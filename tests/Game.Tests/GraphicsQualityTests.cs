using UnityEngine;
using Xunit;

public class GraphicsQualityTests : GameTest
{
	public override void Dispose()
	{
		// frameTime is static, so the default is restored for later tests.
		EngineHost.frameTime = 1f / 30f;
		base.Dispose();
	}

	static IgGameOptions StartGame()
	{
		// as IgStartGame.Start makes them
		IgSingletonClassic<IgGameOptions>.Instantiate();
		return IgGameOptions.i;
	}

	static string CurrentQuality()
	{
		return QualitySettings.names[QualitySettings.GetQualityLevel()];
	}

	static void ChooseInOptions(IgGameOptions options, int quality)
	{
		// what the options screen's quality slider does
		options.qualityLevel = quality;
		// The change only takes effect on the next start, as the checks below show.
		options.ChangeQualityLevelLater();
		options.Save();
	}

	// The main menu's dialog, as the scene holds it
	static IgDialogUI MakeDialog()
	{
		GameObject go = new GameObject("DialogUI");
		go.SetActive(false);
		IgDialogUI dialog = go.AddComponent<IgDialogUI>();
		dialog.panel = Child(go, "Panel").AddComponent<UIPanel>();
		dialog.text = Child(go, "Text").AddComponent<SpriteText>();
		GameObject portrait = Child(go, "Portrait");
		portrait.AddComponent<SimpleSprite>();
		dialog.portrait = portrait.AddComponent<IgAutoSetupIcon>();
		dialog.control = Child(go, "Control").AddComponent<IgInvisibleControl>();
		dialog.skipAllPanel = Child(go, "SkipAll").AddComponent<UIPanel>();
		dialog.skipAllButton = Child(dialog.skipAllPanel.gameObject, "Button").AddComponent<IgGUIInputHelper>();
		go.SetActive(true);
		return dialog;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	// Runs the game for the time given; true if the dialog showed the text meanwhile
	static bool RunWatching(IgDialogUI dialog, float seconds, string text)
	{
		bool seen = false;
		// The frame count truncates: 50 s at 0.1 s per frame is 500 frames.
		for(int i = 0; i < (int)(seconds / EngineHost.frameTime); i++)
		{
			EngineHost.RunFrame();
			seen |= dialog.text.Text == text;
		}
		return seen;
	}

	[Fact]
	public void QualityChosenInTheOptionsIsAppliedOnTheNextStart()
	{
		IgGameOptions options = StartGame();
		Assert.Equal(IgGameOptions.normalQualityLevel, options.qualityLevel);
		// "Android" is the name of the normal quality level.
		Assert.Equal("Android", CurrentQuality());

		ChooseInOptions(options, IgGameOptions.hiQualityLevel);
		Assert.Equal("Android", CurrentQuality());

		NextRun();
		options = StartGame();
		Assert.Equal("Android Good", CurrentQuality());
		Assert.Equal(IgGameOptions.hiQualityLevel, IgGameOptions.GetCurrentQualityLevel());
	}

	[Fact]
	public void QualityNotConfirmedByFiveMinutesOfPlayFallsBackAfterACrash()
	{
		ChooseInOptions(StartGame(), IgGameOptions.hiQualityLevel);

		// the new quality is tried; an option changed meanwhile saves the trial
		NextRun();
		IgGameOptions options = StartGame();
		// Thirty frames is far short of the confirmation wait. Without a confirmation, the next
		// start goes back to normal quality, but the saved music volume is kept.
		EngineHost.RunFrames(30);
		options.musicVolume = 3;
		options.Save();
		NextRun();
		options = StartGame();
		Assert.Equal("Android", CurrentQuality());
		Assert.Equal(IgGameOptions.normalQualityLevel, options.qualityLevel);
		Assert.Equal(3, options.musicVolume);

		// five minutes of play confirm it
		ChooseInOptions(options, IgGameOptions.hiQualityLevel);
		NextRun();
		options = StartGame();
		options.Save();
		// The wait plus two frames, so the confirmation has been reached when the run ends.
		EngineHost.RunFrames((int)(IgGameOptions.waitAfterChangeQuality / EngineHost.frameTime) + 2);
		NextRun();
		StartGame();
		Assert.Equal("Android Good", CurrentQuality());
	}

	[Fact]
	public void SlowGameShowsTheLowFpsHintOnce()
	{
		StartGame();
		IgDialogUI dialog = MakeDialog();
		string hint = new IgLocString(IgLocTag.GUI_HIRES).text;
		// 0.1 s per frame is 10 fps.
		EngineHost.frameTime = 0.1f;

		// The hint does not appear within the first 50 s of slowness but does appear by 70 s. The
		// next run shows nothing even after 80 s.
		Assert.False(RunWatching(dialog, 50f, hint));
		Assert.True(RunWatching(dialog, 20f, hint));

		NextRun();
		StartGame();
		dialog = MakeDialog();
		Assert.False(RunWatching(dialog, 80f, hint));
	}

	[Fact]
	public void LowFpsMonitorWaitsForLongSlownessOutsideLoadingAndNotOnLowQuality()
	{
		IgGameOptions options = StartGame();
		IgDialogUI dialog = MakeDialog();
		string hint = new IgLocString(IgLocTag.GUI_HIRES).text;

		// slow spells broken by smooth ones
		for(int i = 0; i < 4; i++)
		{
			EngineHost.frameTime = 0.1f;
			Assert.False(RunWatching(dialog, 40f, hint));
			EngineHost.frameTime = 1f / 30f;
			Assert.False(RunWatching(dialog, 3f, hint));
		}

		// a loading screen holds the monitor
		object loading = new object();
		// Unlock takes the same owner object as the lock.
		options.lockControlFPS.Lock(loading);
		EngineHost.frameTime = 0.1f;
		Assert.False(RunWatching(dialog, 80f, hint));
		options.lockControlFPS.Unlock(loading);

		// on low quality there is nothing lower to advise
		ChooseInOptions(options, IgGameOptions.lowQualityLevel);
		NextRun();
		StartGame();
		dialog = MakeDialog();
		EngineHost.frameTime = 0.1f;
		Assert.False(RunWatching(dialog, 80f, hint));
	}
}
