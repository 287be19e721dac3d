/*
 * Runs a break-through skirmish. After a short camera pass over the destination waypoint, enemies
 * spawn in endless waves from spawnPlaces, up to maxEnemyUnits, while the player works toward the
 * destination. Spawns are prepared on the player's turn and carried out on the AI turn. New
 * enemies follow patrolRoute until the leader leaves its spawn cell or wave 4 is reached; after
 * that they spawn as hunters. Patrollers that enter patrolFinishTrigger also turn into hunters.
 * Deaths, turn starts, skill use and entering the waypoint each rerun the final break-through
 * check.
 */
using UnityEngine;
using System.Collections;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;


[SaveGameCoroutineSerialize]
public class Eldedex_SkirMission_01_2 : IgMissionScript
{
	[DoNotSerialize][SerializeField] string spawnListAsset;
	[DoNotSerialize][SerializeField] IgWaypoint destinationWaypoint;
	[SerializeField] IgSpawn enemyLeaderSpawn;
	[SerializeField] IgPatrolRoute patrolRoute;
	[SerializeField] IgCellTrigger patrolFinishTrigger;
	/// <summary>
	/// Serialized baseline distance at mission start; CalculateRoundNumber compares the current
	/// zone against it.
	/// </summary>
	[Serialize] int startDestinationDistance;
	[Serialize] IgUnit enemyLeaderUnit;
	/// <summary>
	/// The leader's spawn cell; a UnitInCell event that puts the leader in any other cell counts as
	/// moving.
	/// </summary>
	[Serialize] IgCoord enemyLeaderCell;
	/// <summary>
	/// Once set it is never cleared, so every later spawn becomes a hunter.
	/// </summary>
	[Serialize] bool enemyLeaderMoved;

	[DoNotSerialize][SerializeField] int maxEnemyUnits = 15;

	[Serialize] IgSpawnList spawnList = new IgSpawnList();
	[SerializeField] IgSpawnList.SpawnPlace[] spawnPlaces = new IgSpawnList.SpawnPlace[0];


	public override IEnumerator OnMissionInit()
	{
		IgSpawnList.CheckSpawnPlaces(spawnPlaces);
		var defaultSpawn = new IgSpawnList.SpawnInfo();
		defaultSpawn.behaviour = BehaviourType.Patrol;
		defaultSpawn.perception = PerceptionState.Calm;
		// Each list entry defaults to a calm patroller, and spawn places are looked up by
		// FindSpawnPlace over spawnPlaces.
		spawnList = new IgSpawnList(spawnListAsset, defaultSpawn, s => IgSpawnList.FindSpawnPlace(spawnPlaces, s));

		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		spawnList.SetCurrentWave(1);
		// The leader is spawned directly rather than through the wave list.
		enemyLeaderUnit = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(enemyLeaderSpawn);
		enemyLeaderCell = enemyLeaderUnit.coord;
		yield break;
	}

	public override IEnumerator OnMissionStart()
	{
		SetChallengesPanelTaskAndEnemyUnit(IgLocTag.TASK_SkirMission_01_2, "ShowDestination");
		ShowChallengesPanel();

		startDestinationDistance = IgSpawnList.BreakThroughDistance(destinationWaypoint.zone);
		// Requires a positive distance other than int.MaxValue, because it is the baseline for
		// CalculateRoundNumber.
		IgUtils.Assert(startDestinationDistance > 0 && startDestinationDistance != int.MaxValue);
		destinationWaypoint.Activate();

		using(new Cutscene(false))
		{
			yield return Wait(0.5f);
			yield return ShowDestination();
		}

		PrepareSpawns();
		StartCombat();
	}

	IEnumerator ShowDestination()
	{
		yield return LookAtTarget(destinationWaypoint);
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		// Only units still on patrol switch; hunters passing the trigger are left alone.
		if(e.trigger == patrolFinishTrigger && e.enter && e.unit.behaviourType == BehaviourType.Patrol)
		{
			e.unit.InterruptFollowPath();
			SwitchToHunter(e.unit);
		}
		if(e.trigger == destinationWaypoint && e.enter)
		{
			CheckFinalSkirmishBreakThrough(spawnList, destinationWaypoint);
		}
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		CheckFinalSkirmishBreakThrough(spawnList, destinationWaypoint);

		// Spawns are re-prepared for deaths in the player's turn only; on the AI turn DoTurn does
		// the spawning.
		if(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
		{
			PrepareSpawns();
		}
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
		if(e.unit == enemyLeaderUnit && e.newCell != enemyLeaderCell)
		{
			enemyLeaderMoved = true;
			// Only current patrollers are switched; units spawned later are handled by the
			// enemyLeaderMoved check in DoTurn.
			foreach(var u in IgUnit.FindAliveUnitsAITeam())
			{
				if(u.behaviourType == BehaviourType.Patrol)
					SwitchToHunter(u);
			}
		}
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		DoTurn(turn, team);
		StartTurn();
		yield break;
	}

	void DoTurn(int turn, IgTeam team)
	{
		if(team.isAITeam)
		{
			LockSpawn();
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this, CalculateRoundNumber, OnChangeWave,
				u => 
				{
					// Each newly spawned unit becomes a hunter once the leader has moved or the
					// wave is 4 or higher; otherwise it gets the patrol route.
					if(enemyLeaderMoved || spawnList.GetCurrentWave() >= 4)
						SwitchToHunter(u);
					else
						u.personalRoute = patrolRoute;
				}
			));
		}
		else
		{
			PrepareSpawns();
		}
	}

	void OnChangeWave()
	{
		// Every wave change from wave 4 on turns all living AI units into hunters, whatever their
		// current behaviour.
		if(spawnList.GetCurrentWave() >= 4)
		{
			foreach(var u in IgUnit.FindAliveUnitsAITeam())
			{
				SwitchToHunter(u);
			}
		}
	}

	int CalculateRoundNumber()
	{
		return IgSpawnList.BreakThroughRoundNumber(startDestinationDistance, destinationWaypoint.zone);
	}

	void PrepareSpawns()
	{
		// Passes the current-wave getter where DoTurn passes CalculateRoundNumber.
		PrepareInfinitySkirmishSpawns(spawnList, spawnPlaces, maxEnemyUnits, spawnList.GetCurrentWave, null);
	}

	void SwitchToHunter(IgUnit u)
	{
		u.behaviourType = BehaviourType.Hunter;
		u.perceptionState = PerceptionState.ReadyToFight;
	}

	protected override void OnDeserialized()
	{
		OnDeserializeSkirmish(spawnList);
	}

	public override int NumberEnabledChallenges()
	{
		return NumberSkirMissionChallenges();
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
