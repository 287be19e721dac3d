using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LevelObjectsTests : GameTest
{
	[Fact]
	public void DoorOpensForAUnitInItsZoneUnlessLocked()
	{
		// a corridor with a door in the (tall) fence between (0,1) and (0,2); the door's zone holds the cells on both sides
		BattleScene level = new BattleScene(new[] { "...." }, BattleScene.Fence(0, 1, 0, 2, true, IgGrid.Fence.Surface.Door));
		GameObject obj = new GameObject("Door");
		// The door's zone covers the cells on both sides of the fence.
		obj.AddComponent<IgZone>().cells = new[] { new IgCoord(0, 1), new IgCoord(0, 2) };
		IgDoor door = obj.AddComponent<IgDoor>();
		IgUnit unit = level.Unit(0, 0);
		EngineHost.RunFrames(1);
		int[] path;
		// While the door is closed the tall fence blocks both the path and the line of sight along
		// the corridor.
		Assert.False(level.game.graph.FindPath(level.Node(0, 0), level.Node(0, 3), out path));
		Assert.False(IgCombat.CheckVisibility(new IgCoord(0, 0), new IgCoord(0, 3)));

		unit.SetupPositionCoord(new IgCoord(0, 1));
		EngineHost.RunFrames(2);
		// A unit entering the zone opens the door within two frames, and the path and the sight go
		// through.
		Assert.True(door.isOpen);
		Assert.True(level.game.graph.FindPath(level.Node(0, 1), level.Node(0, 3), out path));
		Assert.True(IgCombat.CheckVisibility(new IgCoord(0, 0), new IgCoord(0, 3)));

		door.Close();
		door.Lock();
		// Closing takes effect at once; no frame runs before the path is checked.
		Assert.False(level.game.graph.FindPath(level.Node(0, 1), level.Node(0, 3), out path));
		unit.SetupPositionCoord(new IgCoord(0, 0));
		EngineHost.RunFrames(2);
		unit.SetupPositionCoord(new IgCoord(0, 1));
		EngineHost.RunFrames(2);
		// A locked door stays shut although a unit leaves its zone and enters it again.
		Assert.True(door.isClosed);
	}

	// A private field the scene sets (of the object's class or one it derives from)
	static void SetField(object target, string name, object value)
	{
		// GetField with NonPublic does not return private fields declared in base classes, so
		// every base type is searched in turn.
		for(System.Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
			if(field != null)
			{
				field.SetValue(target, value);
				return;
			}
		}
		// A missing field throws, so a renamed field fails the test instead of leaving the value
		// unset.
		throw new MissingFieldException(name);
	}

	// A lever of the level on the cell (0,2), with its button in the combat HUD: the combat under way, the level's
	// camera, the HUD's own camera, and the button's prefab (a panel with a toggle of two states)
	IgSwitch Lever(BattleScene level, List<string> switched)
	{
		level.game.gameState = IgGameState.COMBAT;
		new GameObject("Input").AddComponent<IgInput>();
		new GameObject("Camera").AddComponent<IgCamera>().SetHeightMap(new IgHeightMap());
		// The HUD camera is added only when the HUD has none.
		if(IgCombatUI.i.camera == null)
			IgCombatUI.i.gameObject.AddComponent<Camera>();
		IgSwitch lever = Switch("Lever", new IgCoord(0, 2));
		IgGameEventDispatcher.AddHandler(e =>
		{
			IgGameEvent.Switch s = e as IgGameEvent.Switch;
			if(s != null)
				switched.Add(s.swtch.name + " " + s.swtch.state);
		});
		return lever;
	}

	// A switch of the level on the cell, with its button's prefab (a panel with a toggle of two states)
	internal static IgSwitch Switch(string name, IgCoord cell)
	{
		GameObject button = new GameObject("UI_Switch");
		button.AddComponent<UIPanel>();
		GameObject toggle = new GameObject("Toggle");
		toggle.transform.parent = button.transform;
		foreach(TextureAnim state in toggle.AddComponent<UIStateToggleBtn>().states)
			state.spriteFrames = new[] { new CSpriteFrame() };

		GameObject obj = new GameObject(name);
		obj.AddComponent<IgZone>().cells = new[] { cell };
		IgSwitch lever = obj.AddComponent<IgSwitch>();
		lever.uiPrefab = button;
		// The lever's locator is its own object.
		lever.locator = obj;
		return lever;
	}

	// The player taps the lever's button in the HUD
	internal static void Tap()
	{
		// "(Clone)" is the suffix Unity gives the HUD's instance of the lever's uiPrefab named
		// UI_Switch.
		UIStateToggleBtn toggle = IgCombatUI.i.transform.Find("UI_Switch(Clone)").GetComponentInChildren<UIStateToggleBtn>();
		POINTER_INFO tap = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP, pressObject = toggle };
		toggle.OnInput(ref tap);
		EngineHost.RunFrames(1);
	}

	// A unit stepping on the lever's cell brings its button up; a tap throws the lever (the missions hear of it by
	// the Switch event) and throws it back; the button goes when the unit leaves
	[Fact]
	public void LeverShowsItsButtonToAUnitOnItAndIsThrownByATap()
	{
		BattleScene level = new BattleScene(new[] { "....." });
		List<string> switched = new List<string>();
		IgSwitch lever = Lever(level, switched);
		IgUnit unit = level.Unit(0, 0);
		EngineHost.RunFrames(2);
		Tap();
		// No unit stands on the lever, so the tap switches nothing.
		Assert.Empty(switched);
		Assert.DoesNotContain(lever, IgSwitch.GetVisibleSwitches());

		unit.SetupPositionCoord(new IgCoord(0, 2));
		EngineHost.RunFrames(2);
		Assert.Contains(lever, IgSwitch.GetVisibleSwitches());
		Assert.Same(unit, lever.GetOperator());
		Tap();
		Assert.True(lever.state);
		Assert.Equal(1, IgCombatUI.i.GetComponentInChildren<UIStateToggleBtn>().StateNum);
		Tap();
		Assert.False(lever.state);
		// One tap sets the state and the next one resets it; each raises a Switch event.
		Assert.Equal(new[] { "Lever True", "Lever False" }, switched);

		unit.SetupPositionCoord(new IgCoord(0, 3));
		EngineHost.RunFrames(1);
		// Just after the unit leaves, the lever is still listed for a frame; ten frames later it
		// is gone and has no operator.
		Assert.Contains(lever, IgSwitch.GetVisibleSwitches());
		EngineHost.RunFrames(10);
		Assert.DoesNotContain(lever, IgSwitch.GetVisibleSwitches());
		Assert.Null(lever.GetOperator());
		Tap();
		// A tap after the button has gone adds no event.
		Assert.Equal(2, switched.Count);
	}

	// Cutscenes hold all levers, a mission one lever or its toggle; a locked lever does not show
	[Fact]
	public void LeversAreHeldByTheirLocks()
	{
		BattleScene level = new BattleScene(new[] { "....." });
		List<string> switched = new List<string>();
		IgSwitch lever = Lever(level, switched);
		IgUnit unit = level.Unit(0, 2);
		EngineHost.RunFrames(2);

		// Any object can hold a lock; it is released by the same object.
		object cutscene = new object();
		IgSwitch.disableSwitches.Lock(cutscene);
		Tap();
		IgSwitch.disableSwitches.Unlock(cutscene);
		lever.disableSwitchToggle = true;
		Tap();
		lever.disableSwitchToggle = false;
		lever.disableFunction = () => true;
		Tap();
		// The cutscene lock, the toggle's disable flag and a disableFunction returning true each
		// block the tap.
		Assert.Empty(switched);
		lever.disableFunction = () => false;
		Tap();
		// Only the tap made after all three holds are released throws the lever.
		Assert.Equal(new[] { "Lever True" }, switched);

		unit.SetupPositionCoord(new IgCoord(0, 1));
		// The unit stays off the cell long enough for the button to go before the lever's own lock
		// is set.
		EngineHost.RunFrames(15);
		lever.locker.Lock(cutscene);
		unit.SetupPositionCoord(new IgCoord(0, 2));
		EngineHost.RunFrames(2);
		Assert.DoesNotContain(lever, IgSwitch.GetVisibleSwitches());
	}

	// A waypoint of a mission stays hidden, and tells of no unit, until the mission activates it; then it plays its
	// activation, lights its terminal console, and a unit reaching it fires the trigger event the mission waits for;
	// deactivated it plays its deactivation and hides at its end
	[Fact]
	public void WaypointAppearsWhenActivatedAndTellsOfUnitsReachingIt()
	{
		BattleScene level = new BattleScene(new[] { "....." });
		GameObject terminal = new GameObject("Terminal");
		// The terminal is kept inactive while its private fields are set, so it wakes with them in
		// place.
		terminal.SetActive(false);
		SetField(terminal.AddComponent<IgGameObjectReference>(), "id", "Terminal_1");
		IgTerminalConsole console = terminal.AddComponent<IgTerminalConsole>();
		SetField(console, "mode", IgTerminalConsole.Mode.Animable);
		SetField(console, "startAnimation", "start");
		SetField(console, "idleAnimation", "idle");
		SetField(console, "stopAnimation", "stop");
		Animation screen = terminal.AddComponent<Animation>();
		foreach(string clip in new[] { "start", "idle", "stop" })
			screen.AddClip(new AnimationClip { name = clip }, clip);
		terminal.SetActive(true);

		GameObject obj = new GameObject("Waypoint");
		obj.SetActive(false);
		GameObject model = new GameObject("model");
		model.transform.parent = obj.transform;
		Animation animation = model.AddComponent<Animation>();
		animation.AddClip(new AnimationClip { name = "activate" }, "activate");
		animation.AddClip(new AnimationClip { name = "deactivate" }, "deactivate");
		obj.AddComponent<IgZone>().cells = new[] { new IgCoord(0, 2) };
		IgWaypoint waypoint = obj.AddComponent<IgWaypoint>();
		// The waypoint names its console by the reference id given to the terminal above.
		SetField(waypoint, "console", "Terminal_1");
		obj.SetActive(true);
		List<string> triggered = new List<string>();
		IgGameEventDispatcher.AddHandler(e =>
		{
			IgGameEvent.Trigger t = e as IgGameEvent.Trigger;
			if(t != null && t.trigger == waypoint)
				triggered.Add(t.unit.name + " " + t.enter);
		});
		IgUnit unit = level.Unit(0, 0);
		EngineHost.RunFrames(1);
		// One frame after waking, the waypoint hides its own object until a mission activates it.
		Assert.False(obj.activeSelf);

		unit.SetupPositionCoord(new IgCoord(0, 2));
		EngineHost.RunFrames(1);
		unit.SetupPositionCoord(new IgCoord(0, 1));
		EngineHost.RunFrames(1);
		// A unit crossing the hidden waypoint fires no trigger.
		Assert.Empty(triggered);

		waypoint.Activate();
		Assert.True(obj.activeSelf);
		Assert.True(animation.IsPlaying("activate"));
		Assert.True(screen.IsPlaying("start"));
		// The console moves from start to idle within 35 frames.
		EngineHost.RunFrames(35);
		Assert.True(screen.IsPlaying("idle"));
		unit.SetupPositionCoord(new IgCoord(0, 2));
		EngineHost.RunFrames(1);
		// Recorded as the unit's name and the enter flag.
		Assert.Equal(new[] { "Soldier True" }, triggered);

		waypoint.Deactivate();
		Assert.True(animation.IsPlaying("deactivate"));
		Assert.True(screen.IsPlaying("stop"));
		EngineHost.RunFrames(15);
		// The deactivation is still playing after 15 frames; by 35 the waypoint has hidden.
		Assert.True(obj.activeSelf);
		EngineHost.RunFrames(20);
		Assert.False(obj.activeSelf);
		unit.SetupPositionCoord(new IgCoord(0, 1));
		EngineHost.RunFrames(1);
		// Leaving a deactivated waypoint fires no exit trigger.
		Assert.Single(triggered);
	}

	// The rocket tank of the level on its track (0,2)-(0,3), parked behind the fence of its track: moved (as its
	// operator's lever does) it crushes the units on the track and counts them, and its track can be crossed only
	// while it moves
	[Fact]
	public void RocketTankCrushesTheUnitsOnItsTrackWhileItMoves()
	{
		BattleScene level = new BattleScene(new[] { ".....", "....." }, BattleScene.Fence(0, 1, 0, 2));
		level.combat.OnStart("", 0);
		IgUnit soldier = level.Spawn("CHA_Assault_1", level.game.GetPlayerTeam(), 0, 2);
		// an enemy that leaves no loot (the loot's pickup shows in the combat HUD)
		IgUnit bandit = level.Spawn("CHA_Grenade_1", level.game.GetAITeam(), 0, 3);
		bandit.squad = "Alpha";
		IgUnit bystander = level.Spawn("CHA_Sniper_1", level.game.GetPlayerTeam(), 1, 2);

		GameObject obj = new GameObject("RocketTank");
		obj.SetActive(false);
		GameObject track = new GameObject("Track");
		track.transform.parent = obj.transform;
		track.AddComponent<IgZone>().cells = new[] { new IgCoord(0, 2), new IgCoord(0, 3) };
		IgRocketTank tank = obj.AddComponent<IgRocketTank>();
		// The Animation is not added here; it comes with the tank.
		obj.GetComponent<Animation>().AddClip(new AnimationClip { name = "RocketTank_forward" }, "RocketTank_forward");
		obj.SetActive(true);
		EngineHost.RunFrames(1);
		int[] path;
		// A path round by the second row may exist; only the straight five-cell path along row 0
		// must be missing.
		Assert.False(level.game.graph.FindPath(level.Node(0, 0), level.Node(0, 4), out path) && path.Length == 5);
		Assert.False(tank.Moved);

		tank.Move(true);
		EngineHost.RunFrames(2);
		Assert.True(tank.Moved);
		Assert.False(soldier.alive);
		Assert.False(bandit.alive);
		Assert.True(bystander.alive);
		Assert.Equal(IgUnit.DieReason.Tank, soldier.dieReason);
		// the enemy's body is buried, the player's stays to be brought back
		Assert.True(bandit.isBuried);
		// The player's soldier is buried only when he cannot be brought back.
		Assert.Equal(!soldier.canResurrect, soldier.isBuried);
		Assert.Equal(1, tank.victimsPlayer);
		Assert.Equal(1, tank.victimsAI);
		// The squads of the crushed enemies are collected; the bandit was put in Alpha.
		Assert.Equal(new[] { "Alpha" }, tank.squads);
		Assert.Equal(new[] { new IgCoord(0, 2), new IgCoord(0, 3) }, tank.coords);
		// While the tank moves, the straight path across its track is open.
		Assert.True(level.game.graph.FindPath(level.Node(0, 0), level.Node(0, 4), out path));
		Assert.Equal(5, path.Length);

		EngineHost.RunFrames(30);
		// Thirty frames later the track is closed again.
		Assert.False(level.game.graph.FindPath(level.Node(0, 0), level.Node(0, 4), out path) && path.Length == 5);
	}

	// The container hanging over (0,3)-(0,4), its door in the fence between (0,2) and (0,3): when the mission lets
	// it fall, the units under it are crushed and buried, the mission hears of the enemies killed, the door is shut
	// and locked for good, and the Container event ends the scene
	[Fact]
	public void FallingContainerCrushesTheUnitsUnderItAndShutsItsDoor()
	{
		BattleScene level = new BattleScene(new[] { "....." }, BattleScene.Fence(0, 2, 0, 3, true, IgGrid.Fence.Surface.Door));
		level.combat.OnStart("", 0);
		GameObject doorObj = new GameObject("ContainerDoor");
		doorObj.AddComponent<IgZone>().cells = new[] { new IgCoord(0, 2), new IgCoord(0, 3) };
		IgFallingContainerInfo info = new IgFallingContainerInfo();
		info.containerDoor = doorObj.AddComponent<IgDoor>();
		info.containerZone = new GameObject("ContainerZone").AddComponent<IgZone>();
		info.containerZone.cells = new[] { new IgCoord(0, 3), new IgCoord(0, 4) };
		info.container = new GameObject("Container");
		Animation fall = info.container.AddComponent<Animation>();
		fall.AddClip(new AnimationClip { name = "SEA_Falling_Container_fall" }, "SEA_Falling_Container_fall");
		fall.AddClip(new AnimationClip { name = "SEA_Falling_Container_fall_noblood" }, "SEA_Falling_Container_fall_noblood");
		// an enemy that leaves no loot (the loot's pickup shows in the combat HUD)
		IgUnit bandit = level.Spawn("CHA_Grenade_1", level.game.GetAITeam(), 0, 3);
		IgUnit soldier = level.Spawn("CHA_Assault_1", level.game.GetPlayerTeam(), 0, 4);
		IgUnit outside = level.Spawn("CHA_Sniper_1", level.game.GetPlayerTeam(), 0, 1);
		IgFallingContainer container = new IgFallingContainer();
		// The shadow zone is made before any frame runs; the door starts open.
		container.CreateShadowZone(info);
		EngineHost.RunFrames(2);
		Assert.True(info.containerDoor.isOpen);
		Assert.False(container.IsDown);

		bool enemiesKilled = false;
		bool fell = false;
		IgGameEventDispatcher.AddHandler(e => fell |= e is IgGameEvent.Container && ((IgGameEvent.Container)e).cont == container);
		level.combat.StartCoroutine(container.FallingContainerScene(info, () => enemiesKilled = true));
		EngineHost.RunFrames(1);
		Assert.True(fall.IsPlaying("SEA_Falling_Container_fall"));
		Assert.True(bandit.alive);
		// The wait is bounded at 150 frames and stops at the Container event, so a missing event
		// fails the assertion below instead of hanging the test.
		for(int frame = 0; frame < 150 && !fell; ++frame)
			EngineHost.RunFrame();

		Assert.True(fell);
		Assert.False(bandit.alive);
		Assert.False(soldier.alive);
		Assert.True(outside.alive);
		Assert.Equal(IgUnit.DieReason.Container, soldier.dieReason);
		Assert.True(bandit.isBuried && soldier.isBuried);
		Assert.True(enemiesKilled);
		Assert.True(info.containerDoor.isClosed && info.containerDoor.isLocked);
		Assert.True(container.IsDown);
		outside.SetupPositionCoord(new IgCoord(0, 2));
		EngineHost.RunFrames(2);
		// With a unit in its zone the door stays shut, since it is locked for good.
		Assert.True(info.containerDoor.isClosed);
	}

	// The mission scene of ELDEDEX_1 as BattleLevel builds it, with the player's spawn point at (0,0) and an auto spawn of
	// enemy waves on the points (5,3), (5,4) and (5,5): two bandits from the first turn on, a fat bandit from the third;
	// the mission started from the scene
	static IgAutoSpawn MissionWithAutoSpawn()
	{
		const string scene = "ELDEDEX_Mission_1";
		// The loader's parameters are static; they are cleared so this load starts without any
		// left from before.
		IgMissionLoader.Parameters = null;
		EngineHost.levels.Add(scene);
		EngineHost.scenes[scene] = () =>
		{
			BattleLevel.Build(new[] { "P.....", "......", "......", "......", "......", "......" });
			IgGrid grid = IgGrid.i;
			GameObject obj = new GameObject("Spawn_NorthEast");
			// The spawn is kept inactive until its points and waves are set.
			obj.SetActive(false);
			obj.transform.position = grid.CalcCellCenter(5, 5);
			IgAutoSpawn wave = obj.AddComponent<IgAutoSpawn>();
			SetField(wave, "_points", new[] { grid.CalcCellCenter(5, 3), grid.CalcCellCenter(5, 4), grid.CalcCellCenter(5, 5) });
			// Wave takes the stat id, the turn the wave is due and the number of enemies.
			wave.spawns = new[] { Wave("ENM_BanditHood", 1, 2), Wave("ENM_BanditFat", 3, 1) };
			obj.SetActive(true);
		};
		EngineHost.LoadScene(scene);
		// Five frames let the mission start from the scene.
		EngineHost.RunFrames(5);
		return UnityEngine.Object.FindObjectOfType<IgAutoSpawn>();
	}

	static IgAutoSpawn.AutoSpawnParameters Wave(string statId, int delay, int count)
	{
		IgAutoSpawn.AutoSpawnParameters wave = new IgAutoSpawn.AutoSpawnParameters();
		wave.spawnParameters._statId = statId;
		wave.spawnParameters._difficulty = IgMissionDifficulty.EASY;
		wave.spawnDelay = delay;
		wave.spawnCount = count;
		return wave;
	}

	static IgCoord[] EnemyCells()
	{
		// The cells are sorted by id, so comparisons do not depend on the order of the units.
		return Array.FindAll(IgUnit.aliveUnits, u => u.team.isAITeam).Select(u => u.coord).OrderBy(c => c.id).ToArray();
	}

	// As a mission script does on its turns: the waves due next turn are prepared on free points of the spawn; on
	// the AI's turn the enemies come in there; when all are in, the spawn is finished
	[Fact]
	public void AutoSpawnBringsItsWavesOnItsFreePoints()
	{
		IgAutoSpawn wave = MissionWithAutoSpawn();
		IgGame game = IgGame.i;
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		// the player's soldier stands on one of the points
		IgUnit blocker = Array.Find(IgUnit.units, u => u.team.isPlayerTeam);
		blocker.SetupPositionCoord(new IgCoord(5, 4));
		EngineHost.RunFrames(1);
		// Nothing is due on turn 0; the first wave is due on turn 1.
		Assert.Null(IgAutoSpawn.PrepareSpawnParameters(0));
		Assert.Equal(1, wave.nextSpawnTime);

		IgAutoSpawn.PreparedSpawn[] next = IgAutoSpawn.PrepareSpawnParameters(1);
		IgCoord[] points = { new IgCoord(5, 3), new IgCoord(5, 5) };
		// The two bandits get the two points left free by the soldier on (5,4).
		Assert.Equal(points, next.Select(p => p.endPoint).OrderBy(c => c.id));
		Assert.All(next, p => Assert.Equal("ENM_BanditHood", p.spars._statId));

		// the AI's turn (its units here stand still)
		game.OnNextTurn();
		EngineHost.RunFrames(2);
		Assert.True(IgCombat.i.turnTeam.isAITeam);

		IgCombat.i.StartCoroutine(IgAutoSpawn.SpawnCoroutine(next, null, true));
		EngineHost.RunFrames(5);
		Assert.Equal(points, EnemyCells());
		// Each spawned enemy is taken off the wave's count, so 2 becomes 0.
		Assert.Equal(0, wave.spawns[0].spawnCount);
		Assert.False(IgAutoSpawn.isFinishedSpawnAll);
		Assert.Equal(3, wave.nextSpawnTime);
		// The next wave is due on turn 3, so nothing is prepared for turn 2.
		Assert.Null(IgAutoSpawn.PrepareSpawnParameters(2));

		// the points of the bandits taken, the fat bandit comes in on the one left
		blocker.SetupPositionCoord(new IgCoord(0, 0));
		EngineHost.RunFrames(1);
		next = IgAutoSpawn.PrepareSpawnParameters(3);
		// The bandits hold (5,3) and (5,5), so the fat bandit takes (5,4), freed by the soldier.
		Assert.Equal(new[] { new IgCoord(5, 4) }, next.Select(p => p.endPoint));
		IgCombat.i.StartCoroutine(IgAutoSpawn.SpawnCoroutine(next, null, true));
		EngineHost.RunFrames(5);
		Assert.Equal(3, EnemyCells().Length);
		Assert.Equal("ENM_BanditFat", IgGame.i.FindUnitInCell(new IgCoord(5, 4)).statId);
		// All waves are in, so the spawn counts as finished.
		Assert.True(IgAutoSpawn.isFinishedSpawnAll);
	}
}
