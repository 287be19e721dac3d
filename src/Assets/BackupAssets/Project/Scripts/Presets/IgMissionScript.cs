/*
 * Base MonoBehaviour for mission scripts, split across several partial files. Fields marked
 * Serialize are stored in save games, and DoNotSerialize fields are rebuilt after load in
 * OnDeserializedImpl. Awake subscribes the script to game events and challenge callbacks, and
 * OnDestroy removes them. OnPause pushes the pause flag to every coroutine tracked for this
 * object. The file also holds spawn-placement helpers, spawn animations and a WaitForSeconds that
 * survives save and load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Serialization;
using UnityEngine;

[SaveGameCoroutineSerialize]
public abstract partial class IgMissionScript : MonoBehaviour {
	[Serializable, DoNotSerialize]
	public partial class SpawnPlace {
		public Transform point;
		public Transform cameraPoint;
		public IgDoor door;
		public IgSpawn[] spawns;
		/// <summary>
		/// Camera zoom used with this spawn place. It defaults to 0.5 when not set in the editor.
		/// </summary>
		public float zoom = 0.5f;
	}

	protected class PlayerDlgChar {
		public string id;
		public string name;
	}

	protected static readonly string roseDlg = "CHA_Scout_1";
	protected static readonly string sunnyDlg = "CHA_Machinegun_1";
	protected static readonly string bucketDlg = "CHA_Grenade_1";
	protected static readonly string cactusDlg = "CHA_Sniper_1";
	protected static readonly string teddyDlg = "CHA_Assault_1";
	protected static readonly string banditFatDlg = "ENM_BanditFat";
	protected static readonly string banditHoodDlg = "ENM_BanditHood";
	protected static readonly string radioDlg = "Radiocharacter";
	protected static readonly string loudhailerDlg = "Loudhailer";
	protected static readonly string desperadoDlg = "ENM_Desperado";
	protected static readonly string moroDlg = "ENM_Moro";

	/// <summary>
	/// Maps a player character's dialog id to its short display name. UnitDlgId and RandomPlayerDlg
	/// read it.
	/// </summary>
	protected static readonly PlayerDlgChar[] playerDlg = new PlayerDlgChar[] {
		new PlayerDlgChar { id = roseDlg, name = "Rose" },
		new PlayerDlgChar { id = sunnyDlg, name = "Sunny" },
		new PlayerDlgChar { id = bucketDlg, name = "Bucket" },
		new PlayerDlgChar { id = cactusDlg, name = "Cactus" },
		new PlayerDlgChar { id = teddyDlg, name = "Teddy" },
	};

	// STATE
	[DoNotSerialize]
	public bool pause { get; private set; }

	/// <summary>
	/// Result of the last StopCombat call. It is only meaningful after that coroutine has finished.
	/// </summary>
	[DoNotSerialize]
	protected bool successStopCombat { get; private set; }

	/// <summary>
	/// Starts true so that the first player turn in a skirmish restores the base task.
	/// ShowSkirmishRoundTask sets it again whenever a wave task replaces the base task.
	/// </summary>
	[Serialize]
	private bool needRestoreTask = true;
	[DoNotSerialize]
	protected bool skipAllDialogs;
	[DoNotSerialize]
	public bool skipTutorialMode { get; protected set; }

	/// <summary>
	/// Current task tag, reshown after a save game is loaded when it is not empty.
	/// </summary>
	[Serialize]
	private IgLocalizationTag currentTask;
	/// <summary>
	/// Name of the coroutine that TaskTapActionLauncher starts when the task is tapped.
	/// </summary>
	[Serialize]
	private string currentTaskTapAction;
	[Serialize]
	private bool enemyUnitTaskTapAction;

	/// <summary>
	/// Combat UI disabler state, captured in PrepareToSaveGame and restored after load.
	/// </summary>
	[Serialize]
	private int stateCombatUI;

	[Serialize]
	protected bool combatWasStarted;
	/// <summary>
	/// Prepared spawns that are pending and whose indications are shown. ClearSpawns sets it to
	/// null.
	/// </summary>
	[Serialize]
	protected IgAutoSpawn.PreparedSpawn[] psps;

	[DoNotSerialize]
	public IgCameraTask missionStartCameraTask;

	/// <summary>
	/// True while AutoNextTurn waits for another team's turn. OnDestroy uses it to remove the turn
	/// handler that is still attached.
	/// </summary>
	[Serialize]
	private bool waitingForTurnStart;
	[Serialize]
	private IgTeam waitingForTurnStartTeam;

	/// <summary>
	/// Separate key for lockSaveMission during LockSpawn, so it does not clash with locks keyed by
	/// this script.
	/// </summary>
	[DoNotSerialize]
	private object spawnLocker = new object();

	// CutScenes
	[DoNotSerialize]
	private RadicalRoutine runningCutScene;
	/// <summary>
	/// Cutscenes that arrive while another is running. PlayCutScene drains it in order.
	/// </summary>
	[DoNotSerialize]
	private readonly Queue<IEnumerator> cutScenesQueue = new Queue<IEnumerator>();
	public bool canPlayCutScenes {
		get {
			return IgGame.i.gameState == IgGameState.COMBAT;
		}
	}

	/// <summary>
	/// New routines from Exec and StartCutScene read pause, so routines started later pick up the
	/// same state.
	/// </summary>
	public virtual void OnPause(bool p) {
		pause = p;
		RadicalRoutineHelper.Current.PauseObjectCoroutines(this, pause);
	}
	#region Utility

	// Get all alive player units
	public IgUnit[] alivePlayerUnits {
		// Builds a new array on each access. Null units, dead units and units without an original
		// team are left out.
		get {
			if (IgUnit.units == null) {
				return new IgUnit[0];
			} else {
				return IgUnit.units
					.Where(x => x != null && x.alive && x.originalTeam != null && x.originalTeam.isPlayerTeam)
						.ToArray();
			}
		}
	}

	protected string UnitDlgId(IgUnit u)
	{
		// Returns the display name when statId matches a known player id, otherwise the statId
		// itself.
		var d = Array.Find(playerDlg, x => x.id == u.statId);
		return d == null ? u.statId : d.name;
	}

	protected PlayerDlgChar RandomPlayerDlg()
	{
		// Random.Range with int bounds excludes the maximum, so the index covers 0 to Length - 1.
		return playerDlg[UnityEngine.Random.Range(0, playerDlg.Length)];
	}

	/// <summary>
	/// Returns null when no player unit is alive.
	/// </summary>
	protected IgUnit RandomAlivePlayerUnit() {
		var units = alivePlayerUnits;
		if(units.Length == 0) {
			return null;
		}
		return units[UnityEngine.Random.Range(0, units.Length)];
	}

	private void Awake() {
		// OnDestroy removes handlers built from the same two methods, so the two lists must stay
		// in step.
		IgGameEventDispatcher.AddHandler(new Action<IgGameEventDispatcher.GameEvent>(DispatchGameEvent));
		IgGameEventDispatcher.AddHandler(new Action<IgGameEventDispatcher.GameEvent>(OnBlockSpawnCell));
		IgChallengesManager.i.onChallengeComplete += OnChallengeComplete;
		IgChallengesManager.i.onChallengeFailed += OnChallengeFailed;
	}

	//Game Events
	protected virtual void OnDestroy() {
		// The turn handler is removed only if AutoNextTurn is still waiting and IgGame still
		// exists during teardown.
		if(IgGame.isInstantiated && waitingForTurnStart) {
			IgGame.instance.TurnStartEvent -= OnWaitStartTurn;
		}
		IgGameEventDispatcher.RmHandler(new Action<IgGameEventDispatcher.GameEvent>(DispatchGameEvent));
		IgGameEventDispatcher.RmHandler(new Action<IgGameEventDispatcher.GameEvent>(OnBlockSpawnCell));
		IgChallengesManager.instance.onChallengeComplete -= OnChallengeComplete;
		IgChallengesManager.instance.onChallengeFailed -= OnChallengeFailed;
	}

	//Game Events
	private void DispatchGameEvent(IgGameEventDispatcher.GameEvent e) {
		// Unity's overloaded null check is true for a destroyed script, so events that arrive
		// after destruction are dropped.
		if(this != null) {
			IgGameEventDispatcher.Dispatch(this, e);
		}
	}

	#endregion
	#region SaveGame

	public virtual void PrepareToSaveGame() {
		stateCombatUI = IgCombatUI.instance.GetDisablerState(this);
	}

	protected virtual void OnDeserialized() {
		OnDeserializedImpl(true);
	}

	/// <summary>
	/// needShowTask is false for skirmish missions, because OnDeserializeSkirmish rebuilds the
	/// panel through ShowChallengesPanel. Pause is applied last so the restored coroutines match
	/// the stored flag.
	/// </summary>
	private void OnDeserializedImpl(bool needShowTask) {
		if(!currentTask.IsEmpty()) {
			if(needShowTask) {
				ShowTask(currentTask, currentTaskTapAction);
			}
		}
		IgCombatUI.instance.HideCounterPanel(this);
		IgCombatUI.i.SetDisablerState(stateCombatUI, this);
		IgSceneUI.i.UpdateMesh();
		OnPause(pause);
	}
	#endregion

	#region Spawn
	/// <summary>
	/// Parents the unit to the first child of the animation object so it follows the clip, and
	/// waits until the clip stops. It then detaches the unit, places it on the end cell again,
	/// buries any dead body there and destroys the animation object. The camera thread is started
	/// without waiting and is stopped at the end.
	/// </summary>
	public static IEnumerator DefaultSpawnAnimation1(GameObject prefabAnimation, IgUnit unit, IgCoord endPoind)
	{
		var pos = IgGame.instance.grid.CalcCellCenter(endPoind);
		IgCombatUI.instance.HideUnitStates(unit);
		unit.SetupPositionCoord(endPoind);
		unit.drawContour = false;
		unit.checkPositionChanged = false;
		// Both settings are applied again after the clip, because playing it may move the unit or
		// change them.
		CameraEx(
			new IgCameraLookAt(pos, 1) &
			new IgCameraZoom(0, 1f));
		var go = Util.InstantiateGameObject(prefabAnimation);
		go.transform.position = new Vector3(pos.x, 0, pos.z);
		unit.gameObject.transform.parent = go.transform.GetChild(0);
		go.animation.Play();
		while (go.animation.isPlaying) {
			yield return null;
		}
		unit.gameObject.transform.parent = null;
		unit.drawContour = false;
		unit.checkPositionChanged = false;
		unit.SetupPositionCoord(endPoind);
		IgGame.i.BuryDeadBodyInCell(endPoind);
		Util.DestroyImmediateSafe(go);
		IgCombatUI.instance.ShowUnitStates(unit);
		IgCamera.instance.StopThreads();
	}

	/// <summary>
	/// Walks the unit to the end cell with a detour tolerance of 9 steps and waits until it is no
	/// longer busy. The camera move is awaited only when withCamera is true.
	/// </summary>
	public static IEnumerator DefaultSpawnAnimation2(IgUnit unit, IgCoord endPoind, bool withCamera = true) {
		IgCombatUI.instance.HideUnitStates(unit);
		unit.drawContour = false;
		if(withCamera) {
			var pos = IgGame.instance.grid.CalcCellCenter(endPoind);
			yield return CameraEx(
				new IgCameraLookAt(pos, 1) &
				new IgCameraZoom(0, 1f));
		} else {
			yield return null;
		}
		UnitWalkSeriously(unit, endPoind, 9);
		yield return WaitUnitBusy(unit);
		IgGame.i.BuryDeadBodyInCell(endPoind);
		IgCombatUI.instance.ShowUnitStates(unit);
		unit.drawContour = true;
		if(withCamera) {
			IgCamera.instance.StopThreads();
		}
	}
	/// <summary>
	/// Places the unit at once without animation and clears any dead body from the cell.
	/// </summary>
	public static IEnumerator DefaultSpawnAnimation(IgUnit unit, IgCoord endPoind) {
		unit.SetupPositionCoord(endPoind);
		IgGame.i.BuryDeadBodyInCell(endPoind);
		yield return null;
	}

	/// <summary>
	/// The mission difficulty picks the entry, so with three entries difficulty index 1 applies the
	/// second skill. When the difficulty is past the array end, or the entry is null or empty, the
	/// unit is not upgraded.
	/// </summary>
	public static void UpgradeBoss(IgUnit unit, params string[] difficultySkills) {
		if(difficultySkills == null) {
			return;
		}
		if((IgMissionDifficultyIndex)IgGame.i.missionParams.difficulty >= difficultySkills.Length) {
			return;
		}
		var skillId = difficultySkills[(IgMissionDifficultyIndex)IgGame.i.missionParams.difficulty];
		if(string.IsNullOrEmpty(skillId)) {
			return;
		}
		var skill = IgSkill.CreateSkill(IgDatabase.i.FindSkill(skillId), IgSkill.Type.Other, null, unit, false);
		if(skill != null) {
			IgUnitParams.UpdateSkill(skill);
			IgCombat.i.UseSkill(skill, unit, false);
		}
	}

	/// <summary>
	/// A cell counts as blocked when any unit stands in it. Relocation is allowed.
	/// </summary>
	public static IgCoord FindSpawnPoint(IgCoord best) {
		return FindSpawnPoint(best, (c) => IgGame.i.FindUnitInCell(c) != null, false);
	}

	/// <summary>
	/// Returns best when it is free and its node is unlocked, and returns invalid when relocation
	/// is blocked. Otherwise it searches rings outward. The first ring is every reachable node
	/// missing a neighbour on at least one side. Each following ring is the unhandled nodes next to
	/// handled ones. Within a ring, the free node with the smallest Manhattan distance to best
	/// wins. Because ties do not skip, the later of two equal candidates is kept. If every ring is
	/// exhausted the result is invalid.
	/// </summary>
	public static IgCoord FindSpawnPoint(IgCoord best, Func<IgCoord, bool> isBlocked, bool blockRelocate) {
		IgGraph graph = IgGame.i.graph;
		if(!isBlocked(best) && !graph.IsNodeLocked(IgGame.i.graph.FindNodeIndexAt(best))) {
			return best;
		}
		if(blockRelocate) {
			return IgCoord.invalid;
		}
		var indicies = graph.FindReachableNodes(best, int.MaxValue, x => false);
		var s = new List<int>();
		foreach(var i in indicies) {
			var x = graph[i];
			if(x.north == -1 || x.south == -1 || x.west == -1 || x.east == -1) {
				s.Add(i);
			}
		}
		var handled = new HashSet<int>();
		var doorsWithPlace = 0;
		for(;;) {
			IgCoord result = IgCoord.invalid;
			var resultMin = int.MaxValue;
			foreach(var i in s) {
				handled.Add(i);
				var place = graph[i].coord;
				if(graph.IsNodeLocked(i) || isBlocked(place)) {
					continue;
				}
				var dist = best.ManhattanDistance(place);
				if(dist > resultMin) {
					continue;
				}
				resultMin = dist;
				result = place;
			}
			if(result.isValid) {
				return result;
			}
			s.Clear();
			foreach(var i in indicies) {
				if(handled.Contains(i)) {
					continue;
				}
				var node = graph[i];
				if((node.north != -1 && handled.Contains(node.north)) ||
					(node.south != -1 && handled.Contains(node.south)) ||
					(node.west != -1 && handled.Contains(node.west)) ||
					(node.east != -1 && handled.Contains(node.east))) {
					s.Add(i);
				}
			}
			if(s.Count == 0) {
				break;
			}
			doorsWithPlace++;
		}
		return IgCoord.invalid;
	}

	/// <summary>
	/// Returns null when no unit was spawned, because the array is only created by the first
	/// append. Null spawns, spawns that fail CheckSpawnUnit and spawns with no free cell nearby are
	/// skipped.
	/// </summary>
	protected static IgUnit[] SpawnEnemiesGroup(IgSpawn[] spawnEnemies, bool noAP) {
		IgUnit[] enemies = null;
		for(int i = 0; i < spawnEnemies.Length; i++) {
			IgSpawn spawn = spawnEnemies[i];
			if(spawn == null) continue;
			
			if(!IgCombat.CheckSpawnUnit(spawn)) continue;
			
			IgCoord relocatedCoord = IgMissionScript.FindSpawnPoint(new IgCoord(IgGrid.i.RemapToCellId(spawn.position)));
			if(!relocatedCoord.isValid) continue;
			
			// The spawn object is moved onto the chosen cell before SpawnUnit reads its position.
			spawn.transform.position = IgGrid.i.CalcCellCenterWithHeight(relocatedCoord);
			IgUnit enemy = IgCombat.i.SpawnUnit(spawn);
			if(enemy != null) {
				if(noAP) {
					enemy.SetupActionPoints(0);
				}
				IgUtils.ArrayAppend(ref enemies, enemy);
			}
		}
		return enemies;
	}

	#endregion
	#region Coroutines

	/// <summary>
	/// Measures game time with Time.time. For example, a wait of 3 seconds created at time 10
	/// reports 1.5 remaining at time 11.5 and is finished from time 13.
	/// </summary>
	[SaveGameSerialize]
	public class WaitForSeconds : CoroutineReturn {
		float _time, _seconds;

		public WaitForSeconds(float seconds) { _time = Time.time; _seconds = seconds; }
		public override bool finished { get { return Time.time >= _time + _seconds; } }

		public float remaining {
			// The value is clamped at 0, so a finished wait reports zero rather than a negative
			// number.
			get { return Mathf.Clamp(_time + _seconds - Time.time, 0, 10000000f); }
			// Setting a value restarts the wait from the current time.
			set { _time = Time.time; _seconds = value; }
		}
	}

	[Serializer(typeof(WaitForSeconds))]
	protected class SerializeWaitForSeconds : SerializerExtensionBase<WaitForSeconds> {
		/// <summary>
		/// Only the remaining time is saved. Load creates a fresh wait of that length, so 1.5
		/// seconds left at save time means 1.5 seconds from the moment of load.
		/// </summary>
		public override IEnumerable<object> Save(WaitForSeconds target) {
			return new object[] { target.remaining };
		}
		public override object Load(object[] data, object instance) {
			return new WaitForSeconds((float)data[0]);
		}
	}
	#endregion
}
