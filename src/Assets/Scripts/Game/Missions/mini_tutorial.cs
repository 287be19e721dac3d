/*
 * Runs a one-skill tutorial mission. OnMissionStart locks the combat interface through the static
 * IgTutorialHacks flags and picks a scenario coroutine by the mission's variant string. When that
 * scenario ends, it fires a victory MissionEnd event and loads the next mission. Each scenario
 * spawns the player and dummy enemies, then runs StartGame to select the player and start combat.
 * It then reopens only the needed buttons, shows a timed text panel and a task, and polls each
 * frame until a game-state condition holds. IgTutorialHacks.SetAll follows each completed task so
 * that every unlock lasts only for its step.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

[SaveGameCoroutineSerialize]
public class Mini_Tutorial : IgMissionScript
{
	/// <summary>
	/// Inspector spawn point. CreatePlayer spawns directly from it after overwriting its statId.
	/// Grenade, Mine, Bulletstorm, Acid and Neutralization instead convert its position to a grid
	/// cell and shift it along x.
	/// </summary>
	[UnityEngine.SerializeField, DoNotSerialize]
	IgSpawn		playerPlace;
	/// <summary>
	/// Template object that ActivateWaypoint clones under this mission's GameObject; the template
	/// itself is not activated here.
	/// </summary>
	[DoNotSerialize, UnityEngine.SerializeField]
	IgWaypoint	waypoint;
	/// <summary>
	/// Stat id of the unit made by CreatePlayer, sent as the only team member in MissionEnd;
	/// scenarios that spawn their player through CreateAlly leave it unchanged.
	/// </summary>
	[Serialize]
	string	playerUnitId;

	/// <summary>
	/// Seconds every text panel stays up before letters are counted; ShowTextPanel adds
	/// textDurationFactor per letter or digit, so with the defaults a 40-letter text stays 1.0 +
	/// 0.05 * 40 = 3 seconds.
	/// </summary>
	[UnityEngine.SerializeField, DoNotSerialize]
	float	textDurationBase = 1.0f;
	[UnityEngine.SerializeField, DoNotSerialize]
	float	textDurationFactor = 0.05f;

	[Serialize]
	IgTutorialHacks	storeTutorialHacks = new IgTutorialHacks();

    /// <summary>
    /// Entry coroutine: AI and demo mode are switched off and mission saving is blocked before any
    /// scenario runs, so the player can act only where a scenario later clears a flag.
    /// </summary>
    public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = false;
		IgSingletonMonoBehaviour<IgGame>.i.combat.demoMode = false;
		// These are static flags on IgTutorialHacks, so they are shared by everything that reads
		// them, not held per mission.
		IgTutorialHacks.blockMissionSave = true;
		IgTutorialHacks.blockHideTaskPanel = true;
		IgTutorialHacks.SetAll();
		IgTutorialHacks.BlockAllCellsInfo(true);
		// В начале миссии панель юнита не нужна (всегда будет появляться выбор проиведения атаки/хода)
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideUnitHUD(this);

		// With no mission in missionParams no scenario runs and no MissionEnd is fired, but the
		// closing camera, finish panel and NextMission below still run.
		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null)
		{
			string missionVariant = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.missionVariant;

			if (missionVariant != null)
			{
				// Each case yields the scenario's enumerator so it runs nested inside this
				// coroutine; an unknown variant hits default, runs nothing, and a victory is still
				// reported below.
				switch (missionVariant)
				{
					case "Knife":
						yield return Knife();
                        break;
                    case "Armor":
                        yield return Armor();
                        break;
                    case "Grenade":
                        yield return Grenade();
                        break;
                    case "Mine":
                        yield return Mine();
                        break;
                    case "Bulletstorm":
                        yield return Bulletstorm();
                        break;
                    case "Concentration":
                        yield return Concentration();
                        break;
                    case "Smoke":
                        yield return Smoke();
                        break;
                    case "Acid":
                        yield return Acid();
                        break;
                    case "Neutralization":
                        yield return Neutralization();
                        break;
                    case "Sprint":
                        yield return Sprint();
                        break;
					default:
						break;
				}
			}

			// Stop mission
			IgGameEvent.MissionEnd ev = new IgGameEvent.MissionEnd();
			ev.mission = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission;
			ev.difficulty = IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty;
			ev.victory = true;
			ev.team = new string[] { playerUnitId };
			// enemies counts every unit on the AI team and survivors only the living ones, so a
			// scenario whose dummies all die reports 0 survivors.
			ev.enemies = IgUnit.FindUnitsAITeam().Length;
			ev.survivors = IgUnit.FindAliveUnitsAITeam().Length;
			IgGameEventDispatcher.Fire(ev);
		}

		// Relocks the interface after the scenario before handing the camera back to user control.
		IgTutorialHacks.SetAll();

		IgMissionScript.Camera(new IgCameraTask[] { new IgCameraUserControl() });

		yield return IgMissionScript.WaitForIdle();

		// Wait till mission end
		yield return IgMissionScript.Wait(2);
		// The finish panel sits between two 2-second waits, after the camera has gone idle.
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowTutorialFinish();

		yield return IgMissionScript.Wait(2);

		IgSingletonMonoBehaviour<IgGame>.i.NextMission();
    }

	/// <summary>
	/// Snaps the camera to the player, waits one frame, selects the player as the active ally,
	/// relocks the interface and starts combat. SetAll comes after SelectAlly so anything the
	/// selection opens is locked again. Control returns to the scenario two frames after
	/// StartCombat.
	/// </summary>
	IEnumerator StartGame(IgUnit player)
	{
		IgMissionScript.Camera(new IgCameraTask[] {
			new IgCameraLookAt(player.gameObject, 0),
		});

		yield return null;

		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(player, true);

		IgTutorialHacks.SetAll();

		IgMissionScript.Camera(new IgCameraTask[] {
			new IgCameraUserControl(),
		});

		StartCombat();

		yield return null;
		yield return null;
	}

	/// <summary>
	/// Opens the baseline every scenario shares: the unit HUD, enemy selector, ally path info and
	/// camera. HideAllButtons keeps each skill button hidden until the scenario clears its own hide
	/// flag.
	/// </summary>
	void AllowInterface()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.showPanelsImmediate = false;

		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowUnitHUD(this);
		IgTutorialHacks.HideAllButtons();
		IgTutorialHacks.blockEnemySelector = false;
		IgTutorialHacks.blockAllyPathInfo = false;

		AllowCameraControl();
	}

	/// <summary>
	/// Gives the camera back to the user and clears both camera block flags; scenarios call it
	/// again after SetAll has re-blocked the camera.
	/// </summary>
	void AllowCameraControl()
	{
		IgMissionScript.Camera(new IgCameraTask[] { new IgCameraUserControl() });
		IgTutorialHacks.blockCameraMove = false;
		IgTutorialHacks.blockCameraZoom = false;
	}

	// ===============

	IEnumerator Knife()
	{
		// Knife scenario: a 100-health, 5-armor dummy spawns ten cells west, walks to the cell
		// next to the player, and the task ends once it is no longer visually alive. Only skill A
		// is shown and unblocked.
		IgUnit player = CreatePlayer("CHA_Assault_1", 180f);
		if (player == null)
			yield break;

		IgUnit enemy = CreateDummy(player.coord + new IgCoord(-10, 0), 0f, 100, 5);
		if (enemy == null)
			yield break;

		yield return StartGame(player);
		yield return IgMissionScript.Wait(1);

		// The yielded focus waits for the camera to reach the enemy; the second focus is started
		// without waiting, and WaitUnitBusy then blocks until the enemy stops walking.
		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraFocusOnUnit(enemy),
		});

		IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraFocusOnUnit(enemy, true),
		});
		enemy.MoveToPoint(player.coord + new IgCoord(-1, 0));
		yield return IgMissionScript.WaitUnitBusy(enemy);

		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(player, false),
		});

		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(enemy);
		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillA = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_KNIFE);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL_KNIFE);

		// Skill A is unblocked only after the text and task are shown, so it cannot be used while
		// the text panel is up.
		IgTutorialHacks.blockUnitSkillA = false;
		while (enemy.visualAlive)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
	}


	/// <summary>
	/// Armor scenario: the player stands between two allies whose armor is set to zero, and three
	/// zero-armor dummies close in to two cells. The task completes only when both allies have
	/// nonzero actualArmor.
	/// </summary>
	IEnumerator Armor()
	{
		IgUnit player = CreatePlayer("CHA_Assault_1", 180f);
		if (player == null)
			yield break;

		IgUnit left = CreateAlly(player.coord.west, "CHA_Scout_1", 180f);
		if (left == null)
			yield break;

		IgUnit right = CreateAlly(player.coord.east, "CHA_Sniper_1", 180f);
		if (right == null)
			yield break;

		// Нулевая броня у того, кого надо спасти
		left.stateArmor = 0;
		right.stateArmor = 0;

		IgUnit enemy1 = CreateDummy(player.coord + new IgCoord(-2, -10), 0f, 100, 0);
		IgUnit enemy2 = CreateDummy(player.coord + new IgCoord(-2, 10), 0f, 100, 0);
		IgUnit enemy3 = CreateDummy(player.coord + new IgCoord(10, 0), 0f, 100, 0);

		yield return StartGame(player);

		enemy1.MoveToPoint(player.coord + new IgCoord(-2, -2));
		enemy2.MoveToPoint(player.coord + new IgCoord(-2, 2));
		enemy3.MoveToPoint(player.coord + new IgCoord(2, 0));

		// First waits for the StartGame camera to settle, then zooms, then waits for the zoom and
		// all three walks to finish together.
		while (!IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
			yield return null;

		IgMissionScript.Camera(new IgCameraTask[] {
			new IgCameraZoom(0, 3)
		});

		while (enemy1.IsBusy() || enemy2.IsBusy() || enemy3.IsBusy() || !IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
			yield return null;
		
		AllowInterface();
		IgTutorialHacks.blockCloseAttackInfo = false;
		IgTutorialHacks.hideButtonUnitSkillB = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_ARMOR);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_PROTECT);

		IgTutorialHacks.blockUnitSkillB = false;
		// The loop holds while either ally still has zero armor, so shielding just one leaves the
		// task open.
		while (left.actualArmor == 0 || right.actualArmor == 0)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
	}

	IEnumerator Grenade()
	{
		// The player stands two cells east of the spawn point's cell. The 3x3 dummy block is
		// centred three cells west of the player, and enemies[4] is its centre, used for camera
		// and selection.
		IgCoord place = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(playerPlace.position) + new IgCoord(2, 0);
		IgUnit player = CreateAlly(place, "CHA_Grenade_1", 180f);
		if (player == null)
			yield break;

		IgUnit[] enemies = CreateNineDummies(player.coord + new IgCoord(-3, 0), 25, 0);
		yield return StartGame(player);
		yield return IgMissionScript.Wait(1);

		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(enemies[4]) & new IgCameraZoom(0.3f, 1.0f),
		});

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillA = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_GRENADE);
		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemies[4], false);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_GRENADE);

		IgTutorialHacks.blockUnitSkillA = false;
		// The loop runs while any of the nine dummies is still visually alive.
		while (enemies.Where(u => u.visualAlive).Count() != 0)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
	}


	IEnumerator Mine()
	{
		// Mine scenario in three stages: walk to a waypoint three cells west, drop something with
		// skill B, then step back while a dummy walks onto that cell.
		IgCoord player_place = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(playerPlace.position) + new IgCoord(2, 0);
		IgUnit player = CreateAlly(player_place, "CHA_Grenade_1", 180f);
		if (player == null)
			yield break;

		yield return StartGame(player);
		yield return IgMissionScript.Wait(1);

		// Create enemy before point, to prevent checked points interference
		IgCoord enemy_place = player.coord + new IgCoord(-3, 9);
		IgUnit enemy = CreateDummy(enemy_place, 0f, 100, 0);

		IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraFocusOnUnit(enemy, true),
		});
		enemy.MoveToPoint(player.coord + new IgCoord(-3, -9));
		yield return IgMissionScript.WaitUnitBusy(enemy);
		// After its preview walk from (-3,9) to (-3,-9), passing the future waypoint column, the
		// dummy's body is made unrenderable; it stays there until the last stage.
		IgUtils.SetRenderableRecursively(enemy.resources.bodyResources, false);
		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(player, false),
		});

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillB = false;

		IgCoord point_place = player.coord + new IgCoord(-3, 0);
		IgWaypoint point = ActivateWaypoint(point_place);

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_MINE);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_MOVE);

		// selectableCell limits movement to the waypoint cell; blockSpendActionPoints is set for
		// this walk and cleared once the task completes.
		IgTutorialHacks.selectableCell = point_place;
		IgTutorialHacks.AllowWalk();
		IgTutorialHacks.blockSpendActionPoints = true;

		while (player.coord != point_place)
			yield return null;

		// Stops any path still in progress as soon as the player stands on the waypoint cell.
		player.InterruptFollowPath();
		IgTutorialHacks.SetAll();
		yield return IgMissionScript.Wait(1.0f);
		DeactivateWaypoint(point);
		TaskComplete();
		IgTutorialHacks.SetAll();
		IgTutorialHacks.blockSpendActionPoints = false;
		AllowCameraControl();
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_MINE);

		IgTutorialHacks.blockUnitSkillB = false;
		// Waits until at least one drop object exists and the player is no longer busy.
		while (IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects().Length == 0 || player.IsBusy())
			yield return null;

		// it is assumed that drop object is placed under bot
		TaskComplete();
		IgTutorialHacks.SetAll();
		IgTutorialHacks.blockSpendActionPoints = true;

		// Подойти, повернуться
		IgCombat.PathDetails path = new IgCombat.PathDetails();
		// Walks the player back to player_place, its start cell, and turns it toward the waypoint
		// cell, waiting for each step to finish.
		IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(player, player_place, path);
		IgCombat.FollowPath(player, path, false, false);
		yield return IgMissionScript.WaitUnitBusy(player);
		player.FaceTarget(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(point_place));
		yield return IgMissionScript.WaitUnitBusy(player);
		IgTutorialHacks.blockSpendActionPoints = false;

		// Подключение врага
		enemy.SetupPositionCoord(enemy_place);
		// The dummy is placed back at (-3,9) and made visible, so its walk to the waypoint cell
		// runs along the same column as the preview.
		IgUtils.SetRenderableRecursively(enemy.resources.bodyResources, true);
		IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraFocusOnUnit(enemy, true),
		});
		enemy.MoveToPoint(point_place);
		yield return IgMissionScript.WaitUnitBusy(enemy);
		// Contact with drop objects is processed explicitly for the dummy's final cell;
		// SelectActiveCell(-1) then clears the active cell.
		IgSingletonMonoBehaviour<IgCombat>.i.ProcessDropObjectsContact(enemy, enemy.coord, false);
		IgSingletonMonoBehaviour<IgCombat>.i.SelectActiveCell(-1);
	}


	/// <summary>
	/// Bulletstorm scenario: a 3x3 block of 50-health, zero-armor dummies is centred four cells
	/// west. The camera looks at the centre, then frames player and centre together, and the task
	/// ends when all nine are not visually alive.
	/// </summary>
	IEnumerator Bulletstorm()
	{
		IgCoord place = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(playerPlace.position) + new IgCoord(2, 0);
		IgUnit player = CreateAlly(place, "CHA_Machinegun_1", 180f);
		if (player == null)
			yield break;

		IgUnit[] enemies = CreateNineDummies(player.coord + new IgCoord(-4, 0), 50, 0);
		yield return StartGame(player);
		yield return IgMissionScript.Wait(1);

		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(enemies[4]),
		});
		yield return IgMissionScript.Wait(1);
		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraFocusOnEnemy(player, enemies[4]),
		});

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillA = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_BULLETSTORM);
		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemies[4], false);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_BULLET_STORM);

		IgTutorialHacks.blockUnitSkillA = false;
		while (enemies.Where(u => u.visualAlive).Count() != 0)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
	}


	/// <summary>
	/// Concentration scenario in two stages. First, skill B is used until the player's ap reaches
	/// zero. Then five dummies close in from four sides, ap is set to 100, and the plain attack is
	/// unlocked until all five are dead.
	/// </summary>
	IEnumerator Concentration()
	{
		IgUnit player = CreatePlayer("CHA_Machinegun_1", 180f);
		if (player == null)
			yield break;

		yield return StartGame(player);

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillB = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_CONCENTRATION_1);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_CONCENTRATE);

		IgTutorialHacks.blockUnitSkillB = false;
		// Exact test for zero: the stage waits until the player is left with no action points at
		// all.
		while (player.ap != 0)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();

		IgUnit[] enemies = new IgUnit[5];
		enemies[0] = CreateDummy(player.coord + new IgCoord(-10, 0), 0f, 100, 0);
		enemies[1] = CreateDummy(player.coord + new IgCoord(-1, 10), 0f, 100, 0);
		enemies[2] = CreateDummy(player.coord + new IgCoord(1, 10), 0f, 100, 0);
		enemies[3] = CreateDummy(player.coord + new IgCoord(10, 0), 0f, 100, 0);
		enemies[4] = CreateDummy(player.coord + new IgCoord(0, -10), 0f, 100, 0);

		enemies[0].MoveToPoint(player.coord + new IgCoord(-4, 0));
		enemies[1].MoveToPoint(player.coord + new IgCoord(-1, 3));
		enemies[2].MoveToPoint(player.coord + new IgCoord(1, 3));
		enemies[3].MoveToPoint(player.coord + new IgCoord(4, 0));
		enemies[4].MoveToPoint(player.coord + new IgCoord(0, -4));

		IgMissionScript.Camera(new IgCameraTask[] { new IgCameraZoom(0, 1) });
		while (enemies.Where(u => u.IsBusy()).Count() != 0 || !IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
			yield return null;

		// Refills action points after the first stage drained them, so the attack stage can be
		// played.
		player.SetupActionPoints(100);

		IgTutorialHacks.hideButtonUnitAttack = false;
		AllowCameraControl();

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_CONCENTRATION_2);
		// Random.Range with int arguments excludes the upper bound, so one of indices 0 to 4 is
		// selected.
		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(enemies[Random.Range(0, enemies.Length)]);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL_ALL);

		IgTutorialHacks.blockUnitAttack = false;
		// Unit selection is unblocked here so the player can switch between the five targets.
		IgTutorialHacks.blockUnitSelect = false;
		while (enemies.Where(u => u.visualAlive).Count() != 0)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
	}


	/// <summary>
	/// Smoke scenario: the player stands between two zero-armor allies. Eight dummies walk in pairs
	/// to cells three away on each side. The task ends when the visibility node under the player
	/// reports locked, and a second text follows with no task.
	/// </summary>
	IEnumerator Smoke()
	{
		IgUnit player = CreatePlayer("CHA_Scout_1", 180f);
		if (player == null)
			yield break;
		IgUnit left = CreateAlly(player.coord.west, "CHA_Sniper_1", 180f);
		if (left == null)
			yield break;
		IgUnit right = CreateAlly(player.coord.east, "CHA_Machinegun_1", 180f);
		if (right == null)
			yield break;

		// Нулевая броня у напарников
		left.stateArmor = 0;
		right.stateArmor = 0;

		yield return StartGame(player);

		IgUnit[] enemies = new IgUnit[8];
		enemies[0] = CreateDummy(player.coord + new IgCoord(-10, 1), 0f, 100, 0);
		enemies[1] = CreateDummy(player.coord + new IgCoord(-10, -1), 0f, 100, 0);
		enemies[2] = CreateDummy(player.coord + new IgCoord(10, 1), 0f, 100, 0);
		enemies[3] = CreateDummy(player.coord + new IgCoord(10, -1), 0f, 100, 0);
		enemies[4] = CreateDummy(player.coord + new IgCoord(1, -10), 0f, 100, 0);
		enemies[5] = CreateDummy(player.coord + new IgCoord(-1, -10), 0f, 100, 0);
		enemies[6] = CreateDummy(player.coord + new IgCoord(1, 10), 0f, 100, 0);
		enemies[7] = CreateDummy(player.coord + new IgCoord(-1, 10), 0f, 100, 0);

		enemies[0].MoveToPoint(player.coord + new IgCoord(-3, 1));
		enemies[1].MoveToPoint(player.coord + new IgCoord(-3, -1));
		enemies[2].MoveToPoint(player.coord + new IgCoord(3, 1));
		enemies[3].MoveToPoint(player.coord + new IgCoord(3, -1));
		enemies[4].MoveToPoint(player.coord + new IgCoord(1, -3));
		enemies[5].MoveToPoint(player.coord + new IgCoord(-1, -3));
		enemies[6].MoveToPoint(player.coord + new IgCoord(1, 3));
		enemies[7].MoveToPoint(player.coord + new IgCoord(-1, 3));

		IgMissionScript.Camera(new IgCameraTask[] { new IgCameraZoom(0, 1) });
		while (enemies.Where(u => u.IsBusy()).Count() != 0 || !IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
			yield return null;

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillB = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_SMOKE_1);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_SMOKE);

		IgTutorialHacks.blockUnitSkillB = false;
		// The node index is read once, from the cell the player stands on when the task starts.
		int nodeId = IgSingletonMonoBehaviour<IgGame>.i.visibility.FindNodeIndexAt(player.coord);
		while (!IgSingletonMonoBehaviour<IgGame>.i.visibility.IsNodeLocked(nodeId))
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_SMOKE_2);
	}


	IEnumerator Acid()
	{
		// Acid scenario: the player stands one cell east of the spawn point's cell. A 3x3 block of
		// 20-health, 2-armor dummies is centred two cells west, and the task ends when every
		// dummy's actualArmor is zero.
		IgCoord place = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(playerPlace.position) + new IgCoord(1, 0);
		IgUnit player = CreateAlly(place, "CHA_Scout_1", 180f);
		if (player == null)
			yield break;
		IgUnit[] enemies = CreateNineDummies(player.coord + new IgCoord(-2, 0), 20, 2);
		yield return StartGame(player);
		yield return IgMissionScript.Wait(1);

		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(enemies[4]) & new IgCameraZoom(0.3f, 1.0f),
		});

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillA = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_ACID);
		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemies[4], false);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_ACID);


		IgTutorialHacks.blockUnitSkillA = false;
		// The loop runs while any dummy still has armor; health is not checked.
		while (enemies.Where(u => u.actualArmor != 0).Count() != 0)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
	}


	IEnumerator Neutralization()
	{
		// Neutralization scenario: a 100-health, 5-armor dummy stands eight cells west. The camera
		// looks at it, then at the cell halfway between the two units, before the task starts.
		IgCoord place = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(playerPlace.position) + new IgCoord(4, 0);
		IgUnit player = CreateAlly(place, "CHA_Sniper_1", 180f);
		if (player == null)
			yield break;

		IgUnit enemy = CreateDummy(player.coord + new IgCoord(-8, 0), 0f, 100, 5);
		if (enemy == null)
			yield break;

		yield return StartGame(player);
		yield return IgMissionScript.Wait(1);

		yield return IgMissionScript.Camera(new IgCameraTask[] {
			new IgCameraLookAt(enemy.gameObject, 3),
		});

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillA = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_NEUTRALIZATION_1);
		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemy, false);
		IgCoord center_cell = player.coord + new IgCoord(-4, 0);
		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(IgSingletonMonoBehaviour<IgGrid>.i.RemapFromUnitGrid(center_cell), 1) & new IgCameraZoom(0.0f, 1.0f),
		});
		AllowCameraControl();
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_BLIND);

		IgTutorialHacks.blockUnitSkillA = false;
		// The enemy's ap is sampled when skill A is unblocked; a change in either direction ends
		// the wait.
		int lastAp = enemy.ap;
		while (enemy.ap == lastAp)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();
		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_NEUTRALIZATION_2);
	}


	IEnumerator Sprint()
	{
		// Sprint scenario: skill B is used until moveCost differs from its value at the start.
		// Thirteen dummies then form a staggered wall west of the player, ap is refilled, and the
		// player must walk to a waypoint five cells east.
		IgUnit	player = CreatePlayer("CHA_Sniper_1", 180f);
		if (player == null)
			yield break;

		yield return StartGame(player);

		AllowInterface();
		IgTutorialHacks.hideButtonUnitSkillB = false;

		yield return ShowTextPanel(IgLocTag.GUI_TUTORIAL_TEXT_SPRINT);
		yield return IgMissionScript.Wait(0.5f);
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_SPRINT);

		IgTutorialHacks.blockUnitSkillB = false;
		int lastMoveCost = player.moveCost;
		while (player.moveCost == lastMoveCost)
			yield return null;

		TaskComplete();
		IgTutorialHacks.SetAll();

		// Moving dummy neighbours
		yield return IgMissionScript.Wait(0.5f);
		// Each row is an (x, y) offset from the player. x of -2, -3 and -4 gives three columns,
		// with y staggered between them. Each dummy spawns six cells further west, e.g. {-2,3}
		// spawns at (-8,3) and walks to (-2,3).
		int[,] pos = new int[,] { {-2,3},{-2,1},{-2,-1},{-2,-3}, {-3,4},{-3,2},{-3,0},{-3,-2},{-3,-4}, {-4,3},{-4,1},{-4,-1},{-4,-3} };
		// The loop reads pos through enemies.Length, so the array size must equal the 13 rows of
		// pos.
		IgUnit[] enemies = new IgUnit[13];
		for (int i = 0; i < enemies.Length; ++i)
		{
			enemies[i] = CreateDummy(player.coord + new IgCoord(pos[i, 0] - 6, pos[i, 1]), 0f, 100, 2);
			enemies[i].MoveToPoint(player.coord + new IgCoord(pos[i, 0], pos[i, 1]));
		}
		IgMissionScript.Camera(new IgCameraTask[] { new IgCameraZoom(0, 1) });
		while (enemies.Where(u => u.IsBusy()).Count() != 0 || !IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
			yield return null;

		yield return IgMissionScript.Wait(1);
		player.SetupActionPoints(player.maxAp);

		IgCoord point_place = player.coord + new IgCoord(5, 0);
		IgWaypoint point = ActivateWaypoint(point_place);
		// Restricts selectable cells to the waypoint; DeactivateWaypoint clears this again.
		IgTutorialHacks.selectableCell = point_place;

		yield return IgMissionScript.Camera(new IgCameraTask[]{
			new IgCameraLookAt(point.transform.position, 1.5f),
		});
		
		AllowCameraControl();

		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_MOVE);

		IgTutorialHacks.AllowWalk();

		while (player.coord != point_place)
			yield return null;

		player.InterruptFollowPath();
		IgTutorialHacks.SetAll();
		yield return IgMissionScript.Wait(1.0f);
		DeactivateWaypoint(point);
		TaskComplete();
		IgTutorialHacks.SetAll();
	}


	IEnumerator Test()
	{
		// Spawns a scout with 120 ap and 120 health and a 220-health dummy three cells west, then
		// calls ResetAll instead of SetAll and loops forever, so this coroutine never returns.
		IgUnit player = CreatePlayer("CHA_Scout_1", 180f);
		if (player == null)
			yield break;

		IgUnit enemy = CreateDummy(player.coord + new IgCoord(-3, 0), 0f, 100, 5);
		if (enemy == null)
			yield break;

		player.SetupActionPoints(120);
		player.overrideHealth = 120;
		player.SetupHealth(120);

		enemy.overrideHealth = 220;
		enemy.SetupHealth(220);

		yield return StartGame(player);
		IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(enemy);

		AllowInterface();
		IgTutorialHacks.ResetAll();
		while (true)
			yield return null;
	}


	// ================================
	//   Creating staff
	// ================================

	IgUnit CreatePlayer(string name, float angle)
	{
		// Returns null when no spawn point is set or SpawnUnit returns null. Every call reuses
		// playerPlace and overwrites its statId, so the spawn point keeps the last name passed in.
		if (playerPlace == null)
			return null;

		playerUnitId = name;
		playerPlace.statId = name;
		IgUnit player = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(playerPlace);
		if (player == null)
			return player;

		player.angle = angle;
		return player;
	}

	IgUnit CreateAlly(IgCoord place, string name, float angle)
	{
		// Spawns a player-team unit of the named stat from the shared template prefab at the cell
		// centre with height, then fires a Spawn event. Returns null only when the stat id is not
		// found.
		Vector3	pos = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(place);
		IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.i.GetStatById(name);
		if (stat == null)
			return null;

		IgUnitDesc unitDesc = new IgUnitDesc();
		unitDesc.statId = stat.id;

		GameObject go = IgUtils.InstantiatePrefab("Prefabs/CHA_Template", null);
		go.name = "CHA_Ally";
		IgUnit	ally = go.GetComponent<IgUnit>();
		ally.Init(unitDesc, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam(), pos, angle);
		ally.OnStart();
		
		IgGameEvent.Spawn ev = new IgGameEvent.Spawn();
		ev.unit = ally;
		IgGameEventDispatcher.Fire(ev);

		return	ally;
	}


	IgUnit CreateDummy(IgCoord place, float angle, int health, int armor)
	{
		// Spawns an ENM_Dummy unit on the AI team. The given health and armor overwrite its maxima
		// after Init and OnStart but before the Spawn event fires, so listeners see the final
		// values.
		Vector3	pos = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(place);

		IgUnitDesc unitDesc = new IgUnitDesc();
		unitDesc.statId = IgSingletonClassic<IgDatabase>.i.GetStatById("ENM_Dummy").id;

		GameObject go = IgUtils.InstantiatePrefab("Prefabs/CHA_Template", null);
		go.name = "CHA_Enemy";
		IgUnit	target = go.GetComponent<IgUnit>();
		target.Init(unitDesc, IgSingletonMonoBehaviour<IgGame>.i.GetAITeam(), pos, angle);
		target.OnStart();

		target.parms.maxHealth = health;
		target.SetupHealth(health);
		target.parms.maxArmor = armor;
		target.stateArmor = armor;

		IgGameEvent.Spawn ev = new IgGameEvent.Spawn();
		ev.unit = target;
		IgGameEventDispatcher.Fire(ev);

		return	target;
	}


	// ================================
	//   Waypoint
	// ================================

	IgWaypoint ActivateWaypoint(IgCoord place)
	{
		// Clones the waypoint template under this object and places it on the cell centre. Before
		// Activate, it is given a new IgZone holding only that cell; DeactivateWaypoint destroys
		// the clone.
		IgWaypoint point = Radical.AddChild(gameObject, waypoint.transform).GetComponent<IgWaypoint>();
		point.transform.position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(place);
		point.zone = point.gameObject.AddComponent<IgZone>();
		point.zone.Add(place);
		point.Activate();

		return point;
	}


	/// <summary>
	/// Also clears selectableCell, so the movement restriction set along with the waypoint ends
	/// with it.
	/// </summary>
	void DeactivateWaypoint(IgWaypoint point)
	{
		point.Deactivate();
		IgTutorialHacks.selectableCell = null;
		Destroy(point.gameObject);
	}


	IgUnit[] CreateNineDummies(IgCoord center, int health, int armor)
	{
		IgUnit[] dummies = new IgUnit[9];
		for (int i = 0; i < 9; ++i)
		{
			// Index i maps to offset (i % 3 - 1, i / 3 - 1): i=0 gives (-1,-1), i=4 gives (0,0),
			// and i=8 gives (1,1). Scenarios rely on index 4 being the centre dummy.
			IgCoord d = new IgCoord(i % 3 - 1, i / 3 - 1);
			dummies[i] = CreateDummy(center + d, 0f, health, armor);
		}
		return dummies;
	}


	IEnumerator ShowTextPanel([LocalizationTag("MiniTutorialText")] IgLocalizationTag strid)
	{
		string text = IgSingletonClassic<IgLocalization>.instance.GetString(strid);
		// Only letters and digits of the localized text are counted, so spaces and punctuation add
		// no display time. The caller waits for the whole display, since the panel is hidden only
		// after the wait.
		int number_letters = text.ToCharArray().Where(x => char.IsLetterOrDigit(x)).Count();
		float waitTime = textDurationBase + textDurationFactor * number_letters;

		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowTutorialText(strid);
		yield return IgMissionScript.Wait(waitTime);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideTutorialText();
	}
}
