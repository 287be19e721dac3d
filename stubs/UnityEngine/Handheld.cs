// Stand-in for UnityEngine.Handheld (Unity engine): phone features; no vibration and no movie is played.
namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}

	public sealed class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return false;
		}

		public static void Vibrate()
		{
		}
	}
}
