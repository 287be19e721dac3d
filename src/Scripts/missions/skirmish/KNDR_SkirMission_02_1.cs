/*
 * Runs a skirmish mission that mines a zone, spawns enemy waves without end, and ends in defeat
 * when the player's team is wiped or in victory under one of two rules. OnMissionInit builds the
 * spawn list. OnMissionStart records the enemies already on the map, highlights them and starts
 * combat. Each death event checks for defeat or victory, and each turn start fences closed doors
 * for the AI, fires turrets, may open extra doors and then spawns or prepares spawns depending on
 * whose turn it is. The spawn list, the recorded starting enemies and the wave state are the state
 * kept in save games.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORROTEC.FendeTia.Ai.Units;

[SaveGameCoroutineSerialize]
public class KNDR_SkirMission_02_1 : IgMissionScript
{
	[SerializeField, DoNotSerialize] private IgZone mineZone;
	[SerializeField, DoNotSerialize] private string spawnListAsset;
	[SerializeField, DoNotSerialize] private GameObject[] enemiesPoints;
	[DoNotSerialize, SerializeField] private GameObject contourArrowPrefab;
	/// <summary>
	/// Filled in OnMissionStart. It is highlighted every sixth player turn and passed to
	/// AssaultRoundNumber to set spawn rounds.
	/// </summary>
	[Serialize] private IgUnit[] startEnemies;
	/// <summary>
	/// When empty, CheckFinalSkirmishAssault decides victory. Otherwise victory comes once no
	/// living AI unit's name contains this text.
	/// </summary>
	[DoNotSerialize, SerializeField] private string victoryUnits = string.Empty;
	[SerializeField, DoNotSerialize] private IgDoorControl[] doors = new IgDoorControl[0];
	[DoNotSerialize, SerializeField] private IgDoorControl[] doorsAfterKill = new IgDoorControl[0];
	/// <summary>
	/// Matched by exact name equality, not by substring as victoryUnits is.
	/// </summary>
	[DoNotSerialize, SerializeField] private string afterKillunits = string.Empty;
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
		// Replaces the default list. The lambda finds a place by searching spawnPlaces, the same
		// array CheckSpawnPlaces has just been run on.
		spawnList = new IgSpawnList(spawnListAsset, new IgSpawnList.SpawnInfo(), s => IgSpawnList.FindSpawnPlace(spawnPlaces, s));
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		spawnList.SetCurrentWave(1);
		yield break;
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		IgDoorControl.OnGameEvent(e, doors, this);
	}

	public void OnGameEvent(IgGameEvent.Switch e)
	{
		IgDoorControl.OnGameEvent(e, doors, this);
	}

	public override IEnumerator OnMissionStart()
	{
		SetChallengesPanelTaskAndEnemyUnit(IgLocTag.TASK_SkirMission_01_1, "ShowAliveTargets");
		ShowChallengesPanel();
		// Taken before any spawning happens, so only the AI units placed in the scene are
		// recorded.
		startEnemies = IgUnit.FindAliveUnitsAITeam();
		using (new IgMissionScript.Cutscene(false))
			yield return IgMissionScript.ShowStartEnemies(enemiesPoints);
		PrepareSpawns();
		StartCombat();
		yield break;
	}

	IEnumerator ShowAliveTargets()
	{
		return ShowTargetUnits(startEnemies, contourArrowPrefab, 6.0f, 1.0f, 0.0f);
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		// The defeat check runs first and returns. So a death that leaves both sides without units
		// ends in defeat, not victory.
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || IgMissionScript.AllAlliesIsDead(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			spawnList.FinishMission();
			DefeatMissionEnd();
			return;
		}
		if (string.IsNullOrEmpty(victoryUnits))
		{
			CheckFinalSkirmishAssault(spawnList);
		}
		else
		{
			IgUnit[] array = IgUnit.FindAliveUnitsAITeam();
			// Example: with victoryUnits "boss", a living unit named "boss_01" makes FindIndex
			// return 0 and the mission goes on. A null or empty array means victory.
			if (array == null || array.Length == 0 || Array.FindIndex(array, obj => CheckUnit(obj.gameObject.name)) == -1)
			{
				spawnList.FinishMission();
				VictoryMissionEnd();
			}
		}
		// Spawns are only prepared during the player's turn. On AI turns DoTurn does the spawning
		// itself.
		if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
			PrepareSpawns();
	}

	bool CheckUnit(string n)
	{
		// Unnamed units never count as victory units.
		if (string.IsNullOrEmpty(n))
			return false;
		if (n.Contains(victoryUnits))
			return true;
		return false;
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// Fences are cleared at every turn start and rebuilt only on AI turns. Closed doors
		// therefore block only the AI, and only through their enemy trigger zones.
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
			var afu = IgUnit.FindAliveUnitsAITeam();
			// The doors open only while at least one AI unit is alive and none of them is named
			// afterKillunits. If every AI unit is dead, they stay shut.
			if (afu != null && afu.Length > 0 && Array.FindIndex(afu, obj => obj.gameObject.name == afterKillunits) == -1)
			{
				foreach (var d in doorsAfterKill)
				{
					if (d.door.isOpen)
						continue;
					d.DisableSwitches();
					yield return d.OpenDoor(true, null);
				}
			}
		}
		else if (team.isPlayerTeam)
		{
			// Targets are shown again on player turns 6, 12, 18 and so on.
			if (turn % 6 == 0)
				yield return ShowAliveTargets();
		}
		IgSingletonMonoBehaviour<IgGame>.i.OnUpdateFences();
		DoTurn(turn, team);
		IgMissionScript.StartTurn();
	}

	void DoTurn(int turn, IgTeam team)
	{
		if (team.isAITeam)
		{
			// The spawn lock is taken before the spawning coroutine is handed to Exec.
			LockSpawn();
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this, () => spawnList.AssaultRoundNumber(startEnemies), null, null));
		}
		else
			PrepareSpawns();
	}

	void PrepareSpawns()
	{
		PrepareInfinitySkirmishSpawns(spawnList, spawnPlaces, maxEnemyUnits, () => spawnList.AssaultRoundNumber(startEnemies), null);
	}

	protected override void OnDeserialized()
	{
		OnDeserializeSkirmish(spawnList);
		IgDoorControl.UpdateConsoles(doors);
		// The enemy markers are deactivated after a load. A null array and null entries are
		// skipped.
		if (enemiesPoints != null)
			foreach (var ep in enemiesPoints)
				if (ep != null)
					Util.SetActiveRecursivelySafe(ep, false);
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
