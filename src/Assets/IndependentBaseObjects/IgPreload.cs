/*
 * Caches loaded prefabs under a key made of path plus file name, each with a pool of inactive
 * instances for reuse. The constructor creates a persistent parent object and runs LoadAll on it
 * as a coroutine. LoadAll preloads skill effects and other prefabs a frame at a time. The
 * instantiate methods take the newest pooled instance or create a new one, and they tag objects
 * from cached prefabs with their key. ReturnPrefabToPool deactivates tagged objects into the pool
 * and destroys the rest, and Clear drops the cache and the parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IgPreload : IgSingletonClassic<IgPreload>
{
	public class FakeBehaviour : MonoBehaviour
	{
	}

	/// <summary>
	/// Loaded prefab asset plus its reusable inactive instances; pool stays null until the first
	/// instance is returned.
	/// </summary>
	private class Preloaded
	{
		public Object loadedObject;
		
		public List<Object> pool = null;
	}
	
	private readonly Dictionary<string, Preloaded> resources = new Dictionary<string, Preloaded>();
	private GameObject preloadParent;
	
	/// <summary>
	/// A coroutine needs a MonoBehaviour host, so an empty component on the persistent parent runs
	/// LoadAll.
	/// </summary>
	public IgPreload()
	{
		preloadParent = new GameObject("PreloadParent");
		Util.DontDestroyOnLoad(preloadParent);
		preloadParent.AddComponent<FakeBehaviour>().StartCoroutine(LoadAll());
	}
	
	IEnumerator LoadAll()
	{
		// These folder names are only looped over, one frame each; nothing is preloaded from them.
		foreach (string stageType in new List<string>(new string[] {"Event", "Arena", 
			"DLCMissions/MiniGame_Mission01/Prefab/Stages", 
			"DLCMissions/MiniGame_Mission02/Prefab/Stages",
			"DLCMissions/MiniGame_Mission03/Prefab/Stages",
			"DLCMissions/DLC_EP1/Prefab/Stages",
			"DLCMissions/DLC_EP2/Prefab/Stages",
			"DLCMissions/DLC_AE/Prefab/Stages"}))
		{
			// this game's data has no event or arena stages to preload
			yield return null;
		}
		
		IgDatabase.Skill[][] skills = new IgDatabase.Skill[][] {
			IgSingletonClassic<IgDatabase>.i.Skills()
		};
		// Each skill's attack and target effects are loaded from the game resource folder,
		// yielding a frame after each load to spread the cost.
		foreach (IgDatabase.Skill[] arr in skills)
			foreach (IgDatabase.Skill sk in arr)
			{
				{
					if (!string.IsNullOrEmpty(sk.on_attack_effect))
					{
						PreloadPrefab(IgGame.resourceFolder, sk.on_attack_effect);
						yield return null;
					}
					if (!string.IsNullOrEmpty(sk.use_effect_target))
					{
						PreloadPrefab(IgGame.resourceFolder, sk.use_effect_target);
						yield return null;
					}
				}
			}
		
		// For every raid boss preview type, each effect prefix gets its "Attack" prefab preloaded,
		// all within a single frame.
		List<IgRaidBossSkillPreview.PreviewType> previewTypes = new List<IgRaidBossSkillPreview.PreviewType>((IgRaidBossSkillPreview.PreviewType[])System.Enum.GetValues(typeof(IgRaidBossSkillPreview.PreviewType)));
		foreach (IgRaidBossSkillPreview.PreviewType previewType in previewTypes)
		{
			foreach (string skillEffectNamePrefix in IgRaidBossSkillPreview.GetPreviewSkillEffectPrefixList(previewType))
				PreloadPrefab("Prefab/Skill/", skillEffectNamePrefix + "Attack");
		}
		yield return null;
		
		PreloadPrefab("Prefab/Character/", "ElectricSphere");
	}
	
	public void Clear()
	{
		foreach (var p in resources)
		{
			IgUtils.SafeDestroy(ref p.Value.loadedObject);
		}
		resources.Clear();

		IgUtils.SafeDestroy(ref preloadParent);
	}
	
	bool PreloadPrefab(string path, string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
			return false;
		// The key is a plain concatenation, so lookups must pass the same joined string, e.g.
		// "Prefab/Character/" + "ElectricSphere" gives "Prefab/Character/ElectricSphere".
		string preloadName = path + fileName;
		if (resources.ContainsKey(preloadName))
			return false;
		
		Preloaded p = new Preloaded();
		
		p.loadedObject = IgSingletonClassic<IgResources>.i.Load(preloadName);
		// A failed load is still stored, so that key is never retried and pool lookups on it
		// return null.
		if (p.loadedObject != null)
		{
			Util.DontDestroyOnLoad(p.loadedObject);
			
			// One inactive copy is kept under the persistent parent; it is not added to the pool.
			GameObject g = Util.InstantiateGameObject(p.loadedObject as GameObject);
			if (g != null)
			{
				Util.DontDestroyOnLoad(g);
				Util.SetActiveRecursivelySafe(g, false);
				g.transform.parent = preloadParent.transform;
			}
		}
		
		resources.Add(preloadName, p);
		return true;
	}
	
	Preloaded FindPrefabPool(string prefab, out bool fromPool)
	{
		// fromPool reports whether the prefab was cached; an uncached prefab is loaded on each
		// call and not stored, so its instances are never tagged and ReturnPrefabToPool destroys
		// them.
		fromPool = true;
		Preloaded p;
		if (!resources.TryGetValue(prefab, out p))
		{
			p = new Preloaded();
			p.loadedObject = IgSingletonClassic<IgResources>.i.Load(prefab);
			fromPool = false;
		}
		
		// Load failed?
		if (p.loadedObject == null)
			return null;
		// Remove destoyed ones
		if (p.pool != null)
			p.pool.RemoveAll((i) => { return i == null; });
		return p;
	}

	
	public GameObject InstantiatePoolPrefabAtPosition(string prefab, string name, Vector3 position, Quaternion rotation)
	{
		bool fromPool;
		Preloaded p = FindPrefabPool(prefab, out fromPool);
		if (p == null)
			return null;
		
		GameObject gameObj;
		if (p.pool == null || p.pool.Count == 0)
		{
			gameObj = Util.InstantiateGameObject(p.loadedObject as GameObject, 
					position, rotation, true, true);
			if (gameObj == null)
				return null;
		}
		else
		{
			// Takes the most recently returned instance, last in first out, and reactivates it at
			// the requested pose.
			gameObj = (GameObject)p.pool[p.pool.Count - 1];
			p.pool.RemoveAt(p.pool.Count - 1);
			
			gameObj.transform.position = position;
			gameObj.transform.rotation = rotation;
			Util.SetActiveRecursivelySafe(gameObj, true);
		}

		if (fromPool)
			IgObjectFromPool.Add(gameObj, prefab);

		gameObj.name = name;
		return gameObj;
	}

	public GameObject InstantiatePoolPrefabWithParent(string prefab, string name, GameObject parent, bool resetLocal)
	{
		bool fromPool;
		Preloaded p = FindPrefabPool(prefab, out fromPool);
		if (p == null)
			return null;
		
		GameObject gameObj;
		if (p.pool == null || p.pool.Count == 0)
		{
			gameObj = Util.InstantiateGameObject(p.loadedObject as GameObject);
			if (gameObj == null)
				return null;
		}
		else
		{
			gameObj = (GameObject)p.pool[p.pool.Count - 1];
			p.pool.RemoveAt(p.pool.Count - 1);
			
			Util.SetActiveRecursivelySafe(gameObj, true);
		}

		if (fromPool)
			IgObjectFromPool.Add(gameObj, prefab);
		gameObj.name = name;
		// Parenting, and the optional reset to zero local position and rotation, happen only when
		// a parent is given.
		if (parent)
		{
			Radical.SetParentRadical(gameObj, parent);
			if (resetLocal)
			{
				gameObj.transform.localPosition = Vector3.zero;
				gameObj.transform.localEulerAngles = Vector3.zero;
			}
		}
		return gameObj;
	}
	
	public void ReturnPrefabToPool(GameObject go)
	{
		if (go == null)
			return;
		// Objects without a tag, or whose key is not cached, are destroyed immediately instead of
		// pooled.
		string prefab = IgObjectFromPool.PrefabName(go);
		if (prefab == null)
		{
			Util.DestroyImmediateSafe(go);
			return;
		}
		Preloaded p;
		if (!resources.TryGetValue(prefab, out p))
		{
			Util.DestroyImmediateSafe(go);
			return;
		}
		
		// The object is only deactivated here; InstantiatePoolPrefabAtPosition sets its pose again
		// when it is taken back out.
		Util.SetActiveRecursivelySafe(go, false);
		if (p.pool == null)
			p.pool = new List<Object>();
		p.pool.Add(go);
	}
}
