/*
 * Loads advertising entries from a JSON resource and reports ad shows to analytics. Load decodes
 * the file into AdvertisingEntry objects and drops those whose link is empty.
 * ReportAdvertisingShow sends a Stats event labelled with the mode, a click flag and the session
 * id.
 */
using UnityEngine;

public static class IgAdvertising
{
    public class AdvertisingEntry
    {
		public string id;

		public string picture;
		public int    pictureWidth;
		public int    pictureHeight;

		public string linkGoogle;
		public string linkAmazon;
        public string linkYandex;
		public string linkIOS;
		public string linkSteam;

		public AdvertisingEntry() {}

		public string link
		{
			// Only linkGoogle counts as the link, so Load keeps just the entries that have a
			// Google link set.
			get { return linkGoogle; }
        }
	}
	
	public static readonly string dataFile = "Advertising/Advertising.json";
	
	public static AdvertisingEntry[] Load()
	{
		string json = IgUtils.LoadTextResource( dataFile );

		var p = MiniJSON.jsonDecode( json );
		var res = IgDatabaseHelper.LoadObjectsArray<AdvertisingEntry>( p );

        System.Predicate<AdvertisingEntry> shouldIgnoreEntry = x => string.IsNullOrEmpty(x.link);
        IgUtils.ArrayRemoveIf( ref res, shouldIgnoreEntry );

        return res;
	}
	
	public static void ReportAdvertisingShow( string mode, bool click )
	{
		string[] prms =
		{
			"mode", mode,
			"click", ( !click ? "0" : "1" ),
			"session", IgStatistics.sessionUUID
		};
		
		// Sent through IgGoogleAnalytics.Event, so nothing is queued unless its session has
		// started.
		IgSingletonClassic<IgGoogleAnalytics>.i.Event( "Stats", "show_advertising", 
		                                              IgGoogleAnalytics.MakeLabel(prms), 
		                                              0 );
	}
}
