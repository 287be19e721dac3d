/*
 * Wraps Unity's Social API for login, achievements and leaderboards behind the IgSocialGameService
 * interface as a singleton MonoBehaviour. Login state lives in islogin and is set lazily: reading
 * IsLogin while Social.localUser is already authenticated runs ProcessAuthentication, which caches
 * the player name, resets leaderboard report time and loads achievements. Awake registers a
 * LeaderBoard adapter for each leaderboard with IgLeaderBoards. Pulse reports achievements, and
 * leaderboard scores when the network is reachable, while logged in. UpdateOptions, the UI methods
 * and ReportAchievements return NOT_IOS directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms;


public class IgGameCenter : IgSingletonMonoBehaviourAuto<IgGameCenter>, IgSocialGameService {
	/// <summary>
	/// Seconds WaitingFailed waits before it completes the pending login progress.
	/// </summary>
	private const float waitingFailedTime = 3f;
	
	private bool islogin;
	/// <summary>
	/// Pending login progress; processLogin is true while this is non-null, and FinishWaitingLogin
	/// sets it to step 1 and clears it.
	/// </summary>
	private IgStepProgress waitingLogin;
	/// <summary>
	/// Holds only achievements with a positive score, packed contiguously by Init; LoadAchievements
	/// swaps in server entries matched by id.
	/// </summary>
	private Achievement[] achievements;
	private bool achievementsLoading;
	private bool wasStarted;
	private string cachedPlayerName;
	private static readonly string cachePlayerNameKey = "GAMECENTER_PLAYER_NAME";
	/// <summary>
	/// Prefix that Init puts before each serverId to build the Social achievement id.
	/// </summary>
	public static string groupid = "grp.quatanor.";

	private static void DebugLog(string text, IgGameCenterError err) {
		IgUtils.LogDebug("GAME CENTER "+text+" "+err);
	}

	private static void DebugLog(string text) {
		IgUtils.LogDebug("GAME CENTER "+text);
	}

    private bool useGameCenterAchievementsMessage = true;
    public bool UseGameCenterAchievementsMessage {
        get {
            return useGameCenterAchievementsMessage;
        }
        set {
            useGameCenterAchievementsMessage = value;
            // The setter pushes the new flag out at once through UpdateOptions.
            UpdateOptions();
        }
    }

	public IgGameCenterError UpdateOptions() {
		return UpdateOptions(true);
	}

	private IgGameCenterError UpdateOptions(bool cap) {
		return IgGameCenterError.NOT_IOS;
	}

	public bool IsLogin {
		get {
			// Runs the success path once when Social is already authenticated but the local flag
			// is not set; afterwards islogin is true, so later reads skip it.
			if(!islogin && Social.localUser.authenticated) {
				ProcessAuthentication(true);
			}
			return islogin;
		}
		private set {
			islogin = value;
		}
	}

	///<summary>Returns an empty string if not authorised</summary>
	public string PlayerID {
		get {
			// Goes through IsLogin, so reading PlayerID can itself trigger ProcessAuthentication.
			return IsLogin ? Social.localUser.id : string.Empty;
		}
	}

	private IgProgress LoginImpl() {
        IgFullProgress progress = new IgFullProgress();
        return progress;
	}

	/// <summary>
	/// Both branches clear useAutoLogin, so the TryLogin loop stops after the first result, whether
	/// success or failure.
	/// </summary>
	private void ProcessAuthentication(bool success) {
		if (success) {
			IsLogin = true;
			UpdateOptions();
			DebugLog("success authentication for user "+Social.localUser.userName, IgGameCenterError.SUCCESS_CURRENT_OPERATION);
			// The name is stored so that playerName can still return it while logged out.
			if(IgGameMode.cacheGameServicePlayerName) {
				IgDataStore.SetString(cachePlayerNameKey, Social.localUser.userName);
			}
			IgLeaderBoards.i.ResetReportTime();
			LoadAchievements();
		} else {
			IsLogin = false;
			UpdateOptions(false);
			DebugLog("error authentication", IgGameCenterError.NOT_LOGIN);
		}
		useAutoLogin = false;
	}

	public IgGameCenterError ShowAchievementsUI() {
        return IgGameCenterError.NOT_IOS;
	}

	public IgGameCenterError ShowLeaderBordsUI() {
        return IgGameCenterError.NOT_IOS;
	}
	
	/// <summary>
	/// Entries with score &lt;= 0 are skipped, kept ones are written contiguously and the array is
	/// trimmed; scores 10,0,20,0,5 give three entries with idx 0, 2 and 4.
	/// </summary>
	private void Init() {
		achievements = new Achievement[IgAchievementsManager.i.achievementsCount];
		int achCount = 0;
		for(int i=0; i<achievements.Length; i++) {
			IgAchievementInfo info = IgAchievementsManager.i.GetAchievement(i);
			if(info.score <= 0) continue;
			var ach = Social.CreateAchievement();
			ach.id = groupid+info.serverId;
			// MinValue marks an achievement as never reported.
			Achievement data = new Achievement { ach = ach, idx = i, reportTime = DateTimeOffset.MinValue };
			achievements[achCount] = data;
			achCount += 1;
		}
		Array.Resize(ref achievements, achCount);
	}

	public bool IsAchievementsLoading {
		get { return achievementsLoading; }
	}

	private void LoadAchievements() {
		achievementsLoading = true;
		// The callback may fire later; IsAchievementsLoading stays true until then, and returned
		// ids with no local match are ignored.
		Social.LoadAchievements(result => {
			if(result != null) {
				foreach(var resAch in result) {
					Achievement x = Array.Find(achievements, e => e.ach.id == resAch.id);
					if(x != null) x.ach = resAch;
				}
			}
			achievementsLoading = false;
		});
	}

	public void ResetAchievements() {
        GameCenterPlatform.ResetAllAchievements(success => {});
	}

	private void Pulse(float dt) {
		if(IsLogin) {
			ReportAchievements();
			if(Application.internetReachability != NetworkReachability.NotReachable) {
				IgLeaderBoards.i.ReportLeaderBoardScores();
			}
		}
	}

	public IgGameCenterError ReportAchievements() {
        return IgGameCenterError.NOT_IOS;
	}

	/// <summary>
	/// Waits timeToTryLogin seconds first, then retries at that interval while not logged in and
	/// auto login is still enabled.
	/// </summary>
	private IEnumerator TryLogin() {
		yield return new WaitForSeconds(timeToTryLogin);
		while(!IsLogin && useAutoLogin) {
			LoginImpl();
			yield return new WaitForSeconds(timeToTryLogin);
		}
	}

	public enum IgGameCenterError {
		NOT_IOS,
		NOT_LOGIN,
		NOT_INTERNET,
		NOT_READY,
		LEADERBORD_NOT_LOAD,
		ACHIEVEMENT_NOT_REPORT,
		OTHER,
		SUCCESS_CURRENT_OPERATION
	}

	
	public bool useAutoLogin = true;
	public float timeToTryLogin = 7f;
	
	private class Achievement {
		public int idx;
		public IAchievement ach;
		public DateTimeOffset reportTime;
	}

	public override bool Awake() {
		if(!base.Awake()) return false;
		// Creation LeaderBoards
		IgLeaderBoards leaderBoardsManager = IgLeaderBoards.i;
		// Each leaderboard is wrapped in an adapter keyed by its gameCenterId.
		leaderBoardsManager.FillLeaderBoardUpdaters(leader => new LeaderBoard(leader));
		return false;
	}

	public override void OnDestroy () {
		base.OnDestroy();
		// Removes Pulse only when the IgApp instance exists.
		if(IgApp.isInstantiated) IgApp.i.RemovePulse(Pulse);
	}
	
	private class LeaderBoard : IgLeaderBoards.LeaderBoardService {
		private string id;
		
		public LeaderBoard(IgLeaderBoards.Leaderboard data) {
			id = data.gameCenterId;
		}

		/// <summary>
		/// A null or empty gameCenterId makes the adapter invalid.
		/// </summary>
		public bool isValid {
			get {
				return !string.IsNullOrEmpty(id);
			}
		}

		/// <summary>
		/// Completes at once with false and sends no score.
		/// </summary>
		public void Report(int score, System.Action<bool> onFinish) {
			if(onFinish != null) onFinish(false);
		}

		public void RequestScores(int scoresNumber, System.Action<IgLeaderBoards.LeaderBoardScores, System.Collections.Generic.List<IgLeaderBoards.LeaderBoardScores>> onFinish) {
			if(onFinish != null) onFinish(null, null);
		}

		public void Dispose() {}
	}

	private void Start() {
		// Start is both the Unity callback and called from Login, so this guard makes
		// UpdateOptions run only once.
		if(wasStarted) return;
		wasStarted = true;
		UpdateOptions();
	}
	
	#region IgSocialGameService

	public bool isPresent {
		get {
			return true;
		}
	}

	public bool loggedIn {
		get {
			return IsLogin;
		}
	}

	public bool processLogin {
		get {
			return waitingLogin != null;
		}
	}

	public string playerName {
		get {
			if(loggedIn) {
				return Social.localUser.userName;
			}
			if(IgGameMode.cacheGameServicePlayerName) {
                // Read from the store on first use only; later reads return this cached copy.
                if(cachedPlayerName == null) cachedPlayerName = IgDataStore.GetString(cachePlayerNameKey, string.Empty);
                return cachedPlayerName;
            }
			return IgSocialGameServiceHelper.defaultPlayerName;
		}
	}

	public IgProgress Login() {
        // When login is not allowed, returns a new progress object without calling Start.
        if(!IgGameMode.canLoginToGameServices) return new IgFullProgress();
		Start();
        return LoginImpl();
	}

	public bool ShowAchievements() {
		// True only when the call reports SUCCESS_CURRENT_OPERATION.
		return ShowAchievementsUI() == IgGameCenterError.SUCCESS_CURRENT_OPERATION;
	}
	
	public bool ShowLeaderBoards() {
		return ShowLeaderBordsUI() == IgGameCenterError.SUCCESS_CURRENT_OPERATION;
	}

	public void UnLogin() {
		//NOOP
	}

	/// <summary>
	/// After waitingFailedTime seconds, completes any pending login progress.
	/// </summary>
	private IEnumerator WaitingFailed() {
		yield return new WaitForSeconds(waitingFailedTime);
		FinishWaitingLogin();
	}

	private void FinishWaitingLogin() {
		if(waitingLogin != null) {
            waitingLogin.SetStep(1);
            waitingLogin = null;
		}
	}

	#endregion
}
