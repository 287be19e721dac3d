using UnityEngine;
using System.Collections;

// The assault skirmish of the first SOMA map: its barrels, traps, falling containers and switch-armed mine fields
// from the base; the waves come as the enemies standing at the start die, and the last enemy dead wins it
[SaveGameCoroutineSerialize]
public class SOMA_SkirMission_01_1 : IgSOMASkirMission01Base
{
	[DoNotSerialize, SerializeField] int maxEnemyUnits = 15;
	[Serialize] IgUnit[] startEnemies;

	public override IEnumerator OnMissionInit()
	{
		Initialize(false);
		spawnList = new IgSpawnList(spawnListAsset, new IgSpawnList.SpawnInfo(), s => IgSpawnList.FindSpawnPlace(spawnPlaces, s));
		spawnList.SetCurrentWave(1);
		yield break;
	}

	public override IEnumerator OnMissionStart()
	{
		SetChallengesPanelTask(IgLocTag.TASK_SkirMission_01_1);
		MissionStartInitialize();
		// Captured after MissionStartInitialize, so it holds the AI units standing when the fight
		// begins. Both spawn paths pass it to AssaultRoundNumber, and it is serialized so a loaded
		// game keeps the same roster.
		startEnemies = IgUnit.FindAliveUnitsAITeam();
		PrepareSpawns();
		StartCombat();
		yield break;
	}

	public void OnGameEvent(IgGameEvent.Switch e)
	{
		CheckContainerSwitch(e);
		CheckMineFieldSwitch(e, true);
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		CheckFinalSkirmishAssault(spawnList);
		// A death on the player's turn re-prepares the spawns at once, so the preview follows the
		// new round number.
		if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
			PrepareSpawns();
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		if (team.isAITeam)
		{
			// Spawning happens only at the start of the AI turn, after LockSpawn. On the player's
			// turn the spawns are only prepared.
			LockSpawn();
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this, () => spawnList.AssaultRoundNumber(startEnemies), null, null));
		}
		else
		{
			PrepareSpawns();
		}
		StartTurn();
		yield break;
	}

	protected override void PrepareSpawns()
	{
		PrepareInfinitySkirmishSpawns(spawnList, spawnPlaces, maxEnemyUnits, () => spawnList.AssaultRoundNumber(startEnemies), null);
	}
}
