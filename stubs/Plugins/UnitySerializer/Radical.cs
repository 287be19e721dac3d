// Stand-in for Radical (whydoidoit's Unity Serializer helpers): adding an instance of a prefab under an object, re-parenting that keeps local placement, and an object's path in the scene.
using System.Text;
using UnityEngine;

public static class Radical
{
	// An instance of the prefab as a child of parent, placed as the prefab is placed locally
	public static GameObject AddChild(this GameObject parent, Transform prefab)
	{
		Transform child = (Transform)Object.Instantiate(prefab);
		if(parent != null)
			child.SetParent(parent.transform, false);
		return child.gameObject;
	}

	// Re-parents keeping the local position, rotation and scale
	public static void SetParentRadical(this Transform transform, Transform parent)
	{
		transform.SetParent(parent, false);
	}

	public static void SetParentRadical(this Transform transform, GameObject parent)
	{
		transform.SetParent(parent == null ? null : parent.transform, false);
	}

	public static void SetParentRadical(this GameObject go, GameObject parent)
	{
		go.transform.SetParent(parent == null ? null : parent.transform, false);
	}

	public static void SetParentRadical(this GameObject go, Transform parent)
	{
		go.transform.SetParent(parent, false);
	}

	// "Root/Child/Object"
	public static string GetFullName(GameObject go)
	{
		if(go == null)
			return string.Empty;
		StringBuilder name = new StringBuilder(go.name);
		for(Transform t = go.transform.parent; t != null; t = t.parent)
			name.Insert(0, t.name + "/");
		return name.ToString();
	}
}
