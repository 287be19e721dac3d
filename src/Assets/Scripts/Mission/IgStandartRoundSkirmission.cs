/*
 * Runs a wave-based skirmish: OnMissionInit builds the spawn list from an asset and shows the wave
 * counter, and each turn is then passed to that list. Enemies spawn either at the start of the AI
 * team's turn or, when spawnAfterAITurn is set, at the start of the player's turn. A death can
 * also trigger early preparation of the next wave's spawns. The spawn list and the door are saved
 * state, while the asset name and flags come from the inspector.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[SaveGameCoroutineSerialize]
public class IgStandartRoundSkirmission : IgMissionScript {
	
	[DoNotSerialize, SerializeField] private string spawnListAsset;
	/// <summary>
	/// Copied into the default SpawnInfo's aiAction when the spawn list is built.
	/// </summary>
	[DoNotSerialize, SerializeField] private bool aiActionAfterSpawn;
	/// <summary>
	/// Read by both OnMissionStart and OnTurnStart to choose between DoTurnAfter and DoTurnBefore.
	/// </summary>
	[DoNotSerialize, SerializeField] private bool spawnAfterAITurn;
	/// <summary>
	/// Gates PrepareSpawns and ClearSpawns, and is also the value EnableSpawnIndication returns.
	/// </summary>
	[DoNotSerialize, SerializeField] private bool prepareSpawns;
	/// <summary>
	/// At each turn start this door is opened for the AI team and closed for the others, and it is
	/// left locked afterwards.
	/// </summary>
	[Serialize, SerializeField] private IgDoor openForAI;
	
	/// <summary>
	/// An empty list keeps the field non-null until OnMissionInit replaces it.
	/// </summary>
	[Serialize] private IgSpawnList spawnList = new IgSpawnList();
	[SerializeField] private IgSpawnList.SpawnPlace[] spawnPlaces = new IgSpawnList.SpawnPlace[0];
	
	public override IEnumerator OnMissionInit() {
		IgSpawnList.CheckSpawnPlaces(spawnPlaces);
		var defaultSpawn = new IgSpawnList.SpawnInfo();
		defaultSpawn.aiAction = aiActionAfterSpawn;
		// The lambda resolves a spawn place name by searching spawnPlaces whenever the list asks
		// for one.
		spawnList = new IgSpawnList(
			spawnListAsset,
			defaultSpawn,
			(string s) => IgSpawnList.FindSpawnPlace(spawnPlaces, s)
		);
		spawnList.SetupDropChestForRoundMissions();
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		// The counter starts at wave 1 here; after a load OnDeserialized sets it from the saved
		// wave instead.
		IgSingletonMonoBehaviour<IgCombatUI>.i.SetCounterPanelSkirmish(1);
		yield break;
	}
	
	public override IEnumerator OnMissionStart() {
		// The first turn runs before combat starts. In "after" mode the spawn coroutine is
		// awaited, while in "before" mode spawning is launched with Exec and is not awaited.
		if (spawnAfterAITurn) yield return DoTurnAfter(1, IgCombat.i.turnTeam);
		else DoTurnBefore(1, IgCombat.i.turnTeam);
		
		StartCombat();
	}
	
	public override void OnGameEvent(IgGameEvent.Death e) {
		CheckFinalSkirmishRounds(spawnList);
		
		// Early preparation needs all of these: both singletons exist, it is the player's turn,
		// the list is not on its final wave, CheckEndWave reports the wave over, and no spawn is
		// in progress.
		if (IgSingletonMonoBehaviour<IgCombat>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.isInstantiated &&
			IgCombat.i.turnTeam.isPlayerTeam && !spawnList.IsFinalWave() &&
			spawnList.CheckEndWave(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()) && !isProcessingSpawn) {
			PrepareSpawns();
		}
	}
	
	public override IEnumerator OnTurnStart(int turn, IgTeam team) {
		if (openForAI != null) {
			openForAI.Unlock();
			// The door is unlocked just before this and locked again right after, so it ends up
			// locked in its new state.
			if (team.isAITeam) openForAI.Open(true);
			else openForAI.Close(true);
			openForAI.Lock();
		}
		
		if (spawnAfterAITurn) yield return DoTurnAfter(turn, team);
		else DoTurnBefore(turn, team);
		
		while (!IgSingletonMonoBehaviour<IgGame>.i.IsIdle(true, false)) yield return null;
		
		// StartTurn is reached only after the game reports idle.
		StartTurn();
	}
	
	/// <summary>
	/// Every turn is fed to the spawn list, but spawning happens only on AI turns. LockSpawn is
	/// paired with the UnlockSpawn at the end of SpawnFromList.
	/// </summary>
	private void DoTurnBefore(int turn, IgTeam team) {
		spawnList.DoTurn(team, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam());
		if (team.isAITeam) {
			LockSpawn();
			Exec(SpawnFromList(false));
		}
	}
	
	/// <summary>
	/// In this mode spawning happens at the start of the player's turn, and the caller waits for it
	/// to finish.
	/// </summary>
	private IEnumerator DoTurnAfter(int turn, IgTeam team) {
		spawnList.DoTurn(team, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam());
		if (team.isPlayerTeam) {
			ShowSkirmishRoundTask(false, spawnList);
			// On turn 1 spawns are prepared once with an empty prepared list, then cleared before
			// spawning.
			if (turn == 1 && prepareSpawns) spawnList.PrepareSpawns(spawnPlaces, new List<IgAutoSpawn.PreparedSpawn>());
			if (prepareSpawns) ClearSpawns();
			LockSpawn();
			yield return SpawnFromList(true);
			// Once spawning is done, spawns are prepared for the coming wave.
			PrepareSpawns();
		}
	}
	
	/// <summary>
	/// Does nothing when prepareSpawns is off, so the calls from DoTurnAfter and the death handler
	/// depend on that flag.
	/// </summary>
	private void PrepareSpawns() {
		if (!prepareSpawns) return;
		PrepareSkirmishSpawns(spawnList, spawnPlaces, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam());
	}
	
	private IEnumerator SpawnFromList(bool playerTurn) {
		// The camera state is captured here so it can be restored after the spawns move the
		// camera.
		var storedState = IgSingletonMonoBehaviour<IgCamera>.i.state;
		if (prepareSpawns) spawnList.PrepareSpawns(spawnPlaces, new List<IgAutoSpawn.PreparedSpawn>());
		yield return spawnList.SpawnFromList(spawnPlaces, this, null);
		// Regular spawns run first, then forced spawns that are given the player team.
		yield return spawnList.ForceSpawnFromList(spawnPlaces, this, null, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam());
		// Running camera threads are stopped before the saved state is restored.
		yield return IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(new IgCameraChangeState(storedState));
		if (playerTurn) ShowSkirmishRoundTask(true, spawnList);
		// Releases the lock taken by LockSpawn before this coroutine started.
		UnlockSpawn();
	}
	
	protected override void OnDeserialized() {
		base.OnDeserialized();
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.SetCounterPanelSkirmish(spawnList.GetCurrentWave());
		ShowChallengesPanel();
	}
	
	public override int GetSkirmishRounds() {
		return spawnList.GetCurrentWave();
	}
	
	public override IgStats.MissionMode GetMode() {
		return IgStats.MissionMode.SkirmishRound;
	}
	
	public override IgDatabase.Loot CustomChestLoot(IgDatabase.Loot[] chests) {
		return GetRoundSkirmishChestLoot(chests);
	}
	
	public override bool CanResurrectByPhoenixAnyAlly(IgTeam alliesTeam) {
		return false;
	}
	
	public override bool EnableSpawnIndication() {
		return prepareSpawns;
	}
	
	public override int NumberEnabledChallenges() {
		return NumberSkirMissionChallenges();
	}
}
