/*
 * Runs a head-hunter skirmish in which four target units are spawned at init and highlighted at
 * start, and enemy waves spawn endlessly. Each death calls CheckFinalSkirmishHeadHunter with the
 * targets to decide whether the mission ends. The spawn round number comes from
 * HeadHunterRoundNumber over the same targets, both on AI turns and when spawns are prepared on
 * player turns. Turn starts fence closed doors for the AI and fire turrets, as in the other
 * skirmishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORROTEC.FendeTia.Ai.Units;

[SaveGameCoroutineSerialize]
public class KNDR_SkirMission_02_3 : IgMissionScript
{
	[SerializeField, DoNotSerialize] private IgZone mineZone;
	[SerializeField, DoNotSerialize] private string spawnListAsset;
	[SerializeField] private IgSpawn[] targetSpawns;
	[SerializeField] private GameObject contourArrowPrefab;
	/// <summary>
	/// Saved with the game, so targets are not spawned again after a load. The array stays parallel
	/// to targetSpawns.
	/// </summary>
	[Serialize] private IgUnit[] targetUnits;
	[SerializeField, DoNotSerialize] private IgDoorControl[] doors = new IgDoorControl[0];
	[SerializeField, DoNotSerialize] private IgTurret[] turretes = new IgTurret[0];
	[SerializeField, DoNotSerialize] private int maxEnemyUnits = 15;
	[Serialize] private IgSpawnList spawnList = new IgSpawnList();
	[SerializeField] private IgSpawnList.SpawnPlace[] spawnPlaces = new IgSpawnList.SpawnPlace[0];

	public override IEnumerator OnMissionInit()
	{
		IgDoorControl.UpdateConsoles(doors);
		if (mineZone != null)
			CreateDropObjects(mineZone.cells, "kndr_mine", true);
		IgSpawnList.CheckSpawnPlaces(spawnPlaces);
		spawnList = new IgSpawnList(spawnListAsset, new IgSpawnList.SpawnInfo(),
			s => IgSpawnList.FindSpawnPlace(spawnPlaces, s));
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		spawnList.SetCurrentWave(1);
		// The mission needs exactly four target spawn points, and one unit is spawned per point in
		// array order.
		IgUtils.Assert(targetSpawns.Length == 4);
		targetUnits = new IgUnit[targetSpawns.Length];
		for (var i = 0; i < targetSpawns.Length; ++i)
			targetUnits[i] = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(targetSpawns[i]);
		yield break;
	}

	public override IEnumerator OnMissionStart()
	{
		SetChallengesPanelTaskAndEnemyUnit(IgLocTag.TASK_SkirMission_01_3, "ShowAliveTargets");
		ShowChallengesPanel();
		using (new IgMissionScript.Cutscene(false))
		{
			yield return IgMissionScript.Wait(0.5f);
			yield return ShowAliveTargets();
		}
		PrepareSpawns();
		StartCombat();
	}

	IEnumerator ShowAliveTargets()
	{
		// These are the same units the death check and the round-number lambdas look at.
		return ShowTargetUnits(targetUnits, contourArrowPrefab, 3.0f, 1.0f, 0.0f);
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		// Every death runs the head-hunter end check, whichever side the dead unit was on.
		CheckFinalSkirmishHeadHunter(spawnList, targetUnits);
		// During AI turns, spawning is handled by DoTurn instead.
		if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
			PrepareSpawns();
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		IgDoorControl.OnGameEvent(e, doors, this);
	}

	public void OnGameEvent(IgGameEvent.Switch e)
	{
		IgDoorControl.OnGameEvent(e, doors, this);
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		IgSingletonMonoBehaviour<IgGrid>.i.ClearDoorFences();
		if (team.isAITeam)
		{
			foreach (var d in doors)
			{
				if (d.door.isOpen)
					continue;
				if (d.enemyTrigger == null)
					continue;
				if (d.enemyTrigger.zone == null)
					continue;
				d.door.AddFencesToGrid(d.enemyTrigger.zone.cells);
			}
			yield return IgTurret.TurretesAttack(turretes);
		}
		IgSingletonMonoBehaviour<IgGame>.i.OnUpdateFences();
		DoTurn(turn, team);
		IgMissionScript.StartTurn();
	}

	void DoTurn(int turn, IgTeam team)
	{
		if (team.isAITeam)
		{
			LockSpawn();
			// The round number is computed when the spawn list calls the lambda, so it reflects
			// the targets' state at that moment.
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this,
				() => IgSpawnList.HeadHunterRoundNumber(targetUnits), null, null));
		}
		else
			PrepareSpawns();
	}

	void PrepareSpawns()
	{
		PrepareInfinitySkirmishSpawns(spawnList, spawnPlaces, maxEnemyUnits,
			() => IgSpawnList.HeadHunterRoundNumber(targetUnits), null);
	}

	protected override void OnDeserialized()
	{
		// Only the spawn list and door consoles are restored here, since targetUnits come back
		// from the save.
		OnDeserializeSkirmish(spawnList);
		IgDoorControl.UpdateConsoles(doors);
	}

	public override int NumberEnabledChallenges()
	{
		return IgMissionScript.NumberSkirMissionChallenges();
	}

	public override bool CanResurrectByPhoenixAnyAlly(IgTeam alliesTeam)
	{
		return false;
	}

	public override IgStats.MissionMode GetMode()
	{
		return IgStats.MissionMode.SkirmishOther;
	}

	public override bool EnableSpawnIndication()
	{
		return true;
	}
}
