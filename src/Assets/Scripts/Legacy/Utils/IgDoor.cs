/*
 * Runs a door as a three-state machine (CLOSED, OPENS, OPEN), plays the matching open or close
 * clip, switches the grid fences that touch its zone, and fires a Door event when the state
 * settles. Start caches fence indices and registers for game events. Unit-in-cell events open an
 * unlocked closed door when a unit stands in the zone, and close an autoClose door once no unit is
 * in any zone cell. A non-immediate open only reaches OPEN in Update, after the open clip stops.
 * After a load, OnDeserialized rebuilds the fence cache and replays the saved pose. The geometry
 * helpers work out the door's axis and the trigger's side before door fences are registered in the
 * grid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When saving and loading game
/// - Save closed state as initial state
/// - If have been null anim object then search it
/// - Need to recache fence and they state
/// - Need to replay animation
/// </summary>
[SaveGameSerialize]
[AddComponentMenu("IG/Door")]
public class IgDoor : MonoBehaviour {
	[DoNotSerialize]
	[HideInInspector]
	public string openAnimation;
	[HideInInspector]
	[DoNotSerialize]
	public string closeAnimation;
	[Serialize]
	[SerializeField]
	private bool locked;
	[DoNotSerialize]
	[SerializeField]
	private bool openOnStart;
	[DoNotSerialize]
	[SerializeField]
	private bool notAutoUpdateFences;
	[DoNotSerialize]
	[SerializeField]
	private bool autoClose;
	[DoNotSerialize]
	[SerializeField]
	private bool addWaiting;
	[DoNotSerialize]
	[SerializeField]
	private bool gamePause;
	[DoNotSerialize]
	[SerializeField]
	private bool fencesBySurface;
	[Serialize]
	private State state = State.CLOSED;
	[DoNotSerialize]
	public IgZone zone;
	[DoNotSerialize]
	private Animation anim;

	[HideInInspector]
	[DoNotSerialize]
	private int[] fenceIndices;

	private enum State {
		CLOSED,
		OPENS,
		OPEN
	}

	public bool isOpenAtStart {
		get {
			return openOnStart;
		}
	}

	public bool isOpen {
		get {
			return state == State.OPEN;
		}
	}

	public bool isClosed {
		get {
			return state == State.CLOSED;
		}
	}

	public bool isLocked {
		get {
			return locked;
		}
	}

	/// <summary>
	/// True while any clip on the found Animation is playing, not only the open or close clip.
	/// </summary>
	public bool IsAnimationing {
		get {
			return anim != null && anim.isPlaying;
		}
	}

	/// <summary>
	/// Prefers an Animation on this object and falls back to one in the children. anim can still
	/// end up null, so every user checks it.
	/// </summary>
	public void InitAnimation() {
		anim = this.animation;
		if (anim == null) {
			anim = this.GetComponentInChildren<Animation>();
		}
	}

	private void Awake() {
		this.SinglePerObject();

		InitAnimation();
		FindAnimations();

		if (zone == null) {
			zone = this.GetComponentInChildren<IgZone>();
		}
	}

	/// <summary>
	/// Fills only the clip names left empty, taking the first result of the name search. That
	/// search puts an exact "open" or "close" match first.
	/// </summary>
	private void FindAnimations() {
		if (string.IsNullOrEmpty(openAnimation) && anim) {
			string[] open = OpenAnimations();
			if (open.Length > 0) {
				openAnimation = open[0];
			}
		}

		if (string.IsNullOrEmpty(closeAnimation) && anim) {
			string[] close = CloseAnimations();
			if (close.Length > 0) {
				closeAnimation = close[0];
			}
		}
	}

	private void Start() {
		FindFences();
		IgGameEventDispatcher.AddHandler(OnDispatchGameEvent);

		// A door that starts open jumps straight to its end pose and sets fences directly. No Door
		// event is fired here.
		if (openOnStart) {
			state = State.OPEN;
			PlayAnimation(true);
			UpdateFences();
		}		
	}

	/// <summary>
	/// Acts only when no Animation was found earlier. It retries the lookup, then snaps the pose
	/// again if the door started open and is still open.
	/// </summary>
	private void OnGameObjectConnect() {
		// Если анимация назначена, то выходим
		if (this.anim != null) {
			return;
		}
		
		InitAnimation();
		FindAnimations();

		if (openOnStart && state == State.OPEN) {
			PlayAnimation(true);
		}
	}

	private void OnDestroy() {
		IgGameEventDispatcher.RmHandler(OnDispatchGameEvent);
	}

	private void OnDispatchGameEvent(IgGameEventDispatcher.GameEvent e) {
		IgGameEventDispatcher.Dispatch(this, e);
	}

	/// <summary>
	/// Both checks run on the same event. Auto-close scans every zone cell through
	/// IgGame.FindUnitInCell and closes only if all cells are empty. needStop makes the close clip
	/// wait for a running open clip.
	/// </summary>
	public void OnGameEvent(IgGameEvent.UnitInCell ev) {
		// Make open
		if (!locked && isClosed && zone != null && zone.Check(ev.unit.coord)) {
			Open();
		}
		// Make close
		if (autoClose && !isClosed && zone != null) {
			IgCoord[] cells = zone.cells;
			bool inCell = false;

			foreach (IgCoord cell in cells) {
				if (IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell(cell) != null) {
					inCell = true;
					break;
				}
			}

			if (!inCell) {
				Close(false, true);
			}
		}
	}

	/// <summary>
	/// Resets to an empty array first, so a door with no zone controls no fences. ArrayAppendUnique
	/// keeps each index at most once.
	/// </summary>
	private void FindFences() {
		fenceIndices = new int[0];

		if (zone == null) {
			return;
		}

		var grid = IgSingletonMonoBehaviour<IgGrid>.instance;
		for (var i = 0; i < grid.fenceCount; i++) {
			if (CheckFence(grid.GetFence(i))) {
				IgUtils.ArrayAppendUnique(ref fenceIndices, i);
			}
		}
	}

	/// <summary>
	/// A fence belongs to the door if either of its two cells is in the zone. With fencesBySurface
	/// set, only fences whose surface is Door count.
	/// </summary>
	private bool CheckFence(IgGrid.Fence fence) {
		if (fencesBySurface && fence.surface != IgGrid.Fence.Surface.Door) {
			return false;
		}

		return zone.Check(new IgCoord(fence.cellCoord1)) || zone.Check(new IgCoord(fence.cellCoord2));
	}

	public void Lock() {
		locked = true;
	}

	public void Unlock() {
		locked = false;
	}

	public void Open() {
		Open(false);
	}

	/// <summary>
	/// Calls are ignored while locked, OPENS or OPEN. An immediate open settles now, with fences
	/// and event. Otherwise the state becomes OPENS and Update finishes the job.
	/// </summary>
	public void Open(bool immediately) {
		if (locked || state != State.CLOSED) {
			return;
		}

		if (immediately) {
			state = State.OPEN;
			UpdateFences();
			IgGameEvent.Door e = new IgGameEvent.Door();
			e.door = this;
			IgGameEventDispatcher.Fire(e);
		} else {
			state = State.OPENS;
		}
		PlayAnimation(immediately);
	}

	public void Close() {
		Close(false, false);
	}

	public void Close(bool immediately) {
		Close(immediately, false);
	}

	/// <summary>
	/// The state becomes CLOSED at once, and fences and the event follow immediately, even while a
	/// clip still plays. A locked door is never closed, so callers must Close before Lock.
	/// </summary>
	public void Close(bool immediately, bool needStop) {
		if (locked || state == State.CLOSED) {
			return;
		}
		state = State.CLOSED;

		// The state is already CLOSED here. CloseWait only delays the close clip until the open
		// clip has stopped.
		if (needStop && !immediately) {
			var rr = RadicalRoutine.Create(CloseWait());
			rr.Run();
		} else {
			PlayAnimation(immediately);
		}

		UpdateFences();
		
		IgGameEvent.Door e = new IgGameEvent.Door();
		e.door = this;
		IgGameEventDispatcher.Fire(e);
	}

	IEnumerator CloseWait() {
		if (anim != null && anim[openAnimation] != null) {
			while (anim.IsPlaying(openAnimation)) {
				yield return null;
			}
		}

		PlayAnimation(false);
 	}

	/// <summary>
	/// With notAutoUpdateFences set, fences change only through explicit SetFencesState calls.
	/// </summary>
	private void UpdateFences() {
		if (notAutoUpdateFences) {
			return;
		}
		SetFencesState(state != State.OPEN);
	}

	/// <summary>
	/// true enables, that is closes, every cached fence. IgGame is then notified once for the whole
	/// batch.
	/// </summary>
	public void SetFencesState(bool closeFence) {
		var grid = IgSingletonMonoBehaviour<IgGrid>.instance;
		foreach (var i in fenceIndices) {
			grid.EnableFence(i, closeFence);
		}
		IgSingletonMonoBehaviour<IgGame>.i.OnUpdateFences();
	}

	/// <summary>
	/// The clip is picked from the state: the close clip for CLOSED, the open clip for OPENS and
	/// OPEN. A missing clip makes this a silent no-op. Immediate play jumps to the last frame; a
	/// normal play may hold game waiting or pause for the clip's length.
	/// </summary>
	private void PlayAnimation(bool immediately) {
		var clipName = state == State.CLOSED ? closeAnimation : openAnimation;

		if (String.IsNullOrEmpty(clipName) || anim == null || anim[clipName] == null) {
			return;
		}

		anim.Play(clipName);
		if (immediately) {
			anim.SetEndOfAnimation(clipName);
		} else {
			if (addWaiting) {
				IgSingletonMonoBehaviour<IgGame>.instance.StartWaitingCoroutine(anim[clipName].length);
			}
			if (gamePause) {
				RadicalRoutine.Create(GamePause(anim[clipName].length)).Run();
			}
		}
	}

	/// <summary>
	/// Registers the door in each blocking set for t seconds, then removes it from the same sets.
	/// </summary>
	IEnumerator GamePause(float t) {
		IgSingletonMonoBehaviour<IgGame>.i.pauseByMission += this;
		IgSingletonMonoBehaviour<IgInput>.instance.Disable(this);
		IgSwitch.disableSwitches += this;
		IgSingletonMonoBehaviour<IgCombat>.instance.disableTurboMode += this;
		IgSingletonMonoBehaviour<IgGame>.i.lockSaveMission += this;
		yield return new WaitForSeconds(t);
		IgSingletonMonoBehaviour<IgGame>.i.pauseByMission -= this;
		IgSingletonMonoBehaviour<IgInput>.instance.Enable(this);
		IgSwitch.disableSwitches -= this;
		IgSingletonMonoBehaviour<IgCombat>.instance.disableTurboMode -= this;
		IgSingletonMonoBehaviour<IgGame>.i.lockSaveMission -= this;
	}

	/// <summary>
	/// The save holds only locked and state. Fences are rebuilt first. The pose and fences are
	/// replayed only when the loaded open/closed state differs from openOnStart, and a saved OPENS
	/// becomes OPEN.
	/// </summary>
	private void OnDeserialized() {
		FindFences();

		bool deserializedOpenState = state != State.CLOSED;
		if (openOnStart != deserializedOpenState) {
			state = deserializedOpenState ? State.OPEN : State.CLOSED;
			PlayAnimation(true);
			UpdateFences();
		}
	}

	public string[] OpenAnimations() {
		return FindAnimations("open");
	}

	public string[] CloseAnimations() {
		return FindAnimations("close");
	}

	/// <summary>
	/// Collects clip names that contain ids, ignoring case, and trims the array to the count found.
	/// An exact match is swapped to index 0. For clips "Door_Open" and "open" with ids "open", the
	/// collected [Door_Open, open] becomes [open, Door_Open].
	/// </summary>
	string[] FindAnimations(string ids) {
		if (anim != null) {
			var names = new string[anim.GetClipCount()];
			var index = 0;
			foreach (AnimationState state in anim) {
				if (state.name.IndexOf(ids, StringComparison.InvariantCultureIgnoreCase) != -1) {
					names[index++] = state.name;
				}
			}
			Array.Resize(ref names, index);
			for (index = 0; index < names.Length; index++) {
				if (ids.Equals(names[index], StringComparison.InvariantCultureIgnoreCase)) {
					IgUtils.Swap(ref names[0], ref names[index]);
					break;
				}
			}

			return names;
		}

		return new string[0];
	}

	/// <summary>
	/// Lets callers run the OPENS-to-OPEN check without waiting for the next frame.
	/// </summary>
	public void UpdateNow() {
		Update();
	}

	/// <summary>
	/// This is where every non-immediate open completes. It also completes at once when there is no
	/// Animation.
	/// </summary>
	void Update() {
		if (state == State.OPENS) {
			if (anim == null || !anim.IsPlaying(openAnimation)) {
				state = State.OPEN;
				UpdateFences();

				IgGameEvent.Door e = new IgGameEvent.Door();
				e.door = this;
				IgGameEventDispatcher.Fire(e);
			}
		}
	}

	// Получить определение стороны, с которой охранник может прийти к двери
	public bool GetOppositeDoorSide(IgCoord coord, out IgSide side) {
		side = IgSide.East;
		if (fenceIndices == null) {
			return false;
		}
		var grid = IgSingletonMonoBehaviour<IgGrid>.instance;

		// Int32.MaxValue marks that no fence has been accepted yet.
		var d = Int32.MaxValue;
		foreach (var i in fenceIndices) {
			var fence = grid.GetFence(i);
			var oppositeCell = new IgCoord(fence.cellCoord1);
			var doorCell = new IgCoord(fence.cellCoord2);
			var dist1 = oppositeCell.ManhattanDistance(coord);
			var dist2 = doorCell.ManhattanDistance(coord);
			if (dist1 < dist2) {
				oppositeCell = new IgCoord(fence.cellCoord2);
				doorCell = new IgCoord(fence.cellCoord1);
			}
			var dir = oppositeCell - doorCell;
			if (!IgSideDesc.IsSideDirection(dir)) {
				continue;
			}
			var dist = Mathf.Min(dist1, dist2);
			if (dist < d) {
				d = dist;
				side = IgSideDesc.GetSideDirection(dir);
			}
		}
		return d < Int32.MaxValue;
	}

	// -1 - не удалось определить направление двери
	private int FindDoorDirection() {
		if (fenceIndices == null) {
			return -1;
		}

		var grid = IgSingletonMonoBehaviour<IgGrid>.instance;
		var vert = false;
		var hor = false;
		foreach (var i in fenceIndices) {
			var fence = grid.GetFence(i);
			var c1 = new IgCoord(fence.cellCoord1);
			var c2 = new IgCoord(fence.cellCoord2);
			var dir = c1 - c2;

			if (dir.col == 0) {
				vert = true;
			} else
			if (dir.row == 0) {
				hor = true;
			} else {
				return -1;
			}
		}

		if (vert == hor) {
			return -1;
		}

		return vert ? 0 : 3;
	}

	// -1 - не удалось определить направление триггера
	private int GetTriggerDirection(IgCoord[] triggerCells, IgSide doorDirection) {
		if (fenceIndices == null) {
			return -1;
		}

		var grid = IgSingletonMonoBehaviour<IgGrid>.instance;
		var min = Int32.MaxValue;
		var max = Int32.MinValue;

		foreach (var i in fenceIndices) {
			var fence = grid.GetFence(i);
			var c1 = new IgCoord(fence.cellCoord1);
			var c2 = new IgCoord(fence.cellCoord2);

			int begin, end;
			if (doorDirection == IgSide.East) {
				begin = c1.row;
				end = c2.row;
			} else {
				begin = c1.col;
				end = c2.col;
			}

			if (begin > end) {
				IgUtils.Swap(ref begin, ref end);
			}

			// Each fence must join two cells that differ along the measured axis.
			IgUtils.Assert(begin != end);

			IgMath.UpdateMin(ref min, begin);
			IgMath.UpdateMax(ref max, end);
		}

		var fHor = false;
		var fVer = false;
		foreach (var c in triggerCells) {
			int coord;
			if (doorDirection == IgSide.East) {
				coord = c.row;
			} else {
				coord = c.col;
			}

			if (coord <= min) {
				fHor = true;
			} else
			if (coord >= max) {
				fVer = true;
			} else {
				return -1;
			}
		}

		if (fVer == fHor) {
			return -1;
		}

		if (doorDirection == IgSide.East) {
			return fHor ? 2 : 0;
		}
		return fHor ? 3 : 1;
	}

	// Требуется вызывать до IgSingletonMonoBehaviour<IgGrid>.instance.Magnetize()
	public void AddFencesToGrid(IgCoord[] triggerCells) {
		if (triggerCells == null || triggerCells.Length == 0) {
			return;
		}

		if (fenceIndices == null) {
			return;
		}

		var doorDirection = FindDoorDirection();
		if (doorDirection < 0) {
			return;
		}

		var t = GetTriggerDirection(triggerCells, (IgSide)doorDirection);

		AddFencesToGrid(triggerCells, t);
	}

	/// <summary>
	/// Each fence is registered as a door fence with the trigger cells. When the door cell's side
	/// matches triggerSide, the cells are swapped so the fence is added in one direction only. A
	/// negative triggerSide adds both orderings.
	/// </summary>
	public void AddFencesToGrid(IgCoord[] triggerCells, int triggerSide) {
		if (fenceIndices == null) {
			return;
		}

		var grid = IgSingletonMonoBehaviour<IgGrid>.instance;
		foreach (var i in fenceIndices) {
			var fence = grid.GetFence(i);
			var oppositeCell = new IgCoord(fence.cellCoord1);
			var doorCell = new IgCoord(fence.cellCoord2);
			var d = doorCell - oppositeCell;
			var doorDirSide = IgSideDesc.GetSideDirection(d);

			// При неудачном определении направления двери triggerDirection может быть < 0, и тогда
			// добавляем забор без сканирования включения триггера при возникновении столкновения
			if (triggerSide < 0) {
				grid.AddDoorFence(oppositeCell, doorCell, triggerCells);
				grid.AddDoorFence(doorCell, oppositeCell, triggerCells);
			} else {
				if (doorDirSide == (IgSide)triggerSide) {
					IgUtils.Swap(ref oppositeCell, ref doorCell);
				}
				grid.AddDoorFence(oppositeCell, doorCell, triggerCells);
			}
		}
	}
}
