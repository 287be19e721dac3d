/*
 * Spawns units and runs the task and challenge panel for missions and skirmishes. Prepared spawns
 * pass through a fixed order: PrepareSpawns or the skirmish variants fill psps and show
 * indications, OnBlockSpawnCell updates them when player units step into cells, then
 * SafePreparedSpawns or the door routines create the units and ClearSpawns resets psps.
 * ShowChallengesPanel lays out the current task and managed challenges into rows. challengesInfo
 * keeps those row indices, so later challenge callbacks mark the right row. The CheckFinalSkirmish
 * variants end a skirmish by checking loss before win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public partial class IgMissionScript {
	/// <summary>
	/// Applies the mission's stored character state when there is one. The unit is returned either
	/// way.
	/// </summary>
	protected static IgUnit SpawnTeamUnit(IgSpawn spawn) {
		var u = IgCombat.i.SpawnUnit(spawn);
		if(u == null) {
			return null;
		}
		if(IgGame.i.missionParams == null || IgGame.i.missionParams.mission == null) {
			return u;
		}
		var data = IgGame.i.missionParams.mission.GetTeamCharacterState(u.statId);
		if(data == null) {
			return u;
		}
		u.SetMissionCharacterState(data);
		return u;
	}

	#region Challenges
	// Challenges Panel
	[DoNotSerialize]
	private IgChallengeInfo[] challengesInfo;

	protected void SetChallengesPanelTask([LocalizationTag("TaskName")]IgLocalizationTag taskTag) {
		SetCurrentTaskImpl(taskTag, null, false);
	}

	protected void SetChallengesPanelTask([LocalizationTag("TaskName")]IgLocalizationTag taskTag, string onTap) {
		SetCurrentTaskImpl(taskTag, onTap, false);
	}

	protected void SetChallengesPanelTaskAndEnemyUnit([LocalizationTag("TaskName")]IgLocalizationTag taskTag, string onTap) {
		SetCurrentTaskImpl(taskTag, onTap, true);
	}

	/// <summary>
	/// Only stores the task. It is shown by ShowTask or ShowChallengesPanel.
	/// </summary>
	private void SetCurrentTaskImpl(IgLocalizationTag taskTag, string onTap, bool enemyUnit) {
		currentTask = taskTag;
		currentTaskTapAction = onTap;
		enemyUnitTaskTapAction = enemyUnit;
	}

	/// <summary>
	/// When challenges are not shown in the task panel, only the current task is shown, or the
	/// panel is dismissed if it is empty. Otherwise row 0 holds the current task when one is set,
	/// and the remaining rows up to three are filled with managed current challenges. For example,
	/// with a task set and three managed challenges, the rows are the task, challenge 0 and
	/// challenge 1.
	/// </summary>
	protected void ShowChallengesPanel() {
		if(!ShowChallengesInTask()) {
			if(!currentTask.IsEmpty()) {
				IgCombatUI.instance.SetNewTask(currentTask, TaskTapActionLauncher);
			} else {
				IgCombatUI.i.TaskPanel.Dismiss();
				IgCombatUI.i.UnitActions.SetTaskByEnemyUnit(null);
			}
			return;
		}
		var tasks = new IgLocalizationTag[IgPlayerProfile.CURRENT_CHALLENGES_NUM];
		challengesInfo = new IgChallengeInfo[IgPlayerProfile.CURRENT_CHALLENGES_NUM];
		for(int i = 0; i < IgPlayerProfile.CURRENT_CHALLENGES_NUM; i++) {
			challengesInfo[i] = null;
		}
		var all = 0;
		// Only the task row gets a tap handler. It stays null when there is no task.
		Func<bool, bool> onTap = null;
		if(!currentTask.IsEmpty()) {
			tasks[all] = currentTask;
			onTap = TaskTapActionLauncher;
			all++;
		}
		for(int i = 0; i < IgPlayerProfile.CURRENT_CHALLENGES_NUM && all < 3; i++) {
			var challenge = IgPlayerProfile.i.GetCurrentChallenge(i);
			if(challenge == null) {
				continue;
			}
			var info = IgChallengesManager.instance.GetChallengeInfo(challenge.id);
			if(info == null) {
				continue;
			}
			if(!info.currentManaged) {
				continue;
			}
			tasks[all] = info.name;
			challengesInfo[all] = info;
			all++;
		}
		if(all == 0) {
			IgCombatUI.i.TaskPanel.Dismiss();
			IgCombatUI.i.UnitActions.SetTaskByEnemyUnit(null);
		} else {
			IgCombatUI.i.SetTaskChallenges(tasks, onTap);

			// Completion and failure marks are set after the rows exist, using the row indices
			// stored in challengesInfo.
			for(int i = 0; i < IgPlayerProfile.CURRENT_CHALLENGES_NUM; i++) {
				if(challengesInfo[i] == null) {
					continue;
				}
				if(challengesInfo[i].complete) {
					IgCombatUI.i.SetTaskChallengeComplete(i, true);
				} else if(challengesInfo[i].failed) {
					IgCombatUI.i.SetTaskChallengeFailed(i);
				}
			}
		}
	}

	// STATE
	protected void ChallengeTaskComplete() {
		if(!IgCombatUI.isInstantiated) {
			return;
		}
		if(currentTask.IsEmpty()) {
			return;
		}
		if(ShowChallengesInTask()) {
			IgCombatUI.i.SetTaskChallengeComplete(0, false);
		} else {
			TaskComplete();
		}
	}
	
	private void OnChallengeComplete(IgChallengeInfo info) {
		if(!ShowChallengesInTask()) {
			return;
		}
		if(info == null) {
			return;
		}
		if(challengesInfo == null) {
			return;
		}
		// The challenge is matched by id to the row index it got in ShowChallengesPanel.
		// Challenges without a row are ignored.
		var i = Array.FindIndex(challengesInfo, x => x != null && x.id == info.id);
		if(i < 0) {
			return;
		}
		if(!IgCombatUI.isInstantiated) {
			return;
		}
		IgCombatUI.i.SetTaskChallengeComplete(i, false);
	}
	
	private void OnChallengeFailed(IgChallengeInfo info) {
		if(!ShowChallengesInTask()) {
			return;
		}
		if(info == null) {
			return;
		}
		if(challengesInfo == null) {
			return;
		}
		var i = Array.FindIndex(challengesInfo, x => x != null && x.id == info.id);
		if(i < 0) {
			return;
		}
		if(!IgCombatUI.isInstantiated) {
			return;
		}
		IgCombatUI.i.SetTaskChallengeFailed(i);
	}
	#endregion

	#region Spawn
	/// <summary>
	/// Receives every game event, so it filters to unit-in-cell events. These count only on the
	/// player team's turn while prepared spawns exist, and indications are refreshed only when the
	/// spawn parameters changed.
	/// </summary>
	protected virtual void OnBlockSpawnCell(IgGameEventDispatcher.GameEvent evt) {
		if(psps == null || psps.Length == 0) {
			return;
		}
		if(!IgCombat.instance.turnTeam.isPlayerTeam) {
			return;
		}
		var ev = evt as IgGameEvent.UnitInCell;
		if(ev == null) {
			return;
		}
		if(IgAutoSpawn.UpdateSpawnParameters(ref psps, new[] {ev.newCell})) {
			IgGame.instance.UpdateSpawnIndications(psps);
		}
	}

	protected void ClearSpawns() {
		psps = null;
		IgGame.instance.UpdateSpawnIndications(psps);
	}

	/// <summary>
	/// Moves the parent spawn onto the prepared end cell and spawns there. It returns null for null
	/// input, an invalid end point or a failed spawn.
	/// </summary>
	protected static IgUnit SafePreparedSpawn(IgAutoSpawn.PreparedSpawn pars, bool clearAP) {
		if(pars == null) {
			return null;
		}
		var ps = pars.spars.parentSpawn;
		var coord = pars.endPoint;
		if(!coord.isValid) {
			return null;
		}
		ps.transform.position = IgGrid.instance.CalcCellCenterWithHeight(coord);
		var unit = IgCombat.instance.SpawnUnit(ps);
		if(unit == null) {
			return null;
		}
		if(clearAP) {
			unit.SetupActionPoints(0);
		}
		return unit;
	}

	/// <summary>
	/// Prepared spawns are cleared afterwards even if some of them failed.
	/// </summary>
	protected void SafePreparedSpawns(bool clearAP) {
		if(psps != null) {
			foreach(var i in psps) {
				SafePreparedSpawn(i, clearAP);
			}
		}
		ClearSpawns();
	}

	/// <summary>
	/// True when any non-null spawn's difficulty does not exceed the mission's. For example, at
	/// mission difficulty 1, spawns of difficulty 2 and 1 give true because of the second.
	/// </summary>
	protected bool HasSpawnsToCreate(IgSpawn[] spawns) {
		if(spawns == null) {
			return false;
		}
		for(int i = 0; i < spawns.Length; i++) {
			var ps = spawns[i];
			if(ps == null) {
				continue;
			}
			if((int)ps.difficulty > (int)IgGame.i.missionParams.difficulty) {
				continue;
			}
			return true;
		}
		return false;
	}

	protected void PrepareSpawns(IgSpawn[] spawns) {
		PrepareSpawns(spawns, false);
	}

	/// <summary>
	/// The result has the same length as the input, with null in every skipped slot, so indices
	/// line up with spawns. A spawn is skipped when it is null, above the mission difficulty or has
	/// no relocateCell function.
	/// </summary>
	protected static IgAutoSpawn.PreparedSpawn[] CreatePreparedSpawns(IgSpawn[] spawns, bool blockRelocate) {
		var ps = new IgAutoSpawn.PreparedSpawn[spawns.Length];
		for(int i = 0; i < spawns.Length; i++) {
			var ps2 = spawns[i];
			if(ps2 == null) {
				continue;
			}
			if((int)ps2.difficulty > (int)IgGame.i.missionParams.difficulty) {
				continue;
			}
			if(ps2.relocateCell == null) {
				continue;
			}
			ps[i] = new IgAutoSpawn.PreparedSpawn();
			ps[i].spars = ps2.GetSpawnParameters();
			ps[i].spars.parentSpawn = ps2;
			ps[i].spars.blockRelocate = blockRelocate;
			ps[i].endPoint = ps2.relocateCell(ps2, (c) => {
				// A cell is blocked by a unit or by an end point already picked by an earlier
				// slot, so two prepared spawns never share a cell.
				return IgGame.instance.FindUnitInCell(c) != null || ps.Any(p => p != null && c == p.endPoint);
			}, blockRelocate);
		}
		return ps;
	}

	protected void PrepareSpawns(IgSpawn[] spawns, bool blockRelocate) {
		if(spawns == null) {
			ClearSpawns();
			return;
		}
		psps = CreatePreparedSpawns(spawns, blockRelocate);
		IgGame.instance.UpdateSpawnIndications(psps);
		IgGuideDialog.ShowSpawnIndications(psps);
	}

	/// <summary>
	/// Groups prepared spawns by door reference, each group being a list of indices into psp. For
	/// each group it can pan the camera to an animated door, then unlocks and opens the door,
	/// spawns the group, closes the door and locks it again. When no groups are formed, every spawn
	/// goes through SpawnSimple without a door.
	/// </summary>
	protected IEnumerator SpawnWithDoors(IgAutoSpawn.PreparedSpawn[] psp, bool lookat) {
		if(psp == null || psp.Length == 0) {
			yield break;
		}
		IgAutoSpawn.UpdateSpawnParametersDublicate(ref psp);
		var classer = IgUtils.ArrayClasserResult(psp, f => f.spars.parentAutoSpawn.spawnDoorReference);
		if(classer == null || classer.Count == 0) {
			yield return SpawnSimple(psp, null);
			yield break;
		}
		for(int i = 0; i < classer.Count; i++) {
			var door = psp[classer[i][0]].spars.parentAutoSpawn.spawnDoorReference;
			if(lookat && door != null && door.animation != null) {
				var a = new IgCameraLookAt(psp[classer[i][0]].spars.parentAutoSpawn, 2) & new IgCameraZoom(0, 2);
				var tr = IgCamera.instance.AddThread(a);
				yield return tr;
			}
			if(door != null) {
				door.Unlock();
				door.Open();
				// One frame passes before IsAnimationing is checked, so the check follows the Open
				// call instead of running in the same frame.
				yield return null;
				while(door.IsAnimationing) {
					yield return null;
				}
			} else {
				yield return null;
			}
			yield return IgAutoSpawn.SpawnCoroutine(psp, SpawnSimpleAnimation, arrayIndicies: classer[i]);
			if(door != null) {
				door.Close();
				yield return null;
				while(door.IsAnimationing) {
					yield return null;
				}
				door.Lock();
			}
			yield return null;
		}
	}

	/// <summary>
	/// Removes null slots and turns an empty result into null through the ref, then refreshes the
	/// indications with what is left.
	/// </summary>
	protected void CleanSpawnPlaces(ref IgAutoSpawn.PreparedSpawn[] psp) {
		if(psp != null) {
			IgUtils.ArrayRemoveIf(ref psp, i => i == null);
			if(psp.Length == 0) psp = null;
		}
		IgGame.instance.UpdateSpawnIndications(psp);
	}

	/// <summary>
	/// Same door sequence as SpawnWithDoors, with one optional door for all spawns.
	/// </summary>
	protected IEnumerator SpawnSimple(IgAutoSpawn.PreparedSpawn[] psp, IgDoor door) {
		if(psp == null || psp.Length == 0) {
			yield break;
		}
		IgAutoSpawn.UpdateSpawnParametersDublicate(ref psp);
		if(door != null) {
			door.Unlock();
			door.Open();
			yield return null;
			while(door.IsAnimationing) {
				yield return null;
			}
		} else {
			yield return null;
		}
		yield return IgAutoSpawn.SpawnCoroutine(psp, SpawnSimpleAnimation);
		if(door != null) {
			door.Close();
			yield return null;
			while(door.IsAnimationing) {
				yield return null;
			}
			door.Lock();
		}
		yield return null;
	}

	/// <summary>
	/// After walking in, the unit is queued to face the spawn's local Y rotation.
	/// </summary>
	protected virtual IEnumerator SpawnSimpleAnimation(IgAutoSpawn asp, IgUnit u, IgCoord ep) {
		yield return DefaultSpawnAnimation2(u, ep);
		u.taskQueue.AddTask(new IgAiTaskFaceTo(u, asp.gameObject.transform.localRotation.eulerAngles.y, false));
	}
	#endregion

	/// <summary>
	/// Repeats the primary skill while the target lives and the skill can be used, waiting for the
	/// unit between uses.
	/// </summary>
	protected IEnumerator FullAttack(IgUnit unit, IgUnit target) {
		while(target.alive && IgCombat.i.TryUseSkill(unit.parms.primary, target)) {
			yield return IgMissionScript.WaitUnitBusy(unit);
		}
	}

	#region Skirmish
	public virtual string GetMissionVariant() {
		return null;
	}

	/// <summary>
	/// Creates one world skill instance per cell and returns null for null or empty cells.
	/// </summary>
	protected IgCombat.DropObject[] CreateDropObjects(IgCoord[] cells, string skillName, bool activate) {
		if(cells == null || cells.Length == 0) {
			return null;
		}
		var skill = IgDatabase.i.FindSkill(skillName);
		var res = new IgCombat.DropObject[cells.Length];
		for(int i = 0; i < cells.Length; i++) {
			var k = IgSkill.CreateSkill(skill, IgSkill.Type.World);
			k.CalculateParametersFull();
			res[i] = IgCombat.instance.AddDropObject(k, cells[i]);
			if(activate) {
				res[i].Activate(true);
			}
		}
		return res;
	}

	/// <summary>
	/// If the AI accepts the unit, the mission pause held by locker is lifted while the AI acts and
	/// restored when its finish callback fires. If the AI refuses, locker is left untouched.
	/// </summary>
	public static IEnumerator SpawnAIAction(IgUnit u, object locker) {
		var finished = false;
		if(!IgAi.i.SetFixedExecuteUnit(u, () => finished = true, () => true)) {
			yield break;
		}
		IgGame.i.pauseByMission -= locker;
		while(!finished) {
			yield return null;
		}
		IgGame.i.pauseByMission += locker;
		IgAi.i.FinishFixedExecuteUnit();
	}

	public virtual int NumberEnabledChallenges() {
		return IgPlayerProfile.CURRENT_CHALLENGES_NUM;
	}

	public static bool ShowChallengesInTask() {
		return IgGameMode.gameMode != IgGameMode.Mode.Steam && IgGameMode.isChallengesEnabled;
	}

	/// <summary>
	/// Returns 2 when challenges share the task panel, otherwise the full challenge count.
	/// </summary>
	public static int NumberSkirMissionChallenges() {
		if(ShowChallengesInTask())
			return 2;
		else
			return IgPlayerProfile.CURRENT_CHALLENGES_NUM;
	}

	/// <summary>
	/// n selects which mission gem is offered. The gem is granted only through the callback, when
	/// the reward is taken.
	/// </summary>
	public static void SpecialMissionAward(int n) {
		if(IgGame.i.missionParams == null) {
			return;
		}
		if(IgGame.i.missionParams.mission == null) {
			return;
		}
		if(!IgPlayerProfile.i.CanGetMissionGem(IgGame.i.missionParams.mission.ident, n)) {
			return;
		}

		var price = IgCurrencyConverter.GetSpecialRewardSkirmishPrice();
		IgCombatUI.i.ShowSpecialReward(IgSpecialReward.GetCurrencyTag(price.curr),
									   price.price, 
									   () => IgPlayerProfile.i.GetMissionGem(IgGame.i.missionParams.mission.ident, n),
									   true);
	}

	/// <summary>
	/// Does nothing once the spawn list is finished. Loss is checked first, so when both checks are
	/// true the mission is lost. FinishMission runs before the end call, which makes later checks
	/// no-ops, and onWin runs before VictoryMissionEnd.
	/// </summary>
	private void CheckFinalSkirmish(IgSpawnList spawnList, Func<bool> isLost, Func<bool> isWin, Action onWin) {
		if(spawnList.IsMissionFinished()) {
			return;
		}
		if(isLost()) {
			spawnList.FinishMission();
			DefeatMissionEnd();
		} else if(isWin()) {
			spawnList.FinishMission();
			if(onWin != null) {
				onWin();
			}
			VictoryMissionEnd();
		}
	}

	/// <summary>
	/// Skipped in multiplayer. Without IgGame, the loss check returns true.
	/// </summary>
	protected void CheckFinalSkirmishRounds(IgSpawnList spawnList) {
		if(!combatWasStarted) {
			return;
		}
		if(IgGame.isInstantiated && IgGame.i.IsMultiPlayer) {
			return;
		}
		CheckFinalSkirmish(
			spawnList,
			() => IgGame.isInstantiated ? AllAlliesIsDead(IgGame.i.GetPlayerTeam()) : true,
			() => !IgGame.isInstantiated ? true : spawnList.IsFinalWave() && spawnList.CheckEndWave(IgGame.i.GetPlayerTeam()),
			() => SpecialMissionAward(2));
	}

	protected void CheckFinalSkirmishAssault(IgSpawnList spawnList) {
		if(!combatWasStarted) {
			return;
		}
		CheckFinalSkirmish(
			spawnList,
			() => IgGame.isInstantiated ? AllAlliesIsDead(IgGame.i.GetPlayerTeam()) : true,
			() => IgGame.isInstantiated ? AllEnemiesIsDead(IgGame.i.GetPlayerTeam()) : true,
			() => ChallengeTaskComplete());
	}

	/// <summary>
	/// Also lost when any player unit is completely dead. Won when every living ally stands in the
	/// destination zone.
	/// </summary>
	protected void CheckFinalSkirmishBreakThrough(IgSpawnList spawnList, IgWaypoint destination) {
		if(!combatWasStarted) {
			return;
		}
		CheckFinalSkirmish(
			spawnList,
			() => !IgGame.isInstantiated ? true : AllAlliesIsDead(IgGame.i.GetPlayerTeam()) || IsCompletelyDead(),
			() => IgGame.isInstantiated ? AllAlliesInZone(destination.zone, IgGame.i.GetPlayerTeam()) : false,
			() => {
				ChallengeTaskComplete();
				destination.Deactivate();
			});
	}

	protected void CheckFinalSkirmishHeadHunter(IgSpawnList spawnList, IgUnit[] targets) {
		if(!combatWasStarted) {
			return;
		}
		CheckFinalSkirmish(
			spawnList,
			() => IgGame.isInstantiated ? AllAlliesIsDead(IgGame.i.GetPlayerTeam()) : true,
			() => targets.All(u => u.dead), 
			() => ChallengeTaskComplete());
	}

	protected void CheckFinalSkirmishSabotage(IgSpawnList spawnList, IgSwitch[] terminals) {
		if(!combatWasStarted) {
			return;
		}
		CheckFinalSkirmish(
			spawnList,
			() => IgGame.isInstantiated ? AllAlliesIsDead(IgGame.i.GetPlayerTeam()) : true,
			() => terminals.All(u => u.state),
			() => ChallengeTaskComplete());
	}

	/// <summary>
	/// True when no living ally is found, since only allies outside the zone return false. For
	/// example, a team whose units are all dead counts as inside.
	/// </summary>
	private static bool AllAlliesInZone(IgZone zone, IgTeam alliesTeam)
	{
		if(!IgCombat.isInstantiated || !IgGame.isInstantiated) {
			return false;
		}
		if(alliesTeam == null || zone == null) {
			return false;
		}
		var units = IgUnit.units;
		if(units == null) {
			return false;
		}
		foreach(var u in units) {
			if(u == null || u.dead) {
				continue;
			}
			if(u.originalTeam != alliesTeam) {
				continue;
			}
			if(!zone.Check(u.coord)) {
				return false;
			}
		}
		return true;
	}

	protected static IEnumerator ShowStartEnemies(GameObject enemiesPoint) {
		Util.SetActiveRecursivelySafe(enemiesPoint, true);
		yield return Wait(0.5f);
		yield return LookAtTarget(enemiesPoint);
		Util.SetActiveRecursivelySafe(enemiesPoint, false);
	}

	/// <summary>
	/// Records the camera state before the first look and shows each point without returning the
	/// camera. It then goes back to that state over 0.5 seconds.
	/// </summary>
	protected static IEnumerator ShowStartEnemies(GameObject[] enemiesPoints) {
		if(enemiesPoints == null || enemiesPoints.Length == 0) {
			yield break;
		}
		yield return null;
		var s = IgCamera.i.state;
		var tr = new IgCameraChangeState(s, 0.5f);
		foreach(var p in enemiesPoints) {
			Util.SetActiveRecursivelySafe(p, true);
			yield return Wait(0.5f);
			yield return LookAtTarget(p, false);
			Util.SetActiveRecursivelySafe(p, false);
		}
		yield return IgCamera.i.AddThread(tr);
	}

	/// <summary>
	/// Shows the wave counter capped at the wave total, e.g. current wave 6 of 5 shows 5.
	/// </summary>
	protected void OnDeserializeSkirmish(IgSpawnList spawnList) {
		OnDeserializedImpl(false);
		IgCombatUI.i.ShowCounterPanelSkirmish(this);
		IgCombatUI.i.SetCounterPanelSkirmish(Mathf.Min(spawnList.GetCurrentWave(), spawnList.WavesNumber()));
		ShowChallengesPanel();
	}

	/// <summary>
	/// Plays the "activate" clip where it exists, otherwise the default clip, on every Animation
	/// including inactive children.
	/// </summary>
	protected static GameObject CreatePrefabArrowObject(GameObject parent, Vector3 pos, bool animate, GameObject prefab) {
		if(prefab == null) {
			return null;
		}
		var pTarget = Radical.AddChild(parent, prefab.transform);
		pTarget.transform.position = pos;
		if(animate) {
			foreach(var i in pTarget.GetComponentsInChildren<Animation>(true)) {
				if(i["activate"] != null) {
					i.Play("activate");
				} else {
					i.Play();
				}
			}
		}
		return pTarget;
	}
	#endregion

	#region Skirmish Utility
	/// <summary>
	/// Flood-fills from the leader's cell through neighbouring cells held by living AI units other
	/// than the leader. onReach is called once for each connected unit. For example, units at the
	/// leader's neighbour B and at B's neighbour C are both reached, but a unit behind an empty
	/// cell is not. Only the first unit found on a cell is considered.
	/// </summary>
	protected static void CheckReachLeader(IgUnit leader, Action<IgUnit> onReach) {
		Dictionary<IgCoord, IgUnit> units = new Dictionary<IgCoord, IgUnit>();
		foreach(var i in IgUnit.units) {
			if(i.alive && i.team.isAITeam && i != leader && !units.ContainsKey(i.coord)) {
				units.Add(i.coord, i);
			}
		}
		var wave = new List<IgCoord> {
			leader.coord
		};
		for(int n = 0; n < wave.Count; n++) {
			var pos = wave[n];
			for(IgSide side = IgSide.First; side < IgSide.End; ++side) {
				var f = pos.NeighbourCoord(side);
				if(units.ContainsKey(f)) {
					onReach(units[f]);
					units.Remove(f);
					wave.Add(f);
				}
			}
		}
	}

	protected static IEnumerator SpawnUnitsAtPoint(IgAutoSpawn.PreparedSpawn[] ps, Vector3 spawnPoint) {
		return SpawnUnitsAtPoint(ps, spawnPoint, false, null);
	}

	/// <summary>
	/// Each unit appears at the aligned spawn point and walks to its end cell before the next unit
	/// spawns. Slots that are null, have an invalid or locked end cell, or fail the spawn check are
	/// skipped. Action points are cleared only after the walk.
	/// </summary>
	protected static IEnumerator SpawnUnitsAtPoint(IgAutoSpawn.PreparedSpawn[] ps, Vector3 spawnPoint, bool clearAP, List<IgUnit> units) {
		var graph = IgGame.i.graph;
		IgGrid.i.AlignPoint(ref spawnPoint);
		foreach(var i in ps) {
			if(i == null) {
				continue;
			}
			if(!i.endPoint.isValid) {
				continue;
			}
			if(graph.IsNodeLocked(graph.FindNodeIndexAt(i.endPoint))) {
				continue;
			}
			i.spars.parentSpawn.transform.position = spawnPoint;
			if(!IgCombat.CheckSpawnUnit(i.spars.parentSpawn)) {
				continue;
			}
			var u = IgCombat.i.SpawnUnit(i.spars.parentSpawn);
			if(u == null) {
				continue;
			}
			if(units != null) {
				units.Add(u);
			}
			yield return DefaultSpawnAnimation2(u, i.endPoint, false);
			if(clearAP) {
				u.SetupActionPoints(0);
			}
		}
	}

	protected IEnumerator ShowTargetZone(IgZone z, GameObject prefab) {
		var list = new List<GameObject>();
		var cells = z.cells;
		foreach(var i in cells) {
			list.Add(CreatePrefabArrowObject(gameObject, IgGrid.instance.CalcCellCenterWithHeight(i), true, prefab));
		}
		yield return LookAtTarget(z.transform.position);
		foreach(var i in list) {
			if(i != null) {
				Destroy(i);
			}
		}
	}
	#endregion

	#region Performing spawn in skirmish mode
	/// <summary>
	/// Indications are enabled only below the maximum difficulty limit.
	/// </summary>
	public virtual bool EnableSpawnIndication() {
		return IgGame.isInstantiated && IgGame.i.missionParams != null && IgGame.i.missionParams.difficulty < IgMissionDifficultyLim.max;
	}

	public virtual bool EnableNextTurnNotification() {
		return !IgGame.isTutorialMode;
	}

	public virtual bool IsTeamDialogUnit(string id) { return false; }

	/// <summary>
	/// Prepares next-turn spawns, places them, replaces the boss, then stores and shows the result,
	/// in that order.
	/// </summary>
	protected void PrepareSkirmishSpawns(IgSpawnList spawnList, IgSpawnList.SpawnPlace[] spawnPlaces, IgTeam alliesTeam) {
		spawnList.PrepareNextTurnSpawns(alliesTeam);
		var list = new List<IgAutoSpawn.PreparedSpawn>();
		spawnList.PrepareSpawns(spawnPlaces, list);
		spawnList.ReplaceBoss();
		psps = list.ToArray();
		IgGame.instance.UpdateSpawnIndications(psps);
	}

	protected void PrepareInfinitySkirmishSpawns(IgSpawnList spawnList, IgSpawnList.SpawnPlace[] spawnPlaces, int maxEnemyUnits, 
										  Func<int> roundNumber, Action onChangeWave) {
		if(spawnList.IsMissionFinished()) {
			return;
		}
		var list = new List<IgSpawnList.TurnSpawnInfo>();
		spawnList.PrepareSpawnsInfinity(spawnPlaces, maxEnemyUnits, roundNumber, onChangeWave, list);
		psps = list.Select(x => x.prepared).ToArray();
		IgGame.instance.UpdateSpawnIndications(psps);
	}
	#endregion
}
