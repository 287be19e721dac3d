using System;

public static partial class IgCloudManager
{
	// The time of the local data that was last synchronised with the cloud (see SetCloudSyncData).
	private static bool LocalDataTimestamp(out DateTime time)
	{
		time = DateTime.MinValue;

		string stored = IgDataStore.GetString(storedTimeKey, null);
		if (string.IsNullOrEmpty(stored) || stored == lastErrorTimeValue)
			return false;

		long ticks;
		if (!long.TryParse(stored, out ticks))
			return false;

		time = new DateTime(ticks, DateTimeKind.Utc);
		return true;
	}
}
