/*
 * Holds startup hooks used by IgApp: one installs IgEncrypt's store and restore functions into
 * LevelSerializer, and Vibrate runs only when the mustVibrate option is set.
 */
using UnityEngine;
using Serialization;

public static class IgAppStatic
{
	public static bool StartSteam()
	{
        return true;	
	}

	public static void LogEncription()
	{
	}

    public static void EncriptionLevelSerializer()
    {
        LevelSerializer.storeLevel = IgEncrypt.EncryptedLevelStore;
        LevelSerializer.restoreLevel = IgEncrypt.EncryptedLevelRestore;
    }

	public static void Vibrate()
	{
        if (IgSingletonClassic<IgGameOptions>.instance.mustVibrate)
            Handheld.Vibrate();
	}
};
