using UnityEngine;
/// <summary>
/// Marks an object outside the fade layer as fadeable by the camera.
/// </summary>
public class IgCameraFadeRegister : MonoBehaviour
{
	/// <summary>
	/// Starts as an empty array rather than null.
	/// </summary>
	public static IgCameraFadeRegister[] fadeRegisters = new IgCameraFadeRegister[0];
	[SerializeField]
	GameObject specialObject = null;
	/// <summary>
	/// Returns specialObject if it is set, otherwise this object. This is the object that actually
	/// fades.
	/// </summary>
	public GameObject GetGameObject() {
		if(specialObject != null) {
			return specialObject;
		}
		return this.gameObject;
	}
	// need to use 'OnEnable/OnDestroy' rather than 'Awake/Start/OnDestory' to manage an pool of IgCameraFadeRegister instances
	void OnEnable () { IgUtils.ArrayAppendUnique(ref fadeRegisters, this); }
	void OnDestroy() { IgUtils.ArrayRemove(ref fadeRegisters, this); }
	void OnDisable() { IgUtils.ArrayRemove(ref fadeRegisters, this); }
}
