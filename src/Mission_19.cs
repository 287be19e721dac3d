/*
 * Runs a hostage skirmish. InitMission builds the spawn list and spawns the target units, and
 * OnMissionStart spawns the hostage, who is held by the AI team. Stage 1 lasts until every target
 * is dead while the hostage lives, and then stage 2 begins. PrepareSpawns mirrors the stage into
 * the spawn list's current wave, and AI turns spawn endlessly up to maxEnemyUnits. Defeat is
 * checked on turn start, death and bury events, and the static helpers can be reused by other
 * mission scripts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[SaveGameCoroutineSerialize]
public class IgHostageSkirMission : IgMissionScript {
	
	[DoNotSerialize, SerializeField] private string spawnListAsset;
	[SerializeField] private IgSpawn[] targetSpawns;
	[SerializeField] private IgSpawn hostageSpawn;
	/// <summary>
	/// The enemy-count cap passed to SpawnFromListInfinity.
	/// </summary>
	[DoNotSerialize, SerializeField] protected int maxEnemyUnits = 15;
	[SerializeField] protected GameObject contourArrowPrefab;
	
	[Serialize] protected IgSpawnList spawnList = new IgSpawnList();
	[SerializeField] protected IgSpawnList.SpawnPlace[] spawnPlaces = new IgSpawnList.SpawnPlace[0];
	
	[Serialize] protected IgUnit[] targetUnits;
	[Serialize] protected IgUnit hostageUnit;
	/// <summary>
	/// Stage is 0 until OnMissionStart sets it to 1, and it becomes 2 in CheckSwitchStage2.
	/// </summary>
	[Serialize] protected int stage;
	
	protected void InitMission() {
		IgSpawnList.CheckSpawnPlaces(spawnPlaces);
		spawnList = new IgSpawnList(
			spawnListAsset,
			new IgSpawnList.SpawnInfo(),
			(string s) => IgSpawnList.FindSpawnPlace(spawnPlaces, s)
		);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
		spawnList.SetCurrentWave(1);
		
		// targetUnits is read by ShowAliveTargets and CheckSwitchStage2.
		targetUnits = SpawnTargets(targetSpawns);
	}

	/// <summary>
	/// Spawns one unit per spawn point, so entry i of the result comes from _spawns[i].
	/// </summary>
	public static IgUnit[] SpawnTargets(IgSpawn[] _spawns) {
		var spawnedTargets = new IgUnit[_spawns.Length];
		for (int i = 0; i < _spawns.Length; i++)
			spawnedTargets[i] = IgCombat.i.SpawnUnit(_spawns[i]);
		return spawnedTargets;
	}
	
	public override IEnumerator OnMissionStart() {
		hostageUnit = SkirmishHostageSpawn(hostageSpawn);
		
		SetChallengesPanelTask(IgLocTag.TASK_SkirMission_hostage_1, "ShowAliveTargets");
		ShowChallengesPanel();
		using (new Cutscene(false)) {
			yield return Wait(0.5f);			
			yield return ShowAliveTargets();
		}
		stage = 1;
		spawnList.SetCurrentWave(stage);
		PrepareSpawns();
		StartCombat();
	}

	protected IEnumerator ShowAliveTargets() {
		return ShowTargetUnits(targetUnits, contourArrowPrefab);
	}
	
	/// <summary>
	/// Marks the passed spawn as a player spawn before spawning, then moves the unit to the AI
	/// team, pins it in place and blocks each weapon slot that exists.
	/// </summary>
	public static IgUnit SkirmishHostageSpawn(IgSpawn _spawn) {
		_spawn.player = true;
		var u = IgCombat.i.SpawnUnit(_spawn);
		u.SetStationary(true);
		u.nonPlayerCharacter = true;
		IgCombat.i.ChangeTeam(u, IgSingletonMonoBehaviour<IgGame>.i.GetAITeam());
		if (u.parms.primary != null) u.parms.primary.isBlocked = true;
		if (u.parms.secondaryA != null) u.parms.secondaryA.isBlocked = true;
		if (u.parms.secondaryB != null) u.parms.secondaryB.isBlocked = true;
		return u;
	}

	/// <summary>
	/// Frees the unit to move and moves it to the player team.
	/// </summary>
	public static void SkirmishHostageRescue(IgUnit unit) {
		unit.SetStationary(false);
		IgCombat.i.ChangeTeam(unit, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam());
	}

	protected void DoTurn(int turn, IgTeam team) {
		if (team.isAITeam) {
			LockSpawn();
			// The lambda reads stage on each call, so a switch to stage 2 during spawning is seen.
			// Spawning is launched with Exec and is not awaited.
			Exec(spawnList.SpawnFromListInfinity(spawnPlaces, maxEnemyUnits, this, () => stage, null, null));
		}
		else {
			PrepareSpawns();
		}
	}
		
	protected override void OnDeserialized() {
		OnDeserializeSkirmish(spawnList);
	}
	
	public override int NumberEnabledChallenges() {
		return NumberSkirMissionChallenges();
	}
	
	public override IgStats.MissionMode GetMode() {
		return IgStats.MissionMode.SkirmishOther;
	}
	
	public void OnGameEvent(IgGameEvent.StartTurn e) {
		CheckHostageSkirmishDefeat(spawnList, hostageUnit);
	}
	
	public override void OnGameEvent(IgGameEvent.Death e) {
		// The defeat check runs first; once it reports an end, the stage switch and spawn
		// preparation are skipped.
		if (CheckHostageSkirmishDefeat(spawnList, hostageUnit)) return;
		
		CheckSwitchStage2();

		if (IgCombat.i.turnTeam.isPlayerTeam) PrepareSpawns();
	}
	
	public override void OnGameEvent(IgGameEvent.Bury e) {
		if (CheckHostageSkirmishDefeat(spawnList, hostageUnit)) return;
		
		base.OnGameEvent(e);
	}
	
	public void OnGameEvent(IgGameEvent.SkillUse e) {
		// Skill use is ignored before combat starts and after the mission finishes; otherwise it
		// triggers the same stage check as a death.
		if (!this.combatWasStarted) return;
		
		if (spawnList.IsMissionFinished()) return;
		
		CheckSwitchStage2();
	}
	
	private void CheckSwitchStage2() {
		if (stage == 1) {
			// For example, with all targets dead and the hostage alive the stage becomes 2; if the
			// hostage is dead, the stage stays 1.
			if (targetUnits.All(u => u.dead) && !hostageUnit.dead) {
				stage = 2;
				PrepareSpawns();

				SwitchStage2();
			}
		}
	}

	/// <summary>
	/// Hook for subclasses; it does nothing here.
	/// </summary>
	protected virtual void SwitchStage2() {
	}
	
	public override bool CanResurrectByPhoenixAnyAlly(IgTeam alliesTeam) {
		if (hostageUnit.canResurrectByPhoenix) return true;
		return base.CanResurrectByPhoenixAnyAlly(alliesTeam);
	}
	
	public override bool NeedShowDefeaxBox() {
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated) return true;
		// True when the game singleton is missing. Otherwise it is true when all player allies are
		// dead, or when the hostage is dead and phoenix is enabled, but never once the hostage is
		// completely dead.
		return (AllAlliesIsDead(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()) ||
			(hostageUnit.dead && IgSingletonClassic<IgDatabase>.i.IsPhoenixEnabled())) && !hostageUnit.completelyDead;
	}
	
	protected virtual void PrepareSpawns() {
		// Writes the wave only when it differs from the stage.
		if (spawnList.GetCurrentWave() != stage) spawnList.SetCurrentWave(stage);
	}
	
	protected bool CheckHostageSkirmishDefeat(IgSpawnList _spawnList, IgUnit _hostageUnit) {
		return CheckHostageSkirmishDefeat(this, _spawnList, _hostageUnit);
	}
	
	/// <summary>
	/// A finished mission returns true with no action. On a defeat condition, if phoenix can still
	/// resurrect someone and the hostage is not completely dead, only the defeat box is shown.
	/// Otherwise the spawn list is finished and the mission ends in defeat. Returns false only when
	/// there is no defeat condition.
	/// </summary>
	public static bool CheckHostageSkirmishDefeat(IgMissionScript ms, IgSpawnList _spawnList, IgUnit _hostageUnit) {
		if (_spawnList.IsMissionFinished()) return true;
		
		if (ms.NeedShowDefeaxBox() || _hostageUnit.completelyDead) {
			if (IgSingletonClassic<IgDatabase>.i.IsPhoenixEnabled() &&
				ms.CanResurrectByPhoenixAnyAlly(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()) && !_hostageUnit.completelyDead) {
				
				IgSingletonMonoBehaviour<IgGame>.i.ShowDefeatBoxIfNeed(false);
				return true;
			}
			
			
			_spawnList.FinishMission();
			ms.DefeatMissionEnd();
			return true;
		}
		return false;
	}
}
public class Empty : IgMissionScript {
}
