// Part of the Unity engine stand-in, not Unity API: what the host program (stubs/UnityPlayer) and the tests use to run the engine: frames, the keys the player presses, the scenes it can build, where data lives, and a reset between tests.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Seconds of game time per frame
		public static float frameTime = 1f / 30f;
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Company", "Game");
		public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static TextWriter log = Console.Out;
		// Scenes by name: what builds each scene's objects when a level is loaded; the order of the build settings (a level in neither is not in the build)
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static List<string> levels = new List<string>();
		public static bool hasQuit;

		public static void LoadScene(string name)
		{
			Application.LoadLevel(name);
			Engine.LoadPendingLevel();
		}

		public static void RunFrame()
		{
			if(!hasQuit)
				Engine.RunFrame();
		}

		// The player presses a key for the next frame (down in the first frame it is pressed for; pressed again before each frame, it is held)
		public static void PressKey(KeyCode key)
		{
			Input.Press(key);
		}

		// Runs frames until Application.Quit or the count; returns the frames run
		public static int RunFrames(int count)
		{
			int run = 0;
			while(run < count && !hasQuit)
			{
				Engine.RunFrame();
				run++;
			}
			return run;
		}

		// Destroys every object and starts the engine anew (between tests)
		public static void Reset()
		{
			Engine.Reset();
			Application.Reset();
			Time.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			Screen.Reset();
			QualitySettings.Reset();
			AudioListener.Reset();
			Shader.Reset();
			Input.Reset();
			hasQuit = false;
		}
	}
}
