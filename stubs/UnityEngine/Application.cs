// Stand-in for UnityEngine.Application (Unity engine): a Linux player with no network; level loads (of a level in the build) destroy what is not kept and run the host's scene builder; Quit ends the host's frame loop.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback registeredLogCallback;
		static bool quitRequested;
		static bool quitCancelled;
		static bool sendingLog;

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.NotReachable; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static string unityVersion
		{
			get { return "5.6.7f1"; }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		public static bool genuine
		{
			get { return true; }
		}

		public static bool genuineCheckAvailable
		{
			get { return false; }
		}

		public static int targetFrameRate = -1;
		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.BelowNormal;

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/'); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(EngineHost.persistentDataPath);
				return EngineHost.persistentDataPath;
			}
		}

		public static string loadedLevelName { get; private set; }
		public static int loadedLevel { get; private set; }

		internal static void SetLoadedLevel(string name)
		{
			if(!EngineHost.levels.Contains(name))
				EngineHost.levels.Add(name);
			loadedLevelName = name;
			loadedLevel = EngineHost.levels.IndexOf(name);
			Time.levelLoadTime = Time.time;
		}

		static string LevelName(int index)
		{
			return index >= 0 && index < EngineHost.levels.Count ? EngineHost.levels[index] : index.ToString();
		}

		// A level of the build: one that EngineHost lists in its build order or builds; another is refused with an error, as Unity refuses a level not added to the build settings
		static bool InBuild(string name)
		{
			if(name != null && (EngineHost.levels.Contains(name) || EngineHost.scenes.ContainsKey(name)))
				return true;
			Debug.LogError("Level '" + name + "' is not in the build: it is not loaded.");
			return false;
		}

		public static void LoadLevel(string name)
		{
			if(!InBuild(name))
				return;
			Engine.pendingLevel = name;
			Engine.pendingLevelAdditive = false;
			Engine.pendingLevelOperation = null;
		}

		public static void LoadLevel(int index)
		{
			LoadLevel(LevelName(index));
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			if(!InBuild(name))
				return null;
			LoadLevel(name);
			Engine.pendingLevelOperation = new AsyncOperation(false);
			return Engine.pendingLevelOperation;
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return LoadLevelAsync(LevelName(index));
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation operation = LoadLevelAsync(name);
			if(operation != null)
				Engine.pendingLevelAdditive = true;
			return operation;
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void CancelQuit()
		{
			quitCancelled = true;
		}

		internal static void CheckQuit()
		{
			if(!quitRequested)
				return;
			quitRequested = false;
			quitCancelled = false;
			Engine.SendToAll("OnApplicationQuit", null);
			if(quitCancelled)
				return;
			PlayerPrefs.Save();
			Engine.Reset();
			EngineHost.hasQuit = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			registeredLogCallback = handler;
		}

		internal static void SendLog(string condition, string stackTrace, LogType type)
		{
			if(sendingLog)
				return;
			sendingLog = true;
			try
			{
				if(registeredLogCallback != null)
					registeredLogCallback(condition, stackTrace, type);
				if(logMessageReceived != null)
					logMessageReceived(condition, stackTrace, type);
			}
			finally
			{
				sendingLog = false;
			}
		}

		internal static void Reset()
		{
			registeredLogCallback = null;
			logMessageReceived = null;
			quitRequested = quitCancelled = false;
			loadedLevelName = null;
			loadedLevel = 0;
		}
	}
}
