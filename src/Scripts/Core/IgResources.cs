/*
 * Loads a scenes bundle and a resources bundle at startup, then serves asset loads from the
 * resources bundle or, when an asset is not there, from Resources. InitializeBundles is a
 * coroutine that must finish before Load is called. It finds where the bundles live: an Android
 * expansion file through FetchOBBBundlePath, otherwise the StreamingAssets folder. It then
 * compares version.txt beside the bundles with the build number and, only on a match, loads both
 * bundles through Unity's versioned cache. The obbLoaded, obbReady and obbCaching flags and
 * loadingProgress expose each stage; a missing path, an unreadable version file or a mismatch
 * still ends with obbReady set but no bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class IgResourcesAbstract : IgSingletonClassic<IgResources>
{
	public const string scenesBundleName = "scenes_bundle.unity3d";
	public const string resourcesBundleName = "resources_bundle.unity3d";
	public const string versionFileName = "version.txt";
	
	protected const string prefsCachedBundleVersion = "CachedBundleVersion";
	
	protected bool obbReady = false;
	protected bool obbLoaded = false;
	protected bool obbCaching = false;
	
	protected AssetBundle scenesBundle = null;
	protected AssetBundle resourcesBundle = null;
	protected AssetBundle[] dlcBundle = new AssetBundle[0];
	
	protected string mainOBBPath = null;
	
	protected IgResourcesAbstract()
	{
	}

	
	public virtual bool isReady { get { return obbReady; } }
	public virtual bool isObbLoaded { get { return obbLoaded; } }
	/// <summary>
	/// True only once initialization has ended with at least one bundle missing. Because useBundles
	/// is always true, this includes the fallback exits where no path or no matching version was
	/// found.
	/// </summary>
	public virtual bool isObbError { get { return obbReady && useBundles && (scenesBundle == null || resourcesBundle == null); } }
	public virtual bool isError { get { return isObbError; } }
	public virtual bool isCaching { get { return obbCaching; } }
	
	public IgProgress loadingProgress { get; protected set; }
	
	public bool useBundles { get { return true; } }

	protected static string GetWWWPrefix()
	{
		return Application.isEditor || Application.platform != RuntimePlatform.IPhonePlayer ? "file://" : "file:/";
	}

	public static string GetBundlePath()
	{
		// Platforms not listed here, Android among them, get null. InitializeBundles then uses the
		// expansion file path instead, and a null path ends initialization without bundles.
		if(Application.isEditor)
			return Application.streamingAssetsPath + "/";
		else if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
			return Application.dataPath + "/StreamingAssets/";
		else if(Application.platform == RuntimePlatform.OSXPlayer)
			return Application.dataPath + "/Data/StreamingAssets/";
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
			return Application.streamingAssetsPath + "/";
		return null;
	}

	public IEnumerator InitializeBundles()
	{
		// Resets all state so the coroutine can be rerun. Unload(false) releases the old bundles
		// but keeps assets already loaded from them alive.
		loadingProgress = null;
		obbLoaded = false;
		obbReady = false;
		obbCaching = false;
		
		UnloadBundle(ref scenesBundle);
		UnloadBundle(ref resourcesBundle);
		
		if(!useBundles)
		{
			obbLoaded = true;
			obbReady = true;
			yield break;
		}
		
		string bundlePath = null;
		if(Application.platform == RuntimePlatform.Android)
		{
			// The nested coroutine is stepped by hand once per frame until Process reports it is
			// done; afterwards mainOBBPath holds the jar URL or null.
			IgCoroutine fetchOBB = new IgCoroutine(FetchOBBBundlePath());
			while(fetchOBB.Process())
				yield return null;

			bundlePath = mainOBBPath;
		}
		else
		{
			bundlePath = GetBundlePath();
			if(bundlePath != null)
				bundlePath = GetWWWPrefix() + bundlePath;
		}
		
		// obbLoaded only means path resolution has ended, even when no path was found.
		obbLoaded = true;

		if(bundlePath == null)
		{
			obbReady = true;
			yield break;
		}

		string buildVersion = IgBuildSettings.ReadBuildNumber();
		buildVersion = buildVersion.Trim('\n', '\r', ' ');

		// Numeric cache version taken from the leading digits; for example "123 beta" gives 123.
		int version = MakeVersionNumber(buildVersion);

		WWW wwwVersion = new WWW(bundlePath + versionFileName);
		while(!wwwVersion.isDone)
			yield return null;

		// A failed request or an empty version.txt ends initialization with no bundles, so Load
		// uses Resources only.
		if(!String.IsNullOrEmpty(wwwVersion.error) || String.IsNullOrEmpty(wwwVersion.text))
		{
			obbReady = true;
			yield break;
		}
		
		string obbVersion = wwwVersion.text.Trim('\n', '\r', ' ');
		if(obbVersion != buildVersion)
		{
			// Обб устарел
			obbReady = true;
			yield break;
		}

		// When the stored version differs from this build (or none is stored, read as -1), the
		// whole Unity cache is cleared before the new version is recorded, so older bundle copies
		// are not kept.
		int lastVersion = PlayerPrefs.GetInt(prefsCachedBundleVersion, -1);
		if(lastVersion != version)
			Caching.CleanCache();
		PlayerPrefs.SetInt(prefsCachedBundleVersion, version);

		// True while at least one of the two bundles has to be written into the cache rather than
		// read from it.
		obbCaching = !Caching.IsVersionCached(bundlePath + scenesBundleName, version) || 
						!Caching.IsVersionCached(bundlePath + resourcesBundleName, version);
		
		WWW wwwScenes = WWW.LoadFromCacheOrDownload(bundlePath + scenesBundleName, version);
		WWW wwwResources = WWW.LoadFromCacheOrDownload(bundlePath + resourcesBundleName, version);
		
		// Waiting on the combined progress is how the coroutine learns that both requests have
		// completed.
		loadingProgress = new IgProgressCombine(() => new IgWWWProgress(wwwScenes), () => new IgWWWProgress(wwwResources));
		
		while(!loadingProgress.isDone)
			yield return null;
		
		obbCaching = false;
		loadingProgress = null;
		
		// A bundle that failed to load comes back null here, which isObbError then reports.
		scenesBundle = wwwScenes.assetBundle;
		resourcesBundle = wwwResources.assetBundle;
		
		obbReady = true;
	}
	
	/// <summary>
	/// Parses only the run of leading digits: "45b" gives 45. Null, empty or non-digit starts such
	/// as "abc" give 1, and so does a digit run too large for int, because TryParse fails on it.
	/// </summary>
	public static int MakeVersionNumber(string buildVersion)
	{
		if(buildVersion == null) return 1;

		int i;
		for(i = 0; i < buildVersion.Length; i++)
			if(!Char.IsDigit(buildVersion[i]))
				break;
		if(i == 0)
			return 1;

		int n;
		if(!Int32.TryParse(buildVersion.Substring(0, i), out n))
			return 1;

		return n;
	}
	
	protected static void UnloadBundle(ref AssetBundle bundle)
	{
		if(bundle == null) return;
		bundle.Unload(false);
		bundle = null;
	}

	protected IEnumerator FetchOBBBundlePath()
	{
		mainOBBPath = null;
		
		// Path resolution runs only on Android; each early exit leaves mainOBBPath null.
		if(!GooglePlayDownloader.RunningOnAndroid()) yield break;

		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		if(expPath == null) yield break;

		GooglePlayDownloader.RemoveOBB(false);
		
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		if(mainPath == null)
		{
			// The pause handler is attached only while the fetch runs and is removed as soon as it
			// returns.
			IgSingletonMonoBehaviourAuto<IgApp>.i.onPause += GooglePlayDownloader.OnPauseFetch;
			yield return GooglePlayDownloader.ProcessFetchOBB();
			IgSingletonMonoBehaviourAuto<IgApp>.i.onPause -= GooglePlayDownloader.OnPauseFetch;
			
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			if(mainPath == null) yield break;
		}
		
		// Wraps the file as a jar URL ending in "!/", so the bundle file names appended later
		// address entries inside the archive.
		mainOBBPath = "jar:file://" + mainPath + "!/";
	}

	// *** LOAD FROM BUNDLE ***
	public UnityEngine.Object Load(string path)
	{
		IgUtils.Assert(!useBundles || obbReady, "Try load before ready " + path);

		if(resourcesBundle == null)
			return Resources.Load(path);
		
		// Entries in the bundle are stored lower-case with backslashes, so "UI/Menu" is looked up
		// as "ui\menu". A name the bundle lacks falls back to Resources.Load with the original
		// path.
		string wpath = path.Replace('/', '\\').ToLowerInvariant();
		return !resourcesBundle.Contains(wpath) ? Resources.Load(path) : resourcesBundle.Load(wpath);
	}

	public UnityEngine.Object Load(string path, Type type)
	{
		IgUtils.Assert(!useBundles || obbReady, "Try load before ready " + path);

		if(resourcesBundle == null)
			return Resources.Load(path, type);
		
		string wpath = path.Replace('/', '\\').ToLowerInvariant();
		return !resourcesBundle.Contains(wpath) ? Resources.Load(path, type) : resourcesBundle.Load(wpath, type);
	}

	public void Unload(UnityEngine.Object obj)
	{
		if(obj == null) return;
		
		Resources.UnloadAsset(obj);
	}

	public GameObject Instantiate(string path)
	{
		GameObject res = Load(path) as GameObject;
		if(res == null) return null;
		
		GameObject inst = Util.InstantiateGameObject(res);
		DestroyInstatiationResource(res);
		
		return inst != null ? inst : null;
	}

	public GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
	{
		GameObject res = Load(path) as GameObject;
		if(res == null) return null;

		GameObject inst = Util.InstantiateGameObject(res, position, rotation, true, true);
		DestroyInstatiationResource(res);
		
		return inst != null ? inst : null;
	}

	protected void DestroyInstatiationResource(GameObject obj)
	{
		if(obj == null) return;
	}
}
