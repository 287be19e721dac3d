/*
 * Static access point to the social service, which is always the Google Play singleton, plus
 * shortcuts to its account type, account name and SetAccount. LoginOnStart tries to log in at most
 * once per run. Later calls, a null service or an existing login each return a completed progress.
 */
using System;

public static class IgSocialGameServiceHelper
{
    public static IgSocialGameService getService
    {
        get
        {
            return IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.instance;
        }
    }

    public static bool isServiceInstantiated
    {
        get
        {
            return IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.isInstantiated;
        }
    }

    public static bool isServiceAvailable
    {
        get { return true; }
    }

    public static string defaultPlayerName
    {
        get { return IgGameMode.socialDefaultPlayerName; }
    }

    public static string getAccountType { get { return IgGooglePlayGameService.accountType; } }
    public static string getAccountName { get { return IgGooglePlayGameService.accountName; } }
    public static Action<string> getAccountSetup { get { return IgGooglePlayGameService.SetAccount; } }

    private static bool alreadyTryLogin;

    public static IgProgress LoginOnStart()
    {
        if (alreadyTryLogin)
            return new IgFullProgress();
        alreadyTryLogin = true;

        // When the singleton's instance is null, no login is tried and the once-only flag stays
        // set.
        if (getService == null)
            return new IgFullProgress();
        if (getService.loggedIn)
            return new IgFullProgress();
        return getService.Login();
    }
}
