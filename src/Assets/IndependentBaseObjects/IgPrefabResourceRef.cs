/*
 * Reference component whose instance is the resource prefab at prefabPath, spawned at this
 * object's position and rotation.
 */
using UnityEngine;

[AddComponentMenu("IG/Prefab Resource Reference")]
public class IgPrefabResourceRef : IgPrefabRef {
	[ResourcePrefab] public string prefabPath;
	
	override protected GameObject CreateInstance()
	{
		return IgSingletonClassic<IgResources>.i.Instantiate(prefabPath, this.transform.position, this.transform.rotation);
	}
}
