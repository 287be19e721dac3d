// Stand-in for Amazon GameCircle's AGSLeaderboardsClient (outside service): plain; there is no network, so scores go nowhere and no overlay shows.
public static class AGSLeaderboardsClient
{
	public static void SubmitScore(string leaderboardId, long score)
	{
	}

	public static void ShowLeaderboardsOverlay()
	{
	}
}
