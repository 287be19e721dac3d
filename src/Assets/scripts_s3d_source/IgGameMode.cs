/// <summary>
/// Central switches for platform-specific behaviour, fixed here to the Tactics mode: most flags are
/// constants, while multiplayer, social and cloud availability are read from the database, options
/// and manager singletons on each access. ProcessQuit saves energy and the profile before it forces
/// a cloud sync and ends the statistics session.
/// </summary>
public static class IgGameMode
{
    public enum Mode
    {
        Undefined,
        Steam,
        Tactics,
    }

    public static Mode[] gameModes() { return new Mode[] { Mode.Tactics }; }
    public static Mode gameMode { get { return Mode.Tactics; } }
    public static bool isDefined { get { return true; } }
    public static void SetGameMode(Mode _mode)
    {
    }

    public static bool isChallengesEnabled { get { return true; } }
    public static bool isAchievementsEnabled { get { return true; } }
    public static bool isHotSeatEnabled
    {
        get
        {
            return isMultiPlayerEnabled;
        }
    }

    /// <summary>
    /// Scans the missions on every read and is true once any mission is multiplayer, unlocked and
    /// belongs to a pack; hot seat follows the same test.
    /// </summary>
    public static bool isMultiPlayerEnabled
    {
        get
        {
            var mission = IgDatabase.instance.FindMission(delegate (IgDatabase.Mission x)
            {
                return x != null && x.IsMultiPlayer && !x.locked && x.pack != null;
            });
            return mission != null;
        }
    }

    /// <summary>
    /// With the mode fixed to Tactics the step is always 10; the Steam branch would give 100.
    /// </summary>
    public static int moneyRoundValue { get { return gameMode == Mode.Steam ? 100 : 10; } }
    public static int MoneyRoundUp(int m) { return IgMath.RoundIntUp(m, moneyRoundValue); }

    public static bool useStandartAmmunitionIcons { get { return true; } }

    public static bool IsSocialAvailable(SocialType social)
    {
        switch (social)
        {
            case SocialType.FACEBOOK: return IgFacebookManager.i.isEnabled;
            case SocialType.TWITTER: return IgTwitterManager.i.isEnabled;
            default: return false;
        }
    }

    public static string StoreTag(string tag)
    {
        return tag;
    }

    /// <summary>
    /// False while the options object does not exist, whatever the stored setting.
    /// </summary>
    public static bool canSaveInCloud { get { return IgGameOptions.isInstantiated && IgGameOptions.i.saveInICloud; } }

    public static bool canLoginToGameServices { get { return !IgApp.isDemoVersion; } }

    public static bool cacheGameServicePlayerName { get { return false; } }
    public static string socialDefaultPlayerName { get { return "Player"; } }

    public static void ProcessQuit()
    {
        if (IgEnergyManager.isInstantiated)
        {
            IgEnergyManager.instance.UpdateAndSave();
        }
        if (IgPlayerProfile.isInstantiated)
        {
            IgPlayerProfile.instance.SaveAll();
            IgPlayerProfile.instance.SwitchToMain();
        }

        // Runs after the local saves above.
        IgCloudManager.ForceSync();
        IgStatistics.EndSession();
    }
}
