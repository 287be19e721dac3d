/*
 * Runs a break-through skirmish in which the player must reach a destination waypoint while
 * enemies spawn endlessly. The enemies start as calm patrollers and turn into hunters. At init an
 * enemy leader is spawned and its cell is stored. At start the path distance to the destination is
 * measured once, and that baseline sets the spawn round number on AI turns. Patrolling units
 * become hunters when they enter patrolFinishTrigger, when the leader first leaves its starting
 * cell, when CheckReachLeader calls back, or from wave 4 on. The break-through end check runs on
 * trigger entry, death, turn start and skill use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;

[SaveGameCoroutineSerialize]
public class KNDR_SkirMission_02_2 : IgMissionScript
{
	[SerializeField, DoNotSerialize] private IgZone mineZone;
	[SerializeField, DoNotSerialize] private string spawnListAsset;
	[SerializeField, DoNotSerialize] private IgWaypoint destinationWaypoint;
	[Serialize] private IgUnit[] startEnemies;
	[SerializeField] private IgSpawn enemyLeaderSpawn;
	[SerializeField] private IgPatrolRoute patrolRoute;
	[SerializeField] private IgCellTrigger patrolFinishTrigger;
	/// <summary>
	/// Set once in OnMissionStart and saved. The assert requires it to be positive and not
	/// int.MaxValue.
	/// </summary>
	[Serialize] private int startDestinationDistance = 0;
	[Serialize] private IgUnit enemyLeaderUnit;
	/// <summary>
	/// Recorded only at init and never updated. Any later cell different from it counts as the
	/// leader moving.
	/// </summary>
	[Serialize] private IgCoord enemyLeaderCell;
	/// <summary>
	/// Once set it never resets. Every unit spawned after that gets hunter behaviour instead of the
	/// patrol route.
	/// </summary>
	[Serialize] private bool enemyLeaderMoved = false;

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
		IgSpawnList.SpawnInfo defaultSpawn;
		defaultSpawn = new IgSpawnList.SpawnInfo();
		// The default SpawnInfo given to the spawn list carries Patrol behaviour and Calm
		// perception.
		defaultSpawn.behaviour = BehaviourType.Patrol;
		defaultSpawn.perception = PerceptionState.Calm;
		spawnList = new IgSpawnList(spawnListAsset, defaultSpawn,
			s => IgSpawnList.FindSpawnPlace(spawnPlaces, s));
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		spawnList.SetCurrentWave(1);
		// The cell is read right after spawning, so it is the leader's starting position.
		enemyLeaderUnit = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(enemyLeaderSpawn);
		enemyLeaderCell = enemyLeaderUnit.coord;
		yield break;
	}

	public override IEnumerator OnMissionStart()
	{
		SetChallengesPanelTaskAndEnemyUnit(IgLocTag.TASK_SkirMission_01_2, "ShowDestination");
		ShowChallengesPanel();
		// This is the baseline for CalculateRoundNumber, so it must be taken before any door opens
		// or any unit moves.
		startDestinationDistance = IgSpawnList.BreakThroughDistance(destinationWaypoint.zone, doors);
		IgUtils.Assert(startDestinationDistance > 0 && startDestinationDistance != int.MaxValue);
		destinationWaypoint.Activate();
		using (new IgMissionScript.Cutscene(false))
		{
			yield return IgMissionScript.Wait(0.5f);
			yield return ShowDestination();
		}
		PrepareSpawns();
		StartCombat();
	}

	IEnumerator ShowDestination()
	{
		yield return IgMissionScript.LookAtTarget(destinationWaypoint);
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		IgDoorControl.OnGameEvent(e, doors, this);
		// Only units still patrolling are affected. Their path is interrupted before the switch so
		// they stop following the route.
		if (e.trigger == patrolFinishTrigger && e.enter && e.unit.behaviourType == BehaviourType.Patrol)
		{
			e.unit.InterruptFollowPath();
			SwitchToHunter(e.unit);
		}
		// Reaching the destination triggers the end check directly, without waiting for a later
		// event.
		if (e.trigger == destinationWaypoint && e.enter)
			CheckFinalSkirmishBreakThrough(spawnList, destinationWaypoint);
	}

	public void OnGameEvent(IgGameEvent.Switch e)
	{
		IgDoorControl.OnGameEvent(e, doors, this);
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		CheckFinalSkirmishBreakThrough(spawnList, destinationWaypoint);
		if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
			PrepareSpawns();
	}

	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
		CheckFinalSkirmishBreakThrough(spawnList, destinationWaypoint);
	}

	public void OnGameEvent(IgGameEvent.SkillUse e)
	{
		CheckFinalSkirmishBreakThrough(spawnList, destinationWaypoint);
	}

	public void OnGameEvent(IgGameEvent.UnitInCell e)
	{
		// The first move off the starting cell turns every patrolling AI unit into a hunter.
		if (e.unit == enemyLeaderUnit && e.newCell != enemyLeaderCell)
		{
			enemyLeaderMoved = true;
			var aas = IgUnit.FindAliveUnitsAITeam();
			foreach (var u in aas)
				if (u.behaviourType == BehaviourType.Patrol)
					SwitchToHunter(u);
		}
	}

	public void OnGameEvent(IgGameEvent.Move e)
	{
		// Dead units, player units and units that are not patrolling are ignored.
		if (!e.unit.alive || !e.unit.team.isAITeam || e.unit.behaviourType != BehaviourType.Patrol)
			return;
		IgMissionScript.CheckReachLeader(enemyLeaderUnit, SwitchToHunter);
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
		// CheckReachLeader runs on AI turns after fences are refreshed and before spawning.
		if (team.isAITeam)
			IgMissionScript.CheckReachLeader(enemyLeaderUnit, SwitchToHunter);
		DoTurn(turn, team);
		IgMissionScript.StartTurn();
	}

	void DoTurn(int turn, IgTeam team)
	{
		if (team.isAITeam)
		{
			LockSpawn();
			// The callback runs for each spawned unit. It makes the unit a hunter once the leader
			// has moved or the wave is 4 or higher, and otherwise assigns the shared patrol route.
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this, CalculateRoundNumber, OnChangeWave, u =>
			{
				if (enemyLeaderMoved || spawnList.GetCurrentWave() >= 4)
					SwitchToHunter(u);
				else
					u.personalRoute = patrolRoute;
			}));
		}
		else
			PrepareSpawns();
	}

	/// <summary>
	/// Called on a wave change. From wave 4 every living AI unit is switched, though SwitchToHunter
	/// still skips units that are not patrolling.
	/// </summary>
	void OnChangeWave()
	{
		if (spawnList.GetCurrentWave() >= 4)
		{
			var aas = IgUnit.FindAliveUnitsAITeam();
			foreach (var u in aas)
				SwitchToHunter(u);
		}
	}

	int CalculateRoundNumber()
	{
		// Compares the current break-through distance with the distance measured at start to
		// choose the round number.
		return IgSpawnList.BreakThroughRoundNumber(startDestinationDistance, destinationWaypoint.zone, doors);
	}

	void PrepareSpawns()
	{
		// Player-turn preparation uses the current wave as its round number, while AI-turn
		// spawning uses CalculateRoundNumber.
		PrepareInfinitySkirmishSpawns(spawnList, spawnPlaces, maxEnemyUnits, spawnList.GetCurrentWave, null);
	}

	static void SwitchToHunter(IgUnit u)
	{
		// Only Patrol units change, so repeated calls and calls on hunters do nothing.
		if (u.behaviourType != BehaviourType.Patrol)
			return;
		u.behaviourType = BehaviourType.Hunter;
		u.perceptionState = PerceptionState.ReadyToFight;
	}

	protected override void OnDeserialized()
	{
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
