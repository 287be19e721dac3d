using System;
using UnityEngine;
using Object = UnityEngine.Object;

// A mission level (Build, also for BattleTests' scene): the grid, the camera with the level's bounds, the battlefield
// overlay, the outline camera, the shaders of the fading units, the game object with the combat, the AI and the game,
// the combat HUD of the shipped prefab, and the spawn points. It starts as the menu starts a mission: the parameters
// handed over to the loader (mission, team, difficulty, seed), then the level loaded through the app (Load). The AI is
// off: the enemies do only what a test has them do. The units' balloons are switched off in the options and the player
// has seen the hints.
public class BattleLevel
{
	const string scene = "ELDEDEX_Mission_1";

	public readonly IgGame game;
	public readonly IgCombat combat;

	// map: one string a row of cells, row 0 first; '.' walkable, '#' opaque; 'P' a spawn of the player's team (the
	// team's units take them as the combat deals them out), 'Q' one of the second player's team "Player2" (hot seat),
	// 'H' a hooded bandit, 'F' a fat bandit
	public BattleLevel(string[] map, string[] team, IgMissionDifficulty difficulty = IgMissionDifficulty.NORMAL)
	{
		var parameters = new IgMissionParameters();
		parameters.mission = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator("ELDEDEX_1");
		parameters.team = Array.ConvertAll(team, id => new IgUnitDesc { statId = id });
		parameters.difficulty = difficulty;
		parameters.seed = 1;
		// Handed over before the load, as the menu does, so the level finds them when it wakes.
		IgMissionLoader.Parameters = parameters;
		Load(() => Build(map));
		IgSingletonClassic<IgGameOptions>.i.tooltipsMode = IgGameOptions.tooltipsModeDisabled;
		SeenBonusHints();

		game = IgGame.i;
		combat = IgCombat.i;
	}

	// The player has seen the bonus hints: the first bonus of a game stops the walk for its hint dialog
	public static void SeenBonusHints()
	{
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.BONUS_LOOT);
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.BONUS_LOOT_HP);
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.BONUS_DESTROY);
	}

	// The mission's scene loaded as the game loads it, built by the given builder, and its first frames run
	public static void Load(Action build)
	{
		Load(scene, build);
	}

	// The scene of another mission (the mission the data gives for the scene's name, unless the parameters name one)
	public static void Load(string scene, Action build)
	{
		EngineHost.levels.Add(scene);
		EngineHost.scenes[scene] = build;
		// as the loader loads it (IgMissionLoader.LockAndLoad): through the app, which keeps the level's name for the game
		IgProgress loading = IgSingletonMonoBehaviourAuto<IgApp>.i.LoadLevelAsync(scene, null, null);
		// At most 100 frames for the load, then five more so the level's first frames have run.
		for (int frame = 0; frame < 100 && !loading.isDone; ++frame)
			EngineHost.RunFrame();
		EngineHost.RunFrames(5);
	}

	public static void Build(string[] map)
	{
		IgGrid grid = new GameObject("Grid").AddComponent<IgGrid>();
		grid.Init(2f);
		for (int row = 0; row < map.Length; ++row)
		{
			for (int col = 0; col < map[row].Length; ++col)
			{
				// Every map character adds a cell, including '#', and spawns sit on walkable
				// cells.
				int cell = grid.AddCellAt(row, col);
				switch (map[row][col])
				{
					case '#': grid.SetCellType(cell, IgGrid.Cell.Type.NotWalkableOpaque); break;
					case 'P': AddSpawn(true, "*", grid.CalcCellCenter(row, col)); break;
					// Set after AddSpawn, which resets team to "".
					case 'Q': AddSpawn(true, "*", grid.CalcCellCenter(row, col)).team = "Player2"; break;
					case 'H': AddSpawn(false, "ENM_BanditHood", grid.CalcCellCenter(row, col)); break;
					case 'F': AddSpawn(false, "ENM_BanditFat", grid.CalcCellCenter(row, col)); break;
				}
			}
		}

		new GameObject("Input").AddComponent<IgInput>();
		new GameObject("Camera").AddComponent<IgCamera>();
		GameObject bounds = new GameObject("CameraBounds");
		// Inactive so the IgSingletonPrefabRef that comes with IgCameraBounds is pointed at
		// "IgCamera" before it wakes.
		bounds.SetActive(false);
		bounds.AddComponent<IgCameraBounds>();
		bounds.GetComponent<IgSingletonPrefabRef>().singleton = "IgCamera";
		bounds.SetActive(true);
		new GameObject("SceneUI").AddComponent<IgSceneUI>();
		new GameObject("OutlineCamera").AddComponent<IgCameraOutline>().enabled = false;
		new GameObject("UsedShaders").AddComponent<IgUsedShaders>();

		// the game object is kept by a saved level; the game wakes (and is restored) before the combat
		GameObject game = new GameObject("Game");
		game.AddComponent<StoreInformation>();
		game.AddComponent<IgGame>();
		game.AddComponent<IgCombat>();
		game.AddComponent<IgAi>();
		GameObject hud = (GameObject)Object.Instantiate(Resources.Load("Prefabs/UI/Combat/CombatUI"));
		hud.name = "CombatUI";
		// the scene's UIManager takes the input through the HUD's camera, its rays on the layers the camera sees
		Camera camera = hud.GetComponent<Camera>();
		new GameObject("UIManager").AddComponent<UIManager>().uiCameras = new[] { new EZCameraSettings { camera = camera, mask = camera.cullingMask } };
	}

	// A spawn point of the level (a map's letter, or any unit a test places)
	public static IgSpawn AddSpawn(bool player, string statId, Vector3 position)
	{
		GameObject go = new GameObject(player ? "Player" : statId);
		go.transform.position = position;
		IgSpawn spawn = go.AddComponent<IgSpawn>();
		spawn.player = player;
		spawn.statId = statId;
		// present at every difficulty, leaving no chest
		spawn.difficulty = IgMissionDifficulty.CASUAL;
		spawn.dropChest = false;
		// the fields left unset, as the scene holds them
		spawn.team = spawn.squad = "";
		spawn.ammunitions = spawn.statIdVariants = new string[0];
		spawn.skillZones = new IgUnit.SkillZone[0];
		return spawn;
	}

	public IgUnit Unit(string statId)
	{
		// Gives null when no unit has that statId.
		return Array.Find(IgUnit.units, u => u.statId == statId);
	}

	public int Cell(IgCoord coord)
	{
		return IgGrid.i.FindCellIndexById(coord.id);
	}

	// Frames until the moves and attacks under way have played to their end
	public void RunUntilIdle()
	{
		// Two frames first, so a move just ordered is under way before IsIdle is asked. The loop
		// then gives up after 1000 frames.
		EngineHost.RunFrames(2);
		for (int frame = 0; frame < 1000 && !game.IsIdle(false); ++frame)
			EngineHost.RunFrame();
	}

	// The unit walks to the cell as the player's tap or the AI moves it
	public void Walk(IgUnit unit, IgCoord cell)
	{
		var path = new IgCombat.PathDetails();
		combat.BuildPath(unit, cell, path);
		combat.TryFollowPath(unit, path);
		RunUntilIdle();
	}

	// The team ends its turn and the next team's turn starts
	public void EndTurn()
	{
		bool started = false;
		Action onStart = () => started = true;
		game.TurnStartEvent += onStart;
		game.OnNextTurn();
		for (int frame = 0; frame < 2000 && !started; ++frame)
			EngineHost.RunFrame();
		// Removed so later turns do not touch this call's flag. The wait above gives up after 2000
		// frames.
		game.TurnStartEvent -= onStart;
	}

	// The teams end their turns until the player's next turn starts
	public void EndRound()
	{
		// At least one turn always ends, even when the player's team holds the turn.
		do
			EndTurn();
		while (!combat.turnTeam.isPlayerTeam);
	}
}
