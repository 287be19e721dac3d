/*
 * An Image that never takes pointer hits, so clicks pass through it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	public class UIImageNoRaycast : Image {
		public override bool Raycast(Vector2 sp, Camera eventCamera) {
			return false;
		}
	}
}
