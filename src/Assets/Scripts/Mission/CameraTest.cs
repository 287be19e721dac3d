using UnityEngine;
using System.Collections;

public class CameraTest : IgMissionScript 
{

	[DoNotSerialize] public AnimationCurve zoom1;
	/// <summary>
	/// Runs two camera scripts one after the other, with a two-second pause between them, and
	/// starts combat only after the second one finishes.
	/// </summary>
	public override IEnumerator OnMissionStart()
	{
		// find test units
		GameObject char1 = GameObject.Find("CHA_Rose2");
		GameObject char2 = GameObject.Find("CHA_Rose1");
		GameObject char3 = GameObject.Find("CHA_Rose3");

		// Captured before any camera step runs, so the last pitch and yaw steps can return the
		// camera to the view the mission started with.
		IgCamera.State oldstate = IgCamera.instance.state;
		print("Start: " + Time.time.ToString());

		// test all functions
		yield return IgCamera.Script(
			// look at unit, change zoom
			new IgCameraLookAt(char1, 1f) & new IgCameraZoom(1f, 1f),
			// change pitch and back
			new IgCameraPitch(1f, 1f),
			new IgCameraPitch(oldstate.pitch, 1f)
		);
		print("Char 1");
		yield return new WaitForSeconds(2f);

		yield return IgCamera.Script(
			// look at unit, change zoom twice
			new IgCameraLookAt(char2, 2f) & new IgCameraThread(
				new IgCameraZoom(0.1f, 1f),
				new IgCameraZoom(1f, 1f)
			),
			new IgCameraWait(2f),
			// look at unit, change zoom by curve
			new IgCameraLookAt(char3, 2f) & new IgCameraZoomFn(zoom1, 2f),
			// change pitch and yaw
			new IgCameraYaw(1f, 1f) & new IgCameraPitch(-1f, 1f),
			// return back
			new IgCameraYaw(oldstate.yaw, 1f) & new IgCameraPitch(oldstate.pitch, 1f)
		);
		// start combat
		IgSingletonMonoBehaviour<IgGame>.i.StartCombat();
	}
}
