/*
 * Resource loader that adds downloadable-content bundle handling and an exit cleanup routine to
 * its base class. InitializeDLC is a coroutine. When DLC is off, it marks the content ready at
 * once. Otherwise it downloads each installed scene bundle through the cache and appends it to the
 * bundle list, flagging an error for any bundle that fails to load. isReady needs both the base
 * OBB step and this step to have finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class IgResources : IgResourcesAbstract
{
	bool dlcReady = false;
	bool dlcError = false;

	public IgResources() { }

	public bool useDLC
	{
		// Always false here, so InitializeDLC takes the early return and no bundle is downloaded.
		get { return false; }
	}

	#region Progress interface bring-up
	
	public override bool isReady
	{
		get
		{
			return obbReady && dlcReady;
		}
	}
	
	public override bool isError
	{
		get
		{
			return isObbError || dlcError;
		}
	}
	
	public static string MakeDLCBundlePath(string _name)
	{
		string path = GetBundlePath();
		if (path == null)
			return null;
		return path + _name + ".unity3d";
	}
	
	public static bool CheckDLCBundleExist(string _name, bool _scenes)
	{
		string path = MakeDLCBundlePath(_name);
		if (path == null)
			return false;
		if (File.Exists(path) == false)
			return false;
		// Scene bundles only need to exist on disk; other bundles must also pass the DLC logic
		// check.
		if (_scenes == true)
			return true;
		return IgDLC.CheckLogicDLC(_name, path);
	}
	
	public IEnumerator InitializeDLC(MonoBehaviour app)
	{
		if (!useDLC || !IgDLC.enabledDLCScenes)
		{
			dlcReady = true;
			yield break;
		}
		
		Caching.CleanCache();

		foreach (var item in IgDLC.GetMissionsDLC())
		{
			if (!item.isInstalled)
				continue;
			if (item.isScenes == true)
			{
				string path = MakeDLCBundlePath(item.name);
				// Without a bundle path the coroutine stops before setting dlcReady, so isReady
				// stays false.
				if (path == null)
					yield break;
				IgDebugTimer timer = IgDebug.Timer("Loading DLC '" + item.name + "'");
				timer.Reset("Start");
				WWW wwwDLC;
				wwwDLC = WWW.LoadFromCacheOrDownload(GetWWWPrefix() + path, 0);
				loadingProgress = new IgWWWProgress(wwwDLC);
				while (!loadingProgress.isDone)
					yield return null;
				loadingProgress = null;
				AssetBundle dlc = wwwDLC.assetBundle;

				if (dlc != null)
					IgUtils.ArrayAppend(ref dlcBundle, dlc);
				else
					dlcError = true;
				timer.Checkpoint(dlc == null ? "Failed" : "Loaded");
			}
		}
		
		dlcReady = true;
	}
	#endregion

	#region Exit function
	public static IEnumerator UnloadOnExit()
	{
		AsyncOperation progress = Resources.UnloadUnusedAssets();
		while (progress != null && !progress.isDone)
			yield return null;
		
		// Assets are unloaded before and after the switch to the Start scene, and the preload
		// cache and the loading and GUI singletons are destroyed in between, so the second pass
		// can free what they held.
		progress = Application.LoadLevelAsync("Start");
		while (progress != null && !progress.isDone)
			yield return null;
		
		if (IgSingletonClassic<IgPreload>.isInstantiated)
			IgSingletonClassic<IgPreload>.i.Clear();
		
		if (IgSingletonMonoBehaviour<IgLoadingUI>.isInstantiated)
			Object.Destroy(IgSingletonMonoBehaviour<IgLoadingUI>.i.gameObject);

		if (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
			Object.Destroy(IgSingletonMonoBehaviour<IgGUIManager>.i.gameObject);
		
		yield return null;
		
		progress = Resources.UnloadUnusedAssets();
		while (progress != null && !progress.isDone)
			yield return null;
		yield break;
	}
	#endregion
}
