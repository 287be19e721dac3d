// Stand-in for Let's Tweet in Unity's callback delegates (outside service), with the game's own GetUserIconCallback.
namespace Twitter
{
	public delegate void RequestTokenCallback(bool success, RequestTokenResponse response);

	public delegate void AccessTokenCallback(bool success, AccessTokenResponse response);

	public delegate void PostTweetCallback(bool success);

	public delegate void GetUserIconCallback(bool success, string iconUrl);
}
