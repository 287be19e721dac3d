/*
 * Connects the app to Amazon GameCircle through the AGS client classes as an IgSocialGameService.
 * Start initializes the client once, registers leaderboard adapters with IgLeaderBoards and runs
 * WaitInitResult, which then starts a loop querying the local player every five seconds.
 * CheckPlayerLogin and LoadingAchievements share the processRequest flag, so only one AGS request
 * is awaited at a time. A change of player id resets leaderboard report times and reloads server
 * achievements. A pulse pushes achievement progress and leaderboard scores while logged in and
 * idle, Login drives a three-step progress that may show a sign-in overlay on Android, and
 * Whispersync string slots back the cloud storage methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgAmazonGameCircle : IgSingletonMonoBehaviourAuto<IgAmazonGameCircle>, IgSocialGameService {
#region Structures
    /// <summary>
    /// It holds the server-side state of one achievement. idx is the local achievement index or -1
    /// when unmatched, progress is the last value known to the server, and reportTime is when this
    /// client last sent it.
    /// </summary>
    private class Achievement {
        public string id;
        public int idx = -1;
        public float progress;
        public System.DateTimeOffset reportTime = System.DateTimeOffset.MinValue;
    }

    #region LeaderBoard

    /// <summary>
    /// It is valid only when the leaderboard has a GameCircle id. Report calls back with true right
    /// after submitting, without any server answer. RequestScores answers with null lists, so
    /// IgLeaderBoards keeps its current rows.
    /// </summary>
    private class LeaderBoard : IgLeaderBoards.LeaderBoardService {
        string    id;

        public LeaderBoard(IgLeaderBoards.Leaderboard data) {
            id = data.amazonGameCircelId;
        }

        public bool isValid => !string.IsNullOrEmpty(id);

        public void Report(int score, System.Action<bool> onFinish) {
            // The int score is widened to long for the API.
            AGSLeaderboardsClient.SubmitScore(id, (long)score);
            onFinish?.Invoke(true);
        }

        public void RequestScores(int scoresNumber, System.Action<IgLeaderBoards.LeaderBoardScores, List<IgLeaderBoards.LeaderBoardScores>> onFinish) {
            onFinish?.Invoke(null, null);
        }

        public void Dispose() {}
    }

    #endregion
#endregion
#region Fields
    readonly List<Achievement> loadedAchievements = new List<Achievement>();
    bool wasStarted;
    bool initialized;
    string playerId;
    string playerAlias;
    string accountName;
    /// <summary>
    /// It is true while a player or achievements request is outstanding. Other requests spin until
    /// it clears, and Pulse skips reporting in the meantime.
    /// </summary>
    bool processRequest;
    /// <summary>
    /// It is set while the login overlay is shown and cleared by WaitAfterPause after the app
    /// resumes, which ends the wait in OpenLoginOverlay.
    /// </summary>
    bool waitFocus;
    bool waitInitialization;
    /// <summary>
    /// It is non-null while a Login sequence runs, and Login returns this same object to repeat
    /// callers.
    /// </summary>
    IgStepProgress waitingLogin;
    bool fixedAccountName;
    public static event System.Action OnNewCloudDataEvent;
 #endregion
#region Methods
    /// <summary>
    /// After SetAccount has fixed an expected account, this is true only when logged in with that
    /// exact player id; without a fixed account it is always true.
    /// </summary>
    public bool isSameAccount {
        get {

            if (fixedAccountName) {
                if (loggedIn) {

                    return accountName == playerId;
                } else {
                    return false;
                }
            }
            return true;
        }
    }

    public string GetPlayerID() {
        // It returns null while not logged in, even if an older id is still stored.
        return loggedIn ? playerId : null;
    }

    public void SetAccount(string n) {
        accountName = n;
        fixedAccountName = true;
    }

    /// <summary>
    /// On resume the player is rechecked after the WaitAfterPause delay, and pausing cancels that
    /// delay. Gaining focus rechecks the player at once.
    /// </summary>
    public override bool Awake() {
        if (!base.Awake()) {
            return false;
        }
        Util.DontDestroyOnLoad(gameObject);
        IgApp.i.AddPulse(Pulse, 1.0f);
        IgApp.i.onPause += (bool a) => {
            if (!a) {
                // It is started by name so that StopCoroutine with the same name can cancel it,
                // since Unity only stops name-started coroutines that way.
                StartCoroutine("WaitAfterPause");
            } else {
                StopCoroutine("WaitAfterPause");
            }
        };
        IgApp.i.onFocus += (bool a) => {
            if (a) {
                StartCoroutine(CheckPlayerLogin());
            }
        };
        return true;
    }

    IEnumerator WaitAfterPause() {
        // It waits for 100 end-of-frame yields before clearing waitFocus and querying the player.
        for (var i = 0; i < 100; ++i) {
            yield return new WaitForEndOfFrame();
        }
        waitFocus = false;
        StartCoroutine(CheckPlayerLogin());
    }

    public override void OnDestroy() {
        base.OnDestroy();
        if (IgApp.isInstantiated) {
            IgApp.i.RemovePulse(Pulse);
        }
    }

    /// <summary>
    /// The wasStarted guard is needed because Login calls Start directly as well as Unity; the
    /// client, the leaderboard adapters and the init coroutine are created only once.
    /// </summary>
    void Start() {
        if (wasStarted) {
            return;
        }
        wasStarted  = true;
        GameCircleManager.Instantiate();
        // This replaces every IgLeaderBoards updater with GameCircle adapters, and any previous
        // services are disposed by Clear.
        IgLeaderBoards.i.FillLeaderBoardUpdaters((IgLeaderBoards.Leaderboard x) => new LeaderBoard(x));
       
        // It is set before the coroutine starts so that processLogin reads true immediately.
        waitInitialization = true;
        StartCoroutine(WaitInitResult());
    }

    void Pulse(float dt) {
        // Reporting runs only while logged in and while no AGS request is pending.
        if (loggedIn && !processRequest) {
            ReportAchievements();
            IgLeaderBoards.i.ReportLeaderBoardScores();
        }
    }

    #region Processing Achievements

    /// <summary>
    /// Progress is sent only when the local percent exceeds the last known server value and the
    /// achievement changed after the last send. For example, with server 40 and local 60 updated
    /// after reportTime, 60 is sent and recorded, and a later pass still at 60 skips it.
    /// </summary>
    void ReportAchievements() {

        if (loadedAchievements.Count == 0) {
            return;
        }
        var achievements = IgAchievementsManager.i;
        foreach (var i in loadedAchievements) {
            if (i.idx < 0) {
                continue;
            }
            var progress = achievements.GetAchievementPercent(i.idx);
            if (progress <= i.progress || i.reportTime >= achievements.GetAchievementUpdateTime(i.idx)) {
                continue;
            }
            AGSAchievementsClient.UpdateAchievementProgress(i.id, progress);
            i.progress   = progress;
            i.reportTime = System.DateTimeOffset.Now;
        }
    }

    #endregion

    #region IgSocialGameService



    bool isServiceReady => AGSClient.IsServiceReady();
    public bool isPresent => true;
    /// <summary>
    /// playerAlias is cleared at init and on a player request error, and either case makes this
    /// false.
    /// </summary>
    public bool loggedIn => isServiceReady && playerAlias != null;
    public bool processLogin => waitInitialization || waitingLogin != null;
    public string playerName => loggedIn ? playerAlias : IgSocialGameServiceHelper.defaultPlayerName;

    /// <summary>
    /// Start runs first so that Login works even before Unity calls Start. When logins are not
    /// allowed, a new IgFullProgress is returned and no sign-in begins.
    /// </summary>
    public IgProgress Login() {
        Start();
        if (!IgGameMode.canLoginToGameServices) {
            var progress = new IgFullProgress();
            return progress;
        }
        if (waitingLogin == null) {
            waitingLogin = new IgStepProgress(3);
            StartCoroutine(WaitSignInResult());
        }
        return waitingLogin;
    }

    /// <summary>
    /// Only on Android with a ready service, it shows the sign-in overlay through a Java helper and
    /// yields until the app resumes and WaitAfterPause clears waitFocus. The using blocks release
    /// the JNI references.
    /// </summary>
    IEnumerator OpenLoginOverlay() {
        if (!isServiceReady) {
            yield break;
        }
        if (Application.platform != RuntimePlatform.Android) {
            yield break;
        }
        waitFocus = true;
        using (var unityPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (var helper = new AndroidJavaClass("ru.dalvivio.AmazonHelper")) {
                    helper.CallStatic("ShowOverlay", activity, "SHOW_LOGIN");
                }
            }
        }
        while (waitFocus) {
            yield return null;
        }
    }

    #endregion

#region Processing Init&Login

    /// <summary>
    /// Step 1 is reached after init, step 2 after the service stops waiting and any login overlay
    /// closes, and step 3 after the player was queried. waitingLogin is then cleared so the next
    /// Login starts a new sequence.
    /// </summary>
    IEnumerator WaitSignInResult() {
        while (!initialized) {
            yield return null;
        }
        waitingLogin.SetStep(1);
        while (AGSClient.IsServiceWaitReady()) {
            yield return null;
        }
        if (!loggedIn) {
            yield return StartCoroutine(OpenLoginOverlay());
        }
        waitingLogin.SetStep(2);
        yield return StartCoroutine(CheckPlayerLogin());
        waitingLogin.SetStep(3);

        waitingLogin = null;
    }

    /// <summary>
    /// It subscribes to both the ready and not-ready events before Init so neither outcome is
    /// missed, waits for one of them, then unsubscribes. Whispersync updates are hooked only when
    /// the service came up ready. initialized is set in both cases, which releases
    /// WaitSignInResult.
    /// </summary>
    IEnumerator WaitInitResult() {
        loadedAchievements.Clear();
        playerAlias = null;
        var process = true;
        System.Action ready = () => {
            process = false;
        };
        System.Action<string> notready = (string result) => {
            process = false;
        };
        AGSClient.ServiceReadyEvent += ready;
        AGSClient.ServiceNotReadyEvent += notready;
        AGSClient.SetPopUpEnabled(false);
        AGSClient.Init(true, true, true);
        while (process) {
            yield return null;
        }
        AGSClient.ServiceReadyEvent -= ready;
        AGSClient.ServiceNotReadyEvent -= notready;
        if (AGSClient.IsServiceReady()) {
            AGSWhispersyncClient.OnNewCloudDataEvent += OnNewCloudData;
        }
        initialized = true;
        waitInitialization = false;

        StartCoroutine(CheckPlayerLoginLoop());
    }

    /// <summary>
    /// It runs for the object's lifetime, starting a player query five seconds after each previous
    /// query finishes.
    /// </summary>
    IEnumerator CheckPlayerLoginLoop() {
        while (true) {
            yield return StartCoroutine(CheckPlayerLogin());
            yield return new WaitForSeconds(5.0f);
        }
    }

    /// <summary>
    /// It returns at once when the service is not ready. Otherwise it waits for any pending
    /// request, asks AGS for the local player and yields until the callback clears processRequest.
    /// An error clears the id and alias. A changed player id resets leaderboard report times and
    /// reloads achievements, which includes the first successful query while playerId is still
    /// null.
    /// </summary>
    IEnumerator CheckPlayerLogin() {
        if (!AGSClient.IsServiceReady()) {
            yield break;
        }
        while (processRequest) {
            yield return null;
        }
        var changedPlayerId = false;
        processRequest = true;
        System.Action<AGSRequestPlayerResponse> success = result => {
            if (result.IsError()) {
                playerId = null;
                playerAlias = null;
                processRequest = false;
            } else {
                var r = result.player;
                if (playerId != r.playerId) {
                    changedPlayerId = true;
                }
                playerId = r.playerId;
                playerAlias = r.alias;
                processRequest = false;
            }
        };
        AGSPlayerClient.RequestLocalPlayerCompleted += success;
        AGSPlayerClient.RequestLocalPlayer();
        while (processRequest) {
            yield return null;
        }
        AGSPlayerClient.RequestLocalPlayerCompleted -= success;
        if (changedPlayerId) {
            IgLeaderBoards.i.ResetReportTime();
            yield return StartCoroutine(LoadingAchievements());
        }
    }

#endregion
#region Processing Achievements

    /// <summary>
    /// It needs a logged-in player and waits its turn on processRequest. It then adds every
    /// non-hidden server achievement with its progress, matched to a local index by server id (-1
    /// when none). A null or failed response adds nothing but still clears processRequest.
    /// </summary>
    IEnumerator LoadingAchievements() {
        if (!loggedIn) {
            yield break;
        }
        while (processRequest) {
            yield return null;
        }
        processRequest = true;
        List<AGSAchievement> dic = null;
        System.Action<AGSRequestAchievementsResponse> callback = result => {
            if (result != null && !result.IsError()) {
                dic = result.achievements;
            }
            processRequest = false;
        };
        AGSAchievementsClient.RequestAchievementsCompleted += callback;
        AGSAchievementsClient.RequestAchievements();
        while (processRequest) {
            yield return null;
        }
        AGSAchievementsClient.RequestAchievementsCompleted -= callback;
        if (dic != null) {
            foreach (var i in dic) {
                if (i.isHidden) {
                    continue;
                }
                var data = new Achievement();
                data.id         = i.id;
                data.progress   = (float)i.progress;
                data.idx        = data.id == null ? -1 : IgAchievementsManager.i.FindByServerId(data.id);
                loadedAchievements.Add(data);
            }
        }
    }

#endregion
#region Utility
    /// <summary>
    /// Both overlay methods return false when the service is not ready and true once the overlay
    /// call is made.
    /// </summary>
    public bool ShowAchievements() {
        if (!isServiceReady) {
            return false;
        }
        AGSAchievementsClient.ShowAchievementsOverlay();
        return true;
    }

    public bool ShowLeaderBoards() {
        if (!isServiceReady) {
            return false;
        }
        AGSLeaderboardsClient.ShowLeaderboardsOverlay();
        return true;
    }

    public void UnLogin() {
    }
#endregion
#region Cloud Storage

    /// <summary>
    /// It writes only into the latest-string slot Whispersync returns for this name; a missing
    /// login, game data or slot makes it do nothing.
    /// </summary>
    public void SaveToCloud(string val, string name) {
        if (!loggedIn) {
            return;
        }
        var game_data = AGSWhispersyncClient.GetGameData();
        if (game_data == null) {
            return;
        }
        var element = game_data.GetLatestString(name);
        if (element == null) {
            return;
        }
        element.Set(val);
    }

    /// <summary>
    /// null covers no login, no game data, no slot, and a slot that was never set.
    /// </summary>
    public string GetFromCloud(string name) {
        if (!loggedIn) {
            return null;
        }
        var game_data = AGSWhispersyncClient.GetGameData();
        if (game_data == null) {
            return null;
        }
        var element = game_data.GetLatestString(name);
        if (element == null) {
            return null;
        }
        if (!element.IsSet()) {
            return null;
        }
        return element.GetValue();
    }

    /// <summary>
    /// It asks Whispersync for an explicit sync and does nothing without a login.
    /// </summary>
    public void SynchronizeCloud() {
        if (!loggedIn) {
            return;
        }
        AGSWhispersyncClient.Synchronize();
    }

    /// <summary>
    /// It forwards the Whispersync notification to the static event, so subscribers do not need the
    /// instance.
    /// </summary>
    static void OnNewCloudData() {
        OnNewCloudDataEvent?.Invoke();
    }
#endregion
#endregion
}
