/*
 * Scripts a tutorial fight with fixed units spawned at init. Statistics are blocked, and the chest
 * drop is dropped if the mission was already completed. OnMissionStart runs Stage0 (intro walk and
 * dialogs), starts combat, then runs Stage1 (movement task) and Stage2, and finally subscribes to
 * active-ally changes so the skill walkthrough appears when bucket is selected. After that the
 * flow is driven by events. Entering trigger_2 runs Stage3. Killing patrol_1 drops loot and may
 * start AboutChest. The last enemy death runs Stage4, which opens the final waypoint, and entering
 * that waypoint runs Final. Losing the last ally ends in defeat.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Tutorial_3 : IgTutorialScript
{
	/// <summary>
	/// Each stage call post-decrements this; for example skip = 2 gives Stage0 true (2 &gt; 0),
	/// Stage1 true (1 &gt; 0) and Stage2 false (0 &gt; 0).
	/// </summary>
	public int skip = 0;
	[SerializeField] IgSpawn spawn_bucket;
	[SerializeField] IgSpawn spawn_cactus;
	[SerializeField] IgSpawn spawn_teddy;
	[SerializeField] IgSpawn spawn_sunny;
	[SerializeField] IgSpawn spawn_rose;
	[SerializeField] IgSpawn spawn_patrol_1;
	[SerializeField] IgSpawn spawn_guard_1;

	[SerializeField] Transform waypoint_0_teddy;
	[SerializeField] Transform waypoint_0_cactus;

	[SerializeField] public IgCellTrigger trigger_1;
	[SerializeField] public IgCellTrigger trigger_2;
	[SerializeField] IgWaypoint waypoint_final;

	/// <summary>
	/// Loot index for patrol_1's chest; cleared at init for an already completed mission, so
	/// patrol_1 then drops money.
	/// </summary>
	[SerializeField, Serialize] string lootChest = "chest_green";

	[Serialize] IgUnit bucket;
	[Serialize] IgUnit cactus;
	[Serialize] IgUnit teddy;
	[Serialize] IgUnit patrol_1;
	[Serialize] IgUnit guard_1;
	[Serialize] bool needShowBucketSkillsInfo;
	/// <summary>
	/// True while AboutChest runs; Stage4 polls it so the two cutscenes do not overlap.
	/// </summary>
	[Serialize] bool processChestDialog;

	/// <summary>
	/// Shared owner token, so the notification and main panel are re-enabled by the same key that
	/// disabled them.
	/// </summary>
	object disabler = new object();
	[Serialize] IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

	public override IEnumerator OnMissionInit()
	{
		IgSingletonMonoBehaviour<IgGame>.i.blockStatistics += this;

		var playerProfile = IgSingletonClassic<IgPlayerProfile>.i;
		if(playerProfile.IsMissionComplete(IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident))
		{
			lootChest = null;
		}

		teddy = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_teddy);
		bucket = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_bucket);
		cactus = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_cactus);
		patrol_1 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_patrol_1);
		guard_1 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_guard_1);
		// Starting camera shot: look at bucket and zoom in.
		missionStartCameraTask = new IgCameraLookAt(bucket) & new IgCameraZoom(1f);
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

		IgSingletonMonoBehaviour<IgCombatUI>.instance.Notification.Disable(disabler);
		IgTutorialHacks.SetAll();
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideMainPanel(disabler);
		yield return Stage0(skip-- > 0);
		StartCombat();
		yield return Stage1(skip-- > 0);
		yield return Stage2(skip-- > 0);
		// The flag is serialized so OnDeserialized can re-add the handler, which a save does not
		// keep.
		needShowBucketSkillsInfo = true;
		IgSingletonMonoBehaviour<IgCombat>.i.ChangeActiveAllyEvent += OnChangeActiveAlly;
		IgCamera.Script(new IgCameraLookAt(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly, 1f), new IgCameraUserControl());
	}

	// Bucket walk to Teddy and Cactus
	IEnumerator Stage0(bool _skip)
	{
		if(!_skip)
			yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_1);

		UnitWalk(teddy, waypoint_0_teddy.position, _skip);
		yield return Wait(0.5f);
		UnitWalk(cactus, waypoint_0_cactus.position, _skip);
		// When skipping, the zoom takes zero seconds instead of one.
		CameraEx(new IgCameraZoom(0.6f, _skip ? 0f : 1f));
		yield return WaitForIdle();
			
		if(!_skip)
		{
			yield return TutorialDialog(teddyDlg, IgLocTag.DLG_TUTORIAL3_2);
			yield return TutorialDialog(cactusDlg, IgLocTag.DLG_TUTORIAL3_3);
			yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_4);
		}
	}

	// Tutorial 1
	// - movement tutorial(task)
	IEnumerator Stage1(bool _skip)
	{
		if(!_skip)
		{
			yield return Wait(1f);
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowMainPanel(disabler);
			yield return TutorialDialogWithContinue(bucketDlg, IgLocTag.DLG_TUTORIAL3_10);
			ShowTask(IgLocTag.TASK_TUTORIAL3_1);

			IgSingletonClassic<IgPlayerProfile>.i.SetHint(IgPlayerProfile.TutorialHint.UNBLOCKED_SKILL_INFO);
			yield return Wait(0.5f);

			yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_10A);
		}
		// Clears the tutorial restrictions set at start, then sets blockLoot again on its own.
		IgTutorialHacks.ResetAll();
		IgTutorialHacks.blockLoot = true;
	}

	// Tutorial 2
	IEnumerator Stage2(bool _skip)
	{
		// Stage2 only acts when skipped, jumping straight to Final with teddy; when not skipped it
		// yields nothing.
		if(_skip)
		{
			yield return Final(teddy);
			yield break;
		}
	}

	IEnumerator Stage3()
	{
		using(new Cutscene(false))
		{
			yield return WaitForIdle();
			// The speaker falls back from bucket to teddy to cactus, depending on who is alive.
			yield return TutorialDialogWithContinue(bucket.alive ? bucketDlg : (teddy.alive ? teddyDlg : cactusDlg), IgLocTag.DLG_TUTORIAL3_12);

			var state = IgSingletonMonoBehaviour<IgCamera>.i.state;
			var thrd = CameraEx(new IgCameraLookAt(guard_1, 2f) & new IgCameraZoom(0.2f, 2f));
			// Builds a bitmask of survivors: bucket 4, teddy 2, cactus 1. For example, with bucket
			// and cactus alive it is 4 | 1 = 5, so bucket speaks 13A. A value of 0 matches no
			// case, so no dialog plays.
			switch((bucket.alive ? 4 : 0) | (teddy.alive ? 2 : 0) | (cactus.alive ? 1 : 0))
			{
			case 7:
				yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_13);
				break;
			case 5:
				yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_13A);
				break;
			case 3:
				yield return TutorialDialog(teddyDlg, IgLocTag.DLG_TUTORIAL3_13A);
				break;
			case 1:
				yield return TutorialDialog(cactusDlg, IgLocTag.DLG_TUTORIAL3_13B);
				break;
			case 6:
				yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_13C);
				break;
			case 2:
				yield return TutorialDialog(teddyDlg, IgLocTag.DLG_TUTORIAL3_13D);
				break;
			case 4:
				yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_13E);
				break;
			}
			// Stops the look-at thread before restoring the camera state saved before this
			// cutscene.
			thrd.Stop();
			yield return CameraEx(new IgCameraChangeState(state));
		}
	}

	IEnumerator Stage4()
	{
		// Waits for the chest dialog, because the same death can start both AboutChest and Stage4.
		while(processChestDialog)
		{
			yield return null;
		}
		
		using(new Cutscene(false))
		{
			yield return null;
			TaskComplete();
			yield return WaitForIdle();
			waypoint_final.Activate();
			ShowTask(IgLocTag.TASK_TUTORIAL3_2, "ShowFinalWaypoint");
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
				new IgCameraLookAt(waypoint_final, 2f) & new IgCameraZoom(0f, 2f),
				new IgCameraWait(3f),
				new IgCameraLookAt(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly)
				);
		}
	}

	IEnumerator ShowFinalWaypoint()
	{
		yield return LookAtTarget(waypoint_final);
	}

	IEnumerator AboutChest(IgUnit _victim)
	{
		// Waits until input is on before taking over with a cutscene.
		while(!IgSingletonMonoBehaviour<IgInput>.i.IsEnabled)
			yield return null;
		using(var cs = new Cutscene(false))
		{
			var state = IgSingletonMonoBehaviour<IgCamera>.i.state;
			CameraEx(new IgCameraLookAt(_victim, 0.5f, true) & new IgCameraZoom(0.7f, 0.7f));
			yield return Wait(0.7f);
			yield return WaitUnitIdle(_victim);
			// Places a tap finger over the victim's screen position so the player picks up the
			// chest.
			var pref1 = TutorialPrefab("GuideFinger", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single",
				(Vector3?)IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(_victim.position, 11f));

			IgTutorialHacks.SetAll();
			// Input is turned back on inside the cutscene so the tap can happen; the loop below
			// waits until the loot is gone.
			IgSingletonMonoBehaviour<IgInput>.instance.Enable(cs);

			while(_victim.loot != null)
				yield return null;
			DestroyTutorialPrefab(pref1);

			yield return TutorialDialog(bucketDlg, IgLocTag.DLG_TUTORIAL3_0);

			yield return CameraEx(new IgCameraChangeState(state));
			IgTutorialHacks.ResetAll();
			IgTutorialHacks.blockLoot = true;
		}
		// Cleared only after the cutscene is disposed, which lets a waiting Stage4 continue.
		processChestDialog = false;
	}

	IEnumerator Defeat()
	{
		FinishCheckActiveAlly();
		using(new Cutscene(false))
		{
			yield return TutorialDialog(sunnyDlg, IgLocTag.DLG_TUTORIAL3_18);
			yield return Wait(1f);
			IgSingletonMonoBehaviour<IgGame>.i.RestartMission();
		}
	}

	IEnumerator Final(IgUnit _unit)
	{
		FinishCheckActiveAlly();
		using(new Cutscene(false))
		{
			yield return StopCombat(IgGameState.VICTORY);
			// If stopping combat did not succeed, the victory sequence is abandoned.
			if(!successStopCombat) yield break;
			var wait = CameraEx(new IgCameraLookAt(_unit, 1f) & new IgCameraZoom(1f, 1f));
			yield return WaitForIdle();
			yield return wait;
			// Waits as long as PlayUse reports for the use animation.
			yield return Wait(_unit.animator.PlayUse());
			TaskComplete();
			var rose = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_rose);
			var sunny = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_sunny);
			var carAppear = IgGameObjectReference.Find("Car_Invincibles_Fence");
			// The car animation is optional and plays only if the object and its animation are
			// both found.
			if(carAppear != null && carAppear.animation != null)
				carAppear.animation.Play();
			yield return Wait(1f);
			yield return TutorialDialog(_unit.statId, IgLocTag.DLG_TUTORIAL3_16);
			yield return CameraEx(new IgCameraLookAt(rose, 2f) & new IgCameraZoomFn(new float[]{0, 0.5f}, 2f));
			yield return TutorialDialog(roseDlg, IgLocTag.DLG_TUTORIAL3_17);
		}

		IgSingletonMonoBehaviour<IgCombatUI>.instance.Notification.Enable(disabler);
		StopMission();
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		if(!e.enter)
			return;
		if(e.trigger == trigger_2)
		{
			e.unit.InterruptFollowPath();
			// Stage3 starts each time a unit enters trigger_2.
			Exec(Stage3());
		}
		if(e.trigger == waypoint_final)
		{
			e.unit.InterruptFollowPath();
			// Deactivated before Final starts.
			waypoint_final.Deactivate();
			Exec(Final(e.unit));
		}
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		if(e.victim.team.isAITeam)
		{
			// Only patrol_1 can drop the chest, and only while lootChest is set; otherwise it
			// drops money like any other enemy.
			if(e.victim == patrol_1) // chest lootChest
			{
				if(!string.IsNullOrEmpty(lootChest))
				{
					e.victim.loot = new IgLootChest(IgSingletonClassic<IgDatabase>.i.GetLootByIndex(lootChest));
					IgSingletonMonoBehaviour<IgGame>.i.reward.lootChest = lootChest;
					// Set before the coroutine starts, so a Stage4 started by this same death
					// waits for it.
					processChestDialog = true;
					Exec(AboutChest(e.victim));
				}
				else
				{
					int money = IgSingletonMonoBehaviour<IgGame>.i.LootRandomValue(e.victim.parms.lootBase);
					e.victim.loot = new IgLootMoney(money);
					IgSingletonMonoBehaviour<IgGame>.i.reward.lootMoney += money;
				}
			}
			else // money
			{
				int money = IgSingletonMonoBehaviour<IgGame>.i.LootRandomValue(e.victim.parms.lootBase);
				e.victim.loot = new IgLootMoney(money);
				IgSingletonMonoBehaviour<IgGame>.i.reward.lootMoney += money;
			}
			// Stage4 runs only when the last enemy dies while the game state is at or before
			// EXPLORING.
			if(IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()) &&
				IgSingletonMonoBehaviour<IgGame>.i.gameState <= IgGameState.EXPLORING)
			{
				Exec(Stage4());
			}
		}
		else if(IgMissionScript.IsLastAllyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			// A non-AI victim that was the last player ally ends the mission as a defeat.
			DefeatMissionEnd();
		}
	}

	IEnumerator BucketSelectedInfo()
	{
		using(new Cutscene(CutsceneMode.WithHUD))
		{
			// Keeps unit info closed while the arrows point at bucket's skill buttons.
			IgTutorialHacks.blockUnitInfo = true;
			var pref = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks",
				 (Vector3?)MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB));
			yield return ShowSkillInfo(true, 0);
			yield return Wait(0.5f);
			DestroyTutorialPrefab(pref);

			pref = TutorialPrefab("Tutorial_Arrow_Right", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks",
				 (Vector3?)MakeSkillButtonPointerPosition(false, IgSkill.Type.Primary));
			yield return ShowSkillInfo(false, IgSkill.Type.Primary);
			yield return Wait(0.5f);
			DestroyTutorialPrefab(pref);

			pref = TutorialPrefab("Tutorial_Arrow_Right", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks",
				 (Vector3?)MakeSkillButtonPointerPosition(false, IgSkill.Type.SecondaryA));
			yield return ShowSkillInfo(false, IgSkill.Type.SecondaryA);
			yield return Wait(0.5f);
			DestroyTutorialPrefab(pref);

			// Unsubscribes, so the walkthrough is shown at most once.
			FinishCheckActiveAlly();
			IgTutorialHacks.blockUnitInfo = false;
		}
	}

	void OnChangeActiveAlly()
	{
		// Reacts only to bucket becoming active, and not while unit info is already open.
		if(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != bucket)
			return;
		if(IgSingletonMonoBehaviour<IgCombatUI>.i.IsUnitInfoOpen())
			return;
		Exec(BucketSelectedInfo());
	}

	void FinishCheckActiveAlly()
	{
		// Guard makes repeated calls harmless; Defeat, Final and the walkthrough all call this.
		if(!needShowBucketSkillsInfo)
			return;
		needShowBucketSkillsInfo = false;
		IgSingletonMonoBehaviour<IgCombat>.i.ChangeActiveAllyEvent -= OnChangeActiveAlly;
	}

	protected override void OnDeserialized()
	{
		// Event handlers are not saved, so the subscription is rebuilt from the flag.
		if(needShowBucketSkillsInfo)
			IgSingletonMonoBehaviour<IgCombat>.i.ChangeActiveAllyEvent += OnChangeActiveAlly;
		base.OnDeserialized();
	}

	public override bool EnableNextTurnNotification()
	{
		return true;
	}
}
