// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity engine): the player on this device.
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
	}
}
