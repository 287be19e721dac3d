/*
 * Implements IgCloud with a JSON file in persistentDataPath holding a table from key to string. It
 * reports loading until the coroutine waiting on IgCoroutineHelper.Wait(3) finishes, which only
 * advances through Process. Changes are detected by comparing the file's last write time, and its
 * own reads and writes update the remembered time so only outside edits count as changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class IgFileCloud : IDisposable, IgCloud
{
    public bool isAvailable {
    	get {
    		return true;
    	}
    }
    
    public bool isLoading { 
    	get {
    		return loadingMode;
    	}
    }
    
    public bool isSaving { 
    	get {
    		return false;
    	}
    }
    
    /// <summary>
    /// A missing file gives false without touching fileTime; otherwise the new time is remembered,
    /// so each change is reported once, and a detected change also clears the error-profile flag in
    /// IgCloudManager.
    /// </summary>
    public bool isChanged { 
    	get {
    		string path = cloudFilePath;
    		if (System.IO.File.Exists(path) == false)
    			return false;
    		
    		var newTime = System.IO.File.GetLastWriteTimeUtc(path);
    		
    		var result = fileTime != newTime;
    		
    		if (result)
    		{
    			IgCloudManager.SetErrorProfileLoad(false);
    		}
    		
    		fileTime = newTime;

    		return result;
    	}
    }
    
    public string userID { 
    	get {
    		return string.Empty;
    	}
    }
    
    public IgFileCloud()
    {
    	loadingMode = true;
    	testCoroutine = new IgCoroutine(TestThread());
    }
    
    public void Dispose()
    {
    }
    
    private IEnumerator TestThread()
    {
    	yield return IgCoroutineHelper.Wait(3);
    	loadingMode = false;
    }
    
    public void Process()
    {
    	testCoroutine.Process();
    }
    
    private static string cloudFilePath {
    	get {
		    return UnityEngine.Application.persistentDataPath + "/" + "icloudfile.dat";
    	}
    }
    
    /// <summary>
    /// Rewrites the whole table: existing entries are read, the file deleted, the key set and
    /// everything written back; content that does not decode to a table is replaced by a table
    /// holding only this key. owner is not stored.
    /// </summary>
    public void SaveData(string key, string data, string owner)
    {
	    string path = cloudFilePath;
	    
	    var temp1 = new Hashtable();
	    
	    if (System.IO.File.Exists(path))
	    {
		    temp1 = MiniJSON.jsonDecode(System.IO.File.ReadAllText(path)) as Hashtable;
	    	System.IO.File.Delete(path);
	    }
	    
	    if (temp1 == null)
	    	temp1 = new Hashtable();

	    temp1[key] = data;
        System.IO.File.WriteAllText(path, MiniJSON.jsonEncode(temp1));
        // Remembering its own write time keeps isChanged from reporting this save.
        fileTime = System.IO.File.GetLastWriteTimeUtc(path);
    }
    
    public string GetData(string key, out string owner)
    {
    	owner = string.Empty;
		string path = cloudFilePath;
	    if (System.IO.File.Exists(path) == false)
    		return null;
    		
    	fileTime = System.IO.File.GetLastWriteTimeUtc(path);
	    var temp1 = MiniJSON.jsonDecode(System.IO.File.ReadAllText(path)) as Hashtable;
    	if (temp1 == null)
    		return null;

	    if (temp1.ContainsKey(key) == false)
    		return null;	
    		
	    // A value that is not a string gives null.
	    return temp1[key] as string;
    }   
    
    private System.DateTime fileTime;
    
    private IgCoroutine testCoroutine;
    private bool loadingMode;
}
