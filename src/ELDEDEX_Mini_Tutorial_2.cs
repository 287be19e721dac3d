/*
 * Runs a tutorial mission in which the wounded ally kaktus is attacked by a first enemy squad
 * coming through a garage door; if kaktus falls, the player must resurrect it before a second
 * squad arrives. OnMissionStart plays the door animation, then runs Stage1 to Stage3 inside one
 * cutscene: Stage1 brings in and attacks with the first squad, Stage2 records whether kaktus needs
 * resurrecting, and Stage3 turns the AI on and shows the matching task. After that, event handlers
 * drive the mission: a resurrect or Phoenix skill clears the resurrect need and prepares the
 * second squad, the next AI turn spawns and moves it, and death events complete tasks or end the
 * mission. The serialized flags keep this progress across saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai;
using LORROTEC.FendeTia.Ai.Units;

using UnityEngine;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Mini_Tutorial_2 : IgTutorialScript
{
	/// <summary>
	/// Number of leading stages to fast-forward; each stage tests skip-- &gt; 0, so skip = 2 skips
	/// Stage1 and Stage2 but not Stage3.
	/// </summary>
	public int skip;

	[DoNotSerialize]
	public IgSpawn spawnTeddy;	// spawn for teddy, must also have the yellow spawn point!
	[Serialize]
	IgUnit teddy;	// unit to spawn

	[DoNotSerialize]
	public IgSpawn spawnKaktus;	// spawn for kaktus, must also have the yellow spawn point!
	[Serialize]
	IgUnit kaktus;	// unit to spawn

	[Serialize]
	[SerializeField]
	IgDoor garageDoor;


	[DoNotSerialize]
	public IgSpawn[] spawnEnemies1;	// spawn for first squad

	[DoNotSerialize]
	public IgSpawn[] spawnEnemies2;	// spawn for second squad


	[DoNotSerialize]
	public Transform[] spawnPoints1;	// points for first squad

	[DoNotSerialize]
	public Transform[] spawnPoints2;	// points for second squad

	[DoNotSerialize]
	[SerializeField]
	Transform[] createPoints2;


	[DoNotSerialize]
	public Transform pointCenter;	// center to view on mission end


	[Serialize]
	public IgWaypoint waypoint;	// to kaktus


	// State
	[Serialize]
	bool needResurrectKaktus;	// need to resurrect kaktus

	[Serialize]
	bool taskResurrectKaktus;	// resurrect kaktus task is shown

	[Serialize]
	bool taskKillMax;	// kill max task is shown

	[Serialize]
	bool createdSecondSquad;	// second squad had been created

	/// <summary>
	/// Set when the door animation starts, so OnDeserialized can snap the door open after a load.
	/// </summary>
	[Serialize]
	bool garageDoorIsOpened;	


	/// <summary>
	/// The first enemy spawned in Stage1; Stage3 selects it in the combat UI.
	/// </summary>
	[Serialize]
	IgUnit selectEnemy;	// enemy to select while aggro

	
	[Serialize]
	IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();




	// IgMissionScript

	public override IEnumerator OnMissionInit()
	{
		MiniTutorialInit();

        teddy = IgMissionScript.SpawnTeamUnit(spawnTeddy);
		kaktus = IgMissionScript.SpawnTeamUnit(spawnKaktus);
        // Kaktus starts 25 below full health, e.g. 75 of 100.
        kaktus.SetupHealth(kaktus.maxHealth - 25);

		return null;
    }

	public override IEnumerator OnMissionStart()
	{
		yield return MiniTutorialMissionStart();

		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy);

		// Cutscene
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{


			// Open garage door
			yield return OpenGarageDoor();


			// Spawns
			yield return Stage1(skip-- > 0);
			yield return Stage2(skip-- > 0);
			yield return Stage3(skip-- > 0);
		}
	}


	IEnumerator Stage1(bool _skip)
	{
		IgTutorialHacks.SetAll();


		// Open door
		garageDoor.Unlock();
		garageDoor.Open();


		// Spawn
		IgUtils.Assert(spawnEnemies1.Length == spawnPoints1.Length);

		// Enemy i walks to the garage door cell and then on to spawnPoints1[i], so the two arrays
		// must match index by index.
		for (int i = 0; i < spawnEnemies1.Length; i++)
		{
			// Spawn
			IgUnit enemy = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawnEnemies1[i]);


			// Move from spawn
			yield return MoveUnit(enemy, IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(garageDoor.transform.position), _skip);


			// Move
			yield return MoveUnit(enemy, IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(spawnPoints1[i].position), _skip, false);


			// Attack
			if (!_skip)
			{
				yield return FullAttack(enemy, kaktus);
			}


			// Need select
			if (selectEnemy == null)
			{
				selectEnemy = enemy;
			}
		}


		// Close
		garageDoor.Close();
		garageDoor.Lock();


		// Skip
		if (_skip)
		{
			// A skipped Stage1 kills kaktus directly, so Stage2 always takes the resurrect path.
			kaktus.Kill(IgUnit.DieReason.Skip, false);
		}


		yield break;
	}


	IEnumerator Stage2(bool _skip)
	{
		IgTutorialHacks.SetAll();

		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy);

		// While kaktus lives, needResurrectKaktus stays false, and Stage3 prepares the second
		// squad instead.
		if (kaktus.alive)
		{
			yield break;
		}

		// Resurrect
		needResurrectKaktus = true;

		if (!_skip && isTutorialEnabled)
		{
			yield return TutorialDialog(IgMissionScript.teddyDlg, IgLocTag.DLG_TUTORIAL_10_00B);
		}



		yield break;
	}

	IEnumerator Stage3(bool _skip)
	{
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = true;


		// Task
		if (needResurrectKaktus)
		{
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL);
		}
		else
		{
			PrepareSpawnsIfNeed();

			// Without a pending resurrection, the second squad's spawns are prepared at once and
			// the kill-max task is shown.
			ShowKillMaxTask();
		}


		IgTutorialHacks.ResetAll();
		IgTutorialHacks.blockBonusLoot = true;


		if (selectEnemy != null)
		{
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(selectEnemy);
		}


		yield break;
	}


	IEnumerator ResurrectScene()
	{
		// Cutscene
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{
			IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy);


			// Wait
			yield return IgMissionScript.Wait(1.0f);


			// Kaktus
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectCell(IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(kaktus.coord.id), false);

			// Opens kaktus' action menu and points an arrow at the skill button, so the player is
			// led to the resurrect action.
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(tutorialDisabler);

			
			var pref4 = TutorialPrefab("Tutorial_Arrow_Right", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks",
									  MakeSkillButtonPointerPosition(false, default(IgSkill.Type)));

			yield return TutorialDialog(IgMissionScript.bucketDlg, IgLocTag.DLG_TUTORIAL_10_00D);


			DestroyTutorialPrefab(pref4);

			yield return ShowSkillInfo(false, IgSkill.Type.Other);
		}
	}


	public override void OnGameEvent(IgGameEvent.Death e)
	{
		SwitchBehaviourToAttack(e.victim);


		base.OnGameEvent(e);


		// Once the kill-max task is shown, the death of any unit that started in the player team
		// ends the mission in defeat.
		if (e.victim.originalTeam.isPlayerTeam &&
			taskKillMax)
		{
			DefeatMissionEnd();
		}


		// When the last Alpha enemy dies during a pending resurrection, the kill task completes.
		// It is a defeat if kaktus is completely dead; otherwise the resurrect task is shown.
		if (IgMissionScript.IsLastSquadEnemyDied(e.victim, "Alpha"))
		{
			if (needResurrectKaktus)
			{
				TaskComplete();

				if (kaktus.completelyDead)
				{
					DefeatMissionEnd();
				}
				else
				{
					ShowTask(IgLocTag.GUI_TUTORIAL_TASK_R);
					taskResurrectKaktus = true;


					// Manhattan distance 1 means an orthogonal neighbour: (3,4) to (3,5) is 1, but
					// the diagonal (4,5) is 2, so in that case the waypoint guides teddy in
					// instead.
					if (teddy.coord.ManhattanDistance(kaktus.coord) <= 1)
					{
						if (isTutorialEnabled)
						{
							Exec(ResurrectScene());
						}
					}
					else
					{
						waypoint.Activate();
					}
				}
			}
			else if (!taskKillMax)
			{
				TaskComplete();

				if (createdSecondSquad)
				{
					ShowKillMaxTask();
				}
			}
		}



		// Victory is only checked once the second squad exists. If the last enemy dies, the ending
		// depends on both allies being alive; otherwise it is a defeat.
		if (createdSecondSquad &&
			IgSingletonMonoBehaviour<IgGame>.isInstantiated &&
			IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			TaskComplete();


			if (teddy.alive &&
				kaktus.alive)
			{
				Exec(MiniTutorialVictoryFinal("eldedex_mini_tutorial_2_dialog1", pointCenter));
			}
			else
			{
				DefeatMissionEnd();
			}
		}
	}

	/// <summary>
	/// Setting taskKillMax is what makes later player-unit deaths a defeat in the death handler.
	/// </summary>
	void ShowKillMaxTask()
	{
		if (teddy.dead && kaktus.dead)
		{
			DefeatMissionEnd();
		}
		else
		{
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL_MAX);
			taskKillMax = true;
		}
	}

	public void OnGameEvent(IgGameEvent.SkillUse e)
	{
		// Resurrect with Phoenix
		if ((e.skill.isResurrect && IgUtils.ArrayContains(e.targets, kaktus)) ||
			e.skill.isPhoenix
			)
		{
			needResurrectKaktus = false;

			PrepareSpawnsIfNeed();



			if (taskResurrectKaktus)
			{
				TaskComplete();
				taskResurrectKaktus = false;

				waypoint.Deactivate();
			}
		}
	}



	/// <summary>
	/// Returns null if the object, its animation or its clip is missing. With immediately set, it
	/// jumps to the clip's end, which is how a loaded save restores the open door.
	/// </summary>
	static Animation PlayOpenGarageDoor(bool immediately)
	{
		GameObject go = IgGameObjectReference.Find("garageDoor");
		if (go == null ||
			go.animation == null ||
			go.animation.clip == null)
		{
			return null;
		}

		go.animation.Play();

		if (immediately)
		{
			IgUtils.SetEndOfAnimation(go, go.animation.clip.name);
		}

		return go.animation;
	}

	IEnumerator OpenGarageDoor()
	{
		// The flag is set before the door animation plays, so it is set even when no animation is
		// found.
		garageDoorIsOpened = true;


		var anim = PlayOpenGarageDoor(false);

		if (anim == null)
		{
			yield break;
		}

		while (anim.isPlaying)
		{
			yield return null;
		}
	}


	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// Only the first AI turn after kaktus stops needing resurrection spawns the second squad;
		// createdSecondSquad blocks any repeat.
		if (!needResurrectKaktus &&
			!createdSecondSquad &&
			(team.isAITeam))
		{
			using (new IgMissionScript.Cutscene(true))
			{
				// Spawn
				PrepareSpawnsIfNeed();

				IgUnit[] spawnedUnits = new IgUnit[psps.Length];

				garageDoor.Unlock();
				garageDoor.Open();

				// Index i is shared by psps, spawnPoints2 and createPoints2, so all three must
				// have the same length.
				IgUtils.Assert(psps.Length == spawnPoints2.Length);
				IgUtils.Assert(createPoints2.Length == spawnPoints2.Length);

				for (int i = 0; i < psps.Length; i++)
				{
					var pars = psps[i];
					// Null entries or entries without a valid end point are skipped and leave a
					// null slot in spawnedUnits, which the move loop then skips.
					if (pars == null)
					{
						continue;
					}

					if (!pars.endPoint.isValid)
					{
						continue;
					}


					IgSpawn spawn = pars.spars.parentSpawn;

					Transform createPoint = createPoints2[i];


					// The spawn object is moved to the createPoints2 cell when one is set. When it
					// is null, spawnCoord equals the end point and no walk animation runs below.
					IgCoord spawnCoord = createPoint != null ? IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(createPoint.position) : psps[i].endPoint;
					spawn.transform.position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(spawnCoord);


					// Look
					yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(psps[i].endPoint), 1.0f) & new IgCameraZoom(0, 1.0f));

					// Spawn
					var enemy = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn);

					
					if (spawnCoord != psps[i].endPoint)
					{
						yield return IgMissionScript.DefaultSpawnAnimation2(enemy, psps[i].endPoint, false);
					}


					spawnedUnits[i] = enemy;
				}


				garageDoor.Close();
				garageDoor.Lock();


				// Set before ClearSpawns so PrepareSpawnsIfNeed cannot prepare this squad again.
				createdSecondSquad = true;

				ClearSpawns();


				// Move
				for (int i = 0; i < spawnedUnits.Length; i++)
				{
					IgUnit enemy = spawnedUnits[i];

					if (enemy == null ||
						enemy.dead)
					{
						continue;
					}

					yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(enemy, 1.0f));



					// True means the path reached a player unit; such an enemy attacks directly.
					// Otherwise enemies 0 and 1 target Assault units while teddy lives, and the
					// rest hunt.
					bool stopByUnit = MoveUnitSmart(enemy, IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(spawnPoints2[i].position), false);

					yield return IgMissionScript.WaitUnitBusy(enemy);



					if (stopByUnit)
					{
						enemy.behaviourType = LORROTEC.FendeTia.Ai.Units.Behaviours.BehaviourType.StraightforwardAttack;
					}
					else
					{
						if ((i < 2) && teddy.alive)
						{
							enemy.behaviourType = LORROTEC.FendeTia.Ai.Units.Behaviours.BehaviourType.Otello;
							enemy.PriorityAttackClass = IgUnit.Class.Assault;
						}
						else
						{
							enemy.behaviourType = LORROTEC.FendeTia.Ai.Units.Behaviours.BehaviourType.Hunter;
						}
					}



					// Enemies 0, 1 and 4 are left with zero action points.
					if (i < 2 || i == 4)
					{
						enemy.SetupActionPoints(0);
					}
				}



				IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(new IgCameraUserControl());


				// Show task
				if (IgMissionScript.AllSquadEnemiesIsDead("Alpha") && !taskResurrectKaktus && !taskKillMax)
				{
					ShowKillMaxTask();
				}
			}
		}


		// Start turn
		IgMissionScript.StartTurn();

		yield break;
	}
	void PrepareSpawnsIfNeed()
	{
		// The psps == null check keeps spawns from being prepared twice.
		if (!needResurrectKaktus && !createdSecondSquad && psps == null)
		{
			PrepareSpawns(spawnEnemies2);
		}
	}

	/// <summary>
	/// Builds a path with a temporary node lock that also blocks cells held by AI units, then
	/// restores the old lock before anything else runs. Next it cuts the path short before the
	/// first cell holding a player unit, moves only if steps remain, and returns whether a player
	/// unit was met.
	/// </summary>
	bool MoveUnitSmart(IgUnit unit, int cellId)
	{
		// Record cells
		IgGraph.NodeLockDelegate oldGetNodeLockDelegate = IgSingletonMonoBehaviour<IgGame>.i.graph.GetNodeLockDelegate();

		HashSet<int> blockedNodes = IgSingletonMonoBehaviour<IgGame>.i.MakeBlockedMovementNodes(false, true);
		foreach (IgUnit u in IgUnit.aliveUnits)
		{
			if (u.team.isAITeam)
			{
				IgSingletonMonoBehaviour<IgGame>.i.AddUnitToBlockedNodes(blockedNodes, u);
			}
		}

		IgSingletonMonoBehaviour<IgGame>.i.graph.SetNodeLockDelegate((int id) => { return blockedNodes.Contains(id); });

		IgCombat.PathDetails pd = new IgCombat.PathDetails();
		IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, cellId, pd);


		// Restore
		IgSingletonMonoBehaviour<IgGame>.i.graph.SetNodeLockDelegate(oldGetNodeLockDelegate);



		// Check
		bool playerMet = false;

		for (int i = 0; i < pd.stepsAvailable; i++)
		{
			IgCoord nc = IgSingletonMonoBehaviour<IgGame>.i.graph[pd.path[i]].coord;

			IgUnit u = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(nc);
			if (u != null)
			{
				if (u.team.isPlayerTeam)
				{
					// A player unit found at step 3 leaves 2 steps; one found at step 0 or 1
					// leaves -1 or 0, so the unit does not move.
					pd.stepsAvailable = i - 1;

					playerMet = true;
					break;
				}
			}
		}



		// Move
		if (pd.stepsAvailable > 0)
		{
			IgCombat.FollowPath(unit, pd, false, true);
		}

		return playerMet;
	}

	public override void DefeatMissionEnd()
	{
		Exec(MiniTutorialDefeatFinal());
	}

	public override void VictoryMissionEnd()
	{
		Exec(MiniTutorialVictoryFinal());
	}

	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
		// At any turn start, a completely dead kaktus during the resurrect task means defeat.
		if (taskResurrectKaktus &&
			kaktus.completelyDead)
		{
			DefeatMissionEnd();
		}
	}

	public void OnGameEvent(IgGameEvent.Trigger ev)
	{
		// Teddy reaching the waypoint while the resurrect task is shown stops him and plays the
		// resurrect tutorial.
		if (ev.enter &&
			(ev.unit == teddy) &&
			(ev.trigger == waypoint) &&
			taskResurrectKaktus &&
			(isTutorialEnabled))
		{
			ev.unit.InterruptFollowPath();

			Exec(ResurrectScene());
		}
	}

	protected override void OnDeserialized()
	{
		// Puts the door straight into its open pose before the base restore runs.
		if (garageDoorIsOpened)
		{
			PlayOpenGarageDoor(true);
		}


		base.OnDeserialized();
	}
}
