/*
 * Loads key/value settings lazily from a text resource that holds Base64 of an encrypted JSON
 * object, and MakeSettings builds that same format from a Hashtable. The first Check or Get call
 * reads the resource, and ReloadSettings clears the cache so the next call reads it again. A
 * missing resource, or a failure to decode, decrypt or parse it, leaves an empty table, so every
 * lookup then returns false or null.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Считывание зашифрованных настроек из файла
/// </summary>
public static class IgAppSettings
{
	static Hashtable settings;
		
	public static readonly String SettingsAsset = "Data/Settings";
	
	public static bool CheckSettingsString(String n)
	{
		if (settings == null)
			ReadSettings();
		
		return settings.Contains(n) && (settings[n] as String) != null;
	}
	
	public static String GetSettingsString(String n)
	{
		if (settings == null)
			ReadSettings();

        if (!settings.Contains(n))
            return null;

        var str = settings[n] as String;

        if (str == null)
            IgDebug.LogWarning("Setting \"" + n + "\" is not a string");

		return str;
	}
	
	static void ReadSettings()
	{
		settings = new Hashtable();
		
		string setup = IgUtils.LoadTextResource(SettingsAsset);
		if (setup == null)
			return;
		
		try {
            byte[] problem = Convert.FromBase64String(setup);
			problem = IgEncryptSimple.SimpleDecrypt(problem);
			string str = problem.FromBytesArray();
            var h = MiniJSON.jsonDecode(str) as Hashtable;
			if (h == null)
				return;
			
			settings = h;
		}
		catch (Exception)
		{
		}
	}
	
	public static String MakeSettings(Hashtable table)
	{
        String jsonHash = MiniJSON.jsonEncode(table);
		return Convert.ToBase64String(IgEncryptSimple.SimpleCrypt(Encoding.UTF8.GetBytes(jsonHash)));
	}
	
	public static void ReloadSettings()
	{
		settings = null;
	}
};
