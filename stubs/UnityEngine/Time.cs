// Stand-in for UnityEngine.Time (Unity engine): game time advancing by a fixed step each frame, so runs are deterministic.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		internal static float levelLoadTime;

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = EngineHost.frameTime;
			deltaTime = unscaledDeltaTime * scale;
			unscaledTime += unscaledDeltaTime;
			realtimeSinceStartup += unscaledDeltaTime;
			time += deltaTime;
		}

		internal static void Reset()
		{
			scale = 1f;
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = levelLoadTime = 0f;
			frameCount = 0;
		}
	}
}
