/*
 * Runs an assault skirmish. The AI units alive at mission start are the targets: they are shown at
 * the start and again on every sixth player turn. Endless waves, capped at maxEnemyUnits, use
 * AssaultRoundNumber over those targets as their round number. Spawns are prepared on the player's
 * turn and carried out on the AI turn. Every death reruns the final assault check.
 */
using UnityEngine;
using System.Collections;


[SaveGameCoroutineSerialize]
public class Eldedex_SkirMission_01_1 : IgMissionScript
{
	[DoNotSerialize][SerializeField] string spawnListAsset;
	[SerializeField, DoNotSerialize] GameObject enemiesPoint;
	[SerializeField, DoNotSerialize] GameObject contourArrowPrefab;
	/// <summary>
	/// Snapshot of AI units alive at start, serialized so the round number and target display
	/// survive a load.
	/// </summary>
	[Serialize] private IgUnit[] startEnemies;


	[DoNotSerialize][SerializeField] int maxEnemyUnits = 15;

	[Serialize] IgSpawnList spawnList = new IgSpawnList();
	[SerializeField] IgSpawnList.SpawnPlace[] spawnPlaces = new IgSpawnList.SpawnPlace[0];


	public override IEnumerator OnMissionInit()
	{
		IgSpawnList.CheckSpawnPlaces(spawnPlaces);
		// Uses a default SpawnInfo, with no behaviour or perception set here.
		spawnList = new IgSpawnList(spawnListAsset, new IgSpawnList.SpawnInfo(), s => IgSpawnList.FindSpawnPlace(spawnPlaces, s));

		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		spawnList.SetCurrentWave(1);
		yield break;
	}

	public override IEnumerator OnMissionStart()
	{
		SetChallengesPanelTaskAndEnemyUnit(IgLocTag.TASK_SkirMission_01_1, "ShowAliveTargets");
		ShowChallengesPanel();

		// Taken before any wave spawns, so only the map's starting enemies count as targets.
		startEnemies = IgUnit.FindAliveUnitsAITeam();
		using(new Cutscene(false))
		{
			yield return ShowStartEnemies(enemiesPoint);
		}

		PrepareSpawns();
		StartCombat();
	}

	IEnumerator ShowAliveTargets()
	{
		return ShowTargetUnits(startEnemies, contourArrowPrefab);
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		CheckFinalSkirmishAssault(spawnList);

		// Spawns are re-prepared for deaths in the player's turn only; the AI turn spawns in
		// DoTurn.
		if(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
		{
			PrepareSpawns();
		}
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// Re-shows the targets on player turns divisible by six, such as 6 and 12.
		if(team.isPlayerTeam && turn%6 == 0)
		{
			yield return ShowAliveTargets();
		}
		DoTurn(turn, team);
		StartTurn();
	}

	void DoTurn(int turn, IgTeam team)
	{
		if(team.isAITeam)
		{
			LockSpawn();
			// Passes no wave-change callback and no per-unit callback.
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this, () => spawnList.AssaultRoundNumber(startEnemies), null, null));
		}
		else
		{
			PrepareSpawns();
		}
	}

	void PrepareSpawns()
	{
		PrepareInfinitySkirmishSpawns(spawnList, spawnPlaces, maxEnemyUnits, () => spawnList.AssaultRoundNumber(startEnemies), null);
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
