// Stand-in for Let's Tweet in Unity's Twitter.API (outside service), with the game's PostTweetMedia and GetUserIcon: plain; there is no network, so every request fails at once.
using System.Collections;

namespace Twitter
{
	public class API
	{
		const string AuthorizationURL = "https://api.twitter.com/oauth/authorize?oauth_token={0}";

		public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, RequestTokenCallback callback)
		{
			if (callback != null)
			{
				callback(false, null);
			}
			yield break;
		}

		// Only builds the page address; nothing is opened here.
		public static string MakeAuthorizationPage(string requestToken)
		{
			return string.Format(AuthorizationURL, requestToken);
		}

		public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, AccessTokenCallback callback)
		{
			if (callback != null)
			{
				callback(false, null);
			}
			yield break;
		}

		public static IEnumerator PostTweet(string text, string consumerKey, string consumerSecret, AccessTokenResponse response, PostTweetCallback callback)
		{
			if (callback != null)
			{
				callback(false);
			}
			yield break;
		}

		public static IEnumerator PostTweetMedia(string text, byte[] media, string consumerKey, string consumerSecret, AccessTokenResponse response, PostTweetCallback callback)
		{
			if (callback != null)
			{
				callback(false);
			}
			yield break;
		}

		public static IEnumerator GetUserIcon(string consumerKey, string consumerSecret, AccessTokenResponse response, GetUserIconCallback callback)
		{
			if (callback != null)
			{
				callback(false, null);
			}
			yield break;
		}
	}
}
