/*
 * Holds the wait, death-check, camera, movement and door helpers that mission scripts yield or
 * call. Waits on idle or busy units schedule IgGame's IsIdleWatchdog five seconds ahead and cancel
 * it once the condition holds. Movement helpers temporarily replace the graph's node-lock delegate
 * and restore it afterwards. AutoNextTurn and OnWaitStartTurn share the waitingForTurnStart fields
 * to block until another team's turn begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class IgMissionScript {
	//Animation
	public static WaitForAnimation PlayAnimation(GameObject go, string name) {
		// Throws ArgumentException when the clip is missing, and otherwise cross-fades to it over
		// 0.3 seconds.
		var anim = go.animation[name];
		if(anim == null) throw new ArgumentException("animation '" + name + "' not found in '" + go.name + "'");
		go.animation.CrossFade(name, 0.3f);
		return new WaitForAnimation(go, name);
	}
	
	//Wait Utility
	public static WaitForSeconds Wait(float seconds) {
		return new WaitForSeconds(seconds);
	}

	/// <summary>
	/// Ends on timeout or tap. The tap thread is stopped only on timeout, since a tap has already
	/// ended it.
	/// </summary>
	protected static IEnumerator WaitOrTap(float seconds) {
		bool tapped = false;
		var tapThread = CameraEx(new IgCameraWaitTapScreen(() => tapped = true ));
		var wait = Wait(seconds);
		while(!wait.finished && !tapped) {
			yield return null;
		}
		if(!tapped) {
			tapThread.Stop();
		}
	}

	public static IEnumerator WaitForIdle() {
		// The watchdog runs only if the game stays busy longer than five seconds.
		IgGame.i.Invoke("IsIdleWatchdog", 5);
		while(!IgGame.i.IsIdle(waitPositionChange: false)) {
			yield return null;
		}
		IgGame.i.CancelInvoke("IsIdleWatchdog");
	}

	public static IEnumerator WaitUnitIdle(IgUnit unit) {
		IgGame.i.Invoke("IsIdleWatchdog", 5);
		while(!unit.isIdle) {
			yield return null;
		}
		IgGame.i.CancelInvoke("IsIdleWatchdog");
	}
	
	public static IEnumerator WaitUnitBusy(IgUnit unit) {
		IgGame.i.Invoke("IsIdleWatchdog", 5);
		while(unit.IsBusy()) {
			yield return null;
		}
		IgGame.i.CancelInvoke("IsIdleWatchdog");
	}

	public static IEnumerator WaitDoorIsOpen(IgDoor door) {
		while(!door.isOpen) {
			yield return null;
		}
	}

	protected static IEnumerator WaitDoorsIsOpen(IgDoor[] doors) {
		while(!doors.All(door => door.isOpen)) {
			yield return null;
		}
	}

	//Enemy units
	public static bool IsLastEnemyDied(IgUnit _u, IgTeam alliesTeam) {
		// When both teams are known and the victim is not an enemy of the allies, the answer is
		// false. Otherwise the result depends only on whether all enemies are dead.
		if(_u.originalTeam != null && alliesTeam != null && alliesTeam.RelationTo(_u.originalTeam) != IgTeam.Relation.Enemy) {
			return false;
		}
		return AllEnemiesIsDead(alliesTeam);
	}

	/// <summary>
	/// Uses visualAlive, so units still shown as alive keep the fight going. A missing unit list or
	/// team counts as all dead.
	/// </summary>
	public static bool AllEnemiesIsDead(IgTeam alliesTeam) {
		IgUnit[] units = IgUnit.units;
		if(units == null || alliesTeam == null) {
			return true;
		}
		foreach(var u in units) {
			if(u == null || !u.visualAlive) {
				continue;
			}
			if(u.originalTeam == null){
				continue;
			}
			if(alliesTeam.RelationTo(u.originalTeam) == IgTeam.Relation.Enemy) {
				return false;
			}
		}
		return true;
	}

	//Player units
	public static bool IsLastAllyDied(IgUnit _u, IgTeam alliesTeam) {
		if(_u == null || alliesTeam == null) {
			return false;
		}
		if(_u.originalTeam != alliesTeam) {
			return false;
		}
		return AllAlliesIsDead(alliesTeam);
	}

	public virtual bool CanResurrectByPhoenixAnyAlly(IgTeam alliesTeam) {
		IgUnit[] units = IgUnit.units;
		if(units == null) {
			return false;
		}
		foreach(var u in units) {
			if(u == null || u.originalTeam != alliesTeam) {
				continue;
			}
			if(u.canResurrectByPhoenix){
				return true;
			}
		}

		return false;
	}

	public virtual bool NeedShowDefeaxBox() {
		if(IgGame.isInstantiated && IgGame.i.IsMultiPlayer) {
			return false;
		}
		if(!IgGame.isInstantiated) {
			return false;
		}
		return IgMissionScript.AllAlliesIsDead(IgGame.i.GetPlayerTeam());
	}

	/// <summary>
	/// Returns true when no unit of the team is visually alive, including when the team has no
	/// units.
	/// </summary>
	public static bool AllAlliesIsDead(IgTeam alliesTeam) {
		IgUnit[] units = IgUnit.units;
		if(units == null || alliesTeam == null) {
			return true;
		}
		foreach(var u in units) {
			if(u == null || u.originalTeam == null) {
				continue;
			}
			if(u.originalTeam != alliesTeam) {
				continue;
			}
			if(u.visualAlive) {
				return false;
			}
		}
		return true;
	}

	//Camera
	protected static IgCameraThread LookAtTarget(object target) {
		return LookAtTarget(target, true);
	}
	protected static IgCameraThread LookAtTarget(object target, bool retrn) {
		return LookAtTarget(target, retrn, null);
	}
	protected static IgCameraThread LookAtTarget(object target, bool retrn, Action onTap) {
		return LookAtTarget(target, retrn, onTap, true);
	}
	/// <summary>
	/// Looks at the target with zoom and waits five seconds, optionally combined with waiting for a
	/// screen tap. When retrn is set, the camera returns to the state it had before the call.
	/// </summary>
	protected static IgCameraThread LookAtTarget(object target, bool retrn, Action onTap, bool needTap) {
		var state = IgCamera.i.state;
		var task = new IgCameraLookAt(target, 2f) & new IgCameraZoom(0, 2f) & new IgCameraWait(5);
		if(needTap) {
			task = task | new IgCameraWaitTapScreen(onTap);
		}
		return IgCamera.i.AddThread(task, retrn ? new IgCameraChangeState(state) : null);
	}

	protected IEnumerator ShowEnemies() {
		Vector3[] points = IgUnit.FindAliveUnitsAITeam().Select(x => x.position).ToArray();
		if(points.Length == 0) {
			yield break;
		}
		yield return IgCameraUtils.ShowGroupPoints(points, 7, 3, 0);
	}

	protected IEnumerator ShowTargetPoints(Vector3[] points, GameObject prefab, float maxRadius, float waitTime, float zoom) {
		if(points.Length == 0) {
			yield break;
		}
		var list = new List<GameObject>();
		foreach(var p in points) {
			list.Add(CreatePrefabArrowObject(gameObject, p, true, prefab));
		}
		yield return IgCameraUtils.ShowGroupPoints(points, maxRadius, waitTime, zoom);
		foreach(var i in list) {
			if(i != null) {
				Destroy(i);
			}
		}
	}

	protected IEnumerator ShowTargetUnits(IgUnit[] units, GameObject prefab) {
		return ShowTargetUnits(units, prefab, 6, 1, 0);
	}

	protected IEnumerator ShowTargetUnits(IgUnit[] units, GameObject prefab, float maxRadius, float waitTime, float zoom) {
		List<Vector3> list = new List<Vector3>();
		foreach(var u in units) {
			if(u.alive) {
				list.Add(u.GetAnchorPosition(IgUnitResources.Anchor.Actions));
			}
		}
		return ShowTargetPoints(list.ToArray(), prefab, maxRadius, waitTime, zoom);
	}

	/// <summary>
	/// Only terminals that are off are marked and shown temporarily. Every terminal is hidden again
	/// afterwards.
	/// </summary>
	protected IEnumerator ShowTargetTerminals(IgSwitch[] terminals, GameObject prefab, float maxRadius, float waitTime, float zoom) {
		List<Vector3> points = new List<Vector3>();
		foreach(var i in terminals) {
			if(i.state == false) {
				var p = i.locator.transform.position;
				IgGrid.i.AlignPoint(ref p);
				points.Add(p);
				i.TemporaryShow(true);
			}
		}
		yield return ShowTargetPoints(points.ToArray(), prefab, maxRadius, waitTime, zoom);
		foreach(var i in terminals) {
			i.TemporaryShow(false);
		}
	}

	protected static void UnitWalk(IgUnit unit, Vector3 dst) {
		UnitWalk(unit, IgGrid.i.RemapToCoord(dst));
	}

	/// <summary>
	/// Builds the path with node locks turned off, then restores the previous lock delegate. With
	/// stopAtLocked, the path is cut at the first node after the start that the original delegate
	/// reports locked. For example, a 5-node path with node 3 locked keeps 3 nodes, which is 2
	/// steps. Returns true only if at least one step is followed.
	/// </summary>
	protected static bool UnitWalk(IgUnit unit, IgCoord dst, bool stopAtLocked, bool spendAp)
	{
		var path = new IgCombat.PathDetails();
		var locker = IgGame.i.graph.GetNodeLockDelegate();
		IgGame.i.graph.SetNodeLockDelegate(x => false);
		var result = false;
		if(IgCombat.i.BuildPath(unit, dst, path)) {
			if(stopAtLocked) {
				for(int i = 1; i < path.path.Length; i++) {
					if(locker(path.path[i])) {
						Array.Resize(ref path.path, i);
						break;
					}
				}
			}

			path.stepsAvailable = path.path.Length - 1;
			if(path.stepsAvailable > 0) {
				if(spendAp) {
					IgCombat.FollowPath(unit, path, false);
				} else {
					IgCombat.FollowPath(unit, path, true);
				}
				result = true;
			}
		}
		IgGame.i.graph.SetNodeLockDelegate(locker);
		return result;
	}

	public static bool UnitWalkSeriously(IgUnit unit, IgCoord dst) {
		return UnitWalkSeriously(unit, dst, 7);
	}

	public static bool UnitWalkSeriously(IgUnit unit, IgCoord dst, int checkLen) {
		return UnitWalkSeriously(unit, dst, checkLen, false);
	}

	/// <summary>
	/// path1 respects node locks and path2 ignores them. If path1 reaches the target node it is
	/// used unless path2 plus checkLen is not longer. For example, path2 has 5 steps and path1 has
	/// 10: with checkLen 7, 12 &gt; 10 picks path1, and with checkLen 4, 9 is not greater than 10
	/// so path2 is picked. Locks stay off while path2 is being followed.
	/// </summary>
	public static bool UnitWalkSeriously(IgUnit unit, IgCoord dst, int checkLen, bool ignoreObjects)
	{
		var path1 = new IgCombat.PathDetails();
		IgCombat.i.BuildPath(unit, dst, path1);
		var path2 = new IgCombat.PathDetails();
		var locker = IgGame.i.graph.GetNodeLockDelegate();
		IgGame.i.graph.SetNodeLockDelegate(x => false);
		IgCombat.i.BuildPath(unit, dst, path2);
		IgGame.i.graph.SetNodeLockDelegate(locker);
		IgCombat.PathDetails result = null;
		if(path1 != null &&
			IgGame.instance.graph.FindNodeIndexAt(dst) == path1.goalNode) {
			var l1 = path2.stepsAvailable = path2.path.Length - 1;
			var l2 = path1.stepsAvailable = path1.path.Length - 1;
			if(l1 + checkLen > l2) {
				result = path1;
			} else {
				result = path2;
			}
		} else {
			result = path2;
			path2.stepsAvailable = path2.path.Length - 1;
		}
		if(result == null) {
			return false;
		}
		// A drop object inside the walked part is checked again, or moved to the path end when
		// ignoreObjects is set.
		if(result.stepsToDropObject >= 0 && result.stepsToDropObject < result.stepsAvailable) {
			result.stepsToDropObject = ignoreObjects ? result.stepsAvailable : IgCombat.i.CheckPathDropObjects(unit, result.path, true);
		}
		bool b = false;
		if(result == path2) {
			IgGame.i.graph.SetNodeLockDelegate(x => false);
		}
		if(result.stepsAvailable > 0) {
			b = IgCombat.FollowPath(unit, result, true, true, ignoreObjects);
		}
		if(result == path2) {
			IgGame.i.graph.SetNodeLockDelegate(locker);
		}
		return b;
	}

	protected static bool UnitWalk(IgUnit unit, IgCoord dst) {
		return UnitWalk(unit, dst, false, false);
	}

	/// <summary>
	/// With skip the unit is placed at the target cell directly.
	/// </summary>
	protected static void UnitWalk(IgUnit unit, Vector3 dst, bool skip) {
		if(!skip) {
			UnitWalk(unit, IgGrid.i.RemapToCoord(dst));
		} else {
			unit.SetupPositionCoord(IgGrid.i.RemapToCoord(dst));
		}
	}


	
	protected System.Collections.IEnumerator MoveUnitRoute(IgUnit unit, bool skip) {
		return MoveUnitRoute(unit, skip, false);
	}

	/// <summary>
	/// Walks to each route point in turn and waits until the unit is not busy. With skip it is
	/// placed on the last point. dontSpendAP sets the static step-cost override only around
	/// BuildPath.
	/// </summary>
	protected System.Collections.IEnumerator MoveUnitRoute(IgUnit unit, bool skip, bool dontSpendAP) {
		if(unit.personalRoute == null) {
			yield break;
		}
		if(unit.personalRoute.Points == null) {
			yield break;
		}
		if(!skip) {					
			foreach(Vector3 _p in unit.personalRoute.Points) {
				int destination = IgGrid.i.FindCellIndexAt(_p);
				var path = new IgCombat.PathDetails();
				if(dontSpendAP) {
					IgCombat.pathBuildIgnoreStepCost = true;
				}
				IgCombat.i.BuildPath(unit, destination, path);
				IgCombat.FollowPath(unit, path, dontSpendAP);
				IgCombat.pathBuildIgnoreStepCost = false;
				yield return IgMissionScript.WaitUnitBusy(unit);
			}
		} else {
			if(unit.personalRoute.Points.Length > 0) {
				int destination = IgGrid.i.FindCellIndexAt(unit.personalRoute.Points[unit.personalRoute.Points.Length - 1]);
				unit.SetupPositionCoord(IgGrid.i[destination].coord);
			}
		}
		yield break;
	}

	protected static IEnumerator OpenDoorCutscene(IgDoor door) {
		using(new Cutscene(true)) {
			yield return OpenDoor(door);
		}
	}

	/// <summary>
	/// The door is locked again once open, so it stays open.
	/// </summary>
	public static IEnumerator OpenDoor(IgDoor door) {
		door.Unlock();
		door.Open();
		yield return WaitDoorIsOpen(door);
		door.Lock();
	}

	public static IEnumerator CloseDoor(IgDoor door) {
		door.Unlock();
		door.Close();
		while(door.IsAnimationing) {
			yield return null;
		}
		door.Lock();
	}

	//Squad
	public static bool IsLastSquadEnemyDied(IgUnit u, string squad) {
		return u.originalTeam.isAITeam && u.squad == squad && AllSquadEnemiesIsDead(squad);
	}

	public static bool AllSquadEnemiesIsDead(string squad) {
		return !IgUnit.units.Any((u) => {
			return u != null && u.originalTeam.isAITeam && u.visualAlive && u.squad == squad;
		});
	}
	
	/// <summary>
	/// True if any player unit is completely dead.
	/// </summary>
	public static bool IsCompletelyDead() {
		foreach(var i in IgUnit.units) {
			if(i == null) {
				continue;
			}
			if(!i.originalTeam.isPlayerTeam) {
				continue;
			}
			if(i.completelyDead) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// False as soon as one player unit is not alive.
	/// </summary>
	public static bool IsTeamAlive() {
		foreach(var i in IgUnit.units) {
			if(i == null) {
				continue;
			}
			if(!i.originalTeam.isPlayerTeam) {
				continue;
			}
			if(!i.alive) {
				return false;
			}
		}
		return true;
	}
	
	public static bool IsFullTeamAtWaypoint(IgWaypoint wp) {
		foreach(var i in IgUnit.units) {
			if(i == null) {
				continue;
			}
			if(!i.originalTeam.isPlayerTeam) {
				continue;
			}
			if(!i.alive) {
				return false;
			}
			if(!wp.CheckUnit(i)) {
				return false;
			}
		}
		return true;
	}

	// STATE
	protected IEnumerator AutoNextTurn() {
		waitingForTurnStartTeam = IgCombat.i.turnTeam;
		if(!waitingForTurnStart) {
			waitingForTurnStart = true;
			IgGame.instance.TurnStartEvent += OnWaitStartTurn;
		}
		IgGame.i.OnNextTurn();
		while(waitingForTurnStart) {
			yield return null;
		}
	}

	private void OnWaitStartTurn() {
		// A turn start for the same team is ignored.
		if(waitingForTurnStartTeam == IgCombat.i.turnTeam) {
			return;
		}
		waitingForTurnStart = false;
		IgGame.instance.TurnStartEvent -= OnWaitStartTurn;
	}
}
