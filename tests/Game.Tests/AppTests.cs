using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AppTests : GameTest
{
	static int Frames(float seconds)
	{
		// Rounding rather than truncation keeps float error from dropping a frame.
		return (int)Math.Round(seconds / EngineHost.frameTime);
	}

	[Fact]
	public void PulsesComeEveryPeriodUntilRemoved()
	{
		List<float> steps = new List<float>();
		Action<float> pulse = dt => steps.Add(dt);
		IgApp.i.AddPulse(pulse, 1f);

		EngineHost.RunFrames(Frames(10.5f));
		// Ten full periods fit in 10.5 s, and one more is allowed for frame rounding.
		Assert.InRange(steps.Count, 10, 11);
		foreach(float dt in steps)
			Assert.InRange(dt, 1f, 1f + EngineHost.frameTime + 0.001f);

		IgApp.i.RemovePulse(pulse);
		int count = steps.Count;
		EngineHost.RunFrames(Frames(3f));
		Assert.Equal(count, steps.Count);
	}

	[Fact]
	public void PauseSavesTheProfileToDiskAndFocusIsPassedOn()
	{
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		List<bool> focus = new List<bool>();
		IgApp.i.onFocus += f => focus.Add(f);
		IgPlayerProfile.i.AddMoney(1230);
		int money = IgPlayerProfile.i.money;

		// Focus is lost before the pause, as a platform sends them, and only the focus reaches
		// onFocus.
		IgApp.i.gameObject.SendMessage("OnApplicationFocus", false);
		IgApp.i.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Equal(new[] { false }, focus);

		// the game is killed while in the background
		NextRun();
		// The money read back in the new run proves the pause wrote the profile to disk.
		Assert.Equal(money, IgPlayerProfile.i.money);
	}

	[Fact]
	public void QuitSavesAndStopsAfterTheShutdown()
	{
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		IgPlayerProfile.i.AddGems(7);
		// Quitting loads "Start", so it must be in the build's levels.
		EngineHost.levels.Add("Start");
		int quits = 0;
		IgApp.i.onQuit += () => quits++;

		IgApp.i.Quit();
		Assert.True(IgApp.i.isProcessQuitting);
		EngineHost.RunFrames(Frames(10f));

		Assert.True(EngineHost.hasQuit);
		Assert.Equal(1, quits);
		Assert.Equal("Start", Application.loadedLevelName);
		NextRun();
		Assert.Equal(7, IgPlayerProfile.i.gems);
	}

	[Fact]
	public void SystemQuitIsHeldUntilTheShutdownIsDone()
	{
		int quits = 0;
		IgApp.i.onQuit += () => quits++;

		Application.Quit();
		EngineHost.RunFrame();
		// After one frame the system quit is still held while the shutdown runs.
		Assert.False(EngineHost.hasQuit);
		Assert.True(IgApp.i.isProcessQuitting);
		Assert.Equal(0, quits);

		EngineHost.RunFrames(Frames(10f));
		Assert.True(EngineHost.hasQuit);
		Assert.Equal(1, quits);
	}

	// A mission level loads with its geometry scene: the level comes first, then the geometry is added to it
	[Fact]
	public void LoadLevelAsyncLoadsTheLevelWithItsGeometryAndReportsProgress()
	{
		List<string> built = new List<string>();
		EngineHost.scenes["Level_1"] = () => { built.Add("Level_1"); new GameObject("Level object"); };
		EngineHost.scenes["Level_1_geometry"] = () => { built.Add("Level_1_geometry"); new GameObject("Geometry object"); };
		GameObject menuObject = new GameObject("Menu object");
		List<bool> finished = new List<bool>();

		IgProgress progress = IgApp.i.LoadLevelAsync("Level_1", new[] { "Level_1_geometry" }, ok => finished.Add(ok));
		Assert.False(progress.isDone);
		float last = progress.progress;
		Assert.True(last < 1f);
		// Capped at 30 frames, and progress must never go backwards.
		for(int frame = 0; frame < 30 && !progress.isDone; frame++)
		{
			EngineHost.RunFrame();
			Assert.True(progress.progress >= last);
			last = progress.progress;
		}
		EngineHost.RunFrame();

		Assert.True(progress.isDone);
		Assert.Equal(1f, progress.progress);
		Assert.Equal(new[] { true }, finished);
		Assert.Equal("Level_1", IgApp.i.loadedLevelName);
		Assert.Equal(new[] { "Level_1", "Level_1_geometry" }, built);
		Assert.NotNull(GameObject.Find("Level object"));
		Assert.NotNull(GameObject.Find("Geometry object"));
		// Unity's == treats the destroyed menu object as null.
		Assert.True(menuObject == null);
	}

	// A level that is not in the build is refused: the scene stays and the caller hears that the load failed
	[Fact]
	public void LoadLevelAsyncOfALevelNotInTheBuildFailsAndKeepsTheScene()
	{
		EngineHost.scenes["Depot_3"] = () => new GameObject("Level object");
		GameObject menuObject = new GameObject("Menu object");
		List<bool> finished = new List<bool>();

		IgProgress progress = IgApp.i.LoadLevelAsync("Depot_3_typo", null, ok => finished.Add(ok));
		EngineHost.RunFrames(30);

		Assert.True(progress.isDone);
		Assert.Equal(new[] { false }, finished);
		Assert.True(menuObject != null);
		Assert.Null(GameObject.Find("Level object"));
		Assert.NotEqual("Depot_3_typo", Application.loadedLevelName);
	}

	[Fact]
	public void InvokeActionRunsOnTheNextFrame()
	{
		int calls = 0;
		IgApp.i.InvokeAction(() => calls++);
		// A null action is accepted and never called: the count stays at 1.
		IgApp.i.InvokeAction(null);
		Assert.Equal(0, calls);
		EngineHost.RunFrame();
		Assert.Equal(1, calls);
		EngineHost.RunFrames(3);
		Assert.Equal(1, calls);
	}
}
