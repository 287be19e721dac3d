// Stand-in for UnityEngine.SocialPlatforms.IUserProfile (Unity engine): a player of the social platform.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}
}
