/*
 * Connects the game to Google Play Games through IgGoogleGameServices. Login starts sign-in, then
 * a coroutine that, once signed in, loads the remote achievements and matches each one to a local
 * index in IgAchievementsManager. A pulse registered with IgApp then runs while logged in: it
 * pushes local achievement progress that changed since the last report and asks IgLeaderBoards to
 * report scores. IgLeaderBoards gets the nested LeaderBoard adapter in Start, and that adapter
 * runs score requests as coroutines on this singleton. A static account name, once set, makes Init
 * target that account and makes isSameAccount compare it with the signed-in one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgGooglePlayGameService : IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>, IgSocialGameService
{
    /// <summary>
    /// Pairs a remote achievement with its local index in IgAchievementsManager, which is -1 when
    /// unmatched. It also keeps the time this client last reported it.
    /// </summary>
    class Achievement
    {
        public IgGoogleGameServices.Achievement achievement;
        public int idx = -1;
        public DateTimeOffset reportTime = DateTimeOffset.MinValue;

        /// <summary>
        /// An unlocked achievement never needs an update. An incremental one needs it whenever the
        /// local percent maps to more steps than the remote count; any other kind needs it only at
        /// exactly 100 percent.
        /// </summary>
        public bool NeedUpdate(int percent)
        {
            if (achievement.unlocked)
                return false;
            if (achievement.incremental)
                return GetUnlockSteps(percent) > 0;
            else
                return percent == 100;
        }

        /// <summary>
        /// Converts a percent to a step count capped at totalSteps, then returns the difference
        /// from the steps already recorded. With totalSteps 20 and steps 4, 50 percent gives 10 - 4
        /// = 6; 150 percent gives 30, capped to 20, so 16. The result is zero or negative when
        /// local progress is not ahead.
        /// </summary>
        public int GetUnlockSteps(int percent)
        {
            int value = percent * achievement.totalSteps / 100;
            if (value > achievement.totalSteps)
                value = achievement.totalSteps;
            return value - achievement.steps;
        }
    }

	/// <summary>
	/// Adapter that IgLeaderBoards uses for one leaderboard. It is valid only when the data carries
	/// a non-empty Google Play id.
	/// </summary>
	class LeaderBoard : IgLeaderBoards.LeaderBoardService
	{
        string id;

		public LeaderBoard(IgLeaderBoards.Leaderboard data)
		{
            id = data.googlePlayGameServiceId;
		}

		public bool isValid { get { return !string.IsNullOrEmpty(id); } }
        /// <summary>
        /// The submit is not awaited: onFinish receives true right away, not after the service
        /// confirms.
        /// </summary>
        public void Report(int score, Action<bool> onFinish)
        {
            IgGoogleGameServices.SubmitScore(id, score);
            if (onFinish != null)
                onFinish(true);
        }

        /// <summary>
        /// Runs the request as a coroutine on the service singleton, because this adapter is not a
        /// component and cannot start coroutines itself.
        /// </summary>
        public void RequestScores(int scoresNumber, Action<IgLeaderBoards.LeaderBoardScores, List<IgLeaderBoards.LeaderBoardScores>> onFinish)
        {
            IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.i.StartCoroutine(IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.i.RequestLeaderboardScores(id, scoresNumber, onFinish));
        }

        public void Dispose() { }
	}

    private readonly List<Achievement> loadedAchievements = new List<Achievement>();

    /// <summary>
    /// The rest of setup runs only when the base Awake returns true. The object then survives scene
    /// loads and has Pulse registered with IgApp.
    /// </summary>
    public override bool Awake()
    {
        if (!base.Awake()) return false;
        Util.DontDestroyOnLoad(gameObject);
        IgSingletonMonoBehaviourAuto<IgApp>.i.AddPulse(Pulse, 1.0f);
        return true;
    }

    /// <summary>
    /// Pulse is removed only while an IgApp instance exists.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        if (IgSingletonMonoBehaviourAuto<IgApp>.isInstantiated)
            IgSingletonMonoBehaviourAuto<IgApp>.i.RemovePulse(Pulse);
    }

    /// <summary>
    /// Login calls Start directly, so this flag stops the leaderboard adapters from being filled a
    /// second time when Unity later calls Start too.
    /// </summary>
    private bool wasStarted;

    void Start()
    {
        if (wasStarted)
            return;
        wasStarted = true;

        IgSingletonClassic<IgLeaderBoards>.i.FillLeaderBoardUpdaters(x => new LeaderBoard(x));
    }

    void Update()
    {
        // Polled every frame: whenever NeedSignout reports true, the service is signed out.
        if (IgGoogleGameServices.NeedSignout())
        {
            IgGoogleGameServices.SignOut();
        }
    }

    /// <summary>
    /// Does nothing while signed out. Progress made meanwhile is compared against the remote steps
    /// on the first pulse after login.
    /// </summary>
    void Pulse(float dt)
    {
        if (loggedIn)
        {
            ReportAchievements();
            IgSingletonClassic<IgLeaderBoards>.i.ReportLeaderBoardScores();
        }
    }

    void ReportAchievements()
    {
        if (loadedAchievements.Count==0)
            return;

        IgAchievementsManager manager = IgAchievementsManager.i;

        foreach (Achievement a in loadedAchievements)
        {
            if (a.idx < 0) continue;
            int percent = manager.GetAchievementPercent(a.idx);
            // An achievement is sent only when it needs an update and its local update time is
            // later than this client's last report. Since reportTime starts at MinValue, the first
            // check after login sends any pending progress.
            if (a.NeedUpdate(percent) && a.reportTime < manager.GetAchievementUpdateTime(a.idx))
            {
                if (a.achievement.incremental)
                {
                    int steps = a.GetUnlockSteps(percent);
                    // The remote record is advanced locally by the same delta, so the next pulse
                    // computes zero steps instead of sending the increment again.
                    a.achievement.steps += steps;
                    if (a.achievement.steps >= a.achievement.totalSteps)
                        a.achievement.unlocked = true;
                    IgGoogleGameServices.IncrementAchievement(a.achievement.id, steps);
                }
                else
                {
                    a.achievement.unlocked = true;
                    IgGoogleGameServices.UnlockAchievement(a.achievement.id);
                }
                a.reportTime = DateTimeOffset.Now;
            }
        }
    }


    public static string accountType { get { return "com.google"; } }
    public static string accountName { get; private set; }

    private static bool fixedAccountName;

    /// <summary>
    /// Fixing an account makes Login initialise with this name and makes isSameAccount require it
    /// to match. An empty name also fixes the account, but Login then skips Init.
    /// </summary>
    public static void SetAccount(string n)
    {
        accountName = n;
        fixedAccountName = true;
    }

    public static bool isSameAccount
    {
        get
        {
            // True when no account was fixed. Otherwise true only when signed in with the fixed
            // account name.
            return !fixedAccountName || IgGoogleGameServices.IsLoggedIn() && accountName == IgGoogleGameServices.GetCurrentAccountName();
        }
    }

    public bool isPresent { get { return true; } }

    public bool loggedIn { get { return IgGoogleGameServices.IsLoggedIn(); } }

    /// <summary>
    /// True from the Login that starts waiting until the wait coroutine finishes.
    /// </summary>
    public bool processLogin { get { return waitingLogin != null; } }

    public string playerName
    {
        get
        {
            if (loggedIn)
                return IgGoogleGameServices.GetPlayerName();
            else
                return IgSocialGameServiceHelper.defaultPlayerName;
        }
    }

    public string userId
    {
        get
        {
            if (loggedIn)
                return IgGoogleGameServices.GetCurrentAccountName();
            else
                return null;
        }
    }

    static string clientId
    {
        get
        {
            // The setting holds a bare id, and the Google user-content domain suffix is appended
            // to form the client id.
            return IgAppSettings.GetSettingsString("androidClientId") + ".apps.googleusercontent.com";
        }
    }

    IgStepProgress waitingLogin;

    /// <summary>
    /// Returns an already complete progress when already signed in, when the game mode disallows
    /// game services, or when SignIn reports failure. Otherwise it returns a two-step progress
    /// shared by every caller until sign-in finishes.
    /// </summary>
    public IgProgress Login()
    {
        Start();

        if (loggedIn)
            return new IgFullProgress();
        if (!IgGameMode.canLoginToGameServices)
            return new IgFullProgress();


        // Init is skipped only when an account was fixed with an empty name.
        if (!fixedAccountName || !string.IsNullOrEmpty(accountName))
            IgGoogleGameServices.Init(clientId, accountName);
        if (!IgGoogleGameServices.SignIn())
            return new IgFullProgress();

        // A second call during a pending sign-in returns the same progress instead of starting
        // another wait.
        if (waitingLogin == null)
        {
            waitingLogin = new IgStepProgress(2);
            StartCoroutine(WaitSignInResult());
        }
        return waitingLogin;
    }

    IEnumerator WaitSignInResult()
    {
        // Old matches and leaderboard report times are dropped before waiting, so nothing is
        // reported against the previous session.
        loadedAchievements.Clear();
        IgSingletonClassic<IgLeaderBoards>.i.ResetReportTime();

        yield return StartCoroutine(IgGoogleGameServices.WaitSignIn());

        // Step 1 marks the end of the sign-in wait, whether or not it succeeded. Step 2 follows
        // once achievements are loaded or skipped.
        waitingLogin.SetStep(1);

        if (loggedIn)
        {
            List<IgGoogleGameServices.Achievement> allAchievements = new List<IgGoogleGameServices.Achievement>();
            yield return StartCoroutine(IgGoogleGameServices.LoadAchievements(allAchievements));
            foreach (IgGoogleGameServices.Achievement a in allAchievements)
            {
                Achievement item = new Achievement();
                item.achievement = a;
                string id = IgAchievementsManager.i.IdByGoogleId(item.achievement.id);
                // Achievements without a local mapping get index -1, and ReportAchievements skips
                // them.
                item.idx = id == null ? -1 : IgAchievementsManager.i.Find(id);
                loadedAchievements.Add(item);
            }
        }

        waitingLogin.SetStep(2);
        // Clearing the field makes processLogin false and lets the next Login start a new wait.
        waitingLogin = null;
    }


    public bool ShowAchievements()
    {
        if (!loggedIn) return false;
        IgGoogleGameServices.ShowAchievements();
        return true;
    }

    public bool ShowLeaderBoards()
    {
        if (!loggedIn) return false;
        IgGoogleGameServices.ShowAllLeaderBoards();
        return true;
    }

    public void UnLogin()
    {
        if (!loggedIn)
            return;

        IgGoogleGameServices.SignOut();
        IgGoogleGameServices.Close();
    }

    /// <summary>
    /// Calls onFinish once, with the player entry and the top list. It passes (null, null) when
    /// signed out, when the top request fails, or when the login changed during a request.
    /// </summary>
    private IEnumerator RequestLeaderboardScores(string leaderBoardId, int numberScores, Action<IgLeaderBoards.LeaderBoardScores, List<IgLeaderBoards.LeaderBoardScores>> onFinish)
    {
        if (!loggedIn)
        {
            if (onFinish != null)
                onFinish(null, null);
            yield break;
        }

        IgUtils.Assert(numberScores <= 25);

        // loginMarker is captured before the waits; if it differs afterwards, the session changed
        // and the results are dropped.
        object requestMarker = IgGoogleGameServices.loginMarker;

        IgGoogleGameServices.LeaderboardTopScores top = new IgGoogleGameServices.LeaderboardTopScores();
        yield return StartCoroutine(IgGoogleGameServices.RequestLeaderboardTopScores(leaderBoardId, numberScores, top));
        if (!top.success || requestMarker != IgGoogleGameServices.loginMarker)
        {
            if (onFinish != null)
                onFinish(null, null);
            yield break;
        }
        if (top.playerIdx >= 0)// player already in top
        {
            if (onFinish != null)
                onFinish(top.scores[top.playerIdx], top.scores);
            yield break;
        }
        IgGoogleGameServices.LeaderboardPlayerScore player = new IgGoogleGameServices.LeaderboardPlayerScore();
        yield return StartCoroutine(IgGoogleGameServices.RequestLeaderboardPlayerScore(leaderBoardId, player));
        if (requestMarker != IgGoogleGameServices.loginMarker)
        {
            if (onFinish != null)
                onFinish(null, null);
            yield break;
        }
        // Without a found player score, or with an empty top list, the player entry passed on is
        // null.
        if (player.success && player.found && top.scores.Count > 0)
        {
            // The player is not in the top list here, so a rank better than the last top entry is
            // moved to just below it. For example, last top rank 25 and player rank 10 give 26.
            if (player.rank < top.scores[top.scores.Count - 1].rank)
                player.rank = top.scores[top.scores.Count - 1].rank + 1;
        }
        else
        {
            player = null;
        }

        if (onFinish != null)
            onFinish(player, top.scores);
    }
}
