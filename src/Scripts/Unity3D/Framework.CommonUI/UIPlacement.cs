/*
 * Positions this RectTransform from a list of places chosen by the screen's aspect ratio, on
 * enable and on each screen resize. A place with an aspect side under 0.5 is a fixed entry that
 * wins over all others. Otherwise the place whose aspect ratio is closest to the screen's is used.
 * storedPosition caches the last result, so a repeated call with the same position does nothing.
 */
using System;
using UnityEngine;

namespace UI4 {
	[RequireComponent(typeof(RectTransform))]
	public class UIPlacement : ScreenResizeUpdater {
		[SerializeField]
		private UIPlacement.Place[] places = new UIPlacement.Place[0];

		private Vector2 storedPosition = new Vector2(float.MaxValue, float.MaxValue);

		private void OnEnable() {
			this.UpdatePosition();
		}

		protected override void OnScreenResize() {
			// Resetting the cache to MaxValue makes the next comparison fail, which forces a
			// recompute.
			this.storedPosition = new Vector2(float.MaxValue, float.MaxValue);
			this.UpdatePosition();
		}

		private void UpdatePosition() {
			if(Application.isPlaying) {
				Vector2 localPosition = new Vector2(base.transform.localPosition.x, base.transform.localPosition.y);
				if(localPosition.Equals(this.storedPosition)) {
					return;
				}
			}
			if(this.places == null || this.places.Length == 0) {
				base.transform.localPosition = new Vector3(0f, 0f, base.transform.localPosition.z);
				this.storedPosition = Vector2.zero;
				return;
			}
			int index = -1;
			float width = (float) Screen.width;
			float height = (float) Screen.height;
			index = Array.FindIndex<UIPlacement.Place>(this.places, (UIPlacement.Place q) => {
				return q != null && (q.aspect.x < 0.5f || q.aspect.y < 0.5f);
			});
			if(index != -1) {
				// In this branch, percent scales by half the screen: on a screen 1920 wide, a
				// position.x of 0.25 gives 240.
				float x = ((!this.places[index].percent) ? 1f : (width / 2f)) * this.places[index].position.x;
				float y = ((!this.places[index].percent) ? 1f : (height / 2f)) * this.places[index].position.y;
				base.transform.localPosition = new Vector3(x, y, base.transform.localPosition.z);
				this.storedPosition = new Vector2(x, y);
			} else {
				float ratio = width / height;
				// The comparer returns the difference between the two places' distances from the
				// screen ratio. Any pair involving a fixed entry scores 9000.
				index = IgUtils.ArrayMinIndex<UIPlacement.Place>(this.places, (UIPlacement.Place q, UIPlacement.Place t) => {
					if(q.aspect.x < 0.5f || q.aspect.y < 0.5f || t.aspect.x < 0.5f || t.aspect.y < 0.5f) {
						return 9000f;
					}
					return Mathf.Abs(q.aspect.x / q.aspect.y - ratio) - Mathf.Abs(t.aspect.x / t.aspect.y - ratio);
				});
				if(index == -1 || this.places[index] == null) {
					base.transform.localPosition = new Vector3(0f, 0f, base.transform.localPosition.z);
					this.storedPosition = Vector2.zero;
				} else {
					// In this branch, percent scales by the full screen: on a screen 1920 wide, a
					// position.x of 0.25 gives 480.
					float x = ((!this.places[index].percent) ? 1f : width) * this.places[index].position.x;
					float y = ((!this.places[index].percent) ? 1f : height) * this.places[index].position.y;
					base.transform.localPosition = new Vector3(x, y, base.transform.localPosition.z);
					this.storedPosition = new Vector2(x, y);
				}
			}
		}

		[Serializable]
		public class Place {
			public bool percent;
			public Vector2 position = Vector2.zero;
			public Vector2 aspect = Vector2.zero;
		}
	}
}
