/*
 * Tracks player achievement progress and completion, persists it, and maps achievement ids to
 * platform ids. Entries are built by reflection over nested types of IgAchievements, then scored
 * from a JSON table. Update marks event bits as pending and restarts a pass. Process then walks
 * entries round-robin, a few per Pulse or all at once when forced, raising points and completing
 * entries. Save flushes pending work before writing, and Load either replaces state or merges it
 * one-way.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

public class IgAchievementsManager {
	/// <summary>
	/// Round-robin cursor into achievements, and the number of entries left in the current pass;
	/// Update resets the latter to the full array length.
	/// </summary>
	private int current, unprocessed;
	private int processPerPulse;
	/// <summary>
	/// Union of event bits passed to Update since the last finished pass; cleared once unprocessed
	/// reaches zero.
	/// </summary>
	private uint eventsMask;
	private AchievementEntry[] achievements = new AchievementEntry[0];
	public int achievementsCount { get; private set; }
	/// <summary>
	/// Cache for totalScore; -1 means it must be recomputed, so completing an entry resets it.
	/// </summary>
	private int _totalScore = -1;
	public System.Action<IgAchievementInfo> onAchievement;

	public static readonly string PREFS_KEY = "ACHIEVEMENTS";
	public static readonly string dataFile = "Data/Achievements.json";

	private class AchievementData {
		public bool shown = false;
		public int points;
		public bool complete = false;
		public bool[] shared = new bool[0];
		public DateTimeOffset updateTime = DateTimeOffset.MinValue;

		public AchievementData() {
		}

		public void Copy( AchievementData o ) {
			this.shown = o.shown;
			this.points = o.points;
			this.complete = o.complete;
			this.updateTime = o.updateTime;
			this.shared = o.shared;
		}

		/// <summary>
		/// One-way merge used by Load: flags only go from false to true, points only rise, the time
		/// only moves forward, and shared grows to the longer length and is OR-ed. Returns true if
		/// anything changed, so a merge that adds nothing leaves the manager saved.
		/// </summary>
		public bool Update( AchievementData o ) {
			bool upd = false;
			if ( o.complete && o.complete != complete ) {
				this.complete = true;
				upd = true;
			}
			if ( o.shown && o.shown != shown ) {
				this.shown = true;
				upd = true;
			}
			if ( IgMath.UpdateMax( ref this.points, o.points ) ) {
				upd = true;
			}
			if ( o.updateTime > this.updateTime ) {
				this.updateTime = o.updateTime;
				upd = true;
			}
			int soLen = o.shared.Length;
			int thisLen = this.shared.Length;
			if ( soLen > thisLen ) {
				Array.Resize( ref this.shared, soLen );
				upd = true;
			}
			for ( int i = 0; i < soLen; i++ ) {
				if ( !this.shared[i] && o.shared[i] ) {
					this.shared[i] = true;
					upd = true;
				}
			}
			return upd;
		}
	}

	private class AchievementEntry : AchievementData {
		public IgAchievement achievement;
		public int num;

		public AchievementEntry() {
		}

		public int perc {
			get {
				if ( achievement.condition <= 0 )
					return 0;

				// Integer percent of condition. A non-zero count that rounds down is raised to 1,
				// e.g. condition 500 and points 3 give 300/500 = 0, reported as 1.
				int ret = (points * 100) / achievement.condition;
				if ( points > 0 && ret == 0 )
					return 1;
				if ( points < achievement.condition && ret == 100 )
					return 99;
				return ret;
			}
		}
	}

	[SaveGameSerialize]
	private class AchievementSaveData : AchievementData {
		public string id;

		public AchievementSaveData() {
		}
	}

	[SaveGameSerialize]
	private class AchievementsSaveData {
		public AchievementSaveData[] achs;

		public AchievementsSaveData() {
		}
	}

	/// <summary>
	/// Only the first achievementsCount entries are considered, so negative-num entries appended
	/// after them are never listed; the array is allocated at full size and then trimmed.
	/// </summary>
	public int[] availableAchievements {
		get {
			int[] ret = new int[achievementsCount];
			int j = 0;
			for ( int i = 0; i < this.achievementsCount; i++ ) {
				if ( achievements[i].achievement.isAvailable() )
					ret[j++] = i;
			}
			if ( j < ret.Length ) {
				Array.Resize( ref ret, j );
			}
			return ret;
		}
	}

	public int allAchievementsCount {
		get {
			return achievements.Length;
		}
	}

	public int totalScore {
		get {
			if ( _totalScore == -1 ) {
				_totalScore = 0;
				for ( int i = 0; i < achievementsCount; i++ ) {
					if ( achievements[i].complete ) {
						_totalScore += achievements[i].achievement.score;
					}
				}
			}
			return _totalScore;
		}
	}

	/// <summary>
	/// Reports entries that Process completed (it resets shown to false) and that SetShown has not
	/// yet acknowledged.
	/// </summary>
	public void ForeachUnshown( System.Action<IgAchievementInfo> act ) {
		for ( int i = 0; i < achievementsCount; i++ ) {
			AchievementEntry entry = achievements[i];
			if ( entry.complete && !entry.shown ) {
				act.Invoke( GetAchievement( i ) );
			}
		}
	}

	public void ForeachUpdated( Func<string, DateTimeOffset, bool> pred, System.Action<IgAchievementInfo> act ) {
		for ( int i = 0; i < achievementsCount; i++ ) {
			AchievementEntry entry = achievements[i];
			if ( pred.Invoke( entry.achievement.id, entry.updateTime ) ) {
				act.Invoke( GetAchievement( i ) );
			}
		}
	}

	public int Find( string id ) {
		return Array.FindIndex( achievements, x => x.achievement.id == id );
	}

	public int FindByServerId( string id ) {
		return Array.FindIndex( achievements, x => x.achievement.GetServerID() == id );
	}

	/// <summary>
	/// Negative indexes, including -1 from Find or FindByServerId, yield null instead of throwing.
	/// </summary>
	public IgAchievementInfo GetAchievement( int idx ) {
		if ( idx >= 0 ) {
			AchievementEntry entry = achievements[idx];
			return new IgAchievementInfo {
				idx = idx,
				id = entry.achievement.id,
				serverId = entry.achievement.GetServerID(),
				icon = entry.achievement.icon,
				complete = entry.complete,
				points = entry.points,
				condition = entry.achievement.condition,
				score = entry.achievement.score,
				shown = entry.shown,
				perc = entry.perc,
				updateTime = entry.updateTime,
				shared = entry.shared
			};
		}
		return null;
	}

	public IgAchievementInfo GetAchievementById( string id ) {
		return GetAchievement( Find( id ) );
	}

	public DateTimeOffset GetAchievementUpdateTime( int idx ) {
		if ( idx >= 0 ) {
			return achievements[idx].updateTime;
		}
		return DateTimeOffset.MinValue;
	}

	public int GetAchievementPercent( int idx ) {
		if ( idx >= 0 ) {
			return achievements[idx].perc;
		}
		return 0;
	}

	public void SetShown( int idx ) {
		if ( idx != -1 && achievements[idx].complete ) {
			achievements[idx].shown = true;
			saved = false;
		}
	}

	public void SetShared( SocialType st, string id ) {
		SetShared( st, Find( id ) );
	}

	/// <summary>
	/// The SocialType value is the slot index, and the array grows to fit it, e.g. slot 3 on a
	/// length-1 array resizes it to 4. Only complete entries can be marked.
	/// </summary>
	public void SetShared( SocialType st, int idx ) {
		if ( idx != -1 && achievements[idx].complete ) {
			int i = (int)st;
			if ( i >= achievements[idx].shared.Length ) {
				Array.Resize( ref achievements[idx].shared, i + 1 );
			}
			achievements[idx].shared[i] = true;
			saved = false;
		}
	}

	public bool GetShared( SocialType st, string id ) {
		return GetShared( st, Find( id ) );
	}

	public bool GetShared( SocialType st, int idx ) {
		if ( idx != -1 && achievements[idx].complete ) {
			int i = (int)st;
			if ( i >= achievements[idx].shared.Length ) {
				Array.Resize( ref achievements[idx].shared, i + 1 );
			}
			return achievements[idx].shared[i];
		}
		return true;
	}

	public bool saved { get; private set; }

	/// <summary>
	/// Update(uint.MaxValue) sets every event bit, so the first pass evaluates every available
	/// incomplete entry regardless of its mask.
	/// </summary>
	public IgAchievementsManager() {
		LoadDataFile();
		InitAchievements();

		if ( IgApp.canUse ) {
			IgSingletonMonoBehaviourAuto<IgApp>.i.AddPulse( Pulse, 0.1f );
		}

		Update( uint.MaxValue );
	}

	public void Save() {
		Save( false );
	}

	/// <summary>
	/// Bits accumulate until a full pass ends; restarting the count makes the next pass visit every
	/// entry once from the current cursor.
	/// </summary>
	public void Update( uint type ) {
		eventsMask |= type;
		unprocessed = achievements.Length;
	}

	public void OnStartMission() {
	}

	public void OnEndMission() {
		Process( true );
		Save();
	}

	private void Pulse( float dt ) {
		Process( false );
	}

	private void Process( bool all ) {
		if ( !IgGameMode.isAchievementsEnabled )
			return;

		int total = achievements.Length;
		int j = 0;

		// Only entries that are actually evaluated count toward the per-pulse budget j; skipped
		// entries cost nothing, so a pulse can advance the cursor past many of them.
		while ( unprocessed > 0 && ( all || j < processPerPulse ) ) {
			AchievementEntry entry = achievements[current];

			if ( entry.achievement.isAvailable() ) {
				if ( !entry.complete ) {
					// A zero mask means the entry is checked on any event; otherwise it needs at
					// least one of its bits among the pending events.
					if ( entry.achievement.mask == 0u || ( entry.achievement.mask & eventsMask ) != 0 ) {
						j++;

						try {
							int prevPerc = entry.perc;

							if ( IgMath.UpdateMax( ref entry.points, entry.achievement.Points() ) ) {
								// The timestamp moves only when the achievement asks for it or the
								// visible percent changes, e.g. condition 1000 with points rising
								// from 3 to 5 stays at 1% and keeps its old time.
								if ( entry.achievement.commitOnPointsChange || entry.perc != prevPerc ) {
									entry.updateTime = DateTimeOffset.Now;
									IgUtils.LogDebug( "Achievement [" + entry.achievement.id + "] updated at [" + entry.updateTime + "] = " + entry.points );
								}
							}

							// Completion clamps points to condition and clears shown, so
							// ForeachUnshown will report the entry, then invalidates saved and the
							// score cache before notifying listeners.
							if ( entry.points >= entry.achievement.condition ) {
								entry.complete = true;
								entry.points = entry.achievement.condition;
								entry.shown = false;

								this.saved = false;
								this._totalScore = -1;

								if ( this.onAchievement != null ) {
									this.onAchievement( this.GetAchievement( current ) );
								}
								IgStatistics.Event( "Achievement", "id", entry.achievement.id );
							}
						} catch ( Exception ) {
						}
					}
				}
			}

			unprocessed--;
			current = ( current + 1 ) % total;
		}

		// The mask is cleared only after a whole pass, so bits added mid-pass still reach entries
		// not yet visited.
		if ( unprocessed == 0 ) {
			eventsMask = 0;
		}
	}

	public static IgAchievementsManager i {
		get {
			return IgSingletonClassic<IgPlayerProfile>.i.achievements;
		}
	}

	/// <summary>
	/// Only nested types that derive from IgAchievement and carry an Achievement attribute become
	/// entries. Entries with num &gt;= 0 are sorted by num and make up achievementsCount.
	/// Negative-num entries are appended afterwards, so Process and Save handle them, while
	/// count-based loops skip them.
	/// </summary>
	private void InitAchievements() {
		achievements = new AchievementEntry[0];
		achievementsCount = 0;

		List<AchievementEntry> achievementsList = new List<AchievementEntry>();
		List<AchievementEntry> nonAchievementsList = new List<AchievementEntry>();

		Type mainType = typeof( IgAchievements );
		var nTypes = TypeHelper.GetNestedTypes( mainType );

		foreach ( var type in nTypes ) {
			if ( !TypeHelper.IsSubclassOf( type, typeof( IgAchievement ) ) )
				continue;

			var attrs = TypeHelper.GetCustomAttributes( type, typeof( Achievement ), false );
			if ( attrs == null || attrs.Length == 0 )
				continue;

			try {
				IgAchievement a = (IgAchievement)Activator.CreateInstance( type );
				if ( a != null ) {
					Achievement attr = (Achievement)attrs[0];
					AchievementEntry entry = new AchievementEntry { achievement = a, num = attr.num };
					if ( attr.num >= 0 ) {
						achievementsList.Add( entry );
					} else {
						nonAchievementsList.Add( entry );
					}
				}
			} catch ( TargetInvocationException tie ) {
				if ( tie.InnerException != null ) {
					IgLog.LogException( tie.InnerException );
				}
			} catch ( Exception ex ) {
				IgLog.LogException( ex );
			}
		}
		this.achievements = achievementsList.ToArray();
		this.achievementsCount = achievements.Length;

		// fixed order.
		Array.Sort( achievements, ( x, y ) => { return x.num - y.num; } );

		// add not achievements
		IgUtils.ArrayAppend( ref this.achievements, nonAchievementsList.ToArray() );

		// With fewer than ten entries this is zero, and then only forced Process calls evaluate
		// anything.
		processPerPulse = this.achievements.Length / 10;

		// Runs after the sort so that the indexes returned by Find match the final array order.
		FillScores();
	}

	/// <summary>
	/// Processes pending events first, so the written state includes any completions. Nothing is
	/// written unless the profile loaded successfully, and a clean state is skipped unless force is
	/// set.
	/// </summary>
	public void Save( bool force ) {
		Process( true );

		if ( !IgSingletonClassic<IgPlayerProfile>.i.wasSuccessLoaded )
			return;

		if ( saved && !force )
			return;

		var data = new AchievementsSaveData {
			achs = new AchievementSaveData[achievements.Length]
		};

		for ( int i = 0; i < achievements.Length; i++ ) {
			data.achs[i] = new AchievementSaveData {
				id = achievements[i].achievement.id
			};
			// Copy assigns the shared array reference, so each save record points at the same
			// array as its live entry.
			data.achs[i].Copy( achievements[i] );
		}

		IgDataStore.SaveData( PREFS_KEY, data );
		this.saved = true;
	}

	/// <summary>
	/// Without merge the entries are rebuilt and the stored values overwrite them. With merge the
	/// stored values are combined through Update, and any gain clears saved so the merged result is
	/// written back. Stored records match by id or by server id. Returns false if nothing was
	/// stored or loading threw.
	/// </summary>
	public bool Load( bool merge ) {
		try {
			AchievementsSaveData data = new AchievementsSaveData {
				achs = new AchievementSaveData[0]
			};
			if ( !IgDataStore.LoadData( PREFS_KEY, data ) ) {
				return false;
			}

			if ( !merge )
				InitAchievements();

			saved = true;
			foreach ( AchievementEntry a in achievements ) {
				AchievementEntry entry = a;
				int idx = Array.FindIndex( data.achs, x => entry.achievement.id == x.id || entry.achievement.GetServerID() == x.id );
				if ( idx >= 0 ) {
					if ( !merge ) {
						a.Copy( data.achs[idx] );
					} else if ( a.Update( data.achs[idx] ) ) {
						this.saved = false;
					}
				}
			}
			return true;
		} catch ( Exception ex ) {
			IgLog.LogException( ex );
		}
		return false;
	}

	public void DebugReset( int idx ) {
		if ( idx >= 0 ) {
			// Copying a fresh AchievementData clears flags and points and replaces shared with an
			// empty array.
			achievements[idx].Copy( new AchievementData() );
			achievements[idx].updateTime = DateTimeOffset.Now;
			saved = false;
		}
	}

	public int DebugGetFirstIncomplete() {
		for ( int i = 0; i < achievementsCount; i++ ) {
			if ( achievements[i].complete == false )
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Only points change here; the entry becomes complete when Process next evaluates it.
	/// </summary>
	public void DebugComplete( int idx ) {
		if ( idx >= 0 ) {
			achievements[idx].points = achievements[idx].achievement.condition;
			achievements[idx].updateTime = DateTimeOffset.Now;
			saved = false;
		}
	}

	public void DebugResetAll() {
		InitAchievements();
		saved = false;
	}

	public void DebugSetAll() {
		InitAchievements();
		foreach ( var entry in achievements ) {
			entry.complete = true;
			entry.updateTime = DateTimeOffset.Now;
		}
		saved = false;
	}

	public void DebugUpdate() {
		Update( uint.MaxValue );
		Process( true );
	}

	// ---- platform mapping ----

	private struct AchievementTableEntry {
		public string id;
		public string googleId;
		public int score;
	}

	private static readonly string scoreColumnName = "google score";

	private AchievementTableEntry[] achievementsTable;

	/// <summary>
	/// Array.Find returns a default struct when nothing matches, so an unknown id yields null.
	/// </summary>
	public string GoogleIdById( string id ) {
		if ( this.achievementsTable == null )
			return null;

		AchievementTableEntry entry = Array.Find( achievementsTable, e => e.id == id );
		return entry.googleId;
	}

	public string IdByGoogleId( string googleId ) {
		if ( this.achievementsTable == null )
			return null;

		AchievementTableEntry entry = Array.Find( achievementsTable, e => e.googleId == googleId );
		return entry.id;
	}

	/// <summary>
	/// The resource is a JSON array of objects with "id", "google id" and a score column stored as
	/// a string; a missing or non-numeric score becomes 0.
	/// </summary>
	private void LoadDataFile() {
		string s = IgUtils.LoadTextResource( dataFile );
		ArrayList list = (ArrayList)MiniJSON.jsonDecode( s );
		achievementsTable = new AchievementTableEntry[list.Count];

		for ( int i = 0; i < list.Count; i++ ) {
			Hashtable jo = (Hashtable)list[i];

			int score;
			if ( !int.TryParse( (string)jo[scoreColumnName], out score ) ) {
				score = 0;
			}
			achievementsTable[i] = new AchievementTableEntry {
				id = (string)jo["id"],
				googleId = (string)jo["google id"],
				score = score
			};
		}
	}

	public void DebugReloadAchievements() {
		LoadDataFile();
		FillScores();
	}

	/// <summary>
	/// Table rows without a matching sorted entry are skipped, so negative-num entries keep their
	/// own score.
	/// </summary>
	private void FillScores() {
		foreach ( AchievementTableEntry entry in this.achievementsTable ) {
			int idx = Find( entry.id );
			if ( idx < 0 || idx >= this.achievementsCount )
				continue;
			this.achievements[idx].achievement.score = entry.score;
		}
	}

	private void ExportScores() {
		List<string> scores = new List<string>();
		foreach ( AchievementTableEntry entry in this.achievementsTable ) {
			int idx = Find( entry.id );
			if ( idx < 0 || idx >= this.achievementsCount )
				continue;
			scores.Add( entry.id + " " + this.achievements[idx].achievement.score );
		}
		File.WriteAllLines( @"c:\scores.txt", scores.ToArray() );
	}

	/// <summary>
	/// Logs table ids with no matching entry, duplicate ids and Google ids, and entries whose id
	/// has no row in the table.
	/// </summary>
	private void CheckAchievementsTable() {
		HashSet<string> idSet = new HashSet<string>();
		HashSet<string> googleIdSet = new HashSet<string>();
		foreach ( AchievementTableEntry entry in this.achievementsTable ) {
			int idx = Find( entry.id );
			if ( idx < 0 ) {
				IgLog.info( "Achievements", "Doesn't found achievement for id {0}", entry.id );
			} else if ( idx >= this.achievementsCount ) {
				IgLog.info( "Achievements", "Doesn't found achievement for id {0}", entry.id );
			}

			if ( idSet.Contains( entry.id ) ) {
				IgLog.info( "Achievements", "Duplicated Achievement id {0}", entry.id );
			} else {
				idSet.Add( entry.id );
			}

			if ( googleIdSet.Contains( entry.googleId ) ) {
				IgLog.info( "Achievements", "Duplicated Google id for {0}", entry.id );
				continue;
			}
			googleIdSet.Add( entry.googleId );
		}

		for ( int i = 0; i < achievementsCount; i++ ) {
			string id = this.achievements[i].achievement.id;
			string gid = GoogleIdById( id );
			if ( gid == null ) {
				IgLog.info( "Achievements", "Doesn't found Google id for achievement {0}", id );
				continue;
			}
		}
	}
}
