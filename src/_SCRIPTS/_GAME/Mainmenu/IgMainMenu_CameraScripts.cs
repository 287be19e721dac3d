/*
 * On Awake, sets an orthographic camera's size to half the screen height (integer division),
 * giving one world unit per pixel, unless auto-sizing is off.
 */
using UnityEngine;

public class IgMainMenu_CameraScripts : MonoBehaviour
{
	public bool useAutoSize = true;
	
	// Use this for initialization
	void Awake ()
	{
		if (!useAutoSize)
		{
			return;
		}
		
		Camera tocam = gameObject.GetComponent<Camera>();

		if (tocam == null)
		{
			return;
		}
		if (!tocam.isOrthoGraphic)
		{
			return;
		}

		tocam.orthographicSize = Screen.height / 2;
	}
}
