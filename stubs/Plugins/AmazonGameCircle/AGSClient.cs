// Stand-in for Amazon GameCircle's AGSClient (outside service): plain; there is no network, so the service never gets ready and sign-in never succeeds.
using System;

public static class AGSClient
{
	public const string ServiceNotReadyError = "GameCircle is not available";

	public static event Action ServiceReadyEvent;

	public static event Action<string> ServiceNotReadyEvent;

	// Answers at once that the service is not ready.
	public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync)
	{
		if (ServiceNotReadyEvent != null)
		{
			ServiceNotReadyEvent(ServiceNotReadyError);
		}
	}

	public static void SetPopUpEnabled(bool enabled)
	{
	}

	public static bool IsServiceReady()
	{
		return false;
	}

	// The game's addition: true while the service is still coming up; here it never is.
	public static bool IsServiceWaitReady()
	{
		return false;
	}
}
