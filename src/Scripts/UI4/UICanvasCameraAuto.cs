/*
 * Gives the Canvas a world camera when it has none: it walks up the parents to the first Camera
 * whose culling mask includes this object's layer. It runs again whenever the parent changes.
 */
using UnityEngine;

namespace UI4 {
	[RequireComponent(typeof(Canvas))]
	public class UICanvasCameraAuto : MonoBehaviour {

		private void Awake() {
			UpdateCamera();
		}

		private void OnTransformParentChanged() {
			UpdateCamera();
		}

		private void UpdateCamera() {
			Canvas canvas = GetComponent<Canvas>();
			if(canvas.worldCamera != null)
				return;

			Transform parent = transform.parent;
			while(parent != null) {
				Camera cam = parent.GetComponent<Camera>();
				if(cam != null && (cam.cullingMask & LayerMask.GetMask(LayerMask.LayerToName(gameObject.layer))) != 0) {
					canvas.worldCamera = cam;
					break;
				}
				else
					parent = parent.parent;
			}
		}
	}
}
