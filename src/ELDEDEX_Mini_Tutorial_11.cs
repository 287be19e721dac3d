/*
 * Runs a short tutorial mission: two allies and one enemy are spawned, then a cutscene walks the
 * player through a smoke skill, an attack and a repositioning move before handing control back.
 * OnMissionInit spawns the units. OnMissionStart runs Stage1 and then Stage2 inside one cutscene,
 * and afterwards prepares an enemy spawn that OnTurnStart carries out on the next AI turn. Trigger
 * events either start Final for an ally reaching the waypoint or wake squad Delta once.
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
public partial class ELDEDEX_Mini_Tutorial_11 : IgTutorialScript
{
	/// <summary>
	/// Number of leading stages to fast-forward. Each stage call tests skip-- &gt; 0, so skip = 1
	/// gives Stage1 true and Stage2 false (0 &gt; 0), and skip keeps decreasing below zero.
	/// </summary>
	public int skip;

	[DoNotSerialize]
	public IgSpawn spawnRose;	// spawn for rose, must also have the yellow spawn point!
	[Serialize]
	IgUnit rose;	// unit to spawn

	[DoNotSerialize]
	public IgSpawn spawnTeddy;	// spawn for teddy, must also have the yellow spawn point!
	[Serialize]
	IgUnit teddy;	// unit to spawn

	[DoNotSerialize]
	public IgSpawn spawnBucket;	// spawn for bucket, must also have the yellow spawn point!

	[DoNotSerialize]
	public IgSpawn spawnSunny;	// spawn for sunny, must also have the yellow spawn point!

	[DoNotSerialize]
	public Transform pointCenter;	// center to view on mission end

	

	[DoNotSerialize]
	public Transform point1;	// first point for teddy

	[DoNotSerialize]
	public Transform point2;	// point for rose

	[DoNotSerialize]
	public Transform point3;	// second point for teddy

	[DoNotSerialize]
	public IgSpawn spawnEnemy1;	// spawn for first enemy

	[DoNotSerialize]
	public Transform cameraSpawn;	// point for camera while spawning

	[Serialize]
	public IgWaypoint waypoint;	// final

	[Serialize]
	public IgCellTrigger trigger;	// wakes up squad Delta

	[DoNotSerialize]
	public IgDoor finalDoor;


	[Serialize]
	IgUnit enemy1;	// alpha 1

	/// <summary>
	/// Serialized so that after a save is reloaded, squad Delta is not woken a second time.
	/// </summary>
	[Serialize]
	bool waitForTrigger = true;	// is waiting for trigger

	[Serialize]
	IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

	
	/// <summary>
	/// Returns null instead of a coroutine, so setup finishes at once. Teddy is preselected here,
	/// and OnMissionStart later switches the selection to rose.
	/// </summary>
	public override IEnumerator OnMissionInit()
	{
		MiniTutorialInit();

        rose = IgMissionScript.SpawnTeamUnit(spawnRose);
		teddy = IgMissionScript.SpawnTeamUnit(spawnTeddy);

		enemy1 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawnEnemy1);

		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = teddy;

		return null;
    }

	public override IEnumerator OnMissionStart()
	{
		yield return MiniTutorialMissionStart();

		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(rose);

		// Cutscene
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{
			yield return Stage1(skip-- > 0);
			yield return Stage2(skip-- > 0);
		}

		// The prepared parameters are kept in psps, which OnTurnStart checks to decide whether to
		// spawn on the next AI turn.
		psps = IgAutoSpawn.PrepareSpawnParameters(1);

		IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
	}
	

	IEnumerator Stage1(bool _skip)
	{
		IgTutorialHacks.SetAll();


		// Show task
		ShowTask(IgLocTag.TASK_TUTORIAL3_2);


		// Skip
		if (!_skip)
		{
			// road1, waypoint
			waypoint.Activate();

			// Look
			yield return IgMissionScript.LookAtTarget(waypoint);


			// Dialog
			yield return RandomSkipableDialog("eldedex_mini_tutorial_11_dialog1");



			// Tutorial
			if (isTutorialEnabled)
			{
				IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(rose);


				// fight - rose
				// Arrow 2
				var pref2 = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks",
										  MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB));

				yield return ShowSkillInfo(true, IgSkill.Type.SecondaryB);


				// Destroy arrow
				DestroyTutorialPrefab(pref2);

				// Use skill and wait
				IgSingletonMonoBehaviour<IgCombat>.i.TryUseSkill(rose.parms.secondaryB, rose);
				// Lets the smoke skill finish before the dialog explaining it starts.
				yield return IgMissionScript.WaitUnitBusy(rose);


				// Dialog
				yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.GUI_TUTORIAL_TEXT_SMOKE_2);



				// fight - teddy
				IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy);

				// Wall
				int cellId = IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point1.position);
				yield return MoveUnit(teddy, cellId);

				yield return IgMissionScript.Wait(1.0f);


				// Attack enemy
				IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemy1, false);

				IgSingletonMonoBehaviour<IgCombat>.i.TryUseSkill(teddy.parms.secondaryA, enemy1);

				// Polls once per frame until the enemy's death is shown, then waits for teddy's
				// own action, so the following moves do not overlap the attack.
				while (enemy1.visualAlive)
				{
					yield return null;
				}

				yield return IgMissionScript.WaitUnitBusy(teddy);


				yield return IgMissionScript.Wait(1.0f);

				// Move
				IgTutorialHacks.blockSpendActionPoints = true;
				// Together with the flag above, this makes the scripted moves ignore step cost and
				// action point spending, so they succeed after the units have already used their
				// skills; both flags are cleared again after the moves.
				IgCombat.pathBuildIgnoreStepCost = true;

				IgMissionScript.Camera(new IgCameraLookAt(teddy, true));

				cellId = IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point2.position);
				yield return MoveUnit(rose, cellId);

				cellId = IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point3.position);
				yield return MoveUnit(teddy, cellId);

				// Restore AP
				rose.SetupActionPoints(rose.maxAp);
				// Refills both units' action points so the scripted actions cost the player
				// nothing.
				teddy.SetupActionPoints(teddy.maxAp);

				IgTutorialHacks.blockSpendActionPoints = false;
				IgCombat.pathBuildIgnoreStepCost = false;

				// Load cooldowns
				IgSingletonMonoBehaviour<IgCombat>.i.RemoveSkillCooldown(rose.parms.secondaryB);
				// Clears the cooldowns of both skills used above, so the player can use them again
				// right away.
				IgSingletonMonoBehaviour<IgCombat>.i.RemoveSkillCooldown(teddy.parms.secondaryA);
			}

			// Gives the camera back to the user, but only on the non-skip path.
			IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(new IgCameraUserControl());
		}
		// Skip
		else
		{
			// Objects
			enemy1.Kill(IgUnit.DieReason.Skip, false);

			// Skip path: each unit is placed directly on the cell its scripted move would reach
			// (rose on point2, teddy on point3), and the enemy is killed instead of fought.
			rose.SetupPositionCoord(IgSingletonMonoBehaviour<IgGrid>.i[IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point2.position)].coord);
			teddy.SetupPositionCoord(IgSingletonMonoBehaviour<IgGrid>.i[IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point3.position)].coord);
		}



		yield break;
	}

	IEnumerator Stage2(bool _skip)
	{
		// Hands the battle over to the AI and clears all tutorial hacks except the bonus loot
		// block.
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = true;

		IgTutorialHacks.ResetAll();
		IgTutorialHacks.blockBonusLoot = true;


		yield break;
	}


	public override void OnGameEvent(IgGameEvent.Death e)
	{
		SwitchBehaviourToAttack(e.victim);


		base.OnGameEvent(e);
	}

	/// <summary>
	/// Only runs the spawn sequence on an AI turn while psps is set. The camera goes to
	/// cameraSpawn, units appear through door animations, and CleanSpawnPlaces receives psps by
	/// reference. StartTurn runs on every turn.
	/// </summary>
	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		if ((psps != null) &&
			team.isAITeam)
		{
			// Look on spawn
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
				new IgCameraLookAt(cameraSpawn, 1.0f) & 
				new IgCameraZoom(1.0f, 1.0f));


			// With door animation
			yield return SpawnWithDoors(psps, false);


			// Clean
			CleanSpawnPlaces(ref psps);
		}


		// Start turn
		IgMissionScript.StartTurn();

		yield break;
	}


	protected override IEnumerator SpawnSimpleAnimation(IgAutoSpawn asp, IgUnit u, IgCoord ep)
	{
		// After the standard spawn animation, the unit is queued to turn to the y rotation of its
		// spawn object, so its facing follows how the spawn marker is rotated.
		yield return IgMissionScript.DefaultSpawnAnimation2(u, ep, false);

		u.taskQueue.AddTask(new IgAiTaskFaceTo(u, asp.gameObject.transform.localRotation.eulerAngles.y));
	}

	public void OnGameEvent(IgGameEvent.Trigger ev)
	{
		if (ev.enter)
		{
			// Only entries by rose or teddy count; other units passing through either trigger are
			// ignored.
			if ((ev.unit == rose) ||
				(ev.unit == teddy))
			{
				if (ev.trigger == waypoint)
				{
					// Stops the unit on the waypoint before Final runs.
					ev.unit.InterruptFollowPath();

					Exec(Final(ev.unit));
				}
				else if ((ev.trigger == trigger) && waitForTrigger)
				{
					waitForTrigger = false;


					// Every living AI unit in squad Delta becomes ready to fight and switches to
					// hunting.
					foreach (IgUnit u in IgUnit.units)
					{
						if (u.team.isAITeam && u.alive && u.squad == "Delta")
						{
							u.perceptionState = PerceptionState.ReadyToFight;
							u.behaviourType = LORROTEC.FendeTia.Ai.Units.Behaviours.BehaviourType.Hunter;
						}
					}
				}
			}
		}
	}


	public override void DefeatMissionEnd()
	{
		Exec(MiniTutorialDefeatFinal());
	}

	public override void VictoryMissionEnd()
	{
		Exec(MiniTutorialVictoryFinal());
	}
}
