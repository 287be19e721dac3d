/*
 * Runs a defend-the-consoles mission: the player must keep enough console units alive while
 * enemies arrive through auto-spawners, some of which sit behind doors. Death events recount the
 * live consoles, animate the counter panel and trigger defeat once the count falls below a
 * difficulty-based limit. Victory comes when every auto-spawner has finished and the last enemy
 * dies. Each player turn prepares the next wave's spawn parameters. Each AI turn first releases
 * enemies held back behind doors, then runs the prepared wave through SpawnAnimation, which can
 * stage a doorway attack on an adjacent player unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

[SaveGameCoroutineSerialize()]
public class SOMA_Mission_G8 : IgMissionScript {
	/// <summary>
	/// When set, OnMissionStart skips the opening dialog.
	/// </summary>
	[SerializeField, DoNotSerialize] private bool fastMode;

	[DoNotSerialize] public IgSpawn spawnBucket;
	[DoNotSerialize] public IgSpawn spawnValery;
	[DoNotSerialize] public IgSpawn spawnKaktus;
	/// <summary>
	/// Pairs each auto-spawner with an optional door; SpawnAnimation looks a spawner up here to
	/// decide whether a door sequence applies.
	/// </summary>
	[DoNotSerialize] public SpawnElement[] autospawns;
	[Serialize] public SAM_Mission_3.Console[] consoles;

	[DoNotSerialize] public int consolesLimitEasy = 3;
	[DoNotSerialize] public int consolesLimitNormal = 4;
	[DoNotSerialize] public int consolesLimitHard = 5;

	[DoNotSerialize] public float lookAtConsoleZoom = 0.8f;

	[Serialize] private bool spawnFinished = false;
	/// <summary>
	/// Stays -1 until OnMissionStart sets it to the console count; CheckWorkConsoles compares new
	/// counts against it to detect changes.
	/// </summary>
	[Serialize] private int shownConsolesNumber = -1;
	/// <summary>
	/// Written by SpecialCombatAction so that SpawnAnimation can tell whether the doorway attack
	/// actually took place.
	/// </summary>
	[Serialize] bool successSpawnParameter = false;

	[Serializable]
	public class SpawnElement
	{
		public IgAutoSpawn autospawn;
		public IgDoor door;
	}

	/// <summary>
	/// An enemy whose doorway attack left the target alive; it is kept here and walked out at the
	/// next AI turn instead of in the current wave.
	/// </summary>
	[SaveGameSerialize]
	class AdditionalSpawner
	{
		[Serialize] public IgUnit unit;
		[Serialize] public IgAutoSpawn spawn;
		[Serialize] public IgCoord endPoint;
	}
	[Serialize] AdditionalSpawner[] addSpawners;

	/// <summary>
	/// Returns the end points of held-back spawners in the same order as addSpawners, so an index
	/// into the result also indexes addSpawners; null when none are held.
	/// </summary>
	IgCoord[] GetExcludeCoords() {
		if(addSpawners == null || addSpawners.Length == 0)
			return null;

		return IgUtils.ArraySlice<IgCoord, AdditionalSpawner>(addSpawners, obj=>true, obj2=>obj2.endPoint);
	}

	/// <summary>
	/// Difficulty below NORMAL uses the easy limit, above NORMAL the hard one, NORMAL itself the
	/// normal one.
	/// </summary>
	private int consolesLimit
	{
		get
		{
			if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty < IgMissionDifficulty.NORMAL)
			{
				return consolesLimitEasy;
			}

			if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty > IgMissionDifficulty.NORMAL)
			{
				return consolesLimitHard;
			}

			return consolesLimitNormal;
		}
	}

	public override void OnGameEvent (IgGameEvent.Death e)
	{
		base.OnGameEvent (e);
		// Spawn completion is refreshed before the console check and the victory test, which
		// depends on it.
		UpdateSpawnFinished ();
		CheckWorkConsoles(e.victim);

		if(!spawnFinished)
			return;

		if(IgSingletonMonoBehaviour<IgGame>.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())) {
			Exec(SimpleVictoryFinal("soma_g8_dialog4"));
		}
	}

	/// <summary>
	/// Cutscene that focuses the camera on the destroyed console, plays a dialog, sweeps over the
	/// surviving consoles, pulses the counter, then restores the camera state saved beforehand.
	/// </summary>
	IEnumerator OnConsolesDestroyed(string dialog, IgUnit console)
	{
		using (new Cutscene(true))
		{
			var _curState = IgSingletonMonoBehaviour<IgCamera>.i.state;
			if (console != null)
			{
				yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
					new IgCameraZoom(lookAtConsoleZoom, 2f) & new IgCameraLookAt(console, 2f)
				);
			}

			yield return RandomSkipableDialog(dialog);
			yield return ShowAliveConsoles();
			yield return ChangeShowCounterPanelImpl();

			if (console != null)
			{
				yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(_curState));
			}
		}
	}

	/// <summary>
	/// Does nothing when no console is alive, since there are no points to frame.
	/// </summary>
	IEnumerator ShowAliveConsoles()
	{
		var	points = consoles.Where(x => x.unit.alive).Select(x => x.unit.position).ToArray();
		if(points.Length == 0)
			yield break;

		yield return IgCameraUtils.ShowGroupPoints(points, 3f, 1f, lookAtConsoleZoom);
	}

	public override IEnumerator OnMissionInit ()
	{
		SAM_Mission_3.SpawnConsoles(consoles);
		SpawnTeamUnit(spawnBucket);
		SpawnTeamUnit(spawnKaktus);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = SpawnTeamUnit(spawnValery);
		yield break;
	}

	public override IEnumerator OnMissionStart ()
	{
		// Set before anything else so the first death event compares against the full console
		// count.
		shownConsolesNumber = consoles.Length;
		using (new Cutscene(false))
		{
			if(!fastMode)
				yield return RandomSkipableDialog("soma_g8_dialog1");
		}

		// Prepares turn 1's spawns, avoiding cells reserved for held-back enemies, and shows where
		// they will appear.
		psps = IgAutoSpawn.PrepareSpawnParameters(1, GetExcludeCoords());
		IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);

		OpenAllConsoles();
		ShowCounterPanel();
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PullOut(false);

		ShowTask(IgLocTag.TASK_SOMA3_SAVE_CONSOLES);

		StartCombat();
	}

	public override IEnumerator OnTurnStart (int turn, IgTeam team)
	{
		using (new Cutscene(true))
		{
			if(team.isAITeam)
			{
				// The mission object itself is the pause key, and it is removed after the wave.
				IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += this;

				if(addSpawners != null && addSpawners.Length > 0)
				{
					// The field is cleared before iterating a copy, because SpawnAnimation may
					// append newly held-back enemies to addSpawners; those then wait for the next
					// AI turn instead of landing in this loop.
					var _asp = addSpawners;
					addSpawners = null;
					for(int i=0; i<_asp.Length; i++)
					{
						yield return SpawnAnimation(_asp[i].spawn, _asp[i].unit, _asp[i].endPoint);
					}
				}

				yield return IgAutoSpawn.SpawnCoroutine(psps, SpawnAnimation);

				IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= this;
			}
			else
			{
				// During the player's turn the next turn's spawns are prepared, so the player can
				// see and block the indicated cells.
				psps = IgAutoSpawn.PrepareSpawnParameters(turn+1, GetExcludeCoords());
				IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
			}
		}

		StartTurn();
	}

	/// <summary>
	/// Handles a unit entering a cell. During the player's turn it recomputes the prepared spawns,
	/// treating that cell and the held-back end points as excluded.
	/// </summary>
	protected override void OnBlockSpawnCell (IgGameEventDispatcher.GameEvent evt) {
		if(psps == null || psps.Length == 0)
			return;

		if(!IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
			return;

		var uic = evt as IgGameEvent.UnitInCell;
		if(uic == null)
			return;

		var excl = GetExcludeCoords();
		var location = IgUtils.ArrayClone(excl);
		IgUtils.ArrayAppend(ref location, uic.newCell);

		if(IgAutoSpawn.UpdateSpawnParameters(ref psps, location))
			IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);

		if(excl != null && excl.Length > 0)
		{
			// If the entered cell is a held-back enemy's end point, that enemy gets a new one. The
			// search excludes the other held-back end points and the prepared spawn end points.
			var idx = Array.FindIndex(excl, obj=>obj == uic.newCell);
			if(idx != -1)
			{
				var graph = IgSingletonMonoBehaviour<IgGame>.i.graph;

				IgUtils.ArrayRemoveAt(ref excl, idx);
				var excl2 = IgUtils.ArraySlice<IgCoord, IgAutoSpawn.PreparedSpawn>(psps, obj=>true, arg=>arg.endPoint);
				IgUtils.ArrayAppend(ref excl, excl2);
				// The nearest node is accepted only if its cell is not excluded and no unit
				// occupies it.
				var nodeIdx = graph.FindNearestAcceptableNode(graph.FindNodeIndexAt(uic.newCell), obj=>{
					var coord = obj.coord;
					if(Array.FindIndex(excl, obj2=>obj2 == coord) != -1)
						return false;

					if(IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(coord) != null)
						return false;

					return true;
				}, o=>true, true);

				// idx is valid here because excl was built from addSpawners in the same order.
				addSpawners[idx].endPoint = graph[nodeIdx].coord;
			}
		}
	}

	/// <summary>
	/// Without a door entry, or if the spawner has no door, the default animation is used.
	/// Otherwise a player unit next to the door zone triggers a doorway attack.
	/// </summary>
	IEnumerator SpawnAnimation(IgAutoSpawn aspawn, IgUnit unit, IgCoord endPoind) {
		int idx = Array.FindIndex(autospawns, obj=>obj.autospawn == aspawn);
		if(idx == -1){
			yield return DefaultSpawnAnimation(unit, endPoind);
			yield break;
		}

		IgDoor door = autospawns [idx].door;
		if (door == null) {
			yield return DefaultSpawnAnimation (unit, endPoind);
			yield break;
		}

		IgUnit target = CheckSpecialCombat (door);
		if (target != null) {
			successSpawnParameter = false;
			yield return SpecialCombatAction (unit, target, door);
			if(successSpawnParameter)
			{
				// Target killed: the door is opened and the enemy continues to its end point as
				// usual.
				if (target == null || target.dead) {
					door.Unlock ();
					door.SetFencesState (false);
					door.Open ();
					while (door.IsAnimationing)
						yield return null;
				} else {
					// Target survived: this spawner's coroutine is stopped and the enemy is held
					// back until the next AI turn. A dead enemy is simply dropped.
					if(unit == null || unit.dead)
						yield break;

					IgAutoSpawn.StopSpawnCoroutine(psps, aspawn);
					var asp = new AdditionalSpawner();
					asp.unit = unit;
					asp.spawn = aspawn;
					asp.endPoint = endPoind;
					IgUtils.ArrayAppend(ref addSpawners, asp);

					yield break;
				}
			} else {
				door.Unlock ();
				door.SetFencesState (false);
			}
		} else {
			door.Unlock ();
			door.SetFencesState (false);
		}

		IgCoord point;
		if (door == null)
            point = endPoind;
        else
            point = door.zone.NearestToCenterCell();
		
		// The enemy walks to its end point while the camera centres on the door zone. Fences come
		// back up and the door is locked only after the unit is idle and the door has stopped
		// animating.
		UnitWalkSeriously (unit, endPoind, 7);
		yield return CameraEx (
			new IgCameraLookAt (IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter (point), 1f) & new IgCameraZoom(0.5f, 1f)
		);
		yield return null;
		yield return WaitUnitIdle (unit);
		IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads ();

		while (door.IsAnimationing)
			yield return null;

		door.SetFencesState (true);
		door.Lock ();
	}

	/// <summary>
	/// Returns the first valid player unit found in a cross-neighbour cell of any door-zone cell,
	/// or null when the door has no zone or an empty one.
	/// </summary>
	IgUnit CheckSpecialCombat (IgDoor door) {
		if (door == null || door.zone == null)
			return null;

		IgCoord[] zoneCells = door.zone.cells;
		if (zoneCells == null || zoneCells.Length == 0)
			return null;

		for (int i = 0; i < zoneCells.Length; ++i) {
			IgCoord[] nb = zoneCells[i].GetNeigboursCross ();
			for (int j = 0; j < nb.Length; ++j) {
				if (!nb [j].isValid)
					continue;

				IgUnit nbUnit = IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell (nb [j]);
				if (nbUnit == null || !nbUnit.team.isPlayerTeam)
					continue;

				return nbUnit;
			}
		}
		return null;
	}

	/// <summary>
	/// Walks the enemy to the first cell on its path to the target that lies inside the door zone,
	/// is in primary-skill range and, unless the skill ignores visibility, can see the target. It
	/// then attacks until the skill can no longer be used.
	/// </summary>
	IEnumerator SpecialCombatAction (IgUnit unit, IgUnit target, IgDoor door) {
		successSpawnParameter = false;
		door.Unlock ();
		door.SetFencesState (false);
		yield return null;
		IgCombat.PathDetails pd = new IgCombat.PathDetails();
		// The node lock delegate is swapped for one that locks nothing, so the path can reach the
		// target's own cell; the saved delegate is restored on both branches below.
		var nd = IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodeLockDelegate ();
		IgSingletonMonoBehaviour<IgGame>.instance.graph.SetNodeLockDelegate (delegate(int nodeIndex) {
			return false;	
		});
		// Fails when no path exists, the path is empty, or it ends somewhere other than the
		// target's cell. The door is then fenced and locked again, and success stays false.
		if (!IgSingletonMonoBehaviour<IgCombat>.instance.BuildPath (unit, target.coord, pd) || pd.path.Length == 0 || IgSingletonMonoBehaviour<IgGame>.instance.graph[pd.goalNode].coord != target.coord) {
			IgSingletonMonoBehaviour<IgGame>.instance.graph.SetNodeLockDelegate (nd);
			door.SetFencesState (true);
			door.Lock ();
			yield break;
		}
		IgSingletonMonoBehaviour<IgGame>.instance.graph.SetNodeLockDelegate (nd);
		var cells = door.zone.cells;
		int idx = - 1;
		for (int i = 0; i < pd.path.Length; ++ i) {
			IgGraph.Node node = IgSingletonMonoBehaviour<IgGame>.instance.graph [pd.path [i]];
			var curCoord = node.coord;
			if (Array.FindIndex (cells, obj=> obj == curCoord) == -1)
				continue;

			if (!IgSingletonMonoBehaviour<IgCombat>.instance.CheckSkillRange (unit.parms.primary, curCoord, target))
				continue;

			if (!unit.parms.primary.ignoreVisibility && !IgCombat.CheckVisibility (curCoord, target))
				continue;

			idx = i;
			break;
		}
		if (idx == -1)
			yield break;

		IgCoord firePos = IgSingletonMonoBehaviour<IgGame>.instance.graph [pd.path [idx]].coord;
		UnitWalk(unit, firePos);
		yield return CameraEx (
			new IgCameraLookAt (IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter (firePos), 1f) & new IgCameraZoom(0.5f, 1f)
		);
		yield return null;
		yield return WaitUnitIdle (unit);
		door.Open ();
		while (door.IsAnimationing)
			yield return null;

		bool hasUsed = true;
		// Repeats the primary skill while TryUseSkill succeeds, waiting for both units to settle
		// after each attempt.
		while (hasUsed) {
			hasUsed = IgSingletonMonoBehaviour<IgCombat>.instance.TryUseSkill (unit.parms.primary, target);
			yield return WaitUnitIdle (unit);
			yield return WaitUnitIdle (target);
		}
		successSpawnParameter = true;
		door.Close ();
		while (door.IsAnimationing)
			yield return null;

		door.SetFencesState (true);
		door.Lock ();
		yield return null;
		IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads ();
	}

	void UpdateSpawnFinished(){
		spawnFinished = autospawns.All (x=>x.autospawn.isFinishedSpawn);
	}

	/// <summary>
	/// Counts live consoles and closes and locks the door of any dead console that is still open. A
	/// change in the count starts the counter update as a separate routine, holding a mission pause
	/// under a string key until it ends.
	/// </summary>
	void CheckWorkConsoles(IgUnit console) {
		int neww = 0;
		for(int i=0; i<consoles.Length; i++) {
			if(consoles[i].unit.alive) {
				neww++;
			} else if(consoles[i].door.isOpen) {
				consoles[i].door.Close();
				consoles[i].door.Lock();
			}
		}

		if(shownConsolesNumber != neww) {
			var _prevCounter = shownConsolesNumber;
			shownConsolesNumber = neww;

			var po = "pauseCounter";
			IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += po;
			RadicalRoutine.Create(ChangeShowCounterPanel(_prevCounter, po, console)).Run();
		}
	}

	/// <summary>
	/// Example with 6 consoles and a limit of 4: 6→5 plays dialog2, 5→4 plays dialog3, and 4→3
	/// falls below the limit and ends in defeat. When both conditions match, dialog3 takes
	/// precedence.
	/// </summary>
	IEnumerator ChangeShowCounterPanel(int prevCounter, object pauseObject, IgUnit console) {
		if(shownConsolesNumber < consolesLimit) {
			yield return ChangeShowCounterPanelImpl();
			IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= pauseObject;
			DefeatMissionEnd();
			yield break;
		}

		if(shownConsolesNumber == consolesLimit && prevCounter > consolesLimit) {
			yield return Exec(OnConsolesDestroyed("soma_g8_dialog3", console));
		} else if(shownConsolesNumber == consoles.Length-1 && prevCounter == consoles.Length) {
			yield return Exec(OnConsolesDestroyed("soma_g8_dialog2", console));
		} else {
			yield return ChangeShowCounterPanelImpl();
		}

		IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= pauseObject;
	}

	IEnumerator ChangeShowCounterPanelImpl() {
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PullOut(false);

		// Waits at most 2 seconds for the panel to slide out, so a panel that never reports being
		// pulled out cannot stall the routine.
		float endTime = Time.time + 2f;
		while(!IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.isPulledOut && Time.time < endTime)
			yield return null;

		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled += this;
		yield return Wait(0.5f);
		// The final flag is true while the count is still above the limit.
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PulseText(1f, 1.5f, SetCounterText, (shownConsolesNumber > consolesLimit));
		yield return Wait(0.5f);
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled -= this;
	}

	void OpenAllConsoles() {
		for(int i=0; i<consoles.Length; i++) {
			consoles[i].door.Unlock();
			consoles[i].door.Open();
		}
	}

	void SetCounterText (){
		IgSingletonMonoBehaviour<IgCombatUI>.instance.SetNewCounterText(shownConsolesNumber.ToString());
	}

	void ShowCounterPanel () {
		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowCounterPanel (this);
		SetCounterText();
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.icons.SetupIcon("COUNTER_CONSOLES");
	}

	private bool IsAllConsolesAlive()
	{
		foreach(var console in consoles)
		{
			if(!console.unit.alive)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Perfect completion and maximum reward both require that no console was lost.
	/// </summary>
	public override bool IsMissionPerfect()
	{
		return IsAllConsolesAlive();
	}

	public override bool IsMaxReward()
	{
		return IsAllConsolesAlive();
	}

	public override bool HasSpecialConditions()
	{
		return true;
	}

	/// <summary>
	/// The cell-entry handler is registered here and removed in OnDestroy.
	/// </summary>
	void OnEnable() {
		IgGameEventDispatcher.AddHandler(OnBlockSpawnCell);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		IgGameEventDispatcher.RmHandler(OnBlockSpawnCell);
	}

	/// <summary>
	/// After loading, the task panel is hidden again and the counter panel is rebuilt from the
	/// restored count.
	/// </summary>
	protected override void OnDeserialized ()
	{
		base.OnDeserialized ();
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideTaskPanel(this);
		ShowCounterPanel();
	}
}
