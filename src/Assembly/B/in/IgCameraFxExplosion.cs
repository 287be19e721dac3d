/*
 * Component that queues a camera explosion task with its parameters on the IgCamera singleton, on
 * Start when autoPlay is set, and that removes itself after firing when autoDelete is set.
 */
using UnityEngine;

public class IgCameraFxExplosion : MonoBehaviour
{
	public bool autoDelete;

	public IgCameraExplosion.Desc parameters;

	public bool autoPlay = true;

	private void Start()
	{
		if (autoPlay)
		{
			Fire();
		}
	}

	public void Fire()
	{
		IgSingletonMonoBehaviour<IgCamera>.instance.AddThread(new IgCameraTask[1]
		{
			new IgCameraExplosion(parameters)
		});
		if (autoDelete)
		{
			Util.DestroyImmediateSafe(this);
		}
	}
}
