using UnityEngine;

// The camera's own settings, put back on it when a placement takes the camera over
[RequireComponent(typeof(Camera))]
public class IgCameraOptions : MonoBehaviour
{
	public float orthographicSize;
	public float depth;

	void Awake()
	{
		orthographicSize = camera.orthographicSize;
		depth = camera.depth;
	}

	public void UpdateState()
	{
		camera.orthographicSize = orthographicSize;
		camera.depth = depth;
	}
}
