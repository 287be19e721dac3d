using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class BattleTests : GameTest
{
	// A mission scene as BattleLevel builds it, with the AI on, the player's team spawning at the first two cells and
	// an enemy three rows ahead
	internal static void BuildScene()
	{
		BuildScene(new[] { "PP....", "......", "......", ".H....", "......", "......" });
	}

	// The scene of another map
	internal static void BuildScene(string[] map)
	{
		BattleLevel.Build(map);
		Object.FindObjectOfType<IgAi>().enableAi = true;
	}

	// The mission started from its scene takes its parameters from the loader, spawns the teams and starts;
	// the AI plays its turn and hands it back through IgGame.OnNextTurn
	[Fact]
	public void AiPlaysItsTurnAndHandsItBack()
	{
		// Taken before the load, so that the errors logged while the scene loads are caught.
		List<string> errors = StartTests.Errors();
		BattleLevel.Load(BuildScene);
		// the HUD's views are copied from its own objects, none from an asset
		Assert.DoesNotContain(errors, e => e.Contains("Destroying assets"));

		IgGame game = IgGame.i;
		IgCombat combat = IgCombat.i;
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.Equal("ELDEDEX_1", game.missionParams.mission.ident);
		Assert.Contains(IgStats.i.common.missionsStarted, m => m.mission == IgStats.i.GetId("ELDEDEX_1"));
		IgUnit enemy = Array.Find(IgUnit.units, u => u.team.isAITeam);
		// Three units: the two player spawns and the enemy.
		Assert.Equal(3, IgUnit.units.Length);
		Assert.Equal(16f, enemy.visibilityRange);
		Assert.True(combat.turnTeam.isPlayerTeam);

		var turns = new List<string>();
		game.TurnStartEvent += () => turns.Add(combat.turn + " " + combat.turnTeam.name);
		game.OnNextTurn();
		// The loop is capped at 600 frames, so a turn that never comes back fails on the asserts
		// below instead of hanging. It stops as soon as two turn starts are seen.
		for (int frame = 0; frame < 600 && turns.Count < 2; ++frame)
			EngineHost.RunFrame();

		// The counter goes up only when the turn comes back to the player, so the AI's turn is
		// still turn 0.
		Assert.Equal(new[] { "0 AI", "1 Player" }, turns);
		Assert.Equal(0, enemy.ap);
		Assert.Equal(1, IgStats.i.mission.turns);
	}

	// The AI's unit falls in its own turn while the camera still brings it and its target into view before its shot:
	// its attack ends there, and the AI hands the turn back to the player
	[Fact]
	public void AiHandsItsTurnBackWhenItsAttackerFallsBeforeTheShot()
	{
		BattleLevel.Load(BuildScene);
		IgGame game = IgGame.i;
		IgCombat combat = IgCombat.i;
		IgUnit enemy = Array.Find(IgUnit.units, u => u.team.isAITeam);
		var turns = new List<string>();
		game.TurnStartEvent += () => turns.Add(combat.turn + " " + combat.turnTeam.name);
		game.OnNextTurn();
		// One frame in, the enemy is the active unit and the camera still moves, so the kill below
		// falls before its shot.
		EngineHost.RunFrame();
		Assert.Same(enemy, combat.activeAlly);
		Assert.False(IgCamera.i.IsIdle());

		enemy.Kill(IgUnit.DieReason.Unknown);
		for (int frame = 0; frame < 600 && turns.Count < 2; ++frame)
			EngineHost.RunFrame();

		Assert.Equal(new[] { "0 AI", "1 Player" }, turns);
	}

	// The mission with the game's default mission script: its OnMissionStart starts the combat. The player targets
	// the enemy (as a tap on it does) and shoots it with the attack button of the HUD until it dies; the script then
	// ends the mission in victory: the combat stops, the mission counts as completed, the reward (the loot money, if
	// the enemy left money) goes to the profile and the HUD brings in the mission end panel in place of the main panel.
	[Fact]
	public void DefaultScriptWinsWhenTheEnemiesDie()
	{
		BattleLevel.Load(() =>
		{
			BuildScene();
			new GameObject("Mission").AddComponent<IgMissionScriptDefault>();
		});
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.False(IgPlayerProfile.i.IsMissionComplete("ELDEDEX_1"));
		int money = IgPlayerProfile.i.money;
		IgUnit enemy = Array.Find(IgUnit.units, u => u.team.isAITeam);

		hud.SelectUnit(enemy);
		EngineHost.RunFrame();
		// At most five shots. Each tap waits for the game to be idle, so no tap falls while the
		// previous shot still plays.
		for (int shot = 0; shot < 5 && enemy.alive; ++shot)
		{
			Assert.True(UIManager.instance.Tap((IUIObject)hud.UnitActions.rightSkillButtons[0].button.Control));
			for (int frame = 0; frame < 300 && !game.IsIdle(false); ++frame)
				EngineHost.RunFrame();
		}
		// Waits both for the panel to be shown and for its transition to end.
		for (int frame = 0; frame < 600 && (!hud.MissionEnd.gameObject.activeSelf || hud.MissionEnd.IsTransitioning); ++frame)
			EngineHost.RunFrame();

		Assert.Equal(IgGameState.VICTORY, game.gameState);
		Assert.True(IgPlayerProfile.i.IsMissionComplete("ELDEDEX_1"));
		// totalMoney may be zero when the enemy left no money.
		Assert.Equal(money + game.reward.totalMoney, IgPlayerProfile.i.money);
		Assert.True(hud.MissionEnd.gameObject.activeSelf);
		Assert.False(hud.NextTurnButton.gameObject.activeInHierarchy);
	}
}
