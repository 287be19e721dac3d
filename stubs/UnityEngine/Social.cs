// Stand-in for UnityEngine.Social (Unity engine): the social platform (Game Center); the player is never signed in and loads answer with nothing.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static readonly ILocalUser user = new LocalUser();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		public static IAchievement CreateAchievement()
		{
			return new Achievement();
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			if(callback != null)
				callback(new IAchievement[0]);
		}
	}
}
