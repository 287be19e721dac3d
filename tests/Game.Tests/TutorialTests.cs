using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
	// A unit's spawn that the tutorial spawns itself
	static IgSpawn Spawn(bool player, string statId, int row, int col)
	{
		IgSpawn spawn = BattleLevel.AddSpawn(player, statId, IgGrid.i.CalcCellCenter(row, col));
		spawn.auto = false;
		return spawn;
	}

	// ELDEDEX_Mini_Tutorial_3 started from the menu at the easy difficulty, with the tutorial on: its scene holds the
	// spawns of Teddy, Cactus and a bandit. In its first stage the tutorial blocks the player and the AI and plays the
	// lesson itself: its dialog of Data/Novell, then Cactus attacks the bandit, then tells what the skill does on the
	// dialog. In the second the blocks go, the AI plays, Cactus has his action points back and the task is to kill the
	// enemy; the enemy dead, the mini tutorial is won and its mission end comes up.
	[Fact]
	public void MiniTutorialPlaysItsLessonThenLetsThePlayerWin()
	{
		var parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator("mini_tutor_3");
		parameters.difficulty = IgMissionDifficulty.EASY;
		parameters.SetupTeam();
		IgMissionLoader.Parameters = parameters;
		BattleLevel.Load("ELDEDEX_Mini_Tutorial_3", () =>
		{
			BattleTests.BuildScene(new[] { "......", "......", "......", "......", "......", "......" });
			ELDEDEX_Mini_Tutorial_3 mission = new GameObject("Mission").AddComponent<ELDEDEX_Mini_Tutorial_3>();
			mission.spawnTeddy = Spawn(true, "CHA_Assault_1", 0, 0);
			mission.spawnKaktus = Spawn(true, "CHA_Sniper_1", 2, 2);
			mission.spawnEnemy1 = Spawn(false, "ENM_BanditHood", 3, 2);
			mission.pointCenter = new GameObject("Center").transform;
		});
		BattleLevel.SeenBonusHints();
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		IgUnit cactus = Array.Find(IgUnit.units, u => u.statId == "CHA_Sniper_1");
		IgUnit bandit = Array.Find(IgUnit.units, u => u.team.isAITeam);
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.False(IgAi.i.enableAi);
		Assert.True(IgTutorialHacks.blockNextTurn);
		Assert.True(IgTutorialHacks.blockUnitMove);

		var said = new List<string>();
		for (int frame = 0; frame < 2000 && !IgAi.i.enableAi; ++frame)
		{
			EngineHost.RunFrame();
			if (hud.Dialog.panel.gameObject.activeSelf && !said.Contains(hud.Dialog.text.Text))
				said.Add(hud.Dialog.text.Text);
		}
		Assert.Equal(new[] { "Cactus, take your position and keep them out of the fight.",
			"Some skills take the enemy out of the fight for a while." }, said);
		Assert.Equal(6 - 4, bandit.health);
		Assert.Equal(cactus.maxAp, cactus.ap);
		Assert.True(IgAi.i.enableAi);
		Assert.False(IgTutorialHacks.blockNextTurn);
		Assert.False(IgTutorialHacks.blockUnitMove);
		EngineHost.RunFrames(60);
		Assert.Equal("Kill the enemy", hud.TaskPanel.lines[0].text.Text);

		Assert.True(IgCombat.i.TryUseSkill(cactus.parms.primary, bandit));
		for (int frame = 0; frame < 2000 && !hud.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.True(bandit.dead);
		Assert.Equal(IgGameState.VICTORY, game.gameState);
		Assert.True(hud.MissionEnd.gameObject.activeSelf);
		Assert.True(IgPlayerProfile.i.IsMissionComplete("mini_tutor_3"));
	}

	// A lesson of the mini tutorial (Mini_Tutorial, the lesson the mission's variant) from its scene, the player's
	// place spawning the lesson's soldier
	static void LoadMiniTutorial(string mission)
	{
		var parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator(mission);
		parameters.difficulty = IgMissionDifficulty.EASY;
		parameters.SetupTeam();
		IgMissionLoader.Parameters = parameters;
		BattleLevel.Load(parameters.mission.scene, () =>
		{
			BattleTests.BuildScene(new[] { "......", "......", "......", "......", "......", "......" });
			Mini_Tutorial script = new GameObject("Mission").AddComponent<Mini_Tutorial>();
			Views.Set(script, "playerPlace", Spawn(true, "*", 2, 2));
		});
		BattleLevel.SeenBonusHints();
	}

	// The sprint lesson tells what the skill does on the HUD's tutorial text, for a time after the length of the text,
	// then gives its task
	[Fact]
	public void MiniTutorialLessonShowsItsText()
	{
		LoadMiniTutorial("MT_SPRINT");
		IgCombatUI hud = IgCombatUI.i;
		for (int frame = 0; frame < 600 && !hud.TutorialText.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.Equal("The sprint gives extra action points for moving.", Views.Text(hud.TutorialText.GetComponentInChildren<IgLocalized>()));

		Views.Run(2f);
		Assert.True(hud.TutorialText.gameObject.activeSelf);
		Views.Run(2f);
		Assert.False(hud.TutorialText.gameObject.activeSelf);
		Assert.Equal("Use the sprint", hud.TaskPanel.lines[0].text.Text);
	}

	// A mini tutorial at its end (here one with no lesson, as every lesson's targets are of a stat the data lacks): the
	// mission is won and the HUD brings in the tutorial's finish panel
	[Fact]
	public void MiniTutorialEndsOnItsFinishPanel()
	{
		LoadMiniTutorial("mini_tutor_3");
		IgCombatUI hud = IgCombatUI.i;
		Assert.False(hud.TutorialFinish.gameObject.activeSelf);
		for (int frame = 0; frame < 600 && !hud.TutorialFinish.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.True(hud.TutorialFinish.gameObject.activeSelf);
		Assert.True(IgPlayerProfile.i.IsMissionComplete("mini_tutor_3"));
	}

	// The tutorial's blocks: SetAll blocks every input but those set one by one (the hidden buttons, the mission save),
	// and the HUD's end turn button then does nothing; ResetAll lifts them all, the cells' info too, and tells of it
	[Fact]
	public void TutorialBlocksHoldTheHudUntilLifted()
	{
		BattleLevel.Load(() => BattleTests.BuildScene());
		IgCombatUI hud = IgCombatUI.i;
		int changes = 0;
		Action onChange = () => ++changes;
		IgTutorialHacks.OnChangeBlock += onChange;
		IgTutorialHacks.selectableCell = new IgCoord(1, 1);

		IgTutorialHacks.SetAll();
		Assert.True(IgTutorialHacks.blockInput);
		Assert.True(IgTutorialHacks.blockNextTurn);
		Assert.True(IgTutorialHacks.blockUnitAttack);
		Assert.False(IgTutorialHacks.hideButtonUnitAttack);
		Assert.False(IgTutorialHacks.blockMissionSave);
		Assert.Null(IgTutorialHacks.selectableCell);
		Assert.True(IgTutorialHacks.IsUnitAttackBlocked(null));
		Assert.True(UIManager.instance.Tap((IUIObject)hud.NextTurnButton.button.Control));
		EngineHost.RunFrames(30);
		Assert.True(IgCombat.i.turnTeam.isPlayerTeam);
		Assert.Equal(IgControlButtonBase.State.Normal, hud.NextTurnButton.CurrentState);

		IgTutorialHacks.HideAllButtons();
		IgTutorialHacks.BlockAllCellsInfo(true);
		IgTutorialHacks.blockMissionSave = true;
		changes = 0;
		IgTutorialHacks.ResetAll();
		IgTutorialHacks.OnChangeBlock -= onChange;
		Assert.False(IgTutorialHacks.blockNextTurn);
		Assert.False(IgTutorialHacks.hideButtonUnitAttack);
		Assert.False(IgTutorialHacks.blockMissionSave);
		Assert.False(IgTutorialHacks.blockCellsInfo);
		Assert.True(changes > 0);
		Assert.True(UIManager.instance.Tap((IUIObject)hud.NextTurnButton.button.Control));
		Assert.Equal(IgControlButtonBase.State.Waiting, hud.NextTurnButton.CurrentState);
	}
}
