/*
 * Coordinates saving game data to a cloud backend and deciding whether cloud or local data wins.
 * InitCloud creates the Google backend and hooks ProcessCloud to every app update and OnFocus to
 * focus changes; ProcessCloud drives the backend and, once loading has finished, compares cloud
 * headers against the local timestamp. If any load key holds newer cloud data, or data from a
 * newer build, it asks game code to show a sync dialog through tryToShowCloudDialog. Local saves
 * schedule a delayed sync (NeedSyncData), after which ForceSync calls replaceCloudData unless the
 * cloud is newer. Cloud values are a fixed-size header followed by base64 serialized data.
 */
using System;
using System.Text;
using Serialization;
using UnityEngine;

public static partial class IgCloudManager
{
	/// <summary>
	/// Last local and cloud times seen when comparing the store key, or set together by
	/// SetCloudSyncData; nothing else here updates them.
	/// </summary>
	public static DateTime iCloudTimestamp { get; private set; }
	public static DateTime localTimestamp { get; private set; }
	
	public static bool isCloudServicePresent { get { return cloud != null; } }
	public static bool isCloudAvailable { get { return cloud != null && cloud.isAvailable; } }
	/// <summary>
	/// Cloud features need both the game mode's permission and an available backend; the other
	/// status properties and most methods return early through this.
	/// </summary>
	public static bool isCloudEnabled { get { return IgGameMode.canSaveInCloud && isCloudAvailable; } }
	public static bool isProcessing { get { return isCloudEnabled && (cloud.isLoading || cloud.isSaving); } }
	public static bool isLoadingCloudData { get { return isCloudEnabled && cloud.isLoading; } }
	
	private const string storedTimeKey = "STORED_DATE_AND_TIME";
	private const string storedCloudUserKey = "STORED_CLOUD_USER";
	
	/// <summary>
	/// Does nothing while a backend exists, so the keys from the first call stay in effect until
	/// CloseCloud. storeKey is the key StoreDataInCloud writes, loadKeys are all keys compared for
	/// newer data, and cloudKeyID goes to the backend, where a non-negative value enables legacy
	/// state migration.
	/// </summary>
	public static void InitCloud(string storeKey, string [] loadKeys, int cloudKeyID)
	{
		if (cloud != null) return ;

		cloudKeyStore = storeKey;
		cloudKeyLoad = loadKeys;
		
		cloud = CreateCloud(cloudKeyLoad, cloudKeyID);
		if (cloud == null) return ;
		
		needCheck = true;
		
		tryingToShowSyncCloudDialog = false;
		showSyncCloudDialog = false;
		// -1 means no sync is scheduled; otherwise it holds the realtimeSinceStartup value from
		// which ForceSync may run.
		needSyncData = -1;
		
		IgSingletonMonoBehaviourAuto<IgApp>.i.onUpdate += ProcessCloud;
		IgSingletonMonoBehaviourAuto<IgApp>.i.onFocus += OnFocus;
	}
	
	public static void CloseCloud()
	{
		if (cloud == null) return ;
		
		IgSingletonMonoBehaviourAuto<IgApp>.i.onUpdate -= ProcessCloud;
		IgSingletonMonoBehaviourAuto<IgApp>.i.onFocus -= OnFocus;
		
		cloud.Dispose();
		cloud = null;
	}
	
	private static IgCloud CreateCloud(string [] cloudKeys, int cloudKeyID)
	{
		return new IgGoogleCloud(cloudKeys, cloudKeyID);
	}
	
	public static void ProcessCloud()
	{
		// While disabled, the check is re-armed so data is examined again as soon as the cloud
		// comes back, and a pending dialog request is dropped.
		if (isCloudEnabled == false)
		{
			needCheck = true;
			
			tryingToShowSyncCloudDialog = false;
			return ;
		}
		
		cloud.Process();
		
		// Checks and syncs wait until the backend stops loading; because needCheck is only cleared
		// after a check, the first finished load always triggers one.
		if (cloud.isLoading == false)
		{
			if (needCheck || cloud.isChanged)
			{
				CheckCloudData();
				needCheck = false;
			}
			
			// Example: NeedSyncData at realtimeSinceStartup 10.0 stores 13.0; the first update at
			// or after 13.0 with loading done calls ForceSync.
			if (needSyncData >= 0 && needSyncData <= Time.realtimeSinceStartup)
			{
				ForceSync();
			}
		}
		else
		{
			tryingToShowSyncCloudDialog = false;
		}
		
		// tryToShowCloudDialog returns true when the dialog was actually shown; until then the
		// request is retried each update, and afterwards showSyncCloudDialog blocks new requests
		// until FinishShowSyncCloudDialog.
		if (tryingToShowSyncCloudDialog && showSyncCloudDialog == false && tryToShowCloudDialog != null && tryToShowCloudDialog())
		{
			showSyncCloudDialog = true;
			tryingToShowSyncCloudDialog = false;
		}
	}
	
	private static void CheckCloudData()
	{
		// The dialog is wanted when some load key has cloud data newer than local data, or when
		// the stored cloud data came from a newer build and must not be replaced.
		string needSyncDataKey = IgCloudManager.DataInCloudIsNewestKey();
		
		if (needSyncDataKey != null || CanReplaceDataInCloud() == false)
		{
			if (showSyncCloudDialog == false)
				tryingToShowSyncCloudDialog = true;
		}
	}
	
	private static string GetCloudKey(string key, out string owner)
	{
		owner = string.Empty;
		// owner is set to empty first so callers get a defined value even when the cloud is
		// disabled and null is returned.
		return isCloudEnabled ? cloud.GetData(key, out owner) : null;
	}
	
	public static string cloudUserID { get { return isCloudEnabled ? cloud.userID : string.Empty; } }
	
	private static int version { get { return IgBuildSettings.bundleVersionNumber; } }
	
	private static string MakeCloudDataHeader(DateTime _timestamp)
	{
		// Magic, then the build version as two hex digits, then the timestamp's ToBinary value as
		// sixteen hex digits; e.g. version 12 gives magic + "0C" + 16 digits, 22 characters,
		// matching headerSize.
		var _header = magic + version.ToString("X2") + _timestamp.ToBinary().ToString("X16");
		IgUtils.Assert(_header.Length == headerSize);
		
		return _header;
	}
	
	private static bool ParseCloudDataHeader(string _data, bool needLog, out int _version, out DateTime _timestamp)
	{
		// Null, anything shorter than the header or lacking the magic, including the single space
		// EraseCloudData writes, counts as no cloud data with version 0 and DateTime.MinValue.
		if (_data == null || _data.Length < headerSize || _data.StartsWith(magic) == false)
		{
			_version = 0;
			_timestamp = DateTime.MinValue;
			return false;
		}   
		
		// Fixed offsets: two version digits right after the magic, then sixteen timestamp digits;
		// a non-hex digit throws FormatException out of this method.
		_version = int.Parse(_data.Substring(magic.Length, 2), System.Globalization.NumberStyles.HexNumber);
		long timestampValue = long.Parse(_data.Substring(magic.Length + 2, 16), System.Globalization.NumberStyles.HexNumber);
		
		_timestamp = DateTime.FromBinary(timestampValue);
		
		if (needLog)
		{
		}
		
		return true;
	}

    /// <summary>
    /// False while local saving is blocked; true when the cloud holds no parsable data; otherwise
    /// true only if the cloud version is not above this build's, e.g. cloud 7 with build 6 gives
    /// false.
    /// </summary>
    public static bool CanReplaceDataInCloud()
    {
		if (IgDataStore.IsBlockedSave())
			return false;

        string owner;
		
		string cloudKey = GetCloudKey(cloudKeyStore, out owner);
		
		int cloudDataVersion = 0;
		DateTime cloudTimestamp = DateTime.Now;
		
		if (ParseCloudDataHeader(cloudKey, false, out cloudDataVersion, out cloudTimestamp) == false)
			return true;
		
        return cloudDataVersion <= version;
    }
    
    /// <summary>
    /// True only when SetCloudSyncData recorded a user and it differs from the current one; when
    /// the cloud is disabled cloudUserID is empty, so any recorded user counts as other.
    /// </summary>
    public static bool DataInOtherUserCloud()
    {
        string userID = IgDataStore.GetString(storedCloudUserKey, null);
        if (string.IsNullOrEmpty(userID))
            return false;
        return userID != cloudUserID;
    }
    
    /// <summary>
    /// Returns the load key whose cloud data is newest among those beating local data, or null; on
    /// equal times the earlier key in cloudKeyLoad is kept.
    /// </summary>
    public static string DataInCloudIsNewestKey()
    {
        var bestTime = DateTime.MinValue;
        string bestKey = null;
        
        foreach(string key in cloudKeyLoad)
        {
            DateTime time;
            if (DataInCloudIsNewestTime(key, out time) == false)
                continue;
            
            if (bestKey == null || time > bestTime)
            {
                bestKey = key;
                bestTime = time;
            }
        }
    
        return bestKey;
    }
    
    public static bool DataInCloudIsNewest(string key)
    {
        DateTime unused;
        return DataInCloudIsNewestTime(key, out unused);
    }
    
    /// <summary>
    /// Cloud counts as newer only if its header parses and its version is not above this build's;
    /// then it wins outright when there is no local timestamp or another user was recorded, and
    /// otherwise only when its time is strictly later than the local one. cloudDataTime is filled
    /// as soon as the header is usable.
    /// </summary>
    private static bool DataInCloudIsNewestTime(string key, out DateTime cloudDataTime)
    {
        cloudDataTime = DateTime.MinValue;
        
        if (isCloudEnabled == false)
            return false;
		
        string owner;
        string cloudKey = GetCloudKey(key, out owner);
        
        int cloudDataVersion;
        DateTime timestamp;
        if (ParseCloudDataHeader(cloudKey, false, out cloudDataVersion, out timestamp) == false)
            return false;
            
        if (cloudDataVersion > version)
            return false;
        
        cloudDataTime = timestamp;
        
    	DateTime localTime;
        if (LocalDataTimestamp(out localTime) == false)
            return true;
        
        if (DataInOtherUserCloud())
            return true;
        
        if (timestamp > DateTime.UtcNow)
        {
        	DateTime unused;
            ParseCloudDataHeader(cloudKey, true, out cloudDataVersion, out unused);
        }
        
        if (localTime > DateTime.UtcNow)
        {
        }
        
        // Only comparisons for the store key refresh the public timestamps, and only when they get
        // this far.
        if (key == cloudKeyStore)
        {
        	localTimestamp = localTime;
        	iCloudTimestamp = timestamp;
        }
        
        return timestamp > localTime;
    }
	
    /// <summary>
    /// Removes the local sync time and overwrites the cloud store key with a single space, which
    /// the header parser treats as absent data.
    /// </summary>
    public static void EraseCloudData()
    {
        IgDataStore.EraseKey(storedTimeKey);
        
        if (isCloudAvailable)
        {
        	if (isCloudAvailable)
	            cloud.SaveData(cloudKeyStore, " ", cloud.userID);
        }
    }
    
    public static void FinishShowSyncCloudDialog()
    {
        showSyncCloudDialog = false;
    }
    
    /// <summary>
    /// Each call pushes the deadline back, so a burst of local saves leads to one sync after the
    /// last of them.
    /// </summary>
    public static void NeedSyncData()
    {
        if (isCloudEnabled == false)
            return ;
        
        needSyncData = Time.realtimeSinceStartup + needSyncDataDelay;
    }
    
    public static void FinishSyncData()
    {
        needSyncData = -1;
    }
    
    /// <summary>
    /// Losing focus attempts the scheduled sync at once instead of waiting for the delay.
    /// </summary>
    private static void OnFocus(bool focused)
    {
    	if (focused == false)
	    	ForceSync();
    }
    
    /// <summary>
    /// Runs only when a sync is scheduled, the cloud is enabled, loading has ended and the pending
    /// check is done. The schedule is cleared first, so the sync is not retried until NeedSyncData
    /// is called again, and it is dropped without a call when cloud data is newer.
    /// </summary>
    public static void ForceSync()
    {
		if (needSyncData < 0)
			return ;
		
		if (isCloudEnabled == false)
			return ;
		
		if (cloud.isLoading)
			return ;
		
		if (needCheck)
			return ;
		
		FinishSyncData();
    	
	    if (DataInCloudIsNewest(cloudKeyStore) == false && replaceCloudData != null)
	        replaceCloudData();
    }

    /// <summary>
    /// One time becomes both local and cloud timestamp; it is stored as Ticks text together with
    /// the current cloud user, which DataInOtherUserCloud reads back.
    /// </summary>
    public static void SetCloudSyncData(DateTime _time)
    {
        localTimestamp = iCloudTimestamp = _time;
        IgDataStore.SetString(storedTimeKey, _time.Ticks.ToString());
        IgDataStore.SetString(storedCloudUserKey, cloudUserID);
        IgDataStore.Flush();
    }
    
    /// <summary>
    /// Shares storedTimeKey with the sync time: setting the flag replaces any stored time with a
    /// marker value, clearing it stores an empty string.
    /// </summary>
    public static void SetErrorProfileLoad(bool v)
    {
    	IgDataStore.SetString(storedTimeKey, v ? lastErrorTimeValue : string.Empty);
        IgDataStore.Flush();
    }
    
    public static bool WasErrorProfileLoad()
    {
    	return IgDataStore.GetString(storedTimeKey, null) == lastErrorTimeValue;
    }

	private const string magic = "MGCK";
	private const string lastErrorTimeValue = "WAS_ERROR_PROFILE";
    /// <summary>
    /// 4 magic characters + 2 version digits + 16 timestamp digits = 22.
    /// </summary>
    private static readonly int headerSize = magic.Length + 16 + 2;
    
    private static IgCloud cloud = null;
    private static bool needCheck = true;
    
    private static bool tryingToShowSyncCloudDialog = false;
    private static bool showSyncCloudDialog = false;
    
    private static float needSyncData = -1;
    private static readonly float needSyncDataDelay = 3;
    
    /// <summary>
    /// Set by game code: tryToShowCloudDialog reports whether the sync dialog was shown, and
    /// replaceCloudData is what ForceSync calls when local data should replace cloud data.
    /// </summary>
    public static Func<bool> tryToShowCloudDialog = null;
    public static Action replaceCloudData = null;
    
	private static string cloudKeyStore = null;
	private static string[] cloudKeyLoad = null;
    
    /// <summary>
    /// Serializes cloudData, base64-encodes it and prefixes the header for _time; exceptions are
    /// swallowed, and SetCloudSyncData runs whether or not the try block succeeded.
    /// </summary>
    public static void StoreDataInCloud(DateTime _time, object cloudData, string owner)
    {       
        if (isCloudEnabled == false)
            return ;
        
        try
        {
	        var timestampPart = MakeCloudDataHeader(_time);
	        var dataPart = Convert.ToBase64String(UnitySerializer.SerializeForDeserializeInto(cloudData));
	        var data = timestampPart + dataPart;
	        
	        cloud.SaveData(cloudKeyStore, data, owner);
        }
        catch(Exception)
        {
        }
        
       	SetCloudSyncData(_time);
    }
    
    /// <summary>
    /// Reverse of StoreDataInCloud: checks header and version, base64-decodes the rest and
    /// deserializes into the existing data object. Any exception gives false, and timestamp and
    /// owner may already be filled when false is returned.
    /// </summary>
    public static bool GetCloudData(string key, object data, out DateTime timestamp, out string ownerUserID)
    {
        timestamp = DateTime.MinValue;
        ownerUserID = string.Empty;

        try
        {
	        if (isCloudEnabled == false)
	            return false;
	        
            string cloudKey = GetCloudKey(key, out ownerUserID);
            
            int cloudDataVersion;
            if (ParseCloudDataHeader(cloudKey, false, out cloudDataVersion, out timestamp) == false)
                return false;
                
            if (cloudDataVersion > version)
                return false;
    
			var dataPart = cloudKey.Substring(headerSize);
            var rawData = Convert.FromBase64String(dataPart);
            
            UnitySerializer.DeserializeInto(rawData, data);
            
            return true;
        }
        catch(Exception)
        {
        	return false;
        }
    }
}
