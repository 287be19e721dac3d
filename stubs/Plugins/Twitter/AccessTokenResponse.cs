// Stand-in for Let's Tweet in Unity's Twitter.AccessTokenResponse (outside service): the signed-in user's tokens, as the game stores them in its profile.
namespace Twitter
{
	public class AccessTokenResponse
	{
		public string Token;
		public string TokenSecret;
		public string UserId;
		public string ScreenName;
	}
}
