// Part of the Unity engine stand-in (as UnityEngine.SocialPlatforms.Impl.LocalUser in Unity): the player on this device, never signed in to a social platform.
namespace UnityEngine.SocialPlatforms
{
	internal sealed class LocalUser : ILocalUser
	{
		public string userName
		{
			get { return ""; }
		}

		public string id
		{
			get { return "0"; }
		}

		public bool authenticated
		{
			get { return false; }
		}
	}
}
