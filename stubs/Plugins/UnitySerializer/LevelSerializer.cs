// Stand-in for LevelSerializer (whydoidoit's Unity Serializer, with the game's additions): the flags a level restore sets and the hooks that turn a stored level into text and back. Saving and restoring a whole battle is not built here.
using System;

public static class LevelSerializer
{
	// The level's stored state as text, into the text kept under "_SAVE_GAME_" (the game encrypts it); and back
	public static Func<string, string> storeLevel = level => level;
	public static Func<string, string> restoreLevel = level => level;

	// Whether objects are being brought back from a saved level (their Awake and Start then skip fresh setup)
	public static bool IsDeserializing { get; internal set; }

	// Cleared by the game when a restored object fails its checks: the restore is then given up
	public static bool successDeserializing = true;

	// Raised once a restored level is complete
	public static event Action Deserialized;

	// The whole level as text; saving a whole battle is not built in this stand-in, so there is nothing to store
	public static string SerializeLevel()
	{
		return null;
	}

	// Restoring a whole battle is not built in this stand-in
	public static void LoadSavedLevel(string data)
	{
		UnityEngine.Debug.LogError("LevelSerializer: restoring a saved level is not built in this stand-in");
	}

	public class LevelData
	{
		// The save format the running game writes and accepts
		public static int saveGameVersion;
	}
}
