using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
	// The scene of mission ELDEDEX_1 in the game data
	const string scene = "ELDEDEX_Mission_1";

	// A mission scene as the level holds it: the grid, the camera with the level's bounds (the AI shows its
	// moves with it), the battlefield overlay, the game object with the combat, the AI and the game,
	// and the spawn points of the player's team and of an enemy. No combat HUD.
	internal static void BuildScene()
	{
		IgGrid grid = new GameObject("Grid").AddComponent<IgGrid>();
		grid.Init(2f);
		for (int row = 0; row < 6; ++row)
		{
			for (int col = 0; col < 6; ++col)
				grid.AddCellAt(row, col);
		}

		new GameObject("Input").AddComponent<IgInput>();
		new GameObject("Camera").AddComponent<IgCamera>();
		GameObject bounds = new GameObject("CameraBounds");
		bounds.SetActive(false);
		bounds.AddComponent<IgCameraBounds>();
		bounds.GetComponent<IgSingletonPrefabRef>().singleton = "IgCamera";
		bounds.SetActive(true);
		new GameObject("SceneUI").AddComponent<IgSceneUI>();

		GameObject game = new GameObject("Game");
		game.AddComponent<IgCombat>();
		game.AddComponent<IgAi>().enableAi = true;
		game.AddComponent<IgGame>();

		AddSpawn("Player_1", true, "*", grid.CalcCellCenter(0, 0));
		AddSpawn("Player_2", true, "*", grid.CalcCellCenter(0, 1));
		AddSpawn("Enemy_1", false, "ENM_BanditHood", grid.CalcCellCenter(3, 1));
	}

	static void AddSpawn(string name, bool player, string statId, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		IgSpawn spawn = go.AddComponent<IgSpawn>();
		spawn.player = player;
		spawn.statId = statId;
		spawn.difficulty = IgMissionDifficulty.EASY;
	}

	// The mission started from its scene takes its parameters from the loader, spawns the teams and starts;
	// the AI plays its turn and hands it back through IgGame.OnNextTurn
	[Fact]
	public void AiPlaysItsTurnAndHandsItBack()
	{
		IgMissionLoader.Parameters = null;
		// units of earlier tests stay in the static lists when their teardown fails
		IgUnit.units = new IgUnit[0];
		IgUnit.nongameUnits = new IgUnit[0];
		EngineHost.levels.Add(scene);
		EngineHost.scenes[scene] = BuildScene;
		EngineHost.LoadScene(scene);
		EngineHost.RunFrames(5);

		IgGame game = IgGame.i;
		IgCombat combat = IgCombat.i;
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.Equal("ELDEDEX_1", game.missionParams.mission.ident);
		Assert.Contains(IgStats.i.common.missionsStarted, m => m.mission == IgStats.i.GetId("ELDEDEX_1"));
		IgUnit enemy = Array.Find(IgUnit.units, u => u.team.isAITeam);
		Assert.Equal(3, IgUnit.units.Length);
		Assert.Equal(16f, enemy.visibilityRange);
		Assert.True(combat.turnTeam.isPlayerTeam);

		var turns = new List<string>();
		game.TurnStartEvent += () => turns.Add(combat.turn + " " + combat.turnTeam.name);
		game.OnNextTurn();
		for (int frame = 0; frame < 600 && turns.Count < 2; ++frame)
			EngineHost.RunFrame();

		Assert.Equal(new[] { "0 AI", "1 Player" }, turns);
		Assert.Equal(0, enemy.ap);
		Assert.Equal(1, IgStats.i.mission.turns);
	}
}
