using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its views on a fresh GameTest, so the static instances it reads (IgLoadingUI.i,
/// IgDatabase.i, IgPlayerProfile.i) belong to that test alone.
/// </summary>
public class LoadingScreenTests : GameTest
{
	/// <summary>
	/// Searches inactive children as well, and matches on the name of the method the button
	/// invokes. First throws if no button invokes that method.
	/// </summary>
	static UIButton Button(IgLoadingUI ui, string method)
	{
		return ui.GetComponentsInChildren<UIButton>(true).First(b => b.methodToInvoke == method);
	}

	// The loading screen from the prefab of the Start scene's loadingUIPrefab
	internal static IgLoadingUI Create()
	{
		// The screen is reached through the static instance that Create sets, not through a return
		// value.
		IgLoadingUI.Create(Resources.Load<GameObject>("Prefabs/UI/LoadingUI"));
		return IgLoadingUI.i;
	}

	static UIButton DifficultyButton(IgLoadingUI ui, IgMissionDifficulty difficulty)
	{
		// diffBtns is indexed by IgMissionDifficultyIndex, so the difficulty is cast before the
		// lookup.
		return ui.diffBtns[(IgMissionDifficultyIndex)difficulty];
	}

	// A mission chosen in the menu: the loading screen comes in with its tips, loads the level, and the mission waits
	// on it for the player's difficulty; a difficulty not yet earned cannot be pressed
	[Fact]
	public void MissionFromTheMenuWaitsOnTheLoadingScreenForTheDifficulty()
	{
		const string scene = "ELDEDEX_Mission_1";
		IgLoadingUI ui = Create();
		EngineHost.levels.Add(scene);
		EngineHost.scenes[scene] = BattleTests.BuildScene;
		IgUnit.units = new IgUnit[0];
		IgUnit.nongameUnits = new IgUnit[0];
		// the loading screen of the start goes away before the menu
		ui.Dismiss();
		Views.Run(1f);
		Assert.False(ui.isActive);

		IgMissionParameters parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator("ELDEDEX_1");
		parameters.difficulty = IgMissionDifficulty.EASY;
		IgPlayerProfile.i.team = new string[] { "CHA_Assault_1" };
		parameters.SetupTeam();
		IgMissionLoader.LoadMission(parameters);
		// The wait is capped at 300 frames so a difficulty panel that never shows fails the
		// asserts below rather than hanging the test.
		for (int frame = 0; frame < 300 && !ui.difficulty.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();

		Assert.Equal(scene, Application.loadedLevelName);
		Assert.True(ui.isActive);
		Assert.True(ui.difficulty.gameObject.activeSelf);
		Assert.StartsWith("TIP_ON_LOAD_", StartTip(ui.tipsText.text));
		// HARD is locked because the profile holds no win of this mission.
		Assert.Equal(UIButton.CONTROL_STATE.DISABLED, DifficultyButton(ui, IgMissionDifficulty.HARD).controlState);
		Assert.Equal(IgGameState.INIT, IgGame.i.gameState);

		// the bar runs up to the end of the level's load, and the mission waits for the player as long as he likes
		Views.Run(3f);
		Assert.Equal(1f, ui.progress.Value);
		// Tapping the locked HARD button must leave the panel up and the game still in INIT.
		Views.Tap(DifficultyButton(ui, IgMissionDifficulty.HARD));
		EngineHost.RunFrames(2);
		Assert.True(ui.difficulty.gameObject.activeSelf);
		Assert.Equal(IgGameState.INIT, IgGame.i.gameState);
		Views.Tap(DifficultyButton(ui, IgMissionDifficulty.EASY));
		Views.Run(2f);
		Assert.False(ui.isActive);
		Assert.Equal(IgGameState.COMBAT, IgGame.i.gameState);
		Assert.Equal(IgMissionDifficulty.EASY, IgGame.i.missionParams.difficulty);
	}

	// The tag of the start tip the balloon shows
	static string StartTip(string text)
	{
		// Tries TIP_ON_LOAD_1 to TIP_ON_LOAD_99. When no tip's text matches, the text itself comes
		// back, so a failing StartsWith shows what was on screen.
		for (int n = 1; n < 100; ++n)
		{
			IgLocalizationTag tag = new IgLocalizationTag("TIP_ON_LOAD_" + n);
			if (IgLocalization.i.IsString(tag) && IgLocalization.i.GetString(tag) == text)
				return tag.tag;
		}
		return text;
	}

	// The difficulties of a mission open one by one with its victories: each button shows whether it was won
	[Fact]
	public void DifficultiesOfAMissionOpenWithItsVictories()
	{
		IgLoadingUI ui = Create();
		EngineHost.RunFrames(2);
		IgMissionParameters parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator("ELDEDEX_1");
		// An EASY win is what opens HARD below; NORMAL stays uncompleted, so each icon follows its
		// own difficulty's win.
		IgPlayerProfile.i.SetMissionCompleted("ELDEDEX_1", IgMissionDifficulty.EASY);
		var chosen = new List<IgMissionDifficulty>();

		ui.ShowDifficultySelection(parameters, chosen.Add);
		Views.Run(1f);
		Assert.Equal(UIButton.CONTROL_STATE.NORMAL, DifficultyButton(ui, IgMissionDifficulty.HARD).controlState);
		Assert.Equal("CHALLENGE_COMPLETE", ui.completeIcons[(IgMissionDifficultyIndex)IgMissionDifficulty.EASY].icontag);
		Assert.Equal("CHALLENGE_UNCOMPLETE", ui.completeIcons[(IgMissionDifficultyIndex)IgMissionDifficulty.NORMAL].icontag);
		Views.Tap(DifficultyButton(ui, IgMissionDifficulty.HARD));
		EngineHost.RunFrames(1);
		Assert.Equal(new[] { IgMissionDifficulty.HARD }, chosen);
		Views.Run(1f);
		Assert.False(ui.isActive);
		Assert.False(ui.difficulty.gameObject.activeSelf);
	}

	// The game data could not be read: the error shows, with a retry only when there is one, which comes when the
	// error has gone
	[Fact]
	public void GameDataErrorOffersTheRetryItWasGiven()
	{
		IgLoadingUI ui = Create();
		new GameObject("GUI").AddComponent<IgGUIManager>();
		EngineHost.RunFrames(2);
		IgGUIInputHelper retry = Views.Get<IgGUIInputHelper>(ui, "errorGameDataButton");
		int retries = 0;

		// Without a retry the error shows with no retry button.
		ui.ShowGameDataError(null);
		Views.Run(1f);
		Assert.True(ui.errorGameData.gameObject.activeSelf);
		Assert.False(retry.gameObject.activeSelf);

		ui.ShowGameDataError(() => ++retries);
		Views.Run(1f);
		Assert.True(retry.gameObject.activeSelf);
		Views.Tap(retry);
		// The retry does not run on the tap itself. It runs once the views have run on, by which
		// time the error panel is gone.
		Assert.Equal(0, retries);
		Views.Run(1f);
		Assert.Equal(1, retries);
		Assert.False(ui.errorGameData.gameObject.activeSelf);
	}

	// While the player is asked to tap, he may ask for another of the big tips (its balloon shown); tapping goes on
	[Fact]
	public void TapToContinueOffersAnotherTip()
	{
		IgLoadingUI ui = Create();
		EngineHost.RunFrames(2);
		ui.Dismiss();
		Views.Run(1f);
		string[] tags = { "TIP_ON_LOAD_1", "TIP_ON_LOAD_2", "TIP_ON_LOAD_3" };
		// Three big tips, so the tip asked for can differ from the one first shown.
		IgGameTips[] tips = Array.ConvertAll(tags, t => new IgGameTips { id = new IgLocalizationTag(t), type = IgGameTips.Type.Big });
		int continued = 0;

		ui.BringIn(tips);
		Views.Run(1f);
		string first = StartTip(ui.tipsText.text);
		Assert.Contains(first, tags);
		ui.ShowTapToContinue(() => ++continued);
		Views.Run(1f);
		Assert.True(ui.newHintPanel.gameObject.activeSelf);
		Views.Tap(Button(ui, "OnNewHint"));
		EngineHost.RunFrames(1);
		string second = StartTip(ui.tipsText.text);
		Assert.Contains(second, tags);
		Assert.NotEqual(first, second);

		Views.Tap(Button(ui, "OnContinue"));
		Views.Run(1f);
		Assert.Equal(1, continued);
		Assert.False(ui.isActive);
	}
}
