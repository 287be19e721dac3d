// Stand-in for UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform (Unity engine): Apple's Game Center, not here; every call answers failure.
using System;

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ResetAllAchievements(Action<bool> callback)
		{
			if(callback != null)
				callback(false);
		}
	}
}
