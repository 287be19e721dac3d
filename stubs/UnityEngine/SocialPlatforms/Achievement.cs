// Part of the Unity engine stand-in (as UnityEngine.SocialPlatforms.Impl.Achievement in Unity): an achievement made by Social.CreateAchievement; it holds its id.
namespace UnityEngine.SocialPlatforms
{
	internal sealed class Achievement : IAchievement
	{
		public string id { get; set; }
	}
}
