// Stand-in for Amazon GameCircle's AGSAchievementsClient (outside service): plain; there is no network, so requests answer with an error and reports go nowhere.
using System;

public static class AGSAchievementsClient
{
	public static event Action<AGSRequestAchievementsResponse> RequestAchievementsCompleted;

	public static void RequestAchievements()
	{
		if (RequestAchievementsCompleted != null)
		{
			AGSRequestAchievementsResponse response = new AGSRequestAchievementsResponse();
			response.error = AGSClient.ServiceNotReadyError;
			// The response is raised here during the call itself, while the real client answers
			// later through a native callback.
			RequestAchievementsCompleted(response);
		}
	}

	public static void UpdateAchievementProgress(string achievementId, float progress)
	{
	}

	public static void ShowAchievementsOverlay()
	{
	}
}
