/*
 * Implements IgCloud on Google game services snapshots, caching each key in a DataSlot. Process
 * advances two endless coroutines: LoadThread polls every load key, migrates legacy state for the
 * first key and flags changes, while SaveThread uploads queued slot data one key at a time.
 * GetData and SaveData only touch the cache, so reads see the last poll and writes reach the cloud
 * on later updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class IgGoogleCloud : IDisposable, IgCloud
{
    public bool isAvailable {
    	get {
	        return IgGoogleGameServices.IsLoggedIn() && string.IsNullOrEmpty(userID) == false && UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
    	}
    }
    
    /// <summary>
    /// True until LoadThread finishes its first pass over all keys, and again after an account
    /// switch resets loadedCloudDataUser.
    /// </summary>
    public bool isLoading {
    	get {
    		return loadedCloudDataUser == null;
    	}
    }
    
    public bool isSaving {
    	get {
			return dataSlots.Values.Any(x => x.toSave != null);
    	}
    }
    
    /// <summary>
    /// Read-and-clear: true once after LoadThread changes any slot, then false until it changes one
    /// again.
    /// </summary>
    public bool isChanged {
    	get {
    		var changed = dataChanged; 
    		dataChanged = false;
    		return changed;
    	}
    }
    
    public string userID {
    	get {
    		var id = IgGoogleGameServices.GetPlayerID();
    		return id == null ? string.Empty : id;
    	}
    }
    
    private bool checkUserID { get { return IgGooglePlayGameService.isSameAccount; } }
    
    private string loadedCloudDataUser;
    private bool dataChanged;
    private IgCoroutine loadCoroutine;
    private IgCoroutine saveCoroutine;
    
    private readonly Dictionary<string, DataSlot> dataSlots = new Dictionary<string, DataSlot>();
	
    public IgGoogleCloud(string[] cloudKeys, int cloudKeyID)
	{
		loadCoroutine = new IgCoroutine(LoadThread(cloudKeys, cloudKeyID));
		saveCoroutine = new IgCoroutine(SaveThread());
	}
	
	public void Dispose()
	{
	}
	
	public void Process()
	{
		loadCoroutine.Process();
		saveCoroutine.Process();
	}
	
	/// <summary>
	/// Creates an empty slot on first use, so each key has one slot shared by loading and saving.
	/// </summary>
	private DataSlot GetSlot(string key)
	{
		if (dataSlots.ContainsKey(key) == false)
			dataSlots.Add(key, new DataSlot{});
		return dataSlots[key];
	}

	/// <summary>
	/// Only queues the data; a later call before the upload finishes replaces the queued string.
	/// </summary>
	public void SaveData(string key, string data, string owner)
	{
		GetSlot(key).toSave = data;
		GetSlot(key).toSaveOwner = owner;
	}
	
	public string GetData(string key, out string owner)
	{
		owner = string.Empty;
		if (dataSlots.ContainsKey(key) == false)
			return null;
		var slot = dataSlots[key];
		
		// Data cached for a different player id is hidden and null is returned.
		if (slot.owner != userID)
			return null;
		owner = slot.owner;
		
		return slot.loaded;
	}

	private IEnumerator LoadThread(string[] cloudKeys, int cloudKeyID)
	{
		while (true)
		{
			// When the signed-in player differs from the one the cache was loaded for, loading is
			// reset so IgCloudManager waits for a fresh pass.
			if (checkUserID && loadedCloudDataUser != null && string.IsNullOrEmpty(userID) == false && loadedCloudDataUser != userID)
			{
				loadedCloudDataUser = null;
			}
			
			var loadResult = new IgGoogleGameServices.CloudOperationResult();
			
			if (loadedCloudDataUser == null)
			{
			}
			
			for(int i = 0; i < cloudKeys.Length; i++)
			{
				var key = cloudKeys[i];
				
				yield return IgGoogleGameServices.LoadSnapshotFromCloud(key, loadResult);
				
				string loadedData = null;
				
				// Legacy path, only for the first key when its snapshot fails to load and
				// cloudKeyID is non-negative. Legacy state other than the marker is copied into
				// the snapshot and the marker written back after a successful copy, so it migrates
				// once; otherwise the cached value is kept.
				if (loadResult.success == false && i == 0 && cloudKeyID >= 0)
				{
					// LOAD OLD DATA & SAVE AS DATA SNAPSHOT
					
					string migratedID = "MIGRATED";
					yield return IgGoogleGameServices.LoadStateFromCloud(cloudKeyID, loadResult);

					if (loadResult.success && loadResult.data != migratedID)
					{
						// SAVE DATA TO SNAPSHOT
						
						string data = loadResult.data;
						yield return IgGoogleGameServices.SaveSnapshotToCloud(key, data, IgGoogleGameServices.GetPlayerID(), loadResult);
						
						if (loadResult.success)
						{
							IgGoogleGameServices.SaveStateToCloud(cloudKeyID, migratedID);
						}
						
						loadedData = data;
					}
					else
					{
						loadedData = GetSlot(key).loaded;
					}
				}
				else
				{
					loadedData = loadResult.data;
				}
				
				// Slots change only when checkUserID holds; an empty player id stores null, and
				// any changed value records the current id as owner and sets dataChanged.
				if (checkUserID)
				{
					var newUserID = IgGoogleGameServices.GetPlayerID();

					if (string.IsNullOrEmpty(newUserID))
						loadedData = null;
					
					var slot = GetSlot(key);
					if (loadedData != slot.loaded)
					{
						slot.loaded = loadedData;
						slot.owner = newUserID;
						dataChanged = true;
					}
				}
			}
			
			// An empty userID still ends loading, because only null means loading.
			if (loadedCloudDataUser == null)
				loadedCloudDataUser = userID;
			
			yield return IgCoroutineHelper.Wait(5);
			yield return null;
		}
	}
		
	private IEnumerator SaveThread()
	{
		while (true)
		{
			// Nothing is uploaded while checkUserID is false; queued data waits in its slot.
			if (checkUserID == false)
			{
				yield return null;
				continue ;
			}
		    
		    string key = null;
		    DataSlot dataSlot = null;
		    
		    // Takes the first slot with pending data in dictionary order, so one upload happens
		    // per loop.
		    foreach (var item in dataSlots)
		    {
		    	if (item.Value.toSave != null)
		    	{
		    		key = item.Key;
		    		dataSlot = item.Value;
		    		break;
		    	}
		    }
		    
		    if (dataSlot == null)
		    {
		    	yield return null;
		    	continue ;
		    }
		    
		    var data = dataSlot.toSave;
		    var opResult = new IgGoogleGameServices.CloudOperationResult();

		    yield return IgGoogleGameServices.SaveSnapshotToCloud(key, data, dataSlot.toSaveOwner, opResult);
		    
		    // Clears the queue only if nothing newer was queued during the upload; a failed or
		    // superseded upload is sent again on a later loop.
		    if (opResult.success && dataSlot.toSave == data)
		        dataSlot.toSave = null;

		    yield return null;
		}
	}

	/// <summary>
	/// toSave and toSaveOwner are the pending upload; loaded and owner are the last polled value
	/// and the player id it was loaded for.
	/// </summary>
	private class DataSlot
    {
        public string toSave;
        public string toSaveOwner;
        public string loaded;
        public string owner;
    }
}
