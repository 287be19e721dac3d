using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CombatUITests : GameTest
{
	// The player on the combat HUD of a mission: a tap on a team button of the unit actions panel selects that unit
	// (the button waits out a double tap), the panel shows its actions and the camera brings the unit, off the screen
	// at the far end of the level, into its focus area; a tap on the end turn button of the main panel hands the turn
	// to the AI, the button shows the sand clock meanwhile, and the turn comes back to the player
	[Fact]
	public void PlayerSelectsUnitAndEndsTurn()
	{
		// Two player units, at the first cell and the last cell of a 20-column, four-row level.
		BattleLevel.Load(() => BattleTests.BuildScene(new[] { "P...................", "....................", ".H..................", "...................P" }));
		IgCombat combat = IgCombat.i;
		IgCombatUI hud = IgCombatUI.i;
		IgUnit other = Array.Find(IgUnit.units, u => u.team.isPlayerTeam && u != combat.activeAlly);
		// The other unit must start off the screen, so the later InFocus check proves the camera
		// moved.
		Assert.False(IgCamera.i.camera.pixelRect.Contains(IgCamera.i.camera.WorldToScreenPoint(other.position)));

		Assert.True(UIManager.instance.Tap((IUIObject)hud.UnitActions.teamButtons[0].button.Control));
		// Twelve frames let the button wait out its double-tap window before the selection
		// happens.
		EngineHost.RunFrames(12);
		Assert.Same(other, combat.activeAlly);
		Assert.Same(other.parms.primary, hud.UnitActions.GetRightButtonSkill(0));
		Assert.True(hud.UnitActions.rightPanel.gameObject.activeInHierarchy);
		EngineHost.RunFrames(60);
		Assert.True(CameraTests.InFocus(other));

		var turns = new List<string>();
		// Each turn start records the team and the end turn button's state at that moment.
		IgGame.i.TurnStartEvent += () => turns.Add(combat.turnTeam.name + " " + hud.NextTurnButton.CurrentState);
		Assert.True(UIManager.instance.Tap((IUIObject)hud.NextTurnButton.button.Control));
		Assert.Equal(IgControlButtonBase.State.Waiting, hud.NextTurnButton.CurrentState);
		// At most 600 frames. A turn that never comes back fails the check below instead of
		// hanging the run.
		for (int frame = 0; frame < 600 && turns.Count < 2; ++frame)
			EngineHost.RunFrame();

		Assert.Equal(new[] { "AI Waiting", "Player Normal" }, turns);
	}

	// In a mission started from the main menu after the game's start (its loading screen kept), the back key in the
	// pause menu resumes the play; the item bar eases back to its item, and once it stands still the end turn button
	// takes the player's tap
	[Fact]
	public void BackKeyInThePauseMenuResumesThePlay()
	{
		StartMissionAfterTheStart();
		IgCombatUI hud = IgCombatUI.i;
		EngineHost.RunFrames(60);
		Assert.True(Views.Tap(hud.IngameMenuButton.button));
		EngineHost.RunFrames(60);
		Assert.True(IgGame.i.isPaused);

		EngineHost.PressKey(KeyCode.Escape);
		Views.Run(1f);
		Assert.False(IgGame.i.isPaused);
		Assert.True(Views.Tap(hud.NextTurnButton.button));
		Assert.Equal(IgControlButtonBase.State.Waiting, hud.NextTurnButton.CurrentState);
	}

	// The unit of the player's team that holds the resurrection skill falls: the HUD puts the two resurrection FX
	// (from their prefabs) over its body, the waiting one playing since the unit may be brought back and nobody of
	// its team can do it now
	[Fact]
	public void FallenUnitGetsResurrectionFx()
	{
		BattleLevel.Load(BattleTests.BuildScene);
		IgCombatUI hud = IgCombatUI.i;
		IgUnit fallen = Array.Find(IgUnit.units, u => u.team.isPlayerTeam && u.parms.resurrect != null);

		fallen.Kill(IgUnit.DieReason.Unknown);
		EngineHost.RunFrames(100);

		ParticleSystem[] fx = hud.GetComponentsInChildren<ParticleSystem>();
		Assert.Equal(2, fx.Length);
		Assert.True(fx[0].isPlaying);
		Assert.False(fx[1].isPlaying);
	}

	// The level of a mission with the shipped HUD and the default mission script, for the mission the data gives for its scene
	static void AddMissionLevel(string scene)
	{
		EngineHost.levels.Add(scene);
		// The level is built when the engine loads that scene name. It must be registered before
		// the mission is loaded.
		EngineHost.scenes[scene] = () =>
		{
			BattleTests.BuildScene();
			new GameObject("Mission").AddComponent<IgMissionScriptDefault>();
		};
	}

	// The main menu, and the mission chosen in it loaded through the loading screen, run until the combat (its
	// difficulty picked on the loading screen)
	static void StartMissionFromMenu()
	{
		MenuScene.Load();
		EngineHost.RunFrames(100);
		AddMissionLevel("ELDEDEX_Mission_1");
		IgMissionParameters parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator("ELDEDEX_1");
		parameters.SetupTeam();
		IgMissionLoader.LoadMission(parameters);
		RunUntilCombat();
	}

	// The game's start (behind the licence check) to the main menu, where the player takes the first mission with his
	// team (Play, GO, GO); the mission loaded through the start's loading screen, run until the combat
	internal static void StartMissionAfterTheStart()
	{
		StartTests.StartBehindTheLicence();
		// Up to 600 frames for the menu scene to load, then 200 more for it to settle.
		for (int frame = 0; frame < 600 && Application.loadedLevelName != MenuScene.name; ++frame)
			EngineHost.RunFrame();
		EngineHost.RunFrames(200);
		AddMissionLevel("ELDEDEX_Mission_1");
		IgMainMenu_Logic menu = UnityEngine.Object.FindObjectOfType<IgMainMenu_Logic>();
		MenuViews.Press(menu.demoLogic.playbtn);
		MenuViews.Press(menu.missionsLogic.goButton);
		MenuViews.Press(menu.teamLogic.goButton);
		RunUntilCombat();
	}

	static void RunUntilCombat()
	{
		// isInstantiated is checked first so IgGame.i is not read before the level has made it.
		for (int frame = 0; frame < 600 && !(IgGame.isInstantiated && IgGame.i.gameState == IgGameState.COMBAT); ++frame)
		{
			EngineHost.RunFrame();
			// the menu's loading screen has no buttons of its own: its easy button's handler
			if (IgLoadingUI.i.difficulty.gameObject.activeSelf)
				IgLoadingUI.i.SendMessage("OnEasy");
		}
		Assert.Equal(IgGameState.COMBAT, IgGame.i.gameState);
	}

	// The mission end menu once it has come in
	static IgMissionEndMenu MissionEnd()
	{
		for (int frame = 0; frame < 600 && !IgCombatUI.i.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		return IgCombatUI.i.MissionEnd.GetComponent<IgMissionEndMenu>();
	}

	// The player presses the mission end's back button until the game leaves the level
	static void LeaveMissionEnd(IgMissionEndMenu end)
	{
		string level = Application.loadedLevelName;
		// Each press runs 200 frames. Pressing stops once the level changes, and is bounded at six
		// so a stuck end screen cannot loop forever.
		for (int press = 0; press < 6 && Application.loadedLevelName == level; ++press)
		{
			Views.Tap(end.backButton);
			EngineHost.RunFrames(200);
		}
	}

	// A mission started from the menu is won: the mission end comes in and tallies the reward; its back button
	// (pressed through the tally) takes the game through IgGame.PostMission to the next mission, whose level
	// reaches its combat with its HUD
	[Fact]
	public void WonMissionEndLeadsToTheNextMission()
	{
		StartMissionFromMenu();
		Array.Find(IgUnit.units, u => u.team.isAITeam).Kill(IgUnit.DieReason.Unknown);
		IgMissionEndMenu end = MissionEnd();
		Assert.Equal(IgGameState.VICTORY, IgGame.i.gameState);
		// 900 frames let the tally finish before its total is compared with the reward.
		EngineHost.RunFrames(900);
		Assert.Equal(IgGame.i.reward.totalMoney.ToString(), end.total.Text);

		// The next mission's level must be registered before the back button loads it.
		AddMissionLevel("ELDEDEX_Mission_2");
		LeaveMissionEnd(end);
		RunUntilCombat();
		Assert.Equal("ELDEDEX_2", IgGame.i.missionParams.mission.ident);
		Assert.True(IgCombatUI.i.MainPanel.gameObject.activeSelf);
		Assert.True(IgCombatUI.i.NextTurnButton.gameObject.activeInHierarchy);
	}

	// In a mission the HUD's menu button pauses the game under the pause menu, whose back button resumes the play;
	// its options, its help (the guide's topics) and the active challenges come and go back to it; its exit, confirmed,
	// gives the mission up: the mission end's back button leads to the main menu, and a second mission started from
	// there reaches its combat with its HUD
	[Fact]
	public void PauseMenuResumesShowsOptionsAndGivesTheMissionUp()
	{
		StartMissionFromMenu();
		IgCombatUI hud = IgCombatUI.i;
		IgGamePauseMenu menu = IgGamePauseMenu.i;
		EngineHost.RunFrames(60);
		Assert.True(Views.Tap(hud.IngameMenuButton.button));
		EngineHost.RunFrames(60);
		Assert.True(menu.isShow);
		Assert.True(IgGame.i.isPaused);
		Assert.False(IgInput.i.IsEnabled);

		Views.Tap(Views.Get<IgGUIInputHelper>(menu, "backButton"));
		EngineHost.RunFrames(60);
		Assert.False(menu.isShow);
		Assert.False(IgGame.i.isPaused);
		Assert.True(IgInput.i.IsEnabled);
		Assert.True(hud.MainPanel.gameObject.activeSelf);

		Views.Tap(hud.IngameMenuButton.button);
		EngineHost.RunFrames(60);
		Views.Tap(Views.Get<IgGUIInputHelper>(menu, "optionsBtn"));
		EngineHost.RunFrames(60);
		Assert.True(IgOptionsMenu.i.IsShow);
		Views.Tap(IgOptionsMenu.i.backBtn);
		EngineHost.RunFrames(60);
		Assert.False(IgOptionsMenu.i.IsShow);
		Views.Tap(Views.Get<IgGUIInputHelper>(menu, "helpBtn"));
		Views.Run(1f);
		IgGuideTitle guide = IgGuideTitle.i;
		Assert.Equal(new[] { "Battle screen", "Squad", "Soldier info" }, Array.ConvertAll(guide.panel.GetComponentsInChildren<SpriteText>(), t => t.Text));
		Assert.True(Views.Tap(guide.buttonBack));
		Views.Run(1f);
		Assert.False(guide.panel.gameObject.activeSelf);
		Assert.True(menu.isShow);
		Views.Tap(Views.Get<IgGUIInputHelper>(menu, "challengesBtn"));
		Views.Run(1f);
		Assert.True(IgChallengeActiveList.i.IsShow);
		Views.Tap(Views.Get<IgGUIInputHelper>(menu, "backButton"));
		Views.Run(1f);
		Assert.False(IgChallengeActiveList.i.IsShow);

		IgGUIInputHelper exit = Views.Get<IgGUIInputHelper>(menu, "exitGameBtn");
		// The first tap asks for confirmation. The second, 30 frames later, gives the mission up.
		Views.Tap(exit);
		EngineHost.RunFrames(30);
		Views.Tap(exit);
		IgMissionEndMenu end = MissionEnd();
		Assert.Equal(IgGameState.SURRENDER, IgGame.i.gameState);
		LeaveMissionEnd(end);
		Assert.Equal(MenuScene.name, Application.loadedLevelName);

		// The loader's parameters start the same mission again from the main menu.
		IgMissionLoader.LoadMission(IgMissionLoader.Parameters);
		RunUntilCombat();
		Assert.True(IgCombatUI.i.MainPanel.gameObject.activeSelf);
		Assert.True(IgCombatUI.i.NextTurnButton.gameObject.activeInHierarchy);
	}
}
