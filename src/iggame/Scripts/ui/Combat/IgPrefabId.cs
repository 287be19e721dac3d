using System.Collections.Generic;
using UnityEngine;

// The id of a prefab, copied into each of its instances: it finds the live instance of a prefab that a scene
// already holds (one brought in with its parent, or one a saved game put back)
public class IgPrefabId : MonoBehaviour
{
	public string id;

	static readonly List<IgPrefabId> instances = new List<IgPrefabId>();

	void Awake()
	{
		if (!instances.Contains(this))
			instances.Add(this);
	}

	void OnDestroy()
	{
		instances.Remove(this);
	}

	// The component T of an instance of the prefab, null if the scene holds none
	public static T GetInstance<T>(T prefab) where T : Component
	{
		if (prefab == null)
			return null;
		IgPrefabId prefabId = prefab.GetComponent<IgPrefabId>();
		if (prefabId == null || string.IsNullOrEmpty(prefabId.id))
			return null;

		instances.RemoveAll(x => x == null);
		foreach (IgPrefabId instance in instances)
		{
			if (instance == prefabId || instance.id != prefabId.id)
				continue;
			T component = instance.GetComponent<T>();
			if (component != null)
				return component;
		}
		return null;
	}
}
