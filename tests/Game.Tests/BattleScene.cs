using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// A battle level as its scene holds it: the grid object with the level's cells and fences, and the objects of
// the game, the combat, the AI, the combat HUD, the battlefield overlay and the outline camera. The mission start
// (IgGame.Start) needs the player profile and the mission data, the views their prefabs and a camera: these tests
// run behind them, so those are held disabled, the mission parameters are handed over as the start does, and the
// graphs are built as the start builds them.
public class BattleScene
{
	public readonly IgGrid grid;
	public readonly IgGame game;
	public readonly IgCombat combat;

	// map: one string a row of cells, the north row first; '.' walkable, 'o' not walkable but seen through, '#' opaque
	public BattleScene(string[] map, params IgGrid.Fence[] fences)
	{
		// the game event bus is static: handlers of the objects of earlier tests stay on it
		typeof(IgGameEventDispatcher).GetField("handlers", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// as the start scene does, the start of the app is taken over (no statistics session without a profile)
		IgApp.SkipDefaultStart();
		// units of earlier tests stay in the static lists when their teardown fails (the HUD's OnDestroy needs the profile)
		IgUnit.units = new IgUnit[0];
		IgUnit.nongameUnits = new IgUnit[0];

		grid = new GameObject("Grid").AddComponent<IgGrid>();
		grid.cellSize = 2;
		List<IgGrid.Cell> cells = new List<IgGrid.Cell>();
		for(int r = 0; r < map.Length; ++r)
		{
			for(int c = 0; c < map[r].Length; ++c)
			{
				// The first string of the map is the north row, so map row r becomes grid row
				// map.Length - 1 - r: with three strings, the first is row 2 and the last is row
				// 0.
				IgGrid.Cell cell = new IgGrid.Cell(map.Length - 1 - r, c);
				// Any character other than '.' and 'o' makes an opaque cell, not only '#'.
				cell.type = map[r][c] == '.' ? IgGrid.Cell.Type.Walkable : map[r][c] == 'o' ? IgGrid.Cell.Type.NotWalkableTransparent : IgGrid.Cell.Type.NotWalkableOpaque;
				cells.Add(cell);
			}
		}
		SetField(grid, "cells", cells.ToArray());
		SetField(grid, "fences", fences);
		SetField(grid, "disabledFences", new int[0]);

		GameObject gameObject = new GameObject("Game");
		game = gameObject.AddComponent<IgGame>();
		// Held disabled so that IgGame.Start, which needs the profile and the mission data, never
		// runs.
		game.enabled = false;
		combat = gameObject.AddComponent<IgCombat>();
		gameObject.AddComponent<IgAi>();
		((GameObject)Object.Instantiate(Resources.Load("Prefabs/UI/Combat/CombatUI"))).GetComponent<IgCombatUI>().enabled = false;
		new GameObject("SceneUI").AddComponent<IgSceneUI>().enabled = false;
		new GameObject("Camera").AddComponent<IgCameraOutline>().enabled = false;

		// The graphs are built from the cells and fences set above, so they come last. Changing
		// the grid after the constructor leaves them as they were.
		game.SetMissionParameters(new IgMissionParameters());
		game.UpdateMovementGraph();
		game.UpdateVisibilityGraph();
	}

	// A fence of the level between two side cells, stored as IgGrid.AddFence stores it
	public static IgGrid.Fence Fence(int row1, int col1, int row2, int col2, bool tall = false, IgGrid.Fence.Surface surface = IgGrid.Fence.Surface.Metal)
	{
		IgGrid.Fence fence = new IgGrid.Fence();
		// The smaller packed coordinate always goes first, so Fence(0, 1, 0, 0) and Fence(0, 0, 0,
		// 1) give the same fence.
		fence.cellCoord1 = Math.Min(IgCoord.Pack(row1, col1), IgCoord.Pack(row2, col2));
		fence.cellCoord2 = Math.Max(IgCoord.Pack(row1, col1), IgCoord.Pack(row2, col2));
		fence.tall = tall;
		fence.surface = surface;
		return fence;
	}

	public int Node(int row, int col)
	{
		return game.graph.FindNodeIndexAt(new IgCoord(row, col));
	}

	// A unit of the game data (Data/Gamedata.json) as the combat spawns one from a spawn point of the level
	// (IgCombat.SpawnUnit, on a point as BattleLevel.AddSpawn places it), named after its stat
	public IgUnit Spawn(string statId, IgTeam team, int row, int col)
	{
		IgSpawn spawn = BattleLevel.AddSpawn(team.isPlayerTeam, statId, grid.CalcCellCenter(new IgCoord(row, col)));
		spawn.name = statId;
		return combat.SpawnUnit(spawn);
	}

	// A soldier of the player's team: 24 action points, 5 a step
	public IgUnit Unit(int row, int col)
	{
		IgUnit unit = Spawn("CHA_Assault_1", game.GetPlayerTeam(), row, col);
		unit.name = "Soldier";
		return unit;
	}

	static void SetField(object target, string name, object value)
	{
		// Only non-public instance fields are found. For a public or misspelt name GetField gives
		// null and the call throws a NullReferenceException.
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}
