/*
 * Schedules and places enemy spawns from sets of marker points. Each enabled automatic spawner
 * registers in a static set and holds spawn entries that become due once the turn reaches their
 * delay; each entry also counts the enemies it still has to spawn. PrepareSpawnParameters copies
 * the due entries, filters them through the enemy class limits and gives each one a target grid
 * cell from its spawner's points. UpdateSpawnParameters then moves targets that are excluded or
 * occupied. SpawnCoroutine consumes the resulting array, creating units, lowering counts and
 * limits and nulling each slot it handles; StopSpawnCoroutine nulls slots the same way to cancel
 * one spawner's remaining entries.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(StoreInformation))]
[ExecuteInEditMode]
[SaveGameSerialize]
public class IgAutoSpawn : MonoBehaviour
{
	/*Serialized*/   [Serialize] private int _turn = -1;
	/*Serialized*/   [Serialize] [SerializeField] private Vector3[] _points = new Vector3[0];
	/*Serialized*/   [Serialize] public AutoSpawnParameters[] spawns;
	/*Serialized*/   [Serialize] public IgDoor spawnDoorReference;
	/*Serialized*/   [Serialize] [DoNotSerialize] public Color dcolor = new Color32(255, 0, 255, 255);
	/*Serialized*/   [Serialize] public bool automatic = true;
	[DoNotSerialize] [HideInInspector] public bool blockMovingPoints = false;

	public delegate bool CheckSpawnPosition(IgCoord c);

	/// <summary>
	/// Enabled spawners with automatic set; the static queries and the parameterless preparation
	/// overloads act only on these.
	/// </summary>
	[DoNotSerialize] static readonly HashSet<IgAutoSpawn> instances = new HashSet<IgAutoSpawn>();

	[System.Serializable]
	[SaveGameSerialize]
	public class AutoSpawnParameters
	{
		/*Serialized*/   [Serialize] public IgSpawn.SpawnParameters spawnParameters;
		/*Serialized*/   [Serialize] public bool spentAllAP;
		/*Serialized*/   [Serialize] public bool exclusiveDifficulty;
		/*Serialized*/   [Serialize] public int spawnDelay = 1;
		/*Serialized*/   [Serialize] private int spawnDelayBase = 1;
		/*Serialized*/   [Serialize] public int spawnCount = 1;
		/*Serialized*/   [Serialize] private int spawnCountBase = 1;

		public AutoSpawnParameters()
		{
			this.spawnParameters = new IgSpawn.SpawnParameters();
		}

		public void SetBase()
		{
			// Restores the values recorded by SaveBase, undoing decrements made while spawning.
			this.spawnDelay = this.spawnDelayBase;
			this.spawnCount = this.spawnCountBase;
		}

		public void SaveBase()
		{
			// Records the current delay and count as the values SetBase restores later.
			this.spawnDelayBase = this.spawnDelay;
			this.spawnCountBase = this.spawnCount;
		}
		
	}

	[SaveGameSerialize]
	public class PreparedSpawn
	{
		/*Serialized*/   [Serialize] public IgSpawn.SpawnParameters spars;
		/*Serialized*/   [Serialize] public IgCoord endPoint;
		/// <summary>
		/// Position after the grouping step, used by Sort as a tie-break so that equal entries keep
		/// their preparation order.
		/// </summary>
		[DoNotSerialize] public int sortIndex;
	}

	public int enemySpawnCountSum
	{
		get
		{
			// Counts every entry, including entries restricted to another difficulty.
			int res = 0;
			foreach (var sp in spawns)
				res += sp.spawnCount;
			return res;
		}
	}

	static IgMissionDifficulty currentExclusiveDifficulty
	{
		get
		{
			IgMissionDifficulty missionDifficulty = IgSingletonMonoBehaviour<IgGame>.instance.missionParams.difficulty;
			// The lowest difficulty limit is treated as EASY when matching entries marked
			// exclusiveDifficulty.
			if (missionDifficulty == IgMissionDifficultyLim.min)
				missionDifficulty = IgMissionDifficulty.EASY;
			return missionDifficulty;
		}
	}

	public static bool isFinishedSpawnAll
	{
		get
		{
			// True when no spawner is registered, since All over an empty set is true.
			return instances.All(x => x.isFinishedSpawn);
		}
	}

	public bool isFinishedSpawn
	{
		get
		{
			IgMissionDifficulty missionDifficulty = currentExclusiveDifficulty;
			
			// Expands each entry into one copy per remaining count, leaving out entries restricted
			// to a different difficulty.
			List<IgSpawn.SpawnParameters> lsp = new List<IgSpawn.SpawnParameters>();
			foreach (var asp in this.spawns)
			{
				for (int i = 0; i < asp.spawnCount; ++i)
				{
					if (asp.exclusiveDifficulty && asp.spawnParameters._difficulty != missionDifficulty)
						continue;
					IgSpawn.SpawnParameters spawn = new IgSpawn.SpawnParameters(asp.spawnParameters);
					lsp.Add(spawn);
				}
			}
			
			if (lsp.Count == 0)
				return true;

			// Selection runs on a copy of enemyLimits, so this check never consumes the real
			// limits.
			int[] summaryLimits = IgSingletonMonoBehaviour<IgGame>.instance.enemyLimits.Clone() as int[];
			
			List<IgSpawn.SpawnParameters> ie = IgCombat.SelectSpawnEnemies(
				lsp,
				(IgMissionDifficultyIndex)IgMissionDifficultyLim.max,
				summaryLimits,
				false);
			
			// Finished when the class limits leave nothing to select, even if counts remain.
			return ie.Count == 0;
		}
	}

	public int nextSpawnTime
	{
		get
		{
			// Stays -1 when no entry has a delay later than _turn.
			int res = -1;

			IgMissionDifficulty missionDifficulty = currentExclusiveDifficulty;

			foreach (var asp in this.spawns)
			{
				if (asp.spawnCount == 0)
					continue;
				
				List<IgSpawn.SpawnParameters> lsp = new List<IgSpawn.SpawnParameters>();
				for (int i = 0; i < asp.spawnCount; ++i)
				{
					if (asp.exclusiveDifficulty && asp.spawnParameters._difficulty != missionDifficulty)
						continue;
					IgSpawn.SpawnParameters spawn = new IgSpawn.SpawnParameters(asp.spawnParameters);
					lsp.Add(spawn);
				}

				// Each entry is checked against a fresh copy of the limits, so entries do not
				// compete for the same limit here.
				int[] summaryLimits = IgSingletonMonoBehaviour<IgGame>.instance.enemyLimits.Clone() as int[];
				
				List<IgSpawn.SpawnParameters> ie = IgCombat.SelectSpawnEnemies(
					lsp,
					(IgMissionDifficultyIndex)IgMissionDifficulty.HARD,
					summaryLimits,
					false);

				if (ie.Count == 0)
				{
					// Side effect: an entry that no longer yields any enemy is zeroed, so later
					// getters and preparation skip it.
					asp.spawnCount = 0;
					continue;
				}
				
				// Keeps the smallest delay greater than _turn; for example, with delays 2, 5 and 3
				// and _turn 2, the result is 3.
				int spt = asp.spawnDelay;
				if (spt > this._turn)
					if (res == -1 || spt < res)
						res = spt;
			}
			
			return res;
		}
	}

	private void OnEnable()
	{
		if (automatic)
			instances.Add(this);
	}
	
	private void OnDisable()
	{
		if (automatic)
			instances.Remove(this);
	}

	public static IgAutoSpawn[] GetAllInstances()
	{
		return instances.ToArray();
	}

	public Vector3[] Points
	{
		get
		{
			return _points;
		}
	}

	void Start()
	{
		// Orders the points before SaveBase so that placement starts from the configured order.
		SortOrShuffle();

		if (spawns != null && spawns.Length > 0)
			for (int i = 0; i < spawns.Length; ++i)
				spawns[i].SaveBase();
	}

	public void SetBase()
	{
		if (spawns == null || spawns.Length == 0)
			return;

		// Points are reordered again on every reset, so a RANDOM spawner gets a new shuffle each
		// time.
		SortOrShuffle();

		for (int i = 0; i < spawns.Length; ++i)
			spawns[i].SetBase();
	}

	public static void SetBaseParameters()
	{
		if (instances == null || instances.Count == 0)
			return;

		foreach (var asp in instances)
		{
			asp.SetBase();
		}
	}

	public static void Shuffle()
	{
		foreach (var asp in instances)
		{
			// Shuffles the points of each registered spawner regardless of its sort mode.
			asp._points.ArrayShuffle();
		}
	}

	public enum SortParameters
	{
		RANDOM = 0,
		NEARTOFAR = 1,
		FARTONEAR = 2
	}

	public static IgAutoSpawn.PreparedSpawn[] PrepareSpawnParameters(int turn)
	{
		return PrepareSpawnParameters(turn, null);
	}

	public static IgAutoSpawn.PreparedSpawn[] PrepareSpawnParameters(int turn, IgCoord[] excludes)
	{
		return PrepareSpawnParameters(turn, excludes, instances);
	}

	public static IgAutoSpawn.PreparedSpawn[] PrepareSpawnParameters(int turn, IgCoord[] excludes, IEnumerable<IgAutoSpawn> autospawns)
	{
		// Returns null when the game, its grid or the combat singleton is not available yet.
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated ||
		    IgSingletonMonoBehaviour<IgGame>.instance.grid == null)
			return null;
		if (!IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
			return null;
		
		IgMissionDifficulty missionDifficulty = currentExclusiveDifficulty;
		
		// Copies are linked back to their spawner and entry; SpawnCoroutine later decrements
		// spawnCount through that link.
		List<IgSpawn.SpawnParameters> ret = new List<IgSpawn.SpawnParameters>();
		foreach (var asp in autospawns)
		{
			if (asp == null || !asp.gameObject.IsActiveSafe())
				continue;
			
			Vector3[] points = asp.Points;
			if (points == null || points.Length == 0)
				continue;

			foreach (var spawn in asp.spawns)
			{
				if (spawn.spawnDelay > turn)
					continue;

				for (int i = 0; i < spawn.spawnCount; ++i)
				{
					if (spawn.exclusiveDifficulty && spawn.spawnParameters._difficulty != missionDifficulty)
						continue;
					
					IgSpawn.SpawnParameters sp = new IgSpawn.SpawnParameters(spawn.spawnParameters);
					sp.parentAutoSpawn = asp;
					sp.parentAutoSpawnParameters = spawn;
					sp._player = false;
					sp._name = asp.gameObject.name;
					sp._angle = asp.gameObject.transform.eulerAngles.y;
					ret.Add(sp);
				}
			}
		}
		
		if (ret == null || ret.Count == 0)
			return null;

		// Selection uses a copy of the limits; the real limits drop only when SpentEnemyCount runs
		// for a unit that was actually created.
		int[] summaryLimits = IgSingletonMonoBehaviour<IgGame>.instance.enemyLimits.Clone() as int[];
		
		List<IgSpawn.SpawnParameters> ie = IgCombat.SelectSpawnEnemies(
			ret,
			(IgMissionDifficultyIndex)IgMissionDifficultyLim.max,
			summaryLimits,
			false);

		if (ie == null || ret.Count == 0)
			return null;

		IgAutoSpawn.PreparedSpawn[] psp = new IgAutoSpawn.PreparedSpawn[ie.Count];
		for (int i = 0; i < psp.Length; ++i)
		{
			IgSpawn.SpawnParameters sps = ie[i];
			sps._position = sps.parentAutoSpawn.gameObject.transform.position;
			psp[i] = new PreparedSpawn();
			psp[i].spars = sps;
		}
		
		// The run-based loop below handles each parent spawner as one contiguous range of psp, and
		// sortIndex then records the order after this step.
		psp.ArrayClasser(arg => arg.spars.parentAutoSpawn);
		for (int i = 0; i < psp.Length; ++i)
			psp[i].sortIndex = i;

		IgAutoSpawn csp = null;
		Vector3[] poss = null;
		int leftCount = 0;
		int spCnt = 0;
		// Walks runs of entries that share a parent. At each parent change, the finished run is
		// sorted and the new run starts with a fresh copy of the points and the cursor at their
		// end.
		for (int i = 0; i < psp.Length; ++i)
		{
			if (psp[i].spars.parentAutoSpawn != csp)
			{
				if (csp != null)
				{
					IgCoord cs = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(csp.gameObject.transform.position);
					SortComparer sc = new SortComparer(cs, csp.sort);
					Array.Sort(psp, spCnt, i - spCnt, sc);
				}

				csp = psp[i].spars.parentAutoSpawn;
				poss = csp.Points.ArrayClone();
				leftCount = poss.Length;
				spCnt = i;
			}

			if (leftCount > 0)
			{
				bool findFree = false;
				IgCoord pCoord = IgCoord.invalid;
				while (!findFree && leftCount > 0)
				{
					// Takes points from the back, each tried at most once per run. The first point
					// whose cell has no unit and is not excluded is used.
					pCoord = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(poss[--leftCount]);
					if (IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell(pCoord) == null)
						if (excludes == null ||
							System.Array.FindIndex(excludes, obj => obj == pCoord) == -1)
							findFree = true;
				}

				if (findFree)
				{
					psp[i].endPoint = pCoord;
				}
				else if (leftCount == 0)
				{
					psp[i].endPoint = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(poss[UnityEngine.Random.Range(0, poss.Length)]);
				}
			}
			else
			{
				// More entries than points: for example, with 3 points and 4 entries the fourth
				// gets a random point.
				psp[i].endPoint = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(poss[UnityEngine.Random.Range(0, poss.Length)]);
			}
		}

		// Sorts the last run, which the loop does not reach.
		if (csp != null)
		{
			IgCoord cs = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(csp.gameObject.transform.position);
			SortComparer sc = new SortComparer(cs, csp.sort);
			Array.Sort(psp, spCnt, psp.Length - spCnt, sc);
		}

		UpdateSpawnParameters(ref psp, excludes);
		return psp;
	}

	public static int Sort(PreparedSpawn x, PreparedSpawn y, IgCoord s, SortParameters _sort)
	{
		// Entries sharing a cell keep their sortIndex order unless the mode is RANDOM.
		if (x.endPoint == y.endPoint && _sort != SortParameters.RANDOM)
			return x.sortIndex - y.sortIndex;
		
		switch (_sort)
		{
		case SortParameters.NEARTOFAR:
			// Manhattan distance from the spawner's cell: NEARTOFAR puts the nearest first and
			// FARTONEAR reverses it. RANDOM keeps the preparation order, which already follows the
			// shuffled points.
			return IgCoord.ManhattanDistance(s, x.endPoint) - IgCoord.ManhattanDistance(s, y.endPoint);
		case SortParameters.FARTONEAR:
			return -(IgCoord.ManhattanDistance(s, x.endPoint) - IgCoord.ManhattanDistance(s, y.endPoint));
		default:
			return x.sortIndex - y.sortIndex;
		}
	}

	private class SortComparer: Comparer<PreparedSpawn>
	{
		IgCoord _s;
		SortParameters _sort;

		public SortComparer(IgCoord s, SortParameters sort)
		{
			_s = s;
			_sort = sort;
		}

		public override int Compare(PreparedSpawn x, PreparedSpawn y)
		{
			return IgAutoSpawn.Sort(x, y, _s, _sort);
		}
	}

	/// <summary>
	/// For each cell claimed by more than one entry, every duplicate except the current one is
	/// moved to the nearest unlocked node that is one of the current entry's spawner points and
	/// that no prepared entry targets yet.
	/// </summary>
	public static bool UpdateSpawnParametersDublicate(ref PreparedSpawn[] psps)
	{
		if (psps == null || psps.Length == 0)
			return false;

		bool rfres = false;
		
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;

		for (int cp = 0; cp < psps.Length; ++cp)
		{
			if (psps[cp] == null)
				continue;
			
			IgCoord cc = psps[cp].endPoint;
			int[] dubOther = psps.ArrayFindAllIndexes(x => x != null && x.endPoint == cc);
			if (dubOther == null || dubOther.Length <= 1)
				continue;
			
			for (int o = 0; o < dubOther.Length; ++o)
			{
				if (dubOther[o] == cp)
					continue;

				// mas refers to the same array that is being updated, so cells reassigned earlier
				// in the loop count as taken in the later searches.
				PreparedSpawn[] mas = psps;
				IgCoord ocoord = psps[dubOther[o]].endPoint;

				var posits = psps[cp].spars.parentAutoSpawn.Points.ArraySlice(v => true, v => IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(v));

				int index = graph.FindNearestAcceptableNode(
					graph.FindNodeIndexAt(ocoord),
					node => System.Array.FindIndex(mas, obj => obj != null && obj.endPoint == node.coord) == -1 &&
					System.Array.FindIndex(posits, obj => obj == node.coord) != -1,
					ind => !IgSingletonMonoBehaviour<IgGame>.instance.graph.IsNodeLocked(ind),
					false
					);
				
				// When no acceptable node is found the duplicate stays, and the result is false
				// unless some other entry moved.
				if (index != -1)
				{
					psps[dubOther[o]].endPoint = graph[index].coord;
					rfres = true;
				}
			}
		}
		
		return rfres;
	}

	public static bool UpdateSpawnParameters(ref PreparedSpawn[] psps)
	{
		return UpdateSpawnParameters(ref psps, null);
	}

	public static bool UpdateSpawnParameters(ref PreparedSpawn[] psps, params IgCoord[] excludes)
	{
		if (psps == null || psps.Length == 0)
			return false;

		bool rfres = false;
		
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;

		for (int cp = 0; cp < psps.Length; ++cp)
		{
			if (psps[cp] == null)
				continue;

			IgCoord cc = psps[cp].endPoint;
			// An entry stays where it is only when its cell is valid, not excluded and free of
			// units.
			if (cc.isValid)
				if (excludes == null || System.Array.FindIndex(excludes, obj => obj == cc) == -1)
					if (IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell(psps[cp].endPoint) == null)
						continue;

			PreparedSpawn[] mas = psps;

			int index = -1;
			var sparSpawnArea = psps[cp].spars;
			// Spawner-owned entries search outward from the current cell for the nearest unlocked
			// node among their own points, skipping excluded, occupied and already targeted cells.
			if (sparSpawnArea.parentAutoSpawn != null)
			{
				var posits = sparSpawnArea.parentAutoSpawn.Points.ArraySlice(v => true, v => IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(v));
				index = graph.FindNearestAcceptableNode(
					graph.FindNodeIndexAt(cc),
					node => 
						(excludes == null || System.Array.FindIndex(excludes, obj => obj == node.coord) == -1) && 
						IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell(node.coord) == null &&
						System.Array.FindIndex(mas, obj => obj != null && obj.endPoint == node.coord) == -1 &&
						System.Array.FindIndex(posits, obj => obj == node.coord) != -1,
					ind => !IgSingletonMonoBehaviour<IgGame>.instance.graph.IsNodeLocked(ind),
					false
					);
			}
			else if (sparSpawnArea.parentSpawn != null && sparSpawnArea.parentSpawn.relocateCell != null)
			{
				// Entries owned by a single spawn point delegate to its relocateCell callback,
				// giving it a predicate that reports which cells are blocked.
				IgCoord rc = sparSpawnArea.parentSpawn.relocateCell
				(
					sparSpawnArea.parentSpawn,
					c =>
						IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(c) != null ||
						mas.Any(p => p != null && c == p.endPoint) ||
						(excludes != null && System.Array.FindIndex(excludes, obj => obj == c) != -1),
					sparSpawnArea.blockRelocate
				);
				if (rc.isValid)
					index = graph.FindNodeIndexAt(rc);
			}
			
			if (index != -1)
			{
				psps[cp].endPoint = graph[index].coord;
				rfres = true;
			}
		}
		
		// When nothing moved, the array is returned untouched: nulls are not removed and nothing
		// is re-sorted.
		if (!rfres)
			return false;

		// Removing nulls gives a new array through ref, so callers must use the updated reference;
		// sortIndex is then renumbered to match.
		IgUtils.ArrayRemoveIf(ref psps, p => p == null);
		for (int cp = 0; cp < psps.Length; ++cp)
			psps[cp].sortIndex = cp;

		IgAutoSpawn csp = null;
		int spCnt = 0;
		// Re-sorts each run of entries sharing a parent spawner, as in preparation. Entries with
		// no parent spawner at the start of the array are left unsorted.
		for (int cp = 0; cp < psps.Length; ++cp)
		{
			var spar = psps[cp].spars;
			if (spar.parentAutoSpawn != csp)
			{
				if (csp != null)
				{
					IgCoord com = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(csp.gameObject.transform.position);
					SortComparer comparer = new SortComparer(com, csp.sort);
					Array.Sort(psps, spCnt, cp - spCnt, comparer);
				}

				csp = spar.parentAutoSpawn;
				spCnt = cp;
			}
		}

		if (csp != null)
		{
			IgCoord com = IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapToCoord(csp.gameObject.transform.position);
			SortComparer comparer = new SortComparer(com, csp.sort);
			Array.Sort(psps, spCnt, psps.Length - spCnt, comparer);
		}

		return true;
	}

	public static IEnumerator SpawnCoroutine(IgAutoSpawn.PreparedSpawn[] ps, System.Func<IgAutoSpawn, IgUnit, IgCoord, IEnumerator> spawnerAnimation, int[] arrayIndicies = null)
	{
		// Same as the full overload, with spawn indicators updated after each unit.
		return SpawnCoroutine(ps, spawnerAnimation, true, arrayIndicies);
	}

	public static IEnumerator SpawnCoroutine(IgAutoSpawn.PreparedSpawn[] ps, System.Func<IgAutoSpawn, IgUnit, IgCoord, IEnumerator> spawnerAnimation, bool setIndication, int[] indexes = null)
	{
		if (ps == null || ps.Length == 0)
			yield break;

		for (int i = 0; i < ps.Length; ++i)
		{
			if (ps[i] == null)
				continue;

			// When indexes is given, only those positions are spawned and the rest stay in ps for
			// a later call.
			if (indexes != null && System.Array.FindIndex(indexes, obj => obj == i) == -1)
				continue;

			// An occupied target is skipped and its slot stays filled, so the entry is neither
			// spawned nor consumed.
			if (IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell(ps[i].endPoint) != null)
			{
				continue;
			}

			IgUnit newEnemy = IgSingletonMonoBehaviour<IgCombat>.instance.SpawnEnemy(ps[i].spars, false);
			if (newEnemy == null)
			{
				continue;
			}
			
			SpentEnemyCount(newEnemy);
			
			IgCoord coord = ps[i].endPoint;
			IgAutoSpawn autospawn = ps[i].spars.parentAutoSpawn;
			// Counts and limits drop before any animation runs. Nulling the slot marks the entry
			// as done for indicators and later calls.
			ps[i].spars.parentAutoSpawnParameters.spawnCount--;
			bool spentAP = ps[i].spars.parentAutoSpawnParameters.spentAllAP;
			ps[i] = null;

			if (spawnerAnimation == null)
			{
				newEnemy.SetupPositionCoord(coord);
				// Without an animation the unit is placed directly and the coroutine waits one
				// frame.
				yield return null;
			}
			else
			{
				// Waits for the animation coroutine when this is run by Unity's coroutine
				// scheduler.
				yield return spawnerAnimation(autospawn, newEnemy, coord);
			}

			if (spentAP)
			{
				// Applied after placement, so the unit takes no action on the turn it appears.
				newEnemy.SetupActionPoints(0);
			}

			if (setIndication)
				IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(ps);
		}
	}

	public static void SpentEnemyCount(IgUnit unit)
	{
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated ||
		    unit == null)
			return;
		
		// Decrements the live array on the game, not a copy; each unit lowers its class limit by
		// one and never below zero.
		int[] ecCur = IgSingletonMonoBehaviour<IgGame>.instance.enemyLimits;
		if (ecCur == null || ecCur.Length == 0)
			return;
		
		int unitClass = (int)IgSingletonClassic<IgDatabase>.instance.GetUnitClass(unit.statId);
		// Units whose class has no slot in the limits leave the limits unchanged.
		if (unitClass < 0 || unitClass >= IgSingletonMonoBehaviour<IgGame>.instance.enemyLimits.Length)
			return;
		
		if (ecCur[unitClass] > 0)
			ecCur[unitClass]--;
	}

	public static void StopSpawnCoroutine(PreparedSpawn[] ps, IgAutoSpawn asp)
	{
		if (ps == null || ps.Length == 0)
			return;
		
		// A running SpawnCoroutine over the same array sees these nulls and skips the entries.
		for (int i = 0; i < ps.Length; ++i)
			if (ps[i] != null)
				if (ps[i].spars.parentAutoSpawn == asp)
					ps[i] = null;
	}

	public void SortOrShuffle()
	{
		switch (sort)
		{
		case SortParameters.RANDOM:
			_points.ArrayShuffle();
			break;
		case SortParameters.FARTONEAR:
			// Points are taken from the end: FARTONEAR sorts by ascending distance so the far
			// points are used first, and NEARTOFAR reverses this. Distances are scaled by 100 and
			// rounded, so for example 3.2 against 3.25 compares as -5, and gaps under 0.005
			// compare equal.
			Array.Sort(_points, (x, y) => Mathf.RoundToInt(100.0f * ((Vector3.Distance(x, gameObject.transform.position) - Vector3.Distance(y, gameObject.transform.position)))));
			break;
		case SortParameters.NEARTOFAR:
			Array.Sort(_points, (x, y) => -Mathf.RoundToInt(100.0f * (Vector3.Distance(x, gameObject.transform.position) - Vector3.Distance(y, gameObject.transform.position))));
			break;
		}
	}

	/// <summary>
	/// Chooses both how SortOrShuffle orders the points and how SortComparer orders each run of
	/// prepared spawns.
	/// </summary>
	[DoNotSerialize] [Serialize] public SortParameters sort;
}
