/*
 * Loads a mission's enemy spawn table from a JSON resource, picks the rows that belong to the
 * current wave and difficulty, and puts enemy units on the grid turn by turn. ReadList turns each
 * JSON object into a SpawnInfo, links rows without a place name as random variants of the row
 * before, and sorts the rest by wave, turn, place priority and file order. SetCurrentWave filters
 * that table into waveSpawns, and CreateTurnSpawns expands it into one TurnSpawnInfo per unit in
 * turnSpawn or nextTurnSpawn. The Prepare methods reserve distinct free cells for those units
 * ahead of time, and the SpawnFromList and ForceSpawnFromList coroutines create the units, walking
 * them through doors or playing hatch effects. Static helpers look for cells that are on the
 * movement graph, unlocked and, where required, reachable from the place's spawn cell, opening the
 * place's door fences only while they search.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;

/// <summary>
/// Fields tagged Serialize are the list's state: the loaded table, the current wave's rows, the
/// pending units, the wave and turn counters, the disabled place names and the boss bookkeeping
/// further down.
/// </summary>
[SaveGameSerialize]
public class IgSpawnList
{
	#region serializable
	/// <summary>
	/// Whole spawn table after ReadList. It holds only rows whose place was found, sorted by wave,
	/// turn, place priority and table index; rows without a place hang off these through
	/// nextVariant.
	/// </summary>
	[Serialize]
	private List<SpawnInfo> spawns = new List<SpawnInfo>();
	/// <summary>
	/// Rows of spawns for currentWave that pass CheckDifficulty and whose place is not disabled.
	/// SetCurrentWave rebuilds it and DisableSpawn trims it.
	/// </summary>
	[Serialize]
	private List<SpawnInfo> waveSpawns = new List<SpawnInfo>();
	/// <summary>
	/// Pending units, one entry per unit of a row's count. NextTurnSpawns and the infinite mode
	/// append to it; the spawn coroutines consume it and keep only the entries they could not
	/// place.
	/// </summary>
	[Serialize]
	private List<TurnSpawnInfo> turnSpawn = new List<TurnSpawnInfo>();
	[Serialize]
	private int currentWave;
	/// <summary>
	/// Turn inside the current wave. SetCurrentWave resets it to 0 and NextTurnSpawns increments it
	/// before use, so the first batch takes the rows with turn == 1.
	/// </summary>
	[Serialize]
	private int currentWaveTurn;
	/// <summary>
	/// Place names excluded by DisableSpawn; SetCurrentWave and the force-spawn searches skip
	/// places with these names.
	/// </summary>
	[Serialize]
	private List<string> disabledSpawns = new List<string>();

	/// <summary>
	/// One pending unit: the table row it comes from, an optional reserved cell with ready spawn
	/// parameters (prepared), a place name that overrides info.spawn (forceSpawn) and a boss that
	/// this unit stands in for.
	/// </summary>
	[SaveGameSerialize]
	public class TurnSpawnInfo
	{
		public SpawnInfo info;
		public IgAutoSpawn.PreparedSpawn prepared;
		public string forceSpawn;
		public BossInfo bossReplace;

		/// <summary>
		/// Drops the reservation, the forced place and the boss together, so the entry falls back
		/// to its table place and gets fresh parameters when it is next prepared.
		/// </summary>
		public void ClearPrepared()
		{
			prepared = null;
			forceSpawn = null;
			bossReplace = null;
		}

		/// <summary>
		/// Links the spawned unit to its boss, so FindReplaceBoss does not offer that boss again
		/// while the unit is alive.
		/// </summary>
		public void OnUnitSpawn(IgUnit u)
		{
			if (bossReplace != null) {
				bossReplace.spawnedUnit = u;
			}
		}
	}

	/// <summary>
	/// One row of the spawn table. ReadObjectFields fills its public fields from JSON keys with the
	/// same names; keys that are missing keep the defaults below or the values copied from
	/// defaultParameters.
	/// </summary>
	[SaveGameSerialize]
	public class SpawnInfo
	{
		/// <summary>
		/// Adds the stat ids of this row and of every row down its nextVariant chain, recursing
		/// through the chain; the set keeps each id once.
		/// </summary>
		public void AddStatsToHash(HashSet<string> units)
		{
			if (stats != null) {
				foreach (string s in stats) {
					if (!units.Contains(s)) units.Add(s);
				}
			}
			if (nextVariant != null) {
				nextVariant.AddStatsToHash(units);
			}
		}

		/// <summary>
		/// True only when the row has at least one stat id and the database knows every one of
		/// them; ReadList drops rows for which it is false.
		/// </summary>
		public bool CheckStats(Func<string, SpawnPlace> findSpawn)
		{
			if (stats == null || stats.Length == 0) {
				return false;
			}
			foreach (string s in stats) {
				if (IgSingletonClassic<IgDatabase>.i.GetStatById(s) == null) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies every public field by reflection into a new instance; reference fields such as
		/// the stats array and nextVariant are shared with the source, not duplicated.
		/// </summary>
		public SpawnInfo Clone()
		{
			SpawnInfo c = new SpawnInfo();
			foreach (FieldInfo fi in typeof(SpawnInfo).GetFields()) {
				fi.SetValue(c, fi.GetValue(this));
			}
			return c;
		}

		/// <summary>
		/// By default a row is used at its own difficulty and every higher one; with
		/// exclusiveDifficulty it is used only at exactly that difficulty. Example: difficulty 1
		/// and mission difficulty 2 gives true, or false when exclusive.
		/// </summary>
		public bool CheckDifficulty(IgMissionDifficulty d)
		{
			if (!exclusiveDifficulty) {
				return d >= difficulty;
			}
			return d == difficulty;
		}

		/// <summary>
		/// Wave number; because spawns is sorted by wave, WavesNumber reads the total from the last
		/// row.
		/// </summary>
		public int wave;
		/// <summary>
		/// Turn of the wave on which CreateTurnSpawns emits the row, and the number of units it
		/// emits for it.
		/// </summary>
		public int turn = 1;
		public int count = 1;
		public string[] stats;
		public BehaviourType behaviour = BehaviourType.Hunter;
		public IgUnit.Class attackClass = IgUnit.Class.Everyman;
		public PerceptionState perception = PerceptionState.ReadyToFight;
		public string spawn;
		public int actionPriority = -1;
		public IgMissionDifficulty difficulty;
		public bool exclusiveDifficulty;
		public bool dummy;
		public string squad;
		public bool aiAction = true;
		public bool dropChest = true;
		/// <summary>
		/// Further rows from the file that had no place name; CreateSpawnParameters picks a stat id
		/// at random across this whole chain.
		/// </summary>
		public SpawnInfo nextVariant;
		/// <summary>
		/// One-based position at which the row was added to spawns; the last sort key, so rows that
		/// tie on everything else keep file order.
		/// </summary>
		public int tableIndex;
		/// <summary>
		/// Copied from the place's priority when the row is read; a lower value sorts earlier
		/// within the same wave and turn.
		/// </summary>
		public int spawnPriority;

		/// <summary>
		/// Joins the stat ids with commas, e.g. {"a", "b"} gives "a,b"; stats must not be null
		/// here.
		/// </summary>
		public string statsList
		{
			get {
				string r = string.Empty;
				foreach (string s in stats) {
					if (r.Length > 0) r += ",";
					r += s;
				}
				return r;
			}
		}

		/// <summary>
		/// Returns null when this row has no stat ids. Otherwise it draws one index uniformly over
		/// the ids of the whole variant chain and takes the behaviour, squad and other settings
		/// from the row that owns that id. Example: this row has 2 ids and its variant has 3, so
		/// range is 5; a draw of 3 skips this row (3 - 2 = 1) and picks the variant's stats[1].
		/// </summary>
		public IgSpawn.SpawnParameters CreateSpawnParameters(IgCoord _cell, float _angle)
		{
			if (stats == null || stats.Length <= 0) return null;
			int range = 0;
			for (SpawnInfo info = this; info != null; info = info.nextVariant) {
				if (info.stats != null) {
					range += info.stats.Length;
				}
			}
			// The integer Range excludes its upper bound, so the draw lies in 0..range-1; with a
			// single id no random number is drawn.
			int choosed = range > 1 ? UnityEngine.Random.Range(0, range) : 0;
			SpawnInfo details = this;
			for (SpawnInfo info = this; info != null; info = info.nextVariant) {
				if (info.stats != null) {
					if (choosed < info.stats.Length) {
						details = info;
						break;
					}
					choosed -= info.stats.Length;
				}
			}
			IgSpawn.SpawnParameters r = new IgSpawn.SpawnParameters();
			// When the walk stops on a row, choosed is already an index into its ids; the guard
			// falls back to the first id if it is not.
			r._statId = details.stats[choosed >= details.stats.Length ? 0 : choosed];
			r._behaviourType = details.behaviour;
			r._dummyMode = details.dummy;
			r._perceptionState = details.perception;
			r._squad = details.squad;
			r._angle = _angle;
			r._position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(_cell);
			r._player = false;
			// The name always comes from this row's place, since variant rows have no place of
			// their own.
			r._name = spawn;
			r._priorityAttackClass = details.attackClass;
			r._actionPriority = details.actionPriority;
			r._dropChest = details.dropChest;
			return r;
		}
	}

	/// <summary>
	/// A boss read from the optional "bosses" array. spawnedUnit is a property, so ReadObjectFields
	/// (which reads only public fields) never sets it from JSON.
	/// </summary>
	[SaveGameSerialize]
	public class BossInfo
	{
		public string statId;

		public IgUnit spawnedUnit { get; set; }
	}

	#endregion

	/// <summary>
	/// Handed to the spawn coroutines as isFinished; once FinishMission sets it they stop spawning
	/// new units.
	/// </summary>
	[Serialize]
	private bool isMissionFinished;
	/// <summary>
	/// Set when PrepareNextTurnSpawns has already moved to the next turn, so DoTurn does not move
	/// again.
	/// </summary>
	[Serialize]
	private bool preparedNextTurnSpawns;

	public IgSpawnList() { }

	/// <summary>
	/// findSpawn maps a place name to its SpawnPlace and returns null when no place has that name;
	/// ReadList uses it to drop rows with unknown places.
	/// </summary>
	public IgSpawnList(string assetName, SpawnInfo defaultParameters, Func<string, SpawnPlace> findSpawn)
	{
		ReadList(assetName, defaultParameters, findSpawn);

		PreloadUnits();
	}

	public bool IsMissionFinished()
	{
		return isMissionFinished;
	}

	public void FinishMission()
	{
		isMissionFinished = true;
	}

	/// <summary>
	/// Returns false on a missing resource, JSON that is not an object, a missing "spawns" array or
	/// any malformed row, and leaves the lists filled up to that point. Rows with unknown stat ids
	/// or places are skipped without failing.
	/// </summary>
	private bool ReadList(string assetName, SpawnInfo defaultParameters, Func<string, SpawnPlace> findSpawn)
	{
		spawns.Clear();
		bosses.Clear();

		string jtext = IgUtils.LoadTextResource("Data/Missions/" + assetName + ".json");
		if (jtext == null) { return false; }

		Hashtable root = MiniJSON.jsonDecode(jtext) as Hashtable;
		if (root == null) { return false; }

		ArrayList spawnsRoot = root["spawns"] as ArrayList;
		if (spawnsRoot == null) { return false; }

		foreach (object item in spawnsRoot) {
			Hashtable dic = item as Hashtable;
			if (dic == null) { return false; }

			// Every row starts as a copy of the defaults, so the JSON only needs to list the keys
			// that differ.
			SpawnInfo info = defaultParameters == null ? new SpawnInfo() : defaultParameters.Clone();
			if (!ReadObjectFields(info, dic)) { return false; }

			if (!info.CheckStats(findSpawn)) {
				continue;
			}

			// A row with a place name starts a new table entry and takes its sort priority from
			// the place found for it.
			if (!string.IsNullOrEmpty(info.spawn)) {
				var spawn = findSpawn(info.spawn);
				if (spawn == null) continue;

				spawns.Add(info);
				// Set after Add, so the first kept row gets index 1.
				info.tableIndex = spawns.Count;
				info.spawnPriority = spawn.priority;
			}
			else {
				// A row without a place name becomes a variant of the latest named row and is
				// inserted right after it. Example: rows A, v1, v2 give the chain A, v2, v1. Such
				// rows before any named row are dropped.
				if (spawns.Count == 0) continue;

				SpawnInfo prev = spawns[spawns.Count - 1];
				info.nextVariant = prev.nextVariant;
				prev.nextVariant = info;
			}
		}
		// Orders by wave, then turn, then place priority, then file position. Example: (wave 1,
		// turn 2) sorts after (wave 1, turn 1) whatever their priorities.
		spawns.Sort((SpawnInfo a, SpawnInfo b) => {
			if (a.wave != b.wave) return a.wave - b.wave;
			if (a.turn != b.turn) return a.turn - b.turn;
			if (a.spawnPriority != b.spawnPriority) return a.spawnPriority - b.spawnPriority;
			return a.tableIndex - b.tableIndex;
		});

		// Bosses are optional; one whose stat id is unknown to the database is skipped.
		ArrayList bossesRoot = root["bosses"] as ArrayList;
		if (bossesRoot != null) {
			foreach (object item in bossesRoot) {
				Hashtable dic = item as Hashtable;
				if (dic == null) { return false; }

				BossInfo info = new BossInfo();
				if (!ReadObjectFields(info, dic)) { return false; }

				if (IgSingletonClassic<IgDatabase>.i.GetStatById(info.statId) == null) {
					continue;
				}
				bosses.Add(info);
			}
		}
		return true;
	}

	/// <summary>
	/// Collects the stat ids of all rows and variants into a set first, so each unit's resources
	/// are requested once.
	/// </summary>
	private void PreloadUnits()
	{
		HashSet<string> units = new HashSet<string>();
		foreach (SpawnInfo info in spawns) {
			info.AddStatsToHash(units);
		}
		foreach (string s in units) {
			IgUnitResources.PreloadUnitResources(s, null);
		}
	}

	#region serialize

	/// <summary>
	/// For each public field whose name is a key in dict, converts the value's trimmed text by the
	/// field's type: Int32, Single, Boolean, String, and String[] split on spaces, tabs, commas and
	/// newlines (e.g. "a, b" gives ["a", "b"]); enums are parsed ignoring case. Returns false for a
	/// value that is not an enum member or a field of any other type, after the earlier fields were
	/// already set.
	/// </summary>
	public static bool ReadObjectFields(object obj, Hashtable dict)
	{
		var fields = obj.GetType().GetFields();
		foreach (FieldInfo fieldInfo in fields) {
			if (!dict.ContainsKey(fieldInfo.Name)) { continue; }

			string value = dict[fieldInfo.Name].ToString().Trim();
			// A blank value leaves the field as it was instead of clearing it.
			if (string.IsNullOrEmpty(value)) { continue; }

			// Types are matched by short name; each handled case continues with the next field, so
			// only unhandled types reach the enum test below.
			switch (fieldInfo.FieldType.Name) {
				case "Int32":
					fieldInfo.SetValue(obj, IgUtils.ParseInt(value));
					continue;
				case "Single":
					fieldInfo.SetValue(obj, IgUtils.ParseFloat(value));
					continue;
				case "Boolean":
					fieldInfo.SetValue(obj, IgUtils.ParseBool(value));
					continue;
				case "String":
					fieldInfo.SetValue(obj, value);
					continue;
				case "String[]":
					fieldInfo.SetValue(obj, value.Split(new char[] { ' ', '\t', ',', '\n' }, StringSplitOptions.RemoveEmptyEntries));
					continue;
			}
			if (fieldInfo.FieldType.IsEnum) {
				try {
					fieldInfo.SetValue(obj, Enum.Parse(fieldInfo.FieldType, value, true));
				}
				catch (Exception) {
					return false;
				}
			}
			else {
				return false;
			}
		}
		return true;
	}
	#endregion

	#region spawn list

	/// <summary>
	/// The highest wave number in the table, read from the last sorted row; 0 when the table is
	/// empty.
	/// </summary>
	public int WavesNumber()
	{
		if (spawns.Count == 0) {
			return 0;
		}
		return spawns[spawns.Count - 1].wave;
	}

	/// <summary>
	/// True once currentWave has reached the highest wave, and at once for an empty table.
	/// </summary>
	public bool IsFinalWave()
	{
		return currentWave >= WavesNumber();
	}

	public bool IsStartWaveTurn()
	{
		return currentWaveTurn == 1;
	}

	/// <summary>
	/// Resets the turn counter and the prepared flag, then rebuilds waveSpawns from the table. The
	/// difficulty comes from the mission parameters and falls back to EASY when there are none or
	/// the value is negative.
	/// </summary>
	public void SetCurrentWave(int wave)
	{
		currentWave = wave;
		currentWaveTurn = 0;
		preparedNextTurnSpawns = false;

		waveSpawns.Clear();
		IgMissionDifficulty missionDiff = IgMissionDifficulty.EASY;
		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams != null) {
			missionDiff = IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty;
		}
		if (missionDiff < 0) missionDiff = IgMissionDifficulty.EASY;

		foreach (SpawnInfo spawnInfo in spawns) {
			if (spawnInfo.wave != currentWave) continue;
			if (!spawnInfo.CheckDifficulty(missionDiff)) continue;
			if (disabledSpawns.Contains(spawnInfo.spawn)) continue;

			waveSpawns.Add(spawnInfo);
		}
		// The counter panel shows the wave clamped to the total, so it never passes the last wave
		// number.
		IgSingletonMonoBehaviour<IgCombatUI>.i.SetCounterPanelSkirmish(Mathf.Min(GetCurrentWave(), WavesNumber()));
	}

	public int GetCurrentWave()
	{
		return currentWave;
	}

	/// <summary>
	/// NextWave relies on this: after the first wave, the next one starts only when it returns
	/// true.
	/// </summary>
	public bool CheckEndWave(IgTeam alliesTeam)
	{
		// если есть живые враги, то волна точно не закончилась
		if (!IgMissionScript.AllEnemiesIsDead(alliesTeam)) {
			return false;
		}

		//если что-то еще придет, то волна не закончилась
		if (turnSpawn.Count > 0) {
			return false;
		}

		if (waveSpawns.Count == 0) {
			return true;
		}

		return true;
	}
	#endregion

	#region spawn

	/// <summary>
	/// Appends the new turn's units to turnSpawn without clearing it, so units left over from
	/// earlier turns stay queued.
	/// </summary>
	private void NextTurnSpawns()
	{
		currentWaveTurn++;

		CreateTurnSpawns(currentWaveTurn, turnSpawn);
	}

	/// <summary>
	/// A negative turn takes every row of the wave whatever its turn; each row adds count entries
	/// that share the same SpawnInfo. Example: count 3 adds three entries.
	/// </summary>
	private void CreateTurnSpawns(int turn, List<TurnSpawnInfo> list)
	{
		foreach (SpawnInfo info in waveSpawns) {
			if (info.turn == turn || turn < 0) {
				for (int i = 0; i < info.count; ++i) {
					list.Add(new TurnSpawnInfo() { info = info, });
				}
			}
		}
	}

	/// <summary>
	/// Returns null for null parameters. Units from places with hideState start without state UI or
	/// contour until ShowUnitState. The movement graph is refreshed after each spawn attempt, also
	/// when no unit was created.
	/// </summary>
	private static IgUnit SpawUnit(IgSpawn.SpawnParameters spars, bool hideState, Action<IgUnit> onSpawn)
	{
		if (spars == null) {
			return null;
		}
		IgUnit unit = IgSingletonMonoBehaviour<IgCombat>.i.SpawnEnemy(spars, false);
		if (hideState && unit != null) {
			unit.ShowStateUI(false);
			unit.drawContour = false;
		}

		if (onSpawn != null) { onSpawn.Invoke(unit); }

		IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();
		return unit;
	}

	private static void ShowUnitState(IgUnit unit)
	{
		unit.ShowStateUI(true);
		unit.drawContour = true;
	}

	/// <summary>
	/// Tries the places in random order and returns the first one that is enabled, has a zone, a
	/// usable spawn cell and at least one zone cell passing CheckSpawnCell from that spawn cell;
	/// null when none qualifies.
	/// </summary>
	private static SpawnPlace FindAnySpawnPlace(SpawnPlace[] spawnPlaces, List<string> disabledPlaces)
	{
		if (spawnPlaces == null) return null;
		SpawnPlace[] sp = IgUtils.ArrayClone(spawnPlaces);
		IgUtils.ArrayShuffle(sp);
		foreach (SpawnPlace s in sp) {
			if (disabledPlaces.Contains(s.name)) continue;

			if (s.spawnZone == null) continue;
			IgCoord[] spawnCells = s.SpawnZoneCells();
			if (spawnCells == null) continue;
			if (!s.CheckSpawnPlaceCell()) continue;
			IgCoord place = s.GetSpawnCell();
			// The door fences are opened only around the path test, which is made only from a
			// valid spawn cell, and closed again before the result is used.
			if (place.isValid) {
				s.SetFencesState(false);
			}
			bool found = false;
			foreach (IgCoord c in spawnCells) {
				if (CheckSpawnCell(place, c)) {
					found = true;
					break;
				}
			}
			if (place.isValid) {
				s.SetFencesState(true);
			}

			if (found) {
				return s;
			}
		}
		return null;
	}
	/// <summary>
	/// Returns the first place whose name (spawnName, else the zone's name) equals n; null when the
	/// array is null or nothing matches.
	/// </summary>
	public static SpawnPlace FindSpawnPlace(SpawnPlace[] spawnPlaces, string n)
	{
		if (spawnPlaces == null) return null;
		foreach (SpawnPlace s in spawnPlaces) {
			if (s.name == n) return s;
		}
		return null;
	}

	/// <summary>
	/// Searches outward from the place's spawn cell. With forcePath only the target cell itself is
	/// checked; otherwise a path from the spawn cell to it is also required.
	/// </summary>
	public static IgCoord FindSpawnCell(SpawnInfo info, SpawnPlace spawnPlace, bool forcePath)
	{
		if (spawnPlace == null) return IgCoord.invalid;
		return FindSpawnCellSimple(info, spawnPlace, spawnPlace.GetSpawnCell(), (a, b) => forcePath ? CheckSpawnCellForcePath(a, b) : CheckSpawnCell(a, b));
	}

	/// <summary>
	/// Walks the place's cells in random order (for a hatch, its neighbours shuffled and then the
	/// hatch cell last) and returns the first that checkCell accepts, or invalid. The door fences
	/// are open during the search, so a path through the closed door still counts.
	/// </summary>
	private static IgCoord FindSpawnCellSimple(SpawnInfo info, SpawnPlace spawnPlace, IgCoord fromCell, Func<IgCoord, IgCoord, bool> checkCell)
	{
		if (spawnPlace == null) return IgCoord.invalid;
		if (spawnPlace.spawnZone == null) {
			return IgCoord.invalid;
		}
		var spawnCells = spawnPlace.ShuffleSpawnZoneCells();
		if (spawnCells == null) {
			return IgCoord.invalid;
		}
		if (fromCell.isValid) {
			spawnPlace.SetFencesState(false);
		}

		IgCoord cell = IgCoord.invalid;
		foreach (IgCoord c in spawnCells) {
			if (checkCell(fromCell, c)) {
				cell = c;
				break;
			}
		}

		if (fromCell.isValid) {
			spawnPlace.SetFencesState(true);
		}

		return cell;
	}

	public static void CheckSpawnPlaces(SpawnPlace[] spawnPlaces)
	{
		if (spawnPlaces != null) {
			foreach (SpawnPlace s in spawnPlaces) {
				s.CheckSpawnZone();
			}
		}
	}

	/// <summary>
	/// Reserves cells for the pending units in turnSpawn and appends their PreparedSpawn objects to
	/// prepared; entries already in prepared count as taken cells.
	/// </summary>
	public void PrepareSpawns(SpawnPlace[] spawnPlaces, List<IgAutoSpawn.PreparedSpawn> prepared)
	{
		PrepareSpawns(spawnPlaces, turnSpawn, prepared);
	}

	/// <summary>
	/// Hatch places, missing places and invalid zones lose their reservation. A previous
	/// reservation is kept when its cell is still free and no earlier entry of this pass holds it;
	/// otherwise a new free, unclaimed cell is chosen and the parameters are created there or moved
	/// to it, always facing angle 0.
	/// </summary>
	private static void PrepareSpawns(SpawnPlace[] spawnPlaces, List<TurnSpawnInfo> list, List<IgAutoSpawn.PreparedSpawn> prepared)
	{
		foreach (TurnSpawnInfo turnInfo in list) {
			SpawnInfo info = turnInfo.info;

			SpawnPlace place = FindSpawnPlace(spawnPlaces, info.spawn);
			if (place == null || place.isHatch || !place.CheckSpawnZone()) {
				turnInfo.ClearPrepared();
				continue;
			}

			// Проверяем что прошлый префаб корректен
			if (turnInfo.prepared != null && CheckSpawnCell(IgCoord.invalid, turnInfo.prepared.endPoint) && CheckPreparedCell(prepared, turnInfo.prepared.endPoint)) {
				prepared.Add(turnInfo.prepared);
				continue;
			}

			IgCoord cell = FindSpawnCellSimple(info, place, IgCoord.invalid, (f, c) => CheckPreparedCell(prepared, c) && CheckSpawnCell(IgCoord.invalid, c));
			if (!cell.isValid) {
				turnInfo.ClearPrepared();
				continue;
			}

			if (turnInfo.prepared == null) {
				IgAutoSpawn.PreparedSpawn newPrepared = new IgAutoSpawn.PreparedSpawn();
				newPrepared.spars = info.CreateSpawnParameters(cell, 0);
				// A row without stat ids gets no parameters; the entry stays unprepared and is not
				// added to prepared.
				if (newPrepared.spars == null) {
					continue;
				}
				turnInfo.prepared = newPrepared;
				turnInfo.forceSpawn = null;
			}
			else {
				turnInfo.prepared.spars._angle = 0;
				turnInfo.prepared.spars._position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(cell);
			}
			turnInfo.prepared.endPoint = cell;
			prepared.Add(turnInfo.prepared);
		}
	}

	/// <summary>
	/// Spawns every pending unit in turnSpawn, with no cap on the count.
	/// </summary>
	public IEnumerator SpawnFromList(SpawnPlace[] spawnPlaces, object locker, Action<IgUnit> onSpawn)
	{
		return SpawnFromList(spawnPlaces, turnSpawn, int.MaxValue, IsMissionFinished, locker, onSpawn);
	}

	/// <summary>
	/// The list is cleared before spawning. Entries whose place (forceSpawn first, else the
	/// table's) is missing or has an invalid zone are dropped, and afterwards only the entries
	/// SpawnPreparedList never took out of readyToSpawn, because maxCount or isFinished stopped it,
	/// are put back.
	/// </summary>
	public static IEnumerator SpawnFromList(SpawnPlace[] spawnPlaces, List<TurnSpawnInfo> list, int maxCount, Func<bool> isFinished, object locker, Action<IgUnit> onSpawn)
	{
		var readyToSpawn = new List<ReadyToSpawn>();
		foreach (TurnSpawnInfo turnInfo in list) {
			SpawnPlace place = FindSpawnPlace(spawnPlaces, turnInfo.forceSpawn != null ? turnInfo.forceSpawn : turnInfo.info.spawn);
			if (place == null) {
				continue;
			}
			if (!place.CheckSpawnZone()) {
				continue;
			}
			readyToSpawn.Add(new ReadyToSpawn() {
				place = place,
				info = turnInfo
			});
		}
		list.Clear();
		readyToSpawn = IgSpawnList.SortReadyToSpawn(readyToSpawn);
		yield return SpawnPreparedList(readyToSpawn, maxCount, isFinished, locker, onSpawn);
		foreach (var r in readyToSpawn) {
			if (r.info != null) {
				list.Add(r.info);
			}
		}
	}

	/// <summary>
	/// Keeps the input order but moves later entries whose place has the same non-empty squad right
	/// behind the first one. Example: squads A, none, A, B give the order 0, 2, 1, 3. Matched slots
	/// of the input list are set to null, so the input is changed.
	/// </summary>
	public static List<ReadyToSpawn> SortReadyToSpawn(List<ReadyToSpawn> readyList)
	{
		var readyList2 = new List<ReadyToSpawn>(readyList.Count);
		for (int i = 0; i < readyList.Count; ++i) {
			var r = readyList[i];
			if (r == null) continue;
			readyList2.Add(r);
			if (string.IsNullOrEmpty(r.place.squad)) continue;
			for (int j = i + 1; j < readyList.Count; ++j) {
				if (readyList[j] != null && r.place.squad == readyList[j].place.squad) {
					readyList2.Add(readyList[j]);
					readyList[j] = null;
				}
			}
		}
		return readyList2;
	}

	/// <summary>
	/// Each step spawns the entry whose reserved cell is nearest, by Manhattan distance, to the
	/// camera target; entries without a reservation count as distance 0 and go first. A step counts
	/// toward maxCount even when no cell is found for its entry.
	/// </summary>
	public static IEnumerator SpawnPreparedList(List<ReadyToSpawn> readyToSpawn, int maxCount, Func<bool> isFinished, object locker, Action<IgUnit> onSpawn)
	{
		for (int count = 0; (count < maxCount) && !isFinished(); ++count) {
			if (readyToSpawn.Count == 0) yield break;

			// Sorted again on each step because the camera target moves as units are spawned.
			readyToSpawn.Sort((a, b) => {
				return (a.info.prepared == null ? 0 : a.info.prepared.endPoint.ManhattanDistance(IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(IgSingletonMonoBehaviour<IgCamera>.i.state.target))) -
							(b.info.prepared == null ? 0 : b.info.prepared.endPoint.ManhattanDistance(IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(IgSingletonMonoBehaviour<IgCamera>.i.state.target)));
			});
			ReadyToSpawn rts = readyToSpawn[0];
			readyToSpawn.RemoveAt(0);
			// The reserved cell is reused only while it is still free; otherwise a reachable cell
			// is searched from the place's spawn cell.
			if (rts.info.prepared != null && CheckSpawnCell(IgCoord.invalid, rts.info.prepared.endPoint)) {
				rts.spawnCell = rts.info.prepared.endPoint;
			}
			else {
				rts.spawnCell = FindSpawnCellSimple(rts.info.info, rts.place, rts.place.GetSpawnCell(), (a, b) => CheckSpawnCell(a, b));
				if (!rts.spawnCell.isValid) {
					continue;
				}
			}
			// Other entries of the same hatch join this group when they get a cell and their
			// manual path to the hatch cell is longer than the first unit's. The loop runs
			// backwards so RemoveAt does not shift entries still to be visited.
			List<ReadyToSpawn> group = new List<ReadyToSpawn>() { rts };
			if (rts.place.hatch != null) {
				for (int i = readyToSpawn.Count - 1; i >= 0; --i) {
					var rts2 = readyToSpawn[i];
					if (rts2.place.hatch == rts.place.hatch) {
						rts2.spawnCell = FindSpawnCell(rts2.info.info, rts2.place, false);
						if (!rts2.spawnCell.isValid) {
							continue;
						}
						var hatchCell = rts2.place.GetHatchCell();
						var q = IgCombat.BuildManualPath(rts.spawnCell, hatchCell);
						var p = IgCombat.BuildManualPath(rts2.spawnCell, hatchCell);
						if (p.Count > q.Count) {
							readyToSpawn.RemoveAt(i);
							group.Add(rts2);
						}
					}
				}
			}

			// A hatch place spawns its whole group at once and then runs each unit's AI action;
			// any other place spawns the single unit through its door.
			if (rts.place.isHatch) {
				yield return SpawnHatchGroup(group, onSpawn);
				foreach (ReadyToSpawn groupRts in group) {
					if (groupRts.info.info.aiAction && groupRts.unit != null) {
						yield return IgMissionScript.SpawnAIAction(groupRts.unit, locker);
					}
				}
			}
			else {
				yield return SpawnUnitToCell(rts.info, false, rts.place, rts.spawnCell, locker, onSpawn);
			}
		}
	}

	/// <summary>
	/// Points the camera at the hatches and starts their explosion animation. If that is longer
	/// than 0.5 s, it waits 0.5 s before spawning and the rest after the units stop walking.
	/// Example: a 2 s clip waits 0.5 s before and 1.5 s after.
	/// </summary>
	private static IEnumerator SpawnHatchGroup(List<ReadyToSpawn> groupSpawns, Action<IgUnit> onSpawn)
	{
		var hatches = SelectHatches(groupSpawns);
		yield return CameraToSpawnHatches(hatches);
		const float hatchDelay = 0.5f;
		float hatchTime = StartHatchEffects(hatches);
		if (hatchTime > hatchDelay) {
			yield return new WaitForSeconds(hatchDelay);
		}
		foreach (ReadyToSpawn groupRts in groupSpawns) {
			// The unit appears on the hatch cell, so a unit whose chosen cell is a neighbour then
			// walks there.
			groupRts.unit = SpawnUnitAtCell(groupRts.info.info, groupRts.info.prepared, groupRts.place, groupRts.spawnCell, onSpawn);
			if (groupRts.unit == null) {
				continue;
			}
			groupRts.info.OnUnitSpawn(groupRts.unit);
			ShowUnitState(groupRts.unit);
			if (groupRts.spawnCell != groupRts.unit.coord) {
				IgMissionScript.UnitWalkSeriously(groupRts.unit, groupRts.spawnCell, (int)PathMode.GROUND);
			}
		}
		bool hasWalkingUnit;
		// Polls each frame until no unit of the group is busy.
		do {
			hasWalkingUnit = false;
			foreach (ReadyToSpawn groupRts in groupSpawns) {
				if (groupRts.unit != null && groupRts.unit.IsBusy()) {
					hasWalkingUnit = true;
				}
			}
			if (!hasWalkingUnit) break;
			yield return null;
		} while (true);
		if (hatchTime > hatchDelay) {
			yield return new WaitForSeconds(hatchTime - hatchDelay);
		}
	}

	/// <summary>
	/// Spawns one unit of this row at the given place. A still free reserved cell is preferred,
	/// then any cell of the zone checked without a path. If the place's spawn cell is unusable or
	/// no cell is found, a new SpawnPlace holding only the zone is used, so the unit appears
	/// directly on a free zone cell with no door or hatch.
	/// </summary>
	public static IEnumerator SpawnUnitAtPlace(SpawnInfo info, SpawnPlace place, IgAutoSpawn.PreparedSpawn prepared, object locker)
	{
		if (!place.CheckSpawnZone()) {
			yield break;
		}
		var cell = IgCoord.invalid;
		if (place.CheckSpawnPlaceCell()) {
			// Проверяем что прошлый префаб корректен
			if (prepared != null && CheckSpawnCell(IgCoord.invalid, prepared.endPoint)) {
				cell = prepared.endPoint;
			}
			else {
				cell = FindSpawnCell(info, place, true);
			}
		}

		var p = place;
		if (!cell.isValid) {
			p = new SpawnPlace();
			p.spawnZone = place.spawnZone;
			cell = FindSpawnCellSimple(info, p, IgCoord.invalid, CheckSpawnCell);
			if (!cell.isValid) {
				yield break;
			}
		}

		TurnSpawnInfo turnInfo = new TurnSpawnInfo();
		turnInfo.info = info;
		yield return SpawnUnitToCell(turnInfo, true, p, cell, locker, null);
	}

	/// <summary>
	/// Collects up to number distinct cells before spawning anything. For a hatch place each unit
	/// gets three tries for a cell that has a manual path from the spawn cell, and is skipped after
	/// three failures; for other places the search stops at the first failure. The units then spawn
	/// one after another and always walk to their cells.
	/// </summary>
	public static IEnumerator SpawnUnitsAtPlace(SpawnInfo info, SpawnPlace place, int number, object locker)
	{
		List<IgCoord> cells = new List<IgCoord>();
		var initCell = IgCoord.invalid;
		if (place.CheckSpawnZone() && place.CheckSpawnPlaceCell()) {
			initCell = place.GetSpawnCell();
		}
		for (int i = 0; i < number; ++i) {
			if (place.hatch != null) {
				for (int j = 0; j < 3; ++j) {
					IgCoord c = FindSpawnCell(info, place, true);
					if (!c.isValid) continue;
					var path = IgCombat.BuildManualPath(initCell, c);
					if (path.Count == 0) continue;
					if (cells.Contains(c)) continue;
					cells.Add(c);
					break;
				}
				continue;
			}
			var r = FindSpawnCellSimple(info, place, IgCoord.invalid, (a, b) => CheckSpawnCellForcePath(a, b) && !cells.Contains(b));
			if (!r.isValid) break;
			cells.Add(r);
		}
		if (cells.Count == 0) {
			yield break;
		}
		foreach (IgCoord cell in cells) {
			TurnSpawnInfo turnInfo = new TurnSpawnInfo();
			turnInfo.info = info;
			yield return SpawnUnitToCell(turnInfo, true, place, cell, locker, null);
		}
	}

	/// <summary>
	/// Unlike SpawnFromList, units go to any enabled place with a reachable cell instead of the
	/// place named in their row.
	/// </summary>
	public IEnumerator ForceSpawnFromList(SpawnPlace[] spawnPlaces, object locker, Action<IgUnit> onSpawn, IgTeam alliesTeam)
	{
		// принудительный спавн активируется только при полностью убитом отряде врагов
		if (IgMissionScript.AllEnemiesIsDead(alliesTeam) && turnSpawn.Count > 0) {
			yield return ForceSpawnFromList(spawnPlaces, disabledSpawns, turnSpawn, int.MaxValue, IsMissionFinished, locker, onSpawn);
		}
	}

	/// <summary>
	/// Each entry tries a random enabled place and a cell reachable from its spawn cell, spawning a
	/// fresh entry without reservation or boss. Entries that got no cell are moved to the front
	/// through pos and everything after them is removed. maxCount counts down the units spawned; 0
	/// spawns none.
	/// </summary>
	public static IEnumerator ForceSpawnFromList(SpawnPlace[] spawnPlaces, List<string> disabledPlaces, List<TurnSpawnInfo> list, int maxCount, Func<bool> isFinished, object locker, Action<IgUnit> onSpawn)
	{
		int pos = 0;
		int spawnCounter = maxCount;
		for (int i = 0; i < list.Count && !isFinished() && (spawnCounter != 0); ++i) {
			SpawnInfo info = list[i].info;
			SpawnPlace place = FindAnySpawnPlace(spawnPlaces, disabledPlaces);
			IgCoord cell = FindSpawnCell(info, place, false);
			if (!cell.isValid) {
				list[pos++] = list[i];
				continue;
			}
			TurnSpawnInfo turnInfo = new TurnSpawnInfo();
			turnInfo.info = info;
			yield return SpawnUnitToCell(turnInfo, false, place, cell, locker, onSpawn);
			spawnCounter -= 1;
		}
		if (pos < list.Count) {
			list.RemoveRange(pos, list.Count - pos);
		}
	}

	/// <summary>
	/// A place with a spawn cell (door transform or hatch) creates the unit there and the caller
	/// walks it to cell; without one the unit appears on cell. Returns null when the spawn cell
	/// cannot be resolved. Reserved parameters are reused with the new angle and position, and the
	/// squad always comes from the place.
	/// </summary>
	private static IgUnit SpawnUnitAtCell(SpawnInfo info, IgAutoSpawn.PreparedSpawn prepared, SpawnPlace place, IgCoord cell, Action<IgUnit> onSpawn)
	{
		var spawnPlaceCell = cell;
		// критично для хэтча вызывать первым
		float angle = place.GetSpawnAngle();
		if (place.HasSpawnCell()) {
			spawnPlaceCell = place.GetSpawnCell();
			if (!spawnPlaceCell.isValid)  // спавн-ячейка занята?
				return null;
		}
		IgSpawn.SpawnParameters spars;
		if (prepared == null) {
			spars = info.CreateSpawnParameters((spawnPlaceCell), angle);
		}
		else {
			spars = prepared.spars;
			spars._angle = angle;
			spars._position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(spawnPlaceCell);
		}
		spars._squad = place.squad;
		var unit = SpawUnit(spars, place.hideState, onSpawn);
		return unit;
	}

	/// <summary>
	/// A hatch place goes through SpawnHatchGroup with a one-entry group. Otherwise the unit is
	/// created, linked to its boss, moved (walking whenever forceWalk is set or it had a
	/// reservation) and shown. Rows with aiAction then run an AI action for the unit.
	/// </summary>
	private static IEnumerator SpawnUnitToCell(TurnSpawnInfo turnInfo, bool forceWalk, SpawnPlace place, IgCoord cell, object locker, Action<IgUnit> onSpawn)
	{
		IgUnit unit = null;
		if (place.isHatch) {
			List<ReadyToSpawn> groupSpawns = new List<ReadyToSpawn>();
			groupSpawns.Add(new ReadyToSpawn() {
				place = place,
				info = turnInfo,
				spawnCell = cell
			});
			yield return SpawnHatchGroup(groupSpawns, onSpawn);
			unit = groupSpawns[0].unit;
		}
		else {
			unit = SpawnUnitAtCell(turnInfo.info, turnInfo.prepared, place, cell, onSpawn);
			if (unit == null) { yield break; }

			turnInfo.OnUnitSpawn(unit);

			yield return SpawnUnitMove(unit, forceWalk || turnInfo.prepared != null, place, cell);
			ShowUnitState(unit);
		}
		if (turnInfo.info.aiAction && unit != null) {
			yield return IgMissionScript.SpawnAIAction(unit, locker);
		}
	}

	/// <summary>
	/// Skipped in turbo mode or when the game blocks the AI camera for this unit; a negative
	/// place.zoom (the default -1) keeps the current zoom.
	/// </summary>
	private static IEnumerator CameraToSpawnUnit(IgUnit unit, SpawnPlace place, IgCoord cell)
	{
		if (!IgSingletonMonoBehaviour<IgCombat>.i.turboMode && !IgSingletonMonoBehaviour<IgGame>.i.IsBlockedAICamera(unit)) {
			Vector3 pos = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(cell);
			IgCameraTask task = new IgCameraLookAt(pos, 1f);
			if (place.zoom >= 0f) {
				task = task & new IgCameraZoom(place.zoom, 1f);
			}
			yield return IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(task);
		}
	}

	/// <summary>
	/// Does nothing when the unit already stands on the target; otherwise camera, open door, walk,
	/// close door, in that order, so the door fences are open while the unit walks.
	/// </summary>
	private static IEnumerator SpawnUnitMove(IgUnit unit, bool forceWalk, SpawnPlace place, IgCoord cell)
	{
		if (unit.coord == cell) {
			yield break;
		}
		yield return CameraToSpawnUnit(unit, place, cell);
		yield return place.OpenSpawnDoor();
		yield return SpawnWalk(unit, cell, forceWalk);
		yield return place.CloseSpawnDoor();
	}

	/// <summary>
	/// The cell must be valid, on the graph and unlocked; when fromCell is valid and different, a
	/// graph path from it is also required.
	/// </summary>
	private static bool CheckSpawnCell(IgCoord fromCell, IgCoord moveCell)
	{
		if (!SpawnPlace.CheckCell(moveCell)) {
			return false;
		}

		if (fromCell.isValid && fromCell != moveCell && !CheckPath(fromCell, moveCell)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only the target cell is checked; fromCell is ignored, so no path is required.
	/// </summary>
	private static bool CheckSpawnCellForcePath(IgCoord fromCell, IgCoord moveCell)
	{
		if (!SpawnPlace.CheckCell(moveCell)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// False when either cell has no graph node; otherwise the result of the graph's path search.
	/// </summary>
	private static bool CheckPath(IgCoord from, IgCoord to)
	{
		var graph = IgSingletonMonoBehaviour<IgGame>.i.graph;
		int fromNodeIndex = graph.FindNodeIndexAt(from);
		int toNodeIndex = graph.FindNodeIndexAt(to);

		if (fromNodeIndex < 0 || toNodeIndex < 0) {
			return false;
		}

		int[] path;
		return IgSingletonMonoBehaviour<IgGame>.i.graph.FindPath(fromNodeIndex, toNodeIndex, out path);
	}

	#endregion

	#region dynamic wave

	/// <summary>
	/// Moves on only when the current wave is not the last and either no wave has started yet (wave
	/// 0) or CheckEndWave holds. Example: the first call moves from wave 0 to 1 whenever the table
	/// is not empty.
	/// </summary>
	private bool NextWave(IgTeam alliesTeam)
	{
		if (IsFinalWave() || (GetCurrentWave() > 0 && !CheckEndWave(alliesTeam))) {
			return false;
		}

		SetCurrentWave(GetCurrentWave() + 1);

		if (GetCurrentWave() == 6) {
			IgMissionScript.SpecialMissionAward(1);
		}
		return true;
	}

	/// <summary>
	/// The turn advances when a new wave starts or on the player team's turn. A new wave always
	/// advances, because SetCurrentWave clears preparedNextTurnSpawns; otherwise an early advance
	/// by PrepareNextTurnSpawns is consumed here instead of repeated.
	/// </summary>
	public void DoTurn(IgTeam team, IgTeam alliesTeam)
	{
		if (NextWave(alliesTeam) || team.isPlayerTeam) {
			if (!preparedNextTurnSpawns) {
				NextTurnSpawns();
			}
			preparedNextTurnSpawns = false;
		}
	}

	/// <summary>
	/// Advances the turn ahead of time so cells can be reserved before the spawns happen; returns
	/// false when that was already done for this turn.
	/// </summary>
	public bool PrepareNextTurnSpawns(IgTeam alliesTeam)
	{
		NextWave(alliesTeam);

		if (preparedNextTurnSpawns) {
			return false;
		}

		NextTurnSpawns();
		preparedNextTurnSpawns = true;
		return true;
	}
	#endregion

	#region disable spawn

	/// <summary>
	/// Repeated calls with the same name do nothing. Removes the place's table rows from the wave
	/// and its pending units; from nextTurnSpawn it also removes reserved entries forced to that
	/// place.
	/// </summary>
	public void DisableSpawn(string spawn)
	{
		if (disabledSpawns.Contains(spawn)) {
			return;
		}
		disabledSpawns.Add(spawn);

		waveSpawns.RemoveAll(x => x.spawn == spawn);
		turnSpawn.RemoveAll(x => x.info.spawn == spawn);
		if (nextTurnSpawn != null) {
			nextTurnSpawn.RemoveAll(x => x.info.spawn == spawn || (x.prepared != null && x.forceSpawn == spawn));
		}
	}
	#endregion


	/// <summary>
	/// Derives the round from the share of starting enemies still alive, using integer division,
	/// and never returns less than the current wave. Example: 10 at start and 6 alive give 4 -
	/// 24/10 = 2; all alive give 0, raised to 1; none alive give 5.
	/// </summary>
	public int AssaultRoundNumber(IgUnit[] startEnemies)
	{
		int amount = 0;
		foreach (IgUnit u in startEnemies) {
			if (u != null && u.alive) amount++;
		}
		int r = 4 - (amount * 4) / startEnemies.Length;
		if (r <= 0) r = 1;
		if (amount == 0) r = 5;
		if (r < GetCurrentWave()) return GetCurrentWave();
		return r;
	}

	public static int BreakThroughRoundNumber(int distanceAtStart, IgZone destination)
	{
		return BreakThroughRoundNumber(distanceAtStart, destination, null);
	}

	/// <summary>
	/// The closer the nearest player unit is to the destination, the higher the round, clamped to
	/// 1..4. Example: start distance 20 and now 9 give 4 - 36/20 = 3.
	/// </summary>
	public static int BreakThroughRoundNumber(int distanceAtStart, IgZone destination, IgDoorControl[] doors)
	{
		int amount = BreakThroughDistance(destination, doors);
		return Mathf.Clamp(4 - (amount * 4) / distanceAtStart, 1, 4);
	}

	public static int BreakThroughDistance(IgZone destination)
	{
		return BreakThroughDistance(destination, null);
	}

	/// <summary>
	/// With doors given, the grid's door fences are backed up, replaced by fences of the given
	/// doors that are closed, and restored after measuring. Returns the smallest graph distance
	/// from any player-team unit to the destination cells, or int.MaxValue when none reaches it.
	/// </summary>
	public static int BreakThroughDistance(IgZone destination, IgDoorControl[] doors)
	{
		object copy = null;
		if (doors != null) {
			copy = IgSingletonMonoBehaviour<IgGrid>.i.BackupDoorFences();
			IgSingletonMonoBehaviour<IgGrid>.i.ClearDoorFences();
			foreach (IgDoorControl dc in doors) {
				if (dc.door.isOpen) continue;
				dc.door.AddFencesToGrid(new IgCoord[0], -1);
			}
			IgSingletonMonoBehaviour<IgGame>.i.OnUpdateFences();
		}

		// идем до первого, теперь нужно найти ближайший узел при блокировке дверей.
		int distance = int.MaxValue;
		if (IgUnit.units != null) {
			foreach (IgUnit u in IgUnit.units) {
				if (u == null || u.originalTeam == null || !u.originalTeam.isPlayerTeam) continue;
				int x;
				// x receives the distance to the nearest destination node; units for which no
				// valid node is found are skipped.
				IgGraph.Node nearestNode = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNearestNode(u.coord, destination.cells, (c) => false, out x);
				if (!nearestNode.isValid) continue;

				IgMath.UpdateMin(ref distance, x);
			}
		}

		if (doors != null) {
			IgSingletonMonoBehaviour<IgGrid>.i.RestoreDoorFences(copy);
			IgSingletonMonoBehaviour<IgGame>.i.OnUpdateFences();
		}
		return distance;
	}

	/// <summary>
	/// 5 minus the living targets, clamped to 1..4. Example: 3 alive give 2; 0 alive give 5,
	/// clamped to 4.
	/// </summary>
	public static int HeadHunterRoundNumber(IgUnit[] targets)
	{
		int amount = 0;
		foreach (IgUnit u in targets) {
			if (u != null && u.alive) amount++;
		}
		int r = Mathf.Clamp(5 - amount, 1, 4);
		return r;
	}

	/// <summary>
	/// Counts terminals whose state is false, then uses the same formula as HeadHunterRoundNumber.
	/// </summary>
	public static int SabotageRoundNumber(IgSwitch[] terminals)
	{
		int amount = 0;
		foreach (IgSwitch t in terminals) {
			if (t != null && t.state == false) amount++;
		}
		int r = Mathf.Clamp(5 - amount, 1, 4);
		return r;
	}

	/// <summary>
	/// Infinite mode. Each spawn call is capped by the free enemy slots counted at that moment.
	/// Pending units spawn first. If roundNumber reports a new wave, the rest are force-spawned at
	/// any place, the wave is switched and the next batch discarded. A next batch of every row of
	/// the wave is then built and spawned, part of the remainder is queued in turnSpawn, and
	/// finally the locker's spawn lock is released.
	/// </summary>
	public IEnumerator SpawnFromListInfinity(SpawnPlace[] spawnPlaces, int maxEnemyUnits, IgMissionScript locker, Func<int> roundNumber, Action onChangeWave, Action<IgUnit> onSpawn)
	{
		yield return SpawnFromList(spawnPlaces, turnSpawn, GetNumberUnitsToSpawnInfinity(maxEnemyUnits), IsMissionFinished, locker, onSpawn);
		int wave = roundNumber();
		if (wave != GetCurrentWave()) {
			yield return ForceSpawnFromList(spawnPlaces, disabledSpawns, turnSpawn, GetNumberUnitsToSpawnInfinity(maxEnemyUnits), IsMissionFinished, locker, onSpawn);

			SetCurrentWave(wave);

			//чтобы подготовленные не начали спавнится.......
			nextTurnSpawn = null;
			if (onChangeWave != null) { onChangeWave(); }
		}

		if (nextTurnSpawn == null) {
			nextTurnSpawn = new List<TurnSpawnInfo>();
			CreateTurnSpawns(-1, nextTurnSpawn);
		}

		yield return SpawnFromList(spawnPlaces, nextTurnSpawn, GetNumberUnitsToSpawnInfinity(maxEnemyUnits), IsMissionFinished, locker, onSpawn);

		// Only as many leftovers as there are free slots now go into turnSpawn; the rest are
		// discarded with nextTurnSpawn. Example: cap 8 and 5 living enemies queue at most 3.
		int c = Mathf.Min(GetNumberUnitsToSpawnInfinity(maxEnemyUnits), nextTurnSpawn.Count);
		for (int i = 0; i < c; ++i) {
			turnSpawn.Add(nextTurnSpawn[i]);
		}
		nextTurnSpawn = null;

		// Lets the next PrepareSpawnsInfinity roll a new boss replacement.
		nextTurnReplaceBossPrepared = false;

		locker.UnlockSpawn();
	}

	/// <summary>
	/// Free enemy slots: the cap minus living AI-team units, never below 0.
	/// </summary>
	private static int GetNumberUnitsToSpawnInfinity(int maxEnemyUnits)
	{
		int enemyUnits = Array.FindAll(IgUnit.units, (IgUnit u) => u.originalTeam.isAITeam && u.alive).Length;
		return Mathf.Max(maxEnemyUnits - enemyUnits, 0);
	}

	/// <summary>
	/// Mirrors SpawnFromListInfinity but only reserves cells. All reservations share one prepared
	/// list, so the free-slot cap limits them together: pending units first, then on a wave change
	/// any-place cells for the pending units not yet reserved, then the next batch. The boss roll
	/// is made once per cycle; if it picked a boss and no reserved entry holds one, stale
	/// reservations are cleared and a random reserved entry becomes the boss.
	/// </summary>
	public void PrepareSpawnsInfinity(SpawnPlace[] spawnPlaces, int maxEnemyUnits, Func<int> roundNumber, Action onChangeWave, List<TurnSpawnInfo> prepared)
	{
		int enemyUnits = GetNumberUnitsToSpawnInfinity(maxEnemyUnits);

		UpdatePrepareSpawnFromList(spawnPlaces, turnSpawn, enemyUnits, prepared);
		int wave = roundNumber();
		if (wave != GetCurrentWave()) {
			var list = new List<TurnSpawnInfo>();
			foreach (TurnSpawnInfo i in turnSpawn) {
				// Matched by PreparedSpawn reference, so entries already reserved in this pass are
				// not reserved again.
				if (i.prepared == null || !prepared.Exists(x => x.prepared == i.prepared)) {
					list.Add(i);
				}
			}
			UpdatePreapareForceSpawnFromList(spawnPlaces, disabledSpawns, list, enemyUnits, prepared);

			SetCurrentWave(wave);

			//чтобы подготовленные не начали спавнится.......
			nextTurnSpawn = null;
			if (onChangeWave != null) { onChangeWave(); }
		}

		if (nextTurnSpawn == null) {
			nextTurnSpawn = new List<TurnSpawnInfo>();
			CreateTurnSpawns(-1, nextTurnSpawn);
		}

		UpdatePrepareSpawnFromList(spawnPlaces, nextTurnSpawn, enemyUnits, prepared);

		if (!nextTurnReplaceBossPrepared) {
			nextTurnReplaceBoss = FindReplaceBoss();
			nextTurnReplaceBossPrepared = true;
		}
		if (nextTurnReplaceBoss != null && prepared.Count > 0) {
			if (!prepared.Exists(x => x.bossReplace != null)) {
				ClearLastPrepared(turnSpawn, prepared);
				ClearLastPrepared(nextTurnSpawn, prepared);
				ReplaceBoss(prepared, nextTurnReplaceBoss);
			}
		}
	}

	/// <summary>
	/// Entries reserved in an earlier pass but not in this one lose their reservation, forced place
	/// and boss.
	/// </summary>
	private static void ClearLastPrepared(List<TurnSpawnInfo> list, List<TurnSpawnInfo> prepared)
	{
		foreach (var i in list) {
			if (i.prepared != null && !prepared.Contains(i)) {
				i.ClearPrepared();
			}
		}
	}

	/// <summary>
	/// Stops once prepared reaches maxCount. An earlier reservation is kept only if it was not
	/// forced to another place and its cell is still free and unclaimed; a new cell only has to be
	/// unclaimed by another reservation.
	/// </summary>
	private static void UpdatePrepareSpawnFromList(SpawnPlace[] spawnPlaces, List<TurnSpawnInfo> list, int maxCount, List<TurnSpawnInfo> prepared)
	{
		foreach (var turnInfo in list) {
			if (prepared.Count >= maxCount) {
				break;
			}

			SpawnInfo info = turnInfo.info;

			SpawnPlace place = FindSpawnPlace(spawnPlaces, info.spawn);
			if (place == null) {
				continue;
			}
			if (!place.CheckSpawnZone()) {
				continue;
			}

			var prev = turnInfo.prepared;
			// Проверяем что прошлый префаб корректен
			if (prev != null && turnInfo.forceSpawn == null && CheckSpawnCell(IgCoord.invalid, prev.endPoint) && CheckPreparedCell(prepared, prev.endPoint)) {
				prepared.Add(turnInfo);
				continue;
			}

			IgCoord cell = FindSpawnCellSimple(info, place, IgCoord.invalid, (f, c) => CheckPreparedCell(prepared, c));
			if (!cell.isValid) {
				continue;
			}
			UpdatePreparedSpawn(turnInfo, cell, null);
			if (turnInfo.prepared == null) {
				continue;
			}
			prepared.Add(turnInfo);
		}
	}

	/// <summary>
	/// The first call creates parameters at the cell facing angle 0; later calls only move them.
	/// forceSpawn is always overwritten, and null means the row's own place. A row without stat ids
	/// leaves prepared null, which callers skip.
	/// </summary>
	private static void UpdatePreparedSpawn(TurnSpawnInfo turnInfo, IgCoord cell, string forceSpawn)
	{
		if (turnInfo.prepared == null) {
			IgAutoSpawn.PreparedSpawn newPrepared = new IgAutoSpawn.PreparedSpawn();
			newPrepared.spars = turnInfo.info.CreateSpawnParameters(cell, 0);
			if (newPrepared.spars == null) {
				return;
			}
			turnInfo.prepared = newPrepared;
		}
		else {
			turnInfo.prepared.spars._position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(cell);
		}
		turnInfo.prepared.endPoint = cell;
		turnInfo.forceSpawn = forceSpawn;
	}

	/// <summary>
	/// An entry already forced to a still enabled place keeps its cell when free, or takes another
	/// unclaimed cell of that place. Otherwise a random enabled place with an unclaimed cell is
	/// chosen and recorded as the entry's forced place.
	/// </summary>
	private static void UpdatePreapareForceSpawnFromList(SpawnPlace[] spawnPlaces, List<string> disabledPlaces, List<TurnSpawnInfo> list, int maxCount, List<TurnSpawnInfo> prepared)
	{
		foreach (var turnInfo in list) {
			if (prepared.Count >= maxCount) {
				break;
			}

			SpawnInfo info = turnInfo.info;
			var prev = turnInfo.prepared;
			if (prev != null && turnInfo.forceSpawn != null && !disabledPlaces.Contains(turnInfo.forceSpawn)) {
				SpawnPlace p = FindSpawnPlace(spawnPlaces, turnInfo.forceSpawn);
				if (p != null && CheckSpawnCell(IgCoord.invalid, prev.endPoint) && CheckPreparedCell(prepared, prev.endPoint)) {
					prepared.Add(turnInfo);
					continue;
				}
				IgCoord forcedCell = FindSpawnCellSimple(info, p, IgCoord.invalid, (f, c) => CheckPreparedCell(prepared, c));
				if (forcedCell.isValid) {
					prev.spars._position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(forcedCell);
					prev.endPoint = forcedCell;
					prepared.Add(turnInfo);
					continue;
				}
			}

			IgCoord cell;
			SpawnPlace place = FindAnySpawnPlaceSimple(info, spawnPlaces, disabledPlaces, (f, c) => CheckPreparedCell(prepared, c), out cell);
			if (place == null) {
				continue;
			}

			UpdatePreparedSpawn(turnInfo, cell, place.name);
			if (turnInfo.prepared == null) {
				continue;
			}
			prepared.Add(turnInfo);
		}
	}

	/// <summary>
	/// Returns the first enabled place, in random order, with a cell accepted by checkCell, and
	/// that cell in cell; null with an invalid cell otherwise.
	/// </summary>
	private static SpawnPlace FindAnySpawnPlaceSimple(SpawnInfo info, SpawnPlace[] spawnPlaces, List<string> disabledPlaces, Func<IgCoord, IgCoord, bool> checkCell, out IgCoord cell)
	{
		cell = IgCoord.invalid;
		if (spawnPlaces == null) return null;
		SpawnPlace[] sp = IgUtils.ArrayClone(spawnPlaces);
		IgUtils.ArrayShuffle(sp);
		foreach (SpawnPlace s in sp) {
			if (disabledPlaces.Contains(s.name)) continue;

			cell = FindSpawnCellSimple(info, s, IgCoord.invalid, checkCell);
			if (cell.isValid) {
				return s;
			}
		}
		return null;
	}

	/// <summary>
	/// True when no reservation in the list uses c; every entry added by the prepare methods has a
	/// non-null prepared, which the lookup relies on.
	/// </summary>
	private static bool CheckPreparedCell(List<TurnSpawnInfo> prepared, IgCoord c)
	{
		return (prepared.Find(x => x.prepared.endPoint == c) == null);
	}

	private static bool CheckPreparedCell(List<IgAutoSpawn.PreparedSpawn> prepared, IgCoord c)
	{
		return (prepared.Find(x => x.endPoint == c) == null);
	}

	#region boss replace

	/// <summary>
	/// In the game mode checked here, only rows of wave 8 drop a chest; in other modes the table
	/// stays unchanged.
	/// </summary>
	public void SetupDropChestForRoundMissions()
	{
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam) {
			return;
		}
		foreach (var spawn in spawns) {
			spawn.dropChest = (spawn.wave == 8);
		}
	}

	/// <summary>
	/// Returns null outside the checked game mode or when the "minibosses_dlc" content is not
	/// active. Candidates are bosses with no living spawned unit; dead references are cleared. The
	/// chance in percent is min(min + t² * factor, max) with t = combat turn + 1. Example: min 5,
	/// factor 0.5 and turn 3 give t = 4 and 5 + 8 = 13%.
	/// </summary>
	private BossInfo FindReplaceBoss()
	{
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam) {
			return null;
		}

		// если dlc не подключено
		if (!IgDLC.IsDLCActive("minibosses_dlc")) {
			return null;
		}

		List<BossInfo> allowReplaces = new List<BossInfo>();
		foreach (var boss in bosses) {
			if (boss.spawnedUnit == null || boss.spawnedUnit.dead) {
				boss.spawnedUnit = null;
				allowReplaces.Add(boss);
			}
		}
		if (allowReplaces.Count == 0) {
			return null;
		}

		IgDatabase.GeneralVariables param = IgSingletonClassic<IgDatabase>.i.GetGeneralVariables();

		float t = IgSingletonMonoBehaviour<IgCombat>.i.turn + 1;
		float p = Mathf.Min(param.bossReplaceProbabilityMin + t * t * param.bossReplaceProbabilityFactor, param.bossReplaceProbabilityMax);
		if (UnityEngine.Random.Range(0f, 100f) >= p) {
			return null;
		}

		return allowReplaces[UnityEngine.Random.Range(0, allowReplaces.Count)];
	}

	/// <summary>
	/// Infinite mode's next batch; null means it is rebuilt from the whole wave on the next call.
	/// </summary>
	[Serialize]
	private List<TurnSpawnInfo> nextTurnSpawn;
	/// <summary>
	/// Caches one boss roll per prepare cycle; SpawnFromListInfinity clears the flag after
	/// spawning.
	/// </summary>
	[Serialize]
	private bool nextTurnReplaceBossPrepared;
	[Serialize]
	private BossInfo nextTurnReplaceBoss;
	/// <summary>
	/// Bosses read from the JSON; their spawnedUnit marks which ones are in play.
	/// </summary>
	[Serialize]
	private List<BossInfo> bosses = new List<BossInfo>();

	/// <summary>
	/// Rolls a boss and puts it on a random reserved entry of turnSpawn; does nothing when none is
	/// reserved or no boss is picked.
	/// </summary>
	public void ReplaceBoss()
	{
		ReplaceBoss(turnSpawn);
	}

	private void ReplaceBoss(List<TurnSpawnInfo> list)
	{
		var prepared = list.Where(x => x.prepared != null).ToList();
		if (prepared.Count == 0) {
			return;
		}

		BossInfo boss = FindReplaceBoss();
		if (boss == null) {
			return;
		}
		ReplaceBoss(prepared, boss);
	}

	/// <summary>
	/// prepared must not be empty. Changes the chosen entry's spawn parameters to the boss stat,
	/// forces its money drop and records the boss so OnUnitSpawn can link the unit.
	/// </summary>
	private void ReplaceBoss(List<TurnSpawnInfo> prepared, BossInfo boss)
	{
		var i = prepared[UnityEngine.Random.Range(0, prepared.Count)];
		i.prepared.spars._statId = boss.statId;
		i.prepared.spars.forceDropMoney = true;
		i.bossReplace = boss;
	}

	/// <summary>
	/// Repeats walking steps until the unit is dead, on dst or unable to move. Without forceWalk it
	/// builds a path with step costs ignored (the static flag is reset right after) and follows it;
	/// with forceWalk it uses UnitWalkSeriously. A failed step ends the walk, and each step waits
	/// while the unit is busy.
	/// </summary>
	private static IEnumerator SpawnWalk(IgUnit unit, IgCoord dst, bool forceWalk)
	{
		while (unit.alive && unit.coord != dst && unit.canMove) {
			if (!forceWalk) {
				IgCombat.PathDetails path = new IgCombat.PathDetails();
				IgCombat.pathBuildIgnoreStepCost = true;
				IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(dst.id), path);
				IgCombat.pathBuildIgnoreStepCost = false;

				if (!IgCombat.FollowPath(unit, path, true, true)) {
					break;
				}
			}
			else {
				if (!IgMissionScript.UnitWalkSeriously(unit, dst, (int)PathMode.GROUND)) {
					break;
				}
			}

			yield return IgMissionScript.WaitUnitBusy(unit);
		}
	}

	/// <summary>
	/// Makes one walk call, passing the extra true argument, and waits for the unit only if that
	/// call succeeded.
	/// </summary>
	private static IEnumerator SpawnWalkIgnoreObjects(IgUnit unit, IgCoord dst)
	{
		if (!IgMissionScript.UnitWalkSeriously(unit, dst, (int)PathMode.GROUND, true)) {
			yield break;
		}
		yield return IgMissionScript.WaitUnitBusy(unit);
	}

	/// <summary>
	/// A spawn place set up in the scene. A door place spawns on its zone cells, optionally from a
	/// place transform and through doorZone's door and fences. A hatch place (hatch names a scene
	/// object) uses the cell under the zone transform and its graph neighbours.
	/// </summary>
	[Serializable]
	public class SpawnPlace
	{
		public IgZone spawnZone;
		public IgZone doorZone;
		public Transform place;
		public string spawnName;
		public int priority;
		public bool hideState;
		public string hatch;
		public string squad;
		public float zoom = -1f;

		/// <summary>
		/// The name matched against SpawnInfo.spawn and disabledSpawns: spawnName when set, else
		/// the zone's name, else empty.
		/// </summary>
		public string name
		{
			get {
				if (!string.IsNullOrEmpty(spawnName)) return spawnName;
				return spawnZone != null ? spawnZone.name : string.Empty;
			}
		}

		public bool isHatch
		{
			get { return !string.IsNullOrEmpty(hatch); }
		}

		public IgCoord GetHatchCell()
		{
			return spawnZone != null ? FindCell(spawnZone.transform) : IgCoord.invalid;
		}

		public IgCoord[] SpawnZoneCells()
		{
			if (isHatch) {
				return MakeHatchCells(GetHatchCell(), true);
			}
			return spawnZone != null ? spawnZone.cells : null;
		}

		/// <summary>
		/// Returns up to five cells: the hatch cell when asked, plus each of the four neighbours
		/// that has a graph node. Null when the hatch cell is invalid.
		/// </summary>
		private static IgCoord[] MakeHatchCells(IgCoord hatchCell, bool addHatchCell)
		{
			if (!hatchCell.isValid) {
				return null;
			}
			IgCoord[] cells = new IgCoord[5];
			int count = 0;
			if (addHatchCell) {
				cells[count++] = hatchCell;
			}
			for (int side = 0; side < 4; ++side) {
				IgCoord c = hatchCell.NeighbourCoord((IgSide)side);
				if (IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(c) < 0) continue;
				cells[count++] = c;
			}
			Array.Resize(ref cells, count);
			return cells;
		}

		/// <summary>
		/// For a hatch the neighbours come in random order and the hatch cell last, so it is used
		/// only when no neighbour passes. Other places return a shuffled copy, leaving the zone's
		/// own array in order.
		/// </summary>
		public IgCoord[] ShuffleSpawnZoneCells()
		{
			if (isHatch) {
				IgCoord hatchCell = GetHatchCell();
				IgCoord[] hatchCells = MakeHatchCells(hatchCell, false);
				IgUtils.ArrayShuffle(hatchCells);
				IgUtils.ArrayAppend(ref hatchCells, hatchCell);
				return hatchCells;
			}
			if (spawnZone == null) {
				return null;
			}
			IgCoord[] cells = IgUtils.ArrayClone(spawnZone.cells);
			IgUtils.ArrayShuffle(cells);
			return cells;
		}

		/// <summary>
		/// Every zone cell must have a graph node (locks are not checked here), and a place with a
		/// spawn cell must resolve it.
		/// </summary>
		public bool CheckSpawnZone()
		{
			IgCoord[] cells = SpawnZoneCells();
			if (cells == null) {
				return false;
			}
			foreach (IgCoord c in cells) {
				if (IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(c) < 0) {
					return false;
				}
			}
			if (HasSpawnCell() && !GetSpawnCell().isValid) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Indices of the grid fences that touch any doorZone cell; null without a doorZone.
		/// </summary>
		private int[] FindFences()
		{
			if (doorZone == null) {
				return null;
			}
			int[] fences = new int[0];
			IgGrid grid = IgSingletonMonoBehaviour<IgGrid>.instance;
			for (int i = 0; i < grid.fenceCount; ++i) {
				if (CheckFence(grid.GetFence(i))) {
					IgUtils.ArrayAppendUnique(ref fences, i);
				}
			}
			return fences;
		}

		private bool CheckFence(IgGrid.Fence fence)
		{
			return doorZone.Check(new IgCoord(fence.cellCoord1)) || doorZone.Check(new IgCoord(fence.cellCoord2));
		}

		/// <summary>
		/// true enables the door fences and false disables them; the game is notified after the
		/// change. Callers open and close them in pairs around searches and walks.
		/// </summary>
		public void SetFencesState(bool closeFence)
		{
			int[] fences = FindFences();
			if (fences == null) {
				return;
			}
			IgGrid grid = IgSingletonMonoBehaviour<IgGrid>.instance;
			foreach (int f in fences) {
				grid.EnableFence(f, closeFence);
			}
			IgSingletonMonoBehaviour<IgGame>.i.OnUpdateFences();
		}

		public bool HasSpawnCell()
		{
			if (isHatch) {
				return true;
			}
			return place != null;
		}

		/// <summary>
		/// A hatch uses its hatch cell, a door place the graph node under its transform; invalid
		/// when that position has no node.
		/// </summary>
		public IgCoord GetSpawnCell()
		{
			if (!HasSpawnCell()) {
				return IgCoord.invalid;
			}
			if (isHatch) {
				return GetHatchCell();
			}
			return FindCell(place);
		}

		/// <summary>
		/// Cells of a zone on the place object that pass CheckCell; null when there is no place, no
		/// such zone or it is the spawn zone itself.
		/// </summary>
		public IgCoord[] GetSpawnCells()
		{
			if (place == null) {
				return null;
			}
			IgZone zone = IgUtilsExtensions.GetComponentIfExist<IgZone>(place.gameObject);
			if (zone == null) {
				return null;
			}
			if (zone == spawnZone) {
				return null;
			}
			IgCoord[] cells = IgUtils.ArrayClone(zone.cells);
			IgUtils.ArrayRemoveIf(ref cells, x => !CheckCell(x));
			return cells;
		}

		/// <summary>
		/// Yaw of the place transform, else of the zone; spawnZone must be set when place is null.
		/// </summary>
		public float GetSpawnAngle()
		{
			if (place != null) {
				return place.eulerAngles.y;
			}
			return spawnZone.transform.eulerAngles.y;
		}

		public Vector3 GetSpawnCameraPosition()
		{
			return place != null ? place.position : spawnZone.transform.position;
		}

		/// <summary>
		/// A cell is usable when it is valid, has a graph node and that node is not locked.
		/// </summary>
		public static bool CheckCell(IgCoord cell)
		{
			if (!cell.isValid) {
				return false;
			}
			int index = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(cell);
			if (index < 0) {
				return false;
			}
			if (IgSingletonMonoBehaviour<IgGame>.i.graph.IsNodeLocked(index)) {
				return false;
			}
			return true;
		}

		private static IgCoord FindCell(Transform t)
		{
			if (t == null) {
				return IgCoord.invalid;
			}
			int index = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(t.position);
			if (index < 0) {
				return IgCoord.invalid;
			}
			return IgSingletonMonoBehaviour<IgGame>.i.graph[index].coord;
		}

		/// <summary>
		/// Opens the door component on doorZone (waiting for it) and then the fences;
		/// CloseSpawnDoor does the reverse order, fences first.
		/// </summary>
		public IEnumerator OpenSpawnDoor()
		{
			IgDoor door = IgUtilsExtensions.GetComponentIfExist<IgDoor>(doorZone);
			if (door != null) {
				yield return IgMissionScript.OpenDoor(door);
			}
			SetFencesState(false);
		}

		public IEnumerator CloseSpawnDoor()
		{
			IgDoor door = IgUtilsExtensions.GetComponentIfExist<IgDoor>(doorZone);
			SetFencesState(true);
			if (door != null) {
				yield return IgMissionScript.CloseDoor(door);
			}
		}

		public IEnumerator CameraToSpawnPlace()
		{
			if (!IgSingletonMonoBehaviour<IgCombat>.i.turboMode) {
				IgCameraTask task = new IgCameraLookAt(GetSpawnCameraPosition(), 1f);
				if (zoom >= 0f) {
					task = task & new IgCameraZoom(zoom, 1f);
				}
				yield return IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(task);
			}
		}

		/// <summary>
		/// True for a place without a spawn cell. Otherwise the cell must pass CheckCell, and a
		/// hatch cell must also have no drop object on it.
		/// </summary>
		public bool CheckSpawnPlaceCell()
		{
			if (!HasSpawnCell()) {
				return true;
			}
			IgCoord cell = GetSpawnCell();
			if (!CheckCell(cell)) {
				return false;
			}
			if (isHatch && IgSingletonMonoBehaviour<IgCombat>.i.FindDropObjectAt(cell) != null) {
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A pending unit paired with its resolved place, the cell chosen for it and the unit once
	/// spawned.
	/// </summary>
	public class ReadyToSpawn
	{
		public SpawnPlace place;
		public TurnSpawnInfo info;
		public IgUnit unit;
		public IgCoord spawnCell;

		/// <summary>
		/// With a reservation, returns its cell only if it passes both checks and invalid
		/// otherwise, with no search. Without one, searches the zone for a cell reachable from the
		/// place's spawn cell that checkCell also accepts.
		/// </summary>
		public IgCoord GetSpawnCell(Func<IgCoord, bool> checkCell)
		{
			if (info.prepared != null) {
				if (!checkCell(info.prepared.endPoint)) {
					return IgCoord.invalid;
				}
				if (!CheckSpawnCell(IgCoord.invalid, info.prepared.endPoint)) {
					return IgCoord.invalid;
				}
				return info.prepared.endPoint;
			}

			return FindSpawnCellSimple(info.info, place, place.GetSpawnCell(), (a, b) => checkCell(b) && CheckSpawnCell(a, b));
		}
	}

	#endregion

	#region hatchFx

	/// <summary>
	/// Distinct scene objects found by the group's hatch names; names that find nothing are
	/// skipped.
	/// </summary>
	private static List<GameObject> SelectHatches(List<ReadyToSpawn> places)
	{
		List<GameObject> hatches = new List<GameObject>();
		foreach (var g in places) {
			var o = IgGameObjectReference.Find(g.place.hatch);
			if (o == null) continue;
			if (hatches.Contains(o)) continue;
			hatches.Add(o);
		}
		return hatches;
	}

	/// <summary>
	/// Skipped in turbo mode or with no hatches; otherwise the camera looks at the average hatch
	/// position with zoom 0. Example: hatches at x 0 and 10 give x 5.
	/// </summary>
	private static IEnumerator CameraToSpawnHatches(List<GameObject> hatches)
	{
		if (IgSingletonMonoBehaviour<IgCombat>.i.turboMode || (hatches.Count <= 0)) {
			yield break;
		}
		Vector3 avg = Vector3.zero;
		foreach (var h in hatches) {
			avg += h.transform.position;
		}
		avg *= 1.0f / hatches.Count;

		IgCameraTask task = new IgCameraLookAt(avg, 1f) & new IgCameraZoom(0f, 1f);
		yield return IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(task);
	}

	/// <summary>
	/// Plays FX_HatchExplosion on each hatch that has that clip and returns the longest clip
	/// length, or 0 when none played.
	/// </summary>
	private static float StartHatchEffects(List<GameObject> hatches)
	{
		float time = 0;
		foreach (var h in hatches) {
			if (h.animation == null) continue;
			AnimationState t = h.animation["FX_HatchExplosion"];
			if (t == null) continue;
			IgMath.UpdateMax(ref time, t.length);
			h.animation.Play("FX_HatchExplosion");
		}
		return time;
	}

	#endregion
}
