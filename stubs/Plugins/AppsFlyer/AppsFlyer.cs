// Stand-in for the AppsFlyer SDK's AppsFlyer (outside service: install and event analytics): plain; there is no network, so nothing is tracked or sent.
public class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
	}

	public static void setAppID(string appleAppId)
	{
	}

	public static void setCustomerUserID(string customerUserId)
	{
	}

	public static void trackAppLaunch()
	{
	}

	public static void trackEvent(string eventName, string eventValue)
	{
	}
}
