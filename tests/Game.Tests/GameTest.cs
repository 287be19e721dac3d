using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Base of the tests: each test starts with a fresh engine, its own persistent data folder and no game singletons
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// Each test gets a folder of its own under the temp path; Dispose deletes it.
	/// </summary>
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	// the statistics' static constructor wakes the app for its log callback: it runs before any test, whose engine then
	// starts anew (the first test would else start with that app awake)
	static GameTest()
	{
		// IgStatistics is reached by name through the game's assembly, and its static constructor
		// is forced here.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(IgApp).Assembly.GetType("IgStatistics").TypeHandle);
	}

	protected GameTest()
	{
		// The engine is reset before the path is set, so the path belongs to the fresh engine.
		EngineHost.Reset();
		EngineHost.persistentDataPath = dataPath;
		ResetSingletons();
		// the units of earlier tests stay in the game's static lists when their teardown fails
		IgUnit.units = new IgUnit[0];
		IgUnit.nongameUnits = new IgUnit[0];
	}

	public virtual void Dispose()
	{
		// the cloud manager is static (the start sets it up): the next tests start without this cloud
		IgCloudManager.CloseCloud();
		EngineHost.Reset();
		ResetSingletons();
		if(Directory.Exists(dataPath))
			Directory.Delete(dataPath, true);
	}

	// A new run of the game: the engine anew (PlayerPrefs read again from the file in the same data folder), no singletons
	protected void NextRun()
	{
		EngineHost.Reset();
		// The same folder is used, so the next run finds what was flushed to it.
		EngineHost.persistentDataPath = dataPath;
		ResetSingletons();
	}

	// Clears the static instances that the singleton bases keep, as a new run of the game starts without them
	static void ResetSingletons()
	{
		foreach(Type type in typeof(IgSingletonBase).Assembly.GetTypes())
		{
			// The whole base chain is walked, so a type that derives from a singleton base further
			// up is still reached.
			for(Type t = type.BaseType; t != null; t = t.BaseType)
			{
				// Only closed generic bases hold per-type statics; open ones and non-generic ones
				// are skipped.
				if(!t.IsGenericType || t.ContainsGenericParameters)
					continue;
				Type definition = t.GetGenericTypeDefinition();
				if(definition != typeof(IgSingletonClassic<>) && definition != typeof(IgSingletonMonoBehaviour<>) && definition != typeof(IgSingletonMonoBehaviourAuto<>))
					continue;
				foreach(FieldInfo field in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
				{
					// Readonly and const fields cannot be set. Value-type fields get their default
					// value and reference fields get null.
					if(!field.IsInitOnly && !field.IsLiteral)
						field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
			}
		}
		FieldInfo instances = typeof(IgSingletonBase).GetField("instances", BindingFlags.Static | BindingFlags.NonPublic);
		((System.Collections.IDictionary)instances.GetValue(null)).Clear();
		ResetGameStatics();
	}

	// The game's other statics that a run starts without: the event bus, the units, the spawn points, the mission handed to a
	// level, the system messages, the statistics session, the tutorial's blocks, the data store's block; and the engine's object ids and random numbers
	static void ResetGameStatics()
	{
		// the engine's random numbers and object ids start over as in a new run (IgAudioManager seeds the numbers with
		// its id), so what the game draws does not hang on the objects of earlier tests
		typeof(UnityEngine.Object).GetField("nextInstanceId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1);
		// The seed is fixed at 0 so every test draws the same numbers.
		UnityEngine.Random.seed = 0;
		typeof(IgGameEventDispatcher).GetField("handlers", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		IgUnit.units = new IgUnit[0];
		IgUnit.nongameUnits = new IgUnit[0];
		// the spawn points that the level's objects enable (the combat deals them out in the set's order)
		((System.Collections.Generic.HashSet<IgSpawn>)typeof(IgSpawn).GetField("instances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		IgMissionLoader.Parameters = null;
		((System.Collections.IList)typeof(IgUtils).GetField("systemMessages", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		typeof(IgUtils).GetField("shownSystemMessage", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// a new run starts the app by default until a start scene takes the start over (IgApp.SkipDefaultStart)
		typeof(IgApp).GetField("needDefaultStart", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
		// with no statistics session yet (the app's default start starts one; IgStatistics.EndSession would send its end)
		typeof(IgApp).Assembly.GetType("IgStatistics").GetField("sessionStarted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		// and with no tutorial hint holding the dialog
		typeof(IgGuideDialog).GetField("lockedDialog", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
		typeof(IgGuideDialog).GetField("needUnlock", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		typeof(IgGuideDialog).GetField("notificationEnableCoroutine", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// and with none of the tutorial's blocks (the end of a mission blocks the overlay's cells info)
		IgTutorialHacks.ResetAll();
		// and with the data store taking saves (a reported cheat blocks them for the rest of the run)
		typeof(IgDataStore).GetField("blockedSave", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
	}
}
