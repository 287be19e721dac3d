/*
 * Tracks player challenges through a mission. The constructor loads grouped challenge definitions
 * from a JSON resource. UpdateProfileChallengesList fills the player profile's current slots, and
 * UpdateCurrent turns those slots into runtime CurrentChallenge entries. Between OnStartMission
 * (or OnDeserialized) and OnEndMission, OnGameEvent queues game events and Pulse drains them,
 * running each active challenge's code to reset, fail or add points. Completions are written to
 * the profile and paid through OnChallengeComplete, which adds them up in MissionChanges;
 * GetChallengeInfo merges runtime and profile state for callers.
 */
using System;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

// typed wrapper over Challenge
public class IgChallengeInfo
{
  public string id;
  public bool current;      // in progress
  public bool complete;
  public bool failed;
  public bool currentManaged;
  public int points;        // points in progress
  public int condition;     // conditions to complete
  public int score;         // challenge difficulty
  public DateTimeOffset timestamp;
  /// <summary>
  /// Indexed by SocialType cast to int; SetShared grows it on demand.
  /// </summary>
  public bool[] shared;

  public bool availabled = true;

  /// <summary>
  /// Only completed challenges can need sharing. A missing array, or one shorter than the
  /// SocialType count, always needs sharing. Otherwise it needs sharing if any available social
  /// type at an index within the array is not yet shared.
  /// </summary>
  public bool NeedShare { get {
    if (!complete) return false;
    if (shared == null || shared.Length < Enum.GetNames (typeof (SocialType)).Length) return true;
    for (int i = 0; i < shared.Length; i++)
      if (IgGameMode.IsSocialAvailable ((SocialType)i))
        if (!shared[i]) return true;
    return false;
  } }

  public IgLocalizationTag name { get { return IdToName (id); } }
  public IgLocalizationTag desc { get { return IdToDesc (id); } }

  /// <summary>
  /// For example, score 2 gives "CHALLENGE_DIFF_2".
  /// </summary>
  public string iconName { get { return "CHALLENGE_DIFF_" + score.ToString().ToUpper(); } }

  public static IgLocalizationTag IdToName(string id) { return new IgLocalizationTag ("GUI_CHALLENG_NAME_" + id.ToUpper ()); }
  public static IgLocalizationTag IdToDesc(string id) { return new IgLocalizationTag ("GUI_CHALLENG_DESC_" + id.ToUpper ()); }
}

[SaveGameSerialize]
public class IgChallengesManager : IgSingletonClassic<IgChallengesManager>
{
  public static readonly string dataFile = "Data/Challenges.json";

  /// <summary>
  /// Values kept in CurrentChallenge.state.
  /// </summary>
  private static readonly int Active = 0;
  private static readonly int Complete = 1;
  private static readonly int Failed = -1;

  [DoNotSerialize]
  private Queue<IgGameEventDispatcher.GameEvent> eventsQueue = new Queue<IgGameEventDispatcher.GameEvent>();

  [DoNotSerialize]
  private IgChallenge[][] challenges;

  [Serialize]
  private CurrentChallenge[] currentChallenges;
  [DoNotSerialize]
  private CurrentChallenge[] storedCurrentChallenges;

  [Serialize]
  private MissionChanges missionChanges;

  [DoNotSerialize]
  public Action<IgChallengeInfo> onChallengeComplete, onChallengeFailed;

  public IgChallengesManager() {
    LoadDataFile ();
  }

  [SaveGameSerialize]
  private class CurrentChallenge
  {
    public IgChallenge challenge;
    public IgChallengeCode code;
    public int points;
    // Active/Complete/Failed
    public int state;

    // deserialize
    public CurrentChallenge() { }
  }

  [SaveGameSerialize]
  public class MissionChanges
  {
    public int challengePoints = 0;
    public IgCurrencyConverter.Price reward = new IgCurrencyConverter.Price ();
  }

  /// <summary>Choose random challenges for the player.</summary>
  public void UpdateProfileChallengesList()
  {
    var p = IgSingletonClassic<IgPlayerProfile> .i;

    // For a new player, one InitialSet is picked by weight (the weights sum to 100). A negative
    // index means no set was chosen.
    if (!p.isCurrentChallengesInited) { // new player

      InitialSet is0;
      { // chooose initial set with controlled probability
        var isn = IgMath.RandomItem (initailSets, x => x.probability);
        if (isn < 0) throw new Exception ("assert");

        is0 = initailSets[isn];
      }

      p.InitCurrentChallenges ();

      {
        // Slots are filled from 0 upward, and at advances only on success, so filled slots stay
        // contiguous. For example, set {t1, t3} gives regular, unique, regular; a flag left unset
        // defaults to false, which means unique.
        IgChallenge ch;
        int at = 0;
        if ((ch = GetRandom (is0.t1)) != null) p.SetCurrentChallenge (at++, ch.id);
        if ((ch = GetRandom (is0.t2)) != null) p.SetCurrentChallenge (at++, ch.id);
        if ((ch = GetRandom (is0.t3)) != null) p.SetCurrentChallenge (at++, ch.id);
      }

    } else { // existing player

      // For an existing player, slots whose id no longer resolves or whose challenge is
      // unavailable are dropped. Every empty slot is then refilled with any typicallity.
      p.CleanupCurrentChallenges (x => GetChallenge (x) == null || !GetChallenge(x).IsAvailable());

      for (int i = 0; i < IgPlayerProfile.CURRENT_CHALLENGES_NUM; i++)
        if (p.GetCurrentChallenge (i) == null) { // needed generate
          var challenge = GetRandom (null);

          if (challenge != null) {
            p.SetCurrentChallenge (i, challenge.id);
            p.Modified ();
          }
        }
    }
  }

  /// <summary>
  /// For the length of one refresh, the listed challenges get a permanentAvailable delegate that
  /// returns false, then it is reset to null. Ids that do not resolve are skipped.
  /// </summary>
  public void UpdateProfileChallengesList(string[] excludes) {
    IgChallenge[] exchallenges = null;
    if (excludes != null && excludes.Length > 0) {
      exchallenges = new IgChallenge[excludes.Length];
      for (int i = 0; i < exchallenges.Length; i++) {
        exchallenges[i] = GetChallenge (excludes[i]);
        if (exchallenges[i] != null) exchallenges [i].permanentAvailable = () => false;
      }
    }

    UpdateProfileChallengesList ();

    if (exchallenges != null) {
      for (int i = 0; i < exchallenges.Length; i++)
        if (exchallenges[i] != null)
          exchallenges [i].permanentAvailable = null;
    }
  }

  bool ChallengesIsEnabled ()
  {
    // Without an IgGame instance, challenges count as disabled.
    return IgSingletonMonoBehaviour<IgGame> .isInstantiated ? IgSingletonMonoBehaviour<IgGame> .instance.IsChallengesEnabled () : false;
  }

  int NumberEnabledChallenges ()
  {
    return IgSingletonMonoBehaviour<IgGame> .isInstantiated ? IgSingletonMonoBehaviour<IgGame> .instance.NumberEnabledChallenges () : 0;
  }

  public void OnStartMission ()
  {
    if (!ChallengesIsEnabled ()) return; //do not track any events

    // Setup runs only when no list exists. A deserialized mission already has one and is wired up
    // in OnDeserialized instead.
    if (currentChallenges == null) {
      currentChallenges = null;
      // Clearing the stored list stops GetChallengeInfo from reporting the previous mission's
      // state. With the list null, UpdateCurrent builds fresh Active entries.
      storedCurrentChallenges = null;
      UpdateCurrent ();
      missionChanges = new MissionChanges ();
      eventsQueue.Clear ();

      IgSingletonMonoBehaviourAuto<IgApp> .i.AddPulse (Pulse, 1);
      IgSingletonMonoBehaviourAuto<IgApp> .i.onQuit += OnAppQuit;
      IgGameEventDispatcher.AddHandler (OnGameEvent);
    }
  }

  public void OnDeserialized ()
  {
    if (!ChallengesIsEnabled ()) return; //do not track any events

    // After loading, the serialized list is non-null, so handlers are wired again. UpdateCurrent
    // rebuilds the list and reuses each restored entry for the same challenge, keeping its points
    // and state.
    if (currentChallenges != null) {
      IgSingletonMonoBehaviourAuto<IgApp> .i.AddPulse (Pulse, 1);
      IgSingletonMonoBehaviourAuto<IgApp> .i.onQuit += OnAppQuit;

      IgGameEventDispatcher.AddHandler(OnGameEvent);
      UpdateCurrent ();
      eventsQueue.Clear ();
    }
  }

  public void OnEndMission ()
  {
    if (!ChallengesIsEnabled ()) return; //do not track any events

    if (currentChallenges != null) {

      // The handler is removed before the final Pulse, so no new events arrive while the queued
      // ones are drained. Only then does the list move to storage.
      if (IgSingletonMonoBehaviourAuto<IgApp>.isInstantiated)
        IgSingletonMonoBehaviourAuto<IgApp>.i.RemovePulse (Pulse);
      IgGameEventDispatcher.RmHandler (OnGameEvent);
      Pulse (0);
      storedCurrentChallenges = currentChallenges;
      currentChallenges = null;
    }
  }

  public void OnDestroyMission()
  {
  }

  /// <summary>
  /// Drops the runtime list without the pulse and handler teardown that OnEndMission does.
  /// </summary>
  void OnAppQuit()
  {
    currentChallenges = null;
  }

  /// <summary>
  /// Events are only queued here; Pulse processes them later.
  /// </summary>
  public void OnGameEvent(IgGameEventDispatcher.GameEvent evnt)
  {
    eventsQueue.Enqueue(evnt);
  }

  public IgChallengeInfo GetChallengeInfo(IgPlayerProfile.Challenge ch) {
    if (ch != null) return GetChallengeInfo (ch.id);
    return null;
  }

  public IgChallengeInfo GetChallengeInfo(string id) {
    return GetChallengeInfo (GetChallenge (id)); // GetChallenge(id) can be null (unfound challenge)
  }

  public IgChallengeInfo GetChallengeInfo(IgChallenge ch) {

    if (ch != null) {

      var p = IgSingletonClassic<IgPlayerProfile>.i;

      // Runtime entries are matched by reference to the challenge instance, not by id.
      var internalChallenge = currentChallenges == null ? null : System.Array.Find (currentChallenges, x => x.challenge == ch);
      var storedInternalChallenge = storedCurrentChallenges == null ? null : System.Array.Find (storedCurrentChallenges, x => x.challenge == ch);

      var iproface = p.GetCurrentChallenge (ch.id);
      var cprofile = p.GetCompleteChallenge (ch.id);

      var info = new IgChallengeInfo ();
      info.id = ch.id;
      info.current = iproface != null;
      // While a mission runs, the challenge must be in the live list; after the mission, it must
      // be in the stored list.
      info.currentManaged = (currentChallenges != null && internalChallenge != null) || (currentChallenges == null && storedInternalChallenge != null);
      // A live entry decides completion when one exists; otherwise the profile's completion record
      // decides. Points are 0 without a live entry.
      info.complete = internalChallenge == null ? cprofile != null : internalChallenge.state == Complete;
      info.failed = internalChallenge == null ? false : internalChallenge.state == Failed;
      info.points = internalChallenge == null ? 0 : internalChallenge.points;
      info.condition = ch.condition;
      info.score = ch.score;
      info.shared = cprofile == null ? new bool[] { } : cprofile.shared;
      info.availabled = ch.IsAvailable ();

      // The completion time comes first, then the time the challenge was assigned to its slot;
      // otherwise the timestamp stays at its default.
      if (cprofile != null) info.timestamp = cprofile.timestamp;
      else if (iproface != null) info.timestamp = iproface.timestamp;

      return info;
    }

    return null;
  }

  bool IsChallengeComplete(string id) { return IgSingletonClassic<IgPlayerProfile>.i.GetCompleteChallenge (id) != null; }
  bool IsChallengeCurrent(string id) { return IgSingletonClassic<IgPlayerProfile>.i.GetCurrentChallenge (id) != null; }

  public MissionChanges GetMissionChanges() { return missionChanges; }

  public void ForeachChallenge(Action<IgChallengeInfo> action) {
    foreach (var chs in challenges)
      foreach (var r in chs)
        action.Invoke (GetChallengeInfo (r));
  }

  /// <summary>
  /// Each queued event goes to every Active entry in turn. Reset and Fail are sentinel return
  /// values; any other value is added to the points, with a floor at 0. For example, condition 5
  /// with points 3 and a return of 4 gives 7, which is clamped to 5 and marked Complete. Points 1
  /// with a return of -2 gives 0.
  /// </summary>
  void Pulse(float dt)
  {
    if (!IgGameMode.isChallengesEnabled) return;
    if (!IgSingletonMonoBehaviour<IgGame> .isInstantiated) return;

    var achived = new CurrentChallenge[]{}; // active to complete
    var fails = new CurrentChallenge[]{};   // active to failed

    while (eventsQueue.Count > 0)
    {
      var evnt = eventsQueue.Dequeue();
      foreach (var current in currentChallenges)
      {
        if (current.state != Active) continue;
        try
        {
          var id = IgGameEventDispatcher.Dispatch<int>(current.code, evnt);
          if (id == IgChallengeCode.Reset)
          {
            current.points = 0;
          }
          else if (id == IgChallengeCode.Fail)
          {
            current.state = Failed;
            IgUtils.ArrayAppend(ref fails, current);
          }
          else
          { // increment
            // Only Active entries are dispatched, so each challenge completes or fails at most
            // once.
            current.points = Mathf.Max(current.points + id, 0);

            if (current.points >= current.challenge.condition) {
              current.points = current.challenge.condition;
              current.state = Complete;
              IgUtils.ArrayAppend(ref achived, current);
              IgSingletonClassic<IgPlayerProfile> .i.AddCompleteChallenge(current.challenge.id);
            }
          }
        }
        catch (Exception)
        {
        }
      }
    }

    // Callbacks run only after the whole queue is drained, so they see the final state.
    foreach (var cur in achived)
      OnChallengeComplete (cur.challenge);

    foreach (var cur in fails)
      if (onChallengeFailed != null)
        onChallengeFailed.Invoke (GetChallengeInfo (cur.challenge));
  }

  void OnChallengeComplete(IgChallenge ch) {
    // A score of zero or less gives no points, no reward, no callback, no statistics and no save.
    if (ch.score <= 0) return;

    var pl = IgSingletonClassic<IgPlayerProfile> .i;
    int pointsBefore = pl.challengePoints;
    var marks = IgSingletonClassic<IgDatabase> .i.challengeMarks;

    pl.AddChallengePoints (ch.score);

    int pointsAfter = pl.challengePoints;
    IgCurrencyConverter.Price reward = new IgCurrencyConverter.Price ();

    int mi = 0;
    // Marks must be sorted by ascending progress. The first loop skips marks already reached
    // before; the second pays each mark crossed now. For example, with marks at 10, 20 and 30,
    // points 8 and score 15 (so 23 after), the marks at 10 and 20 are paid.
    for (; mi < marks.Count && marks [mi].progress <= pointsBefore; mi++) { }
    for (; mi < marks.Count && marks [mi].progress <= pointsAfter; mi++) {
      reward += IgCurrencyConverter.GetChallengeReward (marks [mi]);
    }

    IgCurrencyConverter.AddCurrency (reward);

    // Records the actual change in the profile's points, not ch.score.
    missionChanges.challengePoints += pointsAfter - pointsBefore;
    missionChanges.reward += reward;

    // The popup needs the combat UI and a positive reward.
    if (IgSingletonMonoBehaviour<IgCombatUI> .isInstantiated && reward.price > 0) {
      IgSingletonMonoBehaviour<IgCombatUI> .i.ShowSpecialReward (IgSpecialReward.GetCurrencyTag(reward.curr), reward.price, null);
    }

    if (onChallengeComplete != null) onChallengeComplete.Invoke (GetChallengeInfo (ch));

    IgStatistics.ChallengeComplete (ch.id, reward);

    IgGame.NeedSaveMission ();
  }

  /// <summary>
  /// The lookup is uppercased and compared exactly, so a stored id with lowercase letters never
  /// matches.
  /// </summary>
  public IgChallenge GetChallenge(string _id)
  {
    if (!string.IsNullOrEmpty (_id)) {
      var id = _id.ToUpper ();
      foreach (var chs in challenges) {
        IgChallenge found;
        if ((found = System.Array.Find (chs, x => x.id == id)) != null)
          return found;
      }
    }
    return null;
  }

  /// <summary>
  /// Candidates must not be completed or already current, must be available, and must match
  /// typicallity when it is given. The pick is uniform within the first group that has any
  /// candidate.
  /// </summary>
  IgChallenge GetRandom(bool? typicallity) {
    var p = IgSingletonClassic<IgPlayerProfile> .i;
    // array of challenges, filtered to the currently valid array
    foreach (var chs in challenges) {
      var available = chs
          .Where( x =>
            p.GetCompleteChallenge (x.id) == null &&
            p.GetCurrentChallenge (x.id) == null &&
            x.IsAvailable() &&
            (typicallity.HasValue ? x.typicallity == typicallity.Value : true)
          )
        .ToArray ();
      int xs = available.Length;

      if (xs > 0) {
        var index = UnityEngine.Random.Range (0, xs);
        return available [index];
      }
    }

    return null;
  }

  /// <summary>
  /// The JSON is an array of groups, each an array of objects. Entries that throw
  /// IgChallengeException are skipped and each group is shrunk to the valid count. For example, 4
  /// entries with 1 failing give a group of 3.
  /// </summary>
  private void LoadDataFile()
  {
    var dataText = IgUtils.LoadTextResource(dataFile);

    var lists = (ArrayList)MiniJSON.jsonDecode(dataText);

    challenges = new IgChallenge[lists.Count][];

    int allChallenges = 0;
    int allScore = 0;

    for (int i = 0; i < lists.Count; i++)
    {
      var lst = (ArrayList)lists[i];

      challenges[i] = new IgChallenge[lst.Count];

      int at = 0;
      for (int j = 0; j < lst.Count; j++) {
        try {
          challenges [i] [at] = IgChallenge.Create ((Hashtable)lst [j]);
          allChallenges++;
          allScore += challenges [i] [at].score;
          at++;
        } catch (IgChallengeException) {
        }
      }
      Array.Resize (ref challenges [i], at);
    }
  }

  /// <summary>
  /// Skipped during deserialization so the restored list is not replaced before OnDeserialized
  /// calls this again.
  /// </summary>
  void UpdateCurrent()
  {
    if (LevelSerializer.IsDeserializing) return;

    var previousSave = currentChallenges;
    currentChallenges = new CurrentChallenge[]{};

    int enabledNumber = NumberEnabledChallenges ();

    // At most NumberEnabledChallenges entries are built. With 3 slots and 2 enabled, only the
    // first two valid slots are tracked.
    for (int i = 0; i < IgPlayerProfile.CURRENT_CHALLENGES_NUM && currentChallenges.Length < enabledNumber; i++)
    {
      var currentChallenge = IgSingletonClassic<IgPlayerProfile>.i.GetCurrentChallenge (i);

      if (currentChallenge == null) continue;

      var ch = GetChallenge (currentChallenge.id);

      if (ch == null || !ch.IsAvailable ()) continue;

      try {
        // Reusing the previous entry keeps its points and state across rebuilds. If CreateCode
        // throws IgChallengeException, the slot is skipped.
        var inner = previousSave == null ? null : System.Array.Find (previousSave, x => x.challenge == ch);
        if (inner == null) inner = new CurrentChallenge {
          challenge = ch,
          code = ch.CreateCode(),
          state = Active
        };
        IgUtils.ArrayAppend(ref currentChallenges, inner);
      } catch (IgChallengeException) {}
    }
  }

  public bool IsIdle() { return eventsQueue.Count == 0; }

  public void FlushEvents() { Pulse (0); }

  /// <summary>
  /// Returns false unless the challenge is completed and the array covers the social type's index.
  /// </summary>
  public bool GetShared(SocialType st, string ind) {
    var chData = GetChallengeInfo (ind);
    if (!chData.complete) return false;
    int i = (int)st;
    if (chData.shared.Length <= (int)i) return false;
    return chData.shared [i];
  }

  public void SetShared(SocialType st, string ind) {
    var chData = IgSingletonClassic<IgPlayerProfile> .instance.GetCompleteChallenge (ind);
    if (chData == null) return;
    int i = (int)st;
    // For example, length 1 and index 2 resize the array to 3; the new entries are false.
    if (chData.shared.Length <= (int)i)
      Array.Resize (ref chData.shared, i + 1);
    chData.shared [i] = true;
    IgSingletonClassic<IgPlayerProfile> .instance.Modified ();
  }

  struct InitialSet {
    /// <summary>
    /// A flag left unset defaults to false, which means unique.
    /// </summary>
    public bool t1, t2, t3;   // typicallity of the challenge: false - unique, true - regular
    public int probability;  // probability to take that initial set
  }

  [DoNotSerialize]
  InitialSet[] initailSets = new InitialSet[] {
    new InitialSet { t1 = true, t2 = true, t3 = true, probability = 10 },
    new InitialSet { t1 = true, t2 = true, probability = 20 },
    new InitialSet { t1 = true, t3=true, probability = 20 },
    new InitialSet { t2 = true, t3=true, probability = 20 },
    new InitialSet { t1 = true, probability = 10 },
    new InitialSet { t2 = true, probability = 10 },
    new InitialSet { t3 = true, probability = 10 }
  };

  #region debug methods (not mandatory)
  public void DebugSetCurrent(string id)
  {
    if (!IgSingletonClassic<IgPlayerProfile>.i.isCurrentChallengesInited)
      IgSingletonClassic<IgPlayerProfile>.i.InitCurrentChallenges();

    // Picks the first empty slot, or else the slot with the oldest timestamp. Since the search
    // starts from Now, slot 0 is used when no slot is older.
    int oldestIndex = 0;
    DateTimeOffset oldestTimestamp = DateTimeOffset.Now;

    for (int i = 0; i < IgSingletonClassic<IgPlayerProfile>.i.currentChallengesCount; i++)
    {
      var current = IgSingletonClassic<IgPlayerProfile>.i.GetCurrentChallenge(i);

      if (current == null)
      {
        oldestIndex = i;
        break;
      }
      if (current.timestamp < oldestTimestamp)
      {
        oldestTimestamp = current.timestamp;
        oldestIndex = i;
      }
    }

    IgSingletonClassic<IgPlayerProfile>.i.SetCurrentChallenge(oldestIndex, id);

    if (currentChallenges != null)
    {
      UpdateCurrent();
    }
  }

  public void DebugCompleteChallenge(string id)
  {
    if (currentChallenges != null)
    {
      var current = Array.Find(currentChallenges, x => x.challenge.id == id);

      if (current != null)
      {
        // Sets points to the target and queues a null event so that Pulse dispatches the
        // challenge's code again right away; the state changes only through that dispatch.
        current.points = current.challenge.condition;

        eventsQueue.Enqueue(null);
        Pulse (0);
      }
    }
    else
    {
      // Outside a mission, the completion goes straight to the profile, with no points or reward.
      DebugRemoveCurrent(id);
      IgSingletonClassic<IgPlayerProfile>.i.AddCompleteChallenge(id);
    }
  }

  public void DebugReset(string id)
  {
    IgSingletonClassic<IgPlayerProfile>.i.DebugRemoveCompleteChallenge(id);
    DebugRemoveCurrent(id);
  }

  public void DebugRemoveCurrent(string id)
  {
    for (int i = 0; i < IgSingletonClassic<IgPlayerProfile> .i.currentChallengesCount; i++)
    {
      var current = IgSingletonClassic<IgPlayerProfile>.i.GetCurrentChallenge(i);

      if (current != null && current.id == id)
      {
        IgSingletonClassic<IgPlayerProfile>.i.SetCurrentChallenge(i, null);
      }
    }

    if (currentChallenges != null)
    {
      UpdateCurrent();
    }
  }

  public void DebugReloadChallenges()
  {
    LoadDataFile();
    if (currentChallenges != null)  UpdateCurrent();
  }
  #endregion debug methods (not mandatory)

  /// <summary>
  /// Only the id is saved. On load it resolves through the manager's loaded definitions, so an
  /// unknown id loads as null.
  /// </summary>
  [Serialization.SubTypeSerializer(typeof(IgChallenge))]
  public class SerializeIgChallenge : SerializerExtensionBase<IgChallenge> {
    public override IEnumerable<object> Save (IgChallenge target) {
      return new object[] { target.id };
    }
    public override object Load (object[] data, object instance) {
      return IgSingletonClassic<IgChallengesManager> .i.GetChallenge ((string)data [0]);
    }
  }

  /// <summary>
  /// The entries come in old/new pairs. Tactics mode maps to the MOBILE variants and other modes
  /// map to the STEAM variants; for example, outside Tactics "POSER_2" becomes "POSER_STEAM_2". An
  /// unmatched id is returned unchanged.
  /// </summary>
  public static string ConvertOldChallengeId (string id)
  {
    var olds = IgGameMode .gameMode != IgGameMode.Mode.Tactics ? new string[] {
        "NO_FRILLS_BOSS_KILLING_4", "NO_FRILLS_BOSS_KILLING_STEAM_4",
        "IDIOT_BOSS_SLAYER_4", "IDIOT_BOSS_SLAYER_STEAM_4",
        "DUMB_BOSS_SLAYER_4", "DUMB_BOSS_SLAYER_STEAM_4",
        "BOSS_SLAYER_3", "BOSS_SLAYER_STEAM_3",
        "POSER_2", "POSER_STEAM_2",
        "MORO_IS_MORON_4", "MORO_IS_MORON_STEAM_4"
        } : new string[] {
        "NO_FRILLS_BOSS_KILLING_4", "NO_FRILLS_BOSS_KILLING_MOBILE_4",
        "IDIOT_BOSS_SLAYER_4", "IDIOT_BOSS_SLAYER_MOBILE_4",
        "DUMB_BOSS_SLAYER_4", "DUMB_BOSS_SLAYER_MOBILE_4",
        "BOSS_SLAYER_3", "BOSS_SLAYER_MOBILE_3",
        "POSER_2", "POSER_MOBILE_2",
        "MORO_IS_MORON_4", "MORO_IS_MORON_MOBILE_4"
    };

    for (int i = 0; i + 1 < olds.Length; i += 2)
      if (id == olds[i])
        return olds[i+1];

    return id;
  }
}
