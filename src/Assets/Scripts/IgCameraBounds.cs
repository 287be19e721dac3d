/*
 * Holds the camera's convex bounds and heightmap and, in OnInstantiate, hands both to an IgCamera
 * on the given object, if it has one.
 */
using UnityEngine;

[RequireComponent(typeof(IgSingletonPrefabRef))]
public class IgCameraBounds : MonoBehaviour
{
	[HideInInspector]
	public IgConvexPolygon convex = new IgConvexPolygon();
	[HideInInspector]
	public IgHeightMap heightMap = new IgHeightMap();
	
	void OnInstantiate (GameObject go){
		IgCamera cam = go.GetComponent<IgCamera>();
		if(null!=cam){
			cam.SetBounds (convex);
			cam.SetHeightMap (heightMap);
		}
	}
}
