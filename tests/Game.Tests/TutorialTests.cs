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
		// The lambda fills the scene while the level loads, so the mission component has its
		// spawns by the time it starts.
		BattleLevel.Load("ELDEDEX_Mini_Tutorial_3", () =>
		{
			// The grid is 6 by 6 and empty. Teddy stands at (0,0), Cactus at (2,2) and the bandit
			// at (3,2), one row past Cactus.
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
		// The lesson ends when the tutorial turns the AI on. The 2000-frame bound means a stalled
		// lesson fails at the asserts instead of hanging.
		for (int frame = 0; frame < 2000 && !IgAi.i.enableAi; ++frame)
		{
			EngineHost.RunFrame();
			// Each distinct text is recorded once, in the order it shows. The same text seen on
			// later frames is not added again.
			if (hud.Dialog.panel.gameObject.activeSelf && !said.Contains(hud.Dialog.text.Text))
				said.Add(hud.Dialog.text.Text);
		}
		Assert.Equal(new[] { "Cactus, take your position and keep them out of the fight.",
			"Some skills take the enemy out of the fight for a while." }, said);
		// The lesson's attack leaves the bandit with no action points, while Cactus gets his full
		// points back.
		Assert.Equal(0, bandit.ap);
		Assert.Equal(cactus.maxAp, cactus.ap);
		Assert.True(IgAi.i.enableAi);
		Assert.False(IgTutorialHacks.blockNextTurn);
		Assert.False(IgTutorialHacks.blockUnitMove);
		EngineHost.RunFrames(60);
		Assert.Equal("Kill the enemy", hud.TaskPanel.lines[0].text.Text);

		// The test expects two uses of the primary skill to kill the bandit.
		for (int shot = 0; shot < 2; ++shot)
			Assert.True(IgCombat.i.TryUseSkill(cactus.parms.primary, bandit));
		for (int frame = 0; frame < 2000 && !hud.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.True(bandit.dead);
		Assert.Equal(IgGameState.VICTORY, game.gameState);
		Assert.True(hud.MissionEnd.gameObject.activeSelf);
		Assert.True(IgPlayerProfile.i.IsMissionComplete("mini_tutor_3"));
	}

	// A lesson of the mini tutorial (Mini_Tutorial, the lesson the mission's variant) from its scene, the player's
	// place spawning the lesson's soldier in the middle of a field of 25 by 25 cells, room for the dummies that come
	// from 10 cells away; the scene's waypoint marks the cells the lesson sends the soldier to
	static void LoadMiniTutorial(string mission)
	{
		var parameters = new IgMissionParameters();
		parameters.mission = IgDatabase.i.GetMissionByIdentificator(mission);
		parameters.difficulty = IgMissionDifficulty.EASY;
		parameters.SetupTeam();
		IgMissionLoader.Parameters = parameters;
		BattleLevel.Load(parameters.mission.scene, () =>
		{
			// new string[25] gives 25 rows, and each becomes 25 dots. The soldier at (12,12) then
			// has 12 cells on every side, so dummies 10 cells away land between rows 2 and 22.
			BattleTests.BuildScene(Array.ConvertAll(new string[25], row => new string('.', 25)));
			Mini_Tutorial script = new GameObject("Mission").AddComponent<Mini_Tutorial>();
			Views.Set(script, "playerPlace", Spawn(true, "*", 12, 12));
			Views.Set(script, "waypoint", new GameObject("Waypoint").AddComponent<IgWaypoint>());
		});
		BattleLevel.SeenBonusHints();
	}

	// Frames until the lesson gives the task, and a moment after
	static void RunUntilTask(string task)
	{
		IgCombatUI hud = IgCombatUI.i;
		// The wait ends only on a visible, not struck-through first line with this text. A struck
		// line with the same words keeps it waiting.
		for (int frame = 0; frame < 3000 && !(hud.TaskPanel.gameObject.activeSelf && hud.TaskPanel.lines[0].text.Text == task && !hud.TaskPanel.lines[0].striked); ++frame)
			EngineHost.RunFrame();
		Assert.Equal(task, hud.TaskPanel.lines[0].text.Text);
		// A further 30 frames pass after the task appears before the test acts.
		EngineHost.RunFrames(30);
	}

	static IgUnit DummyAt(IgUnit soldier, int row, int col)
	{
		// The offset is relative to the soldier: at (12,12), an offset of (-3,0) looks at (9,12).
		return Array.Find(IgUnit.units, u => u.team.isAITeam && u.coord == soldier.coord + new IgCoord(row, col));
	}

	// Each lesson of the mini tutorial, started as the menu starts it: the soldier does what its task says with the
	// skill the lesson teaches, in the slot the lesson opens, and the lesson reaches its finish panel; the skill's use
	// counts for its achievement
	[Theory]
	[InlineData("MT_KNIFE", "Kill the enemy with the knife", "ACH_MACHETE")]
	[InlineData("MT_ARMOR", "Protect your comrade", "ACH_ARMORSMITH")]
	[InlineData("MT_GRENADE", "Throw a grenade at the enemies", "ACH_BOOM")]
	[InlineData("MT_MINE", "Lure the enemy onto the mine", "ACH_MINER")]
	[InlineData("MT_BULLETSTORM", "Use the bullet storm", "ACH_BLOODY_MESS")]
	[InlineData("MT_CONCENTRATION", "Use concentration", "ACH_TURRET")]
	[InlineData("MT_SMOKE", "Cover your team with smoke", "ACH_SALVIFIC_VEIL")]
	[InlineData("MT_ACID", "Throw acid at the enemy", "ACH_CHEMIST")]
	[InlineData("MT_NEUTRALIZATION", "Blind the enemy", "ACH_PERSONAL_SPACE")]
	[InlineData("MT_SPRINT", "Use the sprint", "ACH_SPRINTER")]
	public void EachLessonIsFinishedWithItsSkill(string mission, string task, string achievement)
	{
		LoadMiniTutorial(mission);
		IgCombatUI hud = IgCombatUI.i;
		IgCombat combat = IgCombat.i;
		// The mine lesson first asks for a move to the marked point. Its own task comes only after
		// that move.
		if (mission == "MT_MINE")
			RunUntilTask("Move to the marked point");
		else
			RunUntilTask(task);
		IgUnit soldier = IgCombat.i.activeAlly;
		IgUnit enemy = Array.Find(IgUnit.units, u => u.team.isAITeam);
		switch (mission)
		{
			case "MT_KNIFE": Assert.True(combat.TryUseSkill(soldier.parms.secondaryA, enemy)); break;
			case "MT_ARMOR": Assert.True(combat.TryUseSkill(soldier.parms.secondaryB, soldier)); break;
			// Each thrown skill targets the dummy the test expects at that offset: 3 rows ahead
			// for the grenade, 4 for the bullet storm, 2 for the acid.
			case "MT_GRENADE": Assert.True(combat.TryUseSkill(soldier.parms.secondaryA, DummyAt(soldier, -3, 0))); break;
			case "MT_BULLETSTORM": Assert.True(combat.TryUseSkill(soldier.parms.secondaryA, DummyAt(soldier, -4, 0))); break;
			case "MT_ACID": Assert.True(combat.TryUseSkill(soldier.parms.secondaryA, DummyAt(soldier, -2, 0))); break;
			case "MT_NEUTRALIZATION": Assert.True(combat.TryUseSkill(soldier.parms.secondaryA, enemy)); break;
			// Smoke is aimed at a cell one row ahead, not at a unit.
			case "MT_SMOKE": Assert.True(combat.TryUseSkill(soldier.parms.secondaryB, soldier.coord + new IgCoord(-1, 0))); break;
			case "MT_MINE":
				IgCoord point = soldier.coord + new IgCoord(-3, 0);
				var path = new IgCombat.PathDetails();
				combat.BuildPath(soldier, point, path);
				Assert.True(combat.TryFollowPath(soldier, path));
				RunUntilTask(task);
				Assert.True(combat.TryUseSkill(soldier.parms.secondaryB, soldier));
				break;
			case "MT_CONCENTRATION":
				Assert.True(combat.TryUseSkill(soldier.parms.secondaryB, soldier));
				RunUntilTask("Kill all enemies");
				foreach (IgUnit dummy in Array.FindAll(IgUnit.units, u => u.team.isAITeam))
				{
					// The soldier keeps shooting while the dummy lives and the skill is accepted.
					// The next try waits until the game is idle, for at most 1000 frames.
					while (dummy.alive && combat.TryUseSkill(soldier.parms.primary, dummy))
						for (int frame = 0; frame < 1000 && !IgGame.i.IsIdle(false); ++frame)
							EngineHost.RunFrame();
				}
				break;
			case "MT_SPRINT":
				Assert.True(combat.TryUseSkill(soldier.parms.secondaryB, soldier));
				RunUntilTask("Move to the marked point");
				var run = new IgCombat.PathDetails();
				// The sprint run goes 5 rows forward.
				combat.BuildPath(soldier, soldier.coord + new IgCoord(5, 0), run);
				Assert.True(combat.TryFollowPath(soldier, run));
				break;
		}
		for (int frame = 0; frame < 3000 && !hud.TutorialFinish.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.True(hud.TutorialFinish.gameObject.activeSelf);
		Assert.True(IgPlayerProfile.i.IsMissionComplete(mission));
		// One use of the skill counts as exactly one point toward its achievement.
		Assert.Equal(1, IgAchievementsManager.i.GetAchievementById(achievement).points);
		if (mission == "MT_MINE")
			Assert.Equal(100 - 4, enemy.health);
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

		// After 2 s the text is still shown. By 4 s it has gone and the task has taken its place.
		Views.Run(2f);
		Assert.True(hud.TutorialText.gameObject.activeSelf);
		Views.Run(2f);
		Assert.False(hud.TutorialText.gameObject.activeSelf);
		Assert.Equal("Use the sprint", hud.TaskPanel.lines[0].text.Text);
	}

	// A mini tutorial at its end (here one whose variant is no lesson): the
	// mission is won and the HUD brings in the tutorial's finish panel
	[Fact]
	public void MiniTutorialEndsOnItsFinishPanel()
	{
		LoadMiniTutorial("mini_tutor_3");
		IgCombatUI hud = IgCombatUI.i;
		// This is asserted first so that the panel must come from the frames that follow, not from
		// the load.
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
		// This is set before SetAll so the assert below can show that SetAll clears it.
		IgTutorialHacks.selectableCell = new IgCoord(1, 1);

		IgTutorialHacks.SetAll();
		Assert.True(IgTutorialHacks.blockInput);
		Assert.True(IgTutorialHacks.blockNextTurn);
		Assert.True(IgTutorialHacks.blockUnitAttack);
		Assert.False(IgTutorialHacks.hideButtonUnitAttack);
		Assert.False(IgTutorialHacks.blockMissionSave);
		Assert.Null(IgTutorialHacks.selectableCell);
		Assert.True(IgTutorialHacks.IsUnitAttackBlocked(null));
		// The tap is taken, but the turn stays with the player and the button stays Normal.
		Assert.True(UIManager.instance.Tap((IUIObject)hud.NextTurnButton.button.Control));
		EngineHost.RunFrames(30);
		Assert.True(IgCombat.i.turnTeam.isPlayerTeam);
		Assert.Equal(IgControlButtonBase.State.Normal, hud.NextTurnButton.CurrentState);

		IgTutorialHacks.HideAllButtons();
		IgTutorialHacks.BlockAllCellsInfo(true);
		IgTutorialHacks.blockMissionSave = true;
		// The counter is reset so that only ResetAll's notifications are counted.
		changes = 0;
		IgTutorialHacks.ResetAll();
		// The handler is removed so it does not outlive this test on the static event.
		IgTutorialHacks.OnChangeBlock -= onChange;
		Assert.False(IgTutorialHacks.blockNextTurn);
		Assert.False(IgTutorialHacks.hideButtonUnitAttack);
		Assert.False(IgTutorialHacks.blockMissionSave);
		Assert.False(IgTutorialHacks.blockCellsInfo);
		Assert.True(changes > 0);
		Assert.True(UIManager.instance.Tap((IUIObject)hud.NextTurnButton.button.Control));
		// Once ResetAll has run, the same tap puts the button into Waiting.
		Assert.Equal(IgControlButtonBase.State.Waiting, hud.NextTurnButton.CurrentState);
	}
}
