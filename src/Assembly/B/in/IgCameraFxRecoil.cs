/*
 * Component that queues a camera recoil task, built from its parameters and a given direction, on
 * the IgCamera singleton.
 */
using UnityEngine;

public class IgCameraFxRecoil : MonoBehaviour
{
	public IgCameraRecoil.Desc parameters;

	public void Fire(Vector3 dir)
	{
		IgSingletonMonoBehaviour<IgCamera>.instance.AddThread(new IgCameraTask[1]
		{
			new IgCameraRecoil(parameters, dir)
		});
	}
}
