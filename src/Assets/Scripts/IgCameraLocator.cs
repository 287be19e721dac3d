/*
 * Supplies a locator transform, defaulting to its own transform in Awake.
 */
using UnityEngine;

public class IgCameraLocator : MonoBehaviour
{
	public Transform locator = null;
	
	void Awake()
	{
		if(locator == null){
			locator = this.transform;
		}
	}
}
