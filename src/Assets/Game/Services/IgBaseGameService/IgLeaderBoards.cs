/*
 * Keeps a list of up to ten score rows for each configured leaderboard and moves scores between
 * the achievement system, a pluggable LeaderBoardService and a JSON cache in the data store.
 * FillLeaderBoardUpdaters must run first: it builds one private updater per database leaderboard
 * that has a name, a valid service and a matching achievement. LoadDefaultScores then seeds rows
 * from database defaults, overlays the cache and places the local player. ReportLeaderBoardScores
 * submits changed achievement points and, on success, requests fresh scores. Downloaded rows
 * replace the list, set a dirty flag and raise onUpdateLeaderboard, and a pulse registered in the
 * constructor writes the cache when that flag is set.
 */
using System.Collections;
using System.Collections.Generic;

public class IgLeaderBoards : IgSingletonClassic<IgLeaderBoards> {
    /// <summary>
    /// This is the upper bound on rows kept per leaderboard and the count asked of the service;
    /// ProcessLoadedScores and SetupPlayerPosition both trim to it.
    /// </summary>
    const int scoresNumber = 10;

    //--------------------------------------------------------------------------
    #region LeaderBoardScores

    public class LeaderBoardScores {
        public int      score;
        public int      rank;
        public string   playerName;
        public bool     currentPlayer;

        /// <summary>
        /// This is a shallow copy, but every field is a value type or a string, so a clone can be
        /// edited without touching database defaults or service lists.
        /// </summary>
        public LeaderBoardScores Clone() => MemberwiseClone() as LeaderBoardScores;
    }

    #endregion
    #region LeaderBoardService

    /// <summary>
    /// It adapts one leaderboard to a platform. Report must call onFinish with true for the updater
    /// to record the report time and refresh. RequestScores passes the local player row and the top
    /// rows, and a null top list leaves the stored rows untouched.
    /// </summary>
    public interface LeaderBoardService {
        bool isValid { get; }

        void Report(int score, System.Action<bool> onFinish);
        void RequestScores(int scoresNumber, System.Action<LeaderBoardScores, List<LeaderBoardScores>> onFinish);
        void Dispose();
    }

    #endregion
    #region FakeLeaderBoardService

    /// <summary>
    /// It reports itself valid but never invokes callbacks, so report times are never advanced and
    /// rows stay at defaults or cache.
    /// </summary>
    public class FakeLeaderBoardService : LeaderBoardService {
        public bool isValid => true;

        public void Report(int score, System.Action<bool> onFinish) {}
        public void RequestScores(int scoresNumber, System.Action<LeaderBoardScores, List<LeaderBoardScores>> onFinish) {}
        public void Dispose() {}
    }

    #endregion
    #region LeaderBoardUpdater

    /// <summary>
    /// It holds the runtime state of one leaderboard. idx indexes the achievement that supplies its
    /// points, and reportTime is the achievement update time last confirmed as reported.
    /// defaultScores marks rows taken from database defaults, which StoreScoresCache leaves out.
    /// </summary>
    private class LeaderBoardUpdater {
        public string     ident;
        public int        idx;
        public LeaderBoardService   service;
        public System.DateTimeOffset reportTime;
        public bool       requestScores;
        public bool       defaultScores;
        public readonly List<LeaderBoardScores> scores = new List<LeaderBoardScores>();
    }

    #endregion
    #region Leaderboard

    /// <summary>
    /// It describes a leaderboard in the database, and the per-platform id fields are read by the
    /// service adapters.
    /// </summary>
    public class Leaderboard {
        public string   id;
        public string   name;
        public string   gameCenterId;
        public string   googlePlayGameServiceId;
        public string   amazonGameCircelId;
        public string   steamId;
        public string   units;
        public int       minScore;
        public bool     requestScores;

        public LeaderBoardScores[] defaultScores;

        /// <summary>
        /// The tags and the icon name are built from the upper-cased id, so id must be non-null;
        /// unitsTag needs units in the same way.
        /// </summary>
        public IgLocalizationTag nameTag => new IgLocalizationTag("LDB_TITLE_" + id.ToUpper());
        public IgLocalizationTag descTag => new IgLocalizationTag("LDB_TITLE_" + id.ToUpper());
        public IgLocalizationTag unitsTag => new IgLocalizationTag(units.ToUpper());
        public string   iconName => "LDB_" + id.ToUpper();
    }

    #endregion
    //--------------------------------------------------------------------------
    readonly List<LeaderBoardUpdater> leaderboards = new List<LeaderBoardUpdater>();
    public event System.Action<string> onUpdateLeaderboard;
    /// <summary>
    /// It is set when service rows arrive, and it is cleared by Pulse before saving and by
    /// LoadDefaultScores.
    /// </summary>
    bool needSaveToCache;

    const string cacheKey = "LEADERBOARDS_CACHE_KEY";

    public IgLeaderBoards() {
        // Pulse is registered only when IgApp can be used; otherwise the cache is written only
        // through direct StoreScoresCache calls.
        if (IgApp.canUse) {
            IgApp.i.AddPulse(Pulse, 5.0f);
        }
    }

    void Pulse(float dt) {
        if (!needSaveToCache) {
            return;
        }
        needSaveToCache = false;
        StoreScoresCache();
    }

    /// <summary>
    /// It returns the live list rather than a copy, or null when no updater has this id.
    /// </summary>
    public List<LeaderBoardScores> GetScores(string id) {
        var res = leaderboards.Find(x => x.ident == id);
        if (res == null) {
            return null;
        }
        return res.scores;
    }

    /// <summary>
    /// Every service is disposed before the updaters are dropped.
    /// </summary>
    public void Clear() {
        foreach (var i in leaderboards) {
            i.service.Dispose();
        }
        leaderboards.Clear();
    }

    /// <summary>
    /// MinValue compares below any real update time, so the next ReportLeaderBoardScores resubmits
    /// every score.
    /// </summary>
    public void ResetReportTime() {
        foreach (var i in leaderboards) {
            i.reportTime = System.DateTimeOffset.MinValue;
        }
    }

    /// <summary>
    /// It rebuilds the list from IgDatabase. A leaderboard is skipped when its name is empty, its
    /// service reports invalid, or IgAchievementsManager finds no achievement by that name.
    /// </summary>
    public void FillLeaderBoardUpdaters(System.Func<Leaderboard, LeaderBoardService> serviceGetter) {
        Clear();
        if (IgDatabase.i.leaderboards == null) {
            return;
        }
        foreach (var i in IgDatabase.i.leaderboards) {
            if (string.IsNullOrEmpty(i.name)) {
                continue;
            }
            var lu = new LeaderBoardUpdater();
            lu.ident          = i.id;
            lu.requestScores  = i.requestScores;
            lu.service = serviceGetter(i);
            if (!lu.service.isValid) {
                continue;
            }
            lu.idx = IgAchievementsManager.i.Find(i.name);
            if (lu.idx < 0) {
                continue;
            }
            lu.reportTime = System.DateTimeOffset.MinValue;
            leaderboards.Add(lu);
        }
    }

    /// <summary>
    /// It reports only achievements updated since the last confirmed report. For example, with
    /// reportTime t1 and updateTime t2 &gt; t1 the score is sent; after success reportTime becomes
    /// t2 and later passes skip it until the achievement changes again.
    /// </summary>
    public void ReportLeaderBoardScores() {
        foreach (var i in leaderboards) {
            var score = IgAchievementsManager.i.GetAchievement(i.idx);
            if (i.reportTime >= score.updateTime) {
                continue;
            }
            // reportTime is advanced only inside the success callback, so a failed or unanswered
            // report is sent again on the next call.
            i.service.Report(score.points, (bool success) => {
                if (!success) {
                    return;
                }
                i.reportTime = score.updateTime;
                RequestOneLeaderboardScores(i);
            });
        }
    }

    /// <summary>
    /// Rows are rebuilt in three layers: clones of database defaults, then any cached service rows
    /// (LoadScoresCache replaces defaults for ids it finds), then the local player's current points
    /// placed by SetupPlayerPosition. The final reset drops any cache write still pending from
    /// before this reload.
    /// </summary>
    public void LoadDefaultScores(string defaultPlayerName) {
        foreach (var leaderboard in leaderboards) {
            leaderboard.defaultScores = true;
            leaderboard.scores.Clear();
            if (IgDatabase.i.leaderboards == null) {
                continue;
            }
            var db = System.Array.Find(IgDatabase.i.leaderboards, x => x.id == leaderboard.ident);
            if (db == null) {
                continue;
            }
            if (db.defaultScores == null) {
                continue;
            }
            foreach (var i in db.defaultScores) {
                leaderboard.scores.Add(i.Clone());
            }
        }
        LoadScoresCache();
        // The player is placed and update events fire only when achievements are enabled.
        if (IgGameMode.isAchievementsEnabled) {
            foreach (var leaderboard in leaderboards) {
                SetupPlayerPosition(leaderboard.scores, IgAchievementsManager.i.GetAchievement(leaderboard.idx).points, defaultPlayerName);
                onUpdateLeaderboard?.Invoke(leaderboard.ident);
            }
        }
        needSaveToCache = false;
    }


    public void RequestScores() {
        foreach (var i in leaderboards) {
            RequestOneLeaderboardScores(i);
        }
    }

    /// <summary>
    /// It returns silently when achievements are disabled, when the leaderboard does not request
    /// scores, or when no social service is instantiated.
    /// </summary>
    void RequestOneLeaderboardScores(LeaderBoardUpdater leaderboard) {
        if (!IgGameMode.isAchievementsEnabled) {
            return;
        }
        if (!leaderboard.requestScores) {
            return;
        }
        if (!IgSocialGameServiceHelper.isServiceInstantiated) {
            return;
        }
        // A null top list leaves the current rows and defaultScores as they are. Otherwise the
        // rows are replaced, the list is marked for caching and listeners receive the leaderboard
        // id.
        leaderboard.service.RequestScores(scoresNumber, (player, topScores) => {
            if (topScores == null) {
                return;
            }

            leaderboard.defaultScores = false;
            ProcessLoadedScores(leaderboard.ident, leaderboard.scores, player, topScores);

            needSaveToCache = true;
            onUpdateLeaderboard?.Invoke(leaderboard.ident);
        });
    }

    /// <summary>
    /// It copies up to scoresNumber top rows and flags the first row whose rank equals the
    /// player's. If the player is not among them, the last row of a full list is dropped and the
    /// player is appended, so the list never exceeds ten. For example, a player at rank 57 with ten
    /// top rows gives rows 1 to 9 plus the player row with rank 57.
    /// </summary>
    static void ProcessLoadedScores(string id, List<LeaderBoardScores> scores, LeaderBoardScores player, List<LeaderBoardScores> topScores) {
        scores.Clear();
        var needInsertPlayer = true;
        foreach (var i in topScores) {
            if (scores.Count >= scoresNumber) {
                break;
            }
            var j = i.Clone();
            if (needInsertPlayer && player != null && i.rank == player.rank) {
                j.currentPlayer  = true;
                needInsertPlayer        = false;
            }
            scores.Add(j);
        }
        if (needInsertPlayer && player != null) {
            // resize
            if (scores.Count == scoresNumber) {
                scores.RemoveAt(scoresNumber - 1);
            }
            // insert
            var newPlayer = player.Clone();
            newPlayer.currentPlayer = true;
            scores.Add(newPlayer);
        }
    }

    /// <summary>
    /// It writes the local score into the list and bubbles the player row upward. For example, with
    /// rows 500, 300, 200 and no player row, a score of 250 is appended at index 3 with rank 4,
    /// swaps past 200 to index 2 and stops at 300, and the renumbering then gives it rank 3. A
    /// score of 0 with no player row adds nothing.
    /// </summary>
    static void SetupPlayerPosition(List<LeaderBoardScores> scores, int score, string defaultPlayerName) {
        // resize
        if (scores.Count > scoresNumber) {
            scores.RemoveRange(scoresNumber, scores.Count - scoresNumber);
        }
        // find player
        var index = scores.FindIndex(x => x.currentPlayer);
        if (index < 0) {
            // player not found
            if (score == 0) {
                return;
            }
            // remove last
            if (scores.Count == scoresNumber) {
                scores.RemoveAt(scores.Count - 1);
            }
            index = scores.Count;
            // add new player in bottom
            scores.Add(new LeaderBoardScores() { score = score, rank = index + 1, playerName = defaultPlayerName, currentPlayer = true });
        } else {
            // An existing player row only has its score overwritten. The loop below moves a row
            // up, never down, so a lowered score keeps its position.
            scores[index].score = score;
        }
        // change player position
        var changed = false;
        while (index > 0 && score > scores[index - 1].score) {
            var tmp = scores[index];
            scores[index] = scores[index - 1];
            scores[index - 1] = tmp;
            --index;
            changed = true;
        }
        if (changed) {
            // When the row moved, ranks are reset to list positions for every row, which
            // overwrites the ranks the service supplied.
            for (var i = 0; i < scores.Count; ++i) {
                scores[i].rank = i + 1;
            }
        }
    }

    #region Cached

    /// <summary>
    /// The cache is a JSON object keyed by leaderboard id, and each value is an array of row
    /// objects. Any id present replaces that leaderboard's rows, defaults included, and is marked
    /// non-default so it is saved again. Entries that are not objects are skipped, and data that
    /// does not decode to an object changes nothing.
    /// </summary>
    void LoadScoresCache() {
        var data = IgDataStore.GetString(cacheKey, string.Empty);
        var hash = MiniJSON.jsonDecode(data) as Hashtable;
        if (hash == null) {
            return;
        }
        foreach (var i in leaderboards) {
            if (!hash.ContainsKey(i.ident)) {
                continue;
            }
            var a = hash[i.ident] as ArrayList;
            if (a == null) {
                continue;
            }
            i.defaultScores = false;
            i.scores.Clear();
            foreach (var j in a) {
                var row = j as Hashtable;
                if (row == null) {
                    continue;
                }
                var info = new LeaderBoardScores();
                IgDatabaseHelper.ReadObjectFields(info, row);
                i.scores.Add(info);
            }
        }
    }

    /// <summary>
    /// Only leaderboards that hold service or cached rows are written. The whole key is
    /// overwritten, so entries for default-only leaderboards disappear from the stored object.
    /// </summary>
    public void StoreScoresCache() {
        var hash = new Hashtable();
        foreach (var i in leaderboards) {
            if (i.defaultScores) {
                continue;
            }
            var scoresArray = new ArrayList();
            foreach (var j in i.scores) {
                scoresArray.Add(IgDatabaseHelper.StoreObjectFields(j));
            }
            hash[i.ident] = scoresArray;
        }
        var data = MiniJSON.jsonEncode(hash);
        
        IgDataStore.SetString(cacheKey, data);
    }

    #endregion
}
