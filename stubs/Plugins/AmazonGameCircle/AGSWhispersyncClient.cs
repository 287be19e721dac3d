// Stand-in for Amazon GameCircle's AGSWhispersyncClient (outside service): plain; there is no cloud, so there is no game data and no new data ever arrives.
using System;

public static class AGSWhispersyncClient
{
	public static event Action OnNewCloudDataEvent;

	public static AGSGameDataMap GetGameData()
	{
		// Always null in this stub, unlike GameCircle, which returns the game data map.
		return null;
	}

	public static void Synchronize()
	{
	}
}
