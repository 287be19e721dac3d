/*
 * Runs a mini tutorial with a single player unit where the enemy arrives through a door. After the
 * two skip-counted stages of the HUD cutscene, spawnEnemy1 is queued with PrepareSpawns. The first
 * AI turn that finds prepared parameters shows the spawn in a cutscene: the camera moves to the
 * spawn point, the door opens, the units appear and the door closes. Stage1 points an arrow at the
 * SecondaryB skill button while its info is shown. The last enemy's death completes the task and
 * starts the victory sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Mini_Tutorial_5 : IgTutorialScript
{
	public int skip;

	[DoNotSerialize]
	public IgSpawn spawnTeddy;

	[Serialize]
	private IgUnit teddy;

	[SerializeField]
	[DoNotSerialize]
	private IgSpawn spawnEnemy1;

	[SerializeField]
	[Serialize]
	private IgDoor spawnDoor;

	[SerializeField]
	[DoNotSerialize]
	private Transform spawnPoint;

	[DoNotSerialize]
	public Transform pointCenter;

	[Serialize]
	private IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

	public override IEnumerator OnMissionInit()
	{
		MiniTutorialInit();
		teddy = IgMissionScript.SpawnTeamUnit(spawnTeddy);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = teddy;
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		yield return MiniTutorialMissionStart();
		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy, has_waypoints: true);
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{
			int num = skip;
			bool skip2;
			skip = num - 1;
			yield return Stage1(skip2 = num > 0);
			num = skip;
			skip = num - 1;
			yield return Stage2(skip2 = num > 0);
		}
		// Queued outside the cutscene, so the spawn happens on a later AI turn instead of during
		// the introduction.
		PrepareSpawns(new IgSpawn[] { spawnEnemy1 });
	}

	private IEnumerator Stage1(bool _skip)
	{
		IgTutorialHacks.SetAll();
		if (!_skip)
		{
			yield return RandomSkipableDialog("eldedex_mini_tutorial_5_dialog1");
			// Only the arrow and the skill info depend on the tutorial flag. SetAll and the dialog
			// run either way.
			if (isTutorialEnabled)
			{
				IgTutorialScript.IntantiatedPrefab pref = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB));
				yield return IgTutorialScript.ShowSkillInfo(true, IgSkill.Type.SecondaryB, 0f);
				DestroyTutorialPrefab(pref);
			}
		}
	}

	private IEnumerator Stage2(bool _skip)
	{
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = true;
		ShowTask(IgLocTag.TASK_TUTORIAL3_1);
		IgTutorialHacks.ResetAll();
		IgTutorialHacks.blockBonusLoot = true;
		yield break;
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// psps is only set once PrepareSpawns has run. ClearSpawns runs after the units appear.
		if (psps != null && team.isAITeam)
		{
			using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default))
			{
				// The camera look-at and the zoom are combined with & into a single camera thread,
				// and the coroutine waits on it before opening the door.
				yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(spawnPoint) & new IgCameraZoom(0.5f));
				yield return IgMissionScript.OpenDoor(spawnDoor);
				yield return IgMissionScript.SpawnUnitsAtPoint(psps, spawnPoint.position);
				yield return IgMissionScript.CloseDoor(spawnDoor);
				ClearSpawns();
			}
		}
		IgMissionScript.StartTurn();
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		SwitchBehaviourToAttack(e.victim);
		base.OnGameEvent(e);
		// isInstantiated guards the read of IgGame.i. The victory only starts when this victim was
		// the last enemy of the player's opponents.
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			TaskComplete();
			Exec(MiniTutorialVictoryFinal("eldedex_mini_tutorial_5_dialog2", pointCenter));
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
