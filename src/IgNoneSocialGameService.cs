/// <summary>
/// Social service that reports itself absent and never logged in. Login only gives IgLeaderBoards
/// fake leaderboard adapters and returns a completed progress, and both show methods return false.
/// </summary>
public class IgNoneSocialGameService : IgSingletonClassic<IgNoneSocialGameService>, IgSocialGameService
{
    public bool isPresent { get { return false; } }

    public bool loggedIn { get { return false; } }

    public bool processLogin { get { return false; } }

    public string playerName { get { return IgSocialGameServiceHelper.defaultPlayerName; } }

    public IgProgress Login()
    {
        IgSingletonClassic<IgLeaderBoards>.i.FillLeaderBoardUpdaters(_ => new IgLeaderBoards.FakeLeaderBoardService());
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
}
