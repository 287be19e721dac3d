using System.Collections;

/// <summary>
/// Android tools of the game. There is no Android here.
/// </summary>
public static class AndroidTools
{
	public class WebActivityResults
	{
		/// <summary>
		/// The last URL the web activity opened (a redirect carries the answer), null if none.
		/// </summary>
		public string lastOpenedURL;
	}

	/// <summary>
	/// Opens url in the web activity of the game and waits until it closes, either by the user
	/// or on redirectURL. The web activity is an Android one: here nothing opens and no URL comes back.
	/// </summary>
	public static IEnumerator OpenWebActivity(string url, string redirectURL, WebActivityResults results)
	{
		if (results != null)
			results.lastOpenedURL = null;

		yield break;
	}
}
