// Stand-in for UnityEngine.Caching (Unity engine): the download cache; it is always empty.
namespace UnityEngine
{
	public sealed class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}

		public static bool IsVersionCached(string url, int version)
		{
			return false;
		}
	}
}
