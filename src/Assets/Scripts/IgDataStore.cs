/*
 * Wraps PlayerPrefs so every key first passes through IgGameMode.StoreTag, adding serialization
 * and IgEncrypt in SaveData and LoadData; each successful SaveData also schedules a cloud sync.
 */
using System;
using UnityEngine;

public static class IgDataStore
{
	/// <summary>
	/// Nothing here clears it once BlockSave sets it; SaveData then skips writing and
	/// IgCloudManager refuses to replace cloud data.
	/// </summary>
	static bool blockedSave;
	
	public static void BlockSave()
	{
		blockedSave = true;
	}
	
	public static bool IsBlockedSave()
	{
		return blockedSave;
	}
	
    public static void Flush()
    {
        IgUtils.PlayerPrefsSave();
    }
	
    public static void SetInt(string tag, int data)
    {
        PlayerPrefs.SetInt(IgGameMode.StoreTag(tag), data);
    }
    
    public static int GetInt(string tag, int def)
    {
        return PlayerPrefs.GetInt(IgGameMode.StoreTag(tag), def);
    }
    
    public static void SetString(string tag, string data)
    {
        PlayerPrefs.SetString(IgGameMode.StoreTag(tag), data ?? string.Empty);
    }

    public static string GetString(string tag, string def = null)
    {
        string result;
        
        result = PlayerPrefs.GetString(IgGameMode.StoreTag(tag), def);
        
        return result;
    }
	
	public static void EraseKey(string tag)
	{
		if (PlayerPrefs.HasKey(IgGameMode.StoreTag(tag)))
			PlayerPrefs.DeleteKey(IgGameMode.StoreTag(tag));
	}
    
    /// <summary>
    /// Returns true without writing while saving is blocked; false only when serializing,
    /// encrypting or storing throws.
    /// </summary>
    public static bool SaveData(string tag, object data)
    {
		if (IsBlockedSave())
			return true;
        
        try
        {
        	var rawData = Serialization.UnitySerializer.SerializeForDeserializeInto(data);
	        string dataString = IgEncrypt.EncryptWithPrefix(rawData);
            
            SetString(tag, dataString);
            IgCloudManager.NeedSyncData();
            
            return true;
        }
        catch(Exception)
        {
        }
        
        return false;
    }
    
    public static bool LoadData(string tag, object data)
    {
        try
        {
            var dataString = GetString(tag, null);
            
            if (string.IsNullOrEmpty(dataString) == false)
            {
                bool encrypted;
                // Accepts stored strings with or without encryption; a missing or empty string,
                // null raw data or any exception gives false.
                var rawData = IgEncrypt.DecryptIfNeed(dataString, out encrypted);
                
                if (rawData != null)
                {
	                Serialization.UnitySerializer.DeserializeInto(rawData, data);
                    return true;
                }
            }
        }
        catch(Exception)
        {
        }
        
        return false;
    }
}
