using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class EncryptTests : GameTest
{
	/// <summary>
	/// This is taken at construction so Dispose can restore the shared resources path for the tests
	/// that follow.
	/// </summary>
	readonly string resourcesPath = EngineHost.resourcesPath;

	public override void Dispose()
	{
		EngineHost.resourcesPath = resourcesPath;
		base.Dispose();
	}

	// The game's data in a Resources folder of the test's own (the engine anew, so that it forgets what it has loaded)
	void WriteResource(string path, string text)
	{
		// The engine is reset first, so a file loaded earlier is not served from its cache.
		EngineHost.Reset();
		EngineHost.resourcesPath = Path.Combine(dataPath, "Resources");
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(EngineHost.resourcesPath, path)));
		File.WriteAllText(Path.Combine(EngineHost.resourcesPath, path), text);
	}

	[Fact]
	public void GameDataIsReadThroughItsTwoKeysAndTheScrambling()
	{
		string json = "{\"skills\":[{\"id\":\"frag\"}]}";
		// The inner layer is scrambled and then encrypted with the key parts in A+B order; the
		// outer layer uses B+A. LoadJson has to undo the outer layer first.
		byte[] inner = IgEncrypt.EncryptBytes(IgEncryptSimple.SimpleCrypt(json.ToBytesArray()), IgEncrypt.MakeKeyArray(IgDatabase.keyPartA + IgDatabase.keyPartB));
		byte[] outer = IgEncrypt.EncryptBytes(inner, IgEncrypt.MakeKeyArray(IgDatabase.keyPartB + IgDatabase.keyPartA));
		// The prefix marks the text as encrypted.
		WriteResource(IgDatabase.databasePath, "IGENC1:" + Convert.ToBase64String(outer));

		Hashtable data = IgDatabase.LoadJson();
		Assert.Equal("frag", ((Hashtable)((ArrayList)data["skills"])[0])["id"]);

		// data that is not encrypted is refused
		WriteResource(IgDatabase.databasePath, json);
		Assert.Null(IgDatabase.LoadJson());
	}

	[Fact]
	public void ProfileIsStoredEncryptedAndReadInTheNextRun()
	{
		IgPlayerProfile.i.lastMission = "harbour_1";
		IgPlayerProfile.i.SaveAll();
		// Flush writes the prefs to the file that the next run reads.
		IgDataStore.Flush();
		string stored = IgDataStore.GetString(IgPlayerProfile.PREFS_KEY);
		Assert.True(IgEncrypt.IsEncrypted(stored));
		// The payload after the prefix is base64. Decoded, it must not show the plain mission
		// name.
		Assert.DoesNotContain("harbour_1", Convert.FromBase64String(IgEncrypt.RemovePrefix(stored)).FromBytesArray());

		NextRun();
		Assert.Equal("harbour_1", IgPlayerProfile.i.lastMission);

		// a profile stored before the encryption, in plain base64, is read too
		IgPlayerProfile.i.lastMission = "old_save";
		// This is the old format: plain base64 of SaveBinary, with no prefix.
		IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, Convert.ToBase64String(IgPlayerProfile.i.SaveBinary()));
		IgDataStore.Flush();
		NextRun();
		Assert.Equal("old_save", IgPlayerProfile.i.lastMission);
	}

	[Fact]
	public void SavedLevelHooksKeepTheLevelEncryptedWithTheInstallationKey()
	{
		// the plugin's own hooks keep the level as it is, until the game's app sets its own
		LevelSerializer.storeLevel = level => level;
		LevelSerializer.restoreLevel = level => level;
		// Reading IgApp.i wakes the app, which puts its own hooks in place of the identity ones
		// set above.
		Assert.True(IgApp.i != null);
		string stored = LevelSerializer.storeLevel("Harbour level");
		Assert.True(IgEncrypt.IsEncrypted(stored));
		Assert.Equal("Harbour level", LevelSerializer.restoreLevel(stored));
		// a level saved before the encryption comes back as it is
		Assert.Equal("Harbour level", LevelSerializer.restoreLevel("Harbour level"));

		// the next run has the same key
		IgDataStore.Flush();
		NextRun();
		Assert.Equal("Harbour level", LevelSerializer.restoreLevel(stored));
	}
}
