/*
 * Init caches interstitial and more-apps ads before use. In this code the cache methods have empty
 * bodies, both cached flags return false, and both Show coroutines end at once.
 */
using UnityEngine;
using System.Collections;

public static class IgChartBoost
{
    public static void Init()
    {
        CacheInterstitial();
        CacheMoreApps();
    }

	public static void CacheInterstitial()
	{
	}

    public static bool interstitialCached
	{
	    get
	    {
	        return false;
	    }
    }
	
	public static IEnumerator ShowInterstitial()
	{
	   yield break;
	}

	public static void CacheMoreApps()
	{
    }
    
    public static bool moreAppsCached
	{
	    get
	    {
	        return false;
	    }
    }

    public static IEnumerator ShowMoreApps()
	{
		yield break;
    }
}
