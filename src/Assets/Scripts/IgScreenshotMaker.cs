/*
 * Captures the screen as PNG bytes inside a coroutine: once the frame ends it switches
 * antialiasing off for two frames if it was on, copies the whole screen into an RGB24 texture,
 * restores antialiasing, and fills the caller's ScreenShot holder only at the very end.
 */
using System.Collections;
using UnityEngine;

public static class IgScreenshotMaker {
	public class ScreenShot {
		public byte[] screenShot;
	}
	
	public static IEnumerator MakeScreenshot(ScreenShot result) {
		yield return new WaitForEndOfFrame();

		// disable antialiasing for better result
		int storedAntialiasing = QualitySettings.antiAliasing;
		if (storedAntialiasing != 0) {
			QualitySettings.antiAliasing = 0;
			// wait two frames for correct rendering without antialiasing
			yield return null;
			yield return new WaitForEndOfFrame();
		}

		Texture2D texture = new Texture2D(
			Screen.width, Screen.height, TextureFormat.RGB24, false); 
		texture.name = "Screenshot";
		texture.ReadPixels(
			new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
		texture.Apply();
		yield return null;

		// return back antialiasing
		if (storedAntialiasing != 0) {
			QualitySettings.antiAliasing = storedAntialiasing;
		}

		result.screenShot = texture.EncodeToPNG();
		Util.DestroyImmediateSafe(texture);
	}
}
