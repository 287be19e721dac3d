/*
 * Schedules camera tasks. Camera queues a script thread, and CameraEx adds an exclusive thread
 * after asserting that no task hands control to the user.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class IgMissionScript {
	public static IgCameraThread Camera(params IgCameraTask[] tasks) {
		return IgCamera.Script(tasks);
	}

	public static IgCameraThread CameraEx(params IgCameraTask[] tasks) {
		IgUtils.Assert(!tasks.Any(x => x is IgCameraUserControl));
		return IgCamera.instance.AddExclusiveThread(tasks);
	}
}
