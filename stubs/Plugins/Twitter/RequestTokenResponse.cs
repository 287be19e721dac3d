// Stand-in for Let's Tweet in Unity's Twitter.RequestTokenResponse (outside service): the OAuth request token a sign-in step would answer.
namespace Twitter
{
	public class RequestTokenResponse
	{
		public string Token;
		public string TokenSecret;
	}
}
