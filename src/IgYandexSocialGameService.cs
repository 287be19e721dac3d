/*
 * Social service that reports itself absent and never logged in, but keeps a player alias as its
 * displayed name. Login gives IgLeaderBoards fake leaderboard adapters and, if no alias is set
 * yet, reads one through an Android Java helper. SetAccount replaces the alias directly.
 */
using UnityEngine;

public class IgYandexSocialGameService : IgSingletonClassic<IgYandexSocialGameService>, IgSocialGameService
{
    public bool isPresent { get { return false; } }

    public bool loggedIn { get { return false; } }

    public bool processLogin { get { return false; } }

    public static string accountType { get { return "com.yandex.passport"; } }

    string playerAlias;

    public string playerName
    {
        get
        {
            // An empty or missing alias falls back to the default player name.
            return string.IsNullOrEmpty(playerAlias) ? IgSocialGameServiceHelper.defaultPlayerName : playerAlias;
        }
    }

    public IgProgress Login()
    {
        IgSingletonClassic<IgLeaderBoards>.i.FillLeaderBoardUpdaters(_ => new IgLeaderBoards.FakeLeaderBoardService());
        // The Java lookup runs only while the alias is empty, so an alias from SetAccount or an
        // earlier login is kept.
        if (string.IsNullOrEmpty(playerAlias))
            playerAlias = GetAccountName();
        return new IgFullProgress();
    }

    public bool ShowAchievements()
    {
        return false;
    }

    public bool ShowLeaderBoards()
    {
        return false;
    }

    public void UnLogin()
    {
    }

    public string accountName
    {
        get
        {
            return playerAlias;
        }
    }

    public void SetAccount(string n)
    {
        playerAlias = n;
    }

    /// <summary>
    /// Returns null off Android without touching Java. On Android it passes the current Unity
    /// activity to the helper's static GetAccountName, and each using block releases its Java
    /// reference.
    /// </summary>
    public static string GetAccountName()
    {
        if (Application.platform != RuntimePlatform.Android)
            return null;
        using (AndroidJavaClass helperClass = new AndroidJavaClass("ru.dalvivio.AccountsHelper"))
        {
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activityObject = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
                    return helperClass.CallStatic<string>("GetAccountName", activityObject);
				}
            }
        }
    }
}
