/*
 * Tags a GameObject with the prefab key it was pooled under. Add reuses the first existing tag
 * instead of adding a second one, and PrefabName returns null for an untagged object.
 */
using UnityEngine;

public class IgObjectFromPool : MonoBehaviour {
	private string prefabName;
	
	public static void Add(GameObject obj, string prefab)
	{
		IgObjectFromPool[] a = obj.GetComponents<IgObjectFromPool>();
		if (a != null && a.Length > 0)
			a[0].prefabName = prefab;
		else
			obj.AddComponent<IgObjectFromPool>().prefabName = prefab;
	}
	
	public static string PrefabName(GameObject obj)
	{
		IgObjectFromPool[] a = obj.GetComponents<IgObjectFromPool>();
		if (a != null && a.Length > 0)
			return a[0].prefabName;
		else
			return null;
	}
}
