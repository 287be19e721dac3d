using UnityEngine;

namespace UI4 {
	// A bar of two fills one over the other (the first, e.g. what was, and the second, what is): SetValues moves
	// both to new values over the given time. With the animation locked the bar waits, and moves once unlocked.
	public class ProgressBar : MonoBehaviour {
		public RectTransform firstFill;
		public RectTransform secondFill;

		float firstFrom, firstTo;
		float secondFrom, secondTo;
		float duration;
		float time;

		public bool LockAnimation { get; set; }

		float First {
			get { return Current(firstFrom, firstTo); }
		}

		float Second {
			get { return Current(secondFrom, secondTo); }
		}

		public void SetValues(float first, float second, float _duration) {
			// a new move starts from where the bar is
			firstFrom = First;
			secondFrom = Second;
			firstTo = first;
			secondTo = second;
			duration = _duration;
			time = 0f;
			if (duration <= 0f) {
				firstFrom = firstTo;
				secondFrom = secondTo;
			}
			Apply();
		}

		void Update() {
			if (LockAnimation || time >= duration)
				return;
			time += IgUtils.RealTimeStep();
			Apply();
		}

		float Current(float from, float to) {
			if (duration <= 0f || time >= duration)
				return to;
			return Mathf.Lerp(from, to, time / duration);
		}

		void Apply() {
			SetFill(firstFill, First);
			SetFill(secondFill, Second);
		}

		static void SetFill(RectTransform fill, float value) {
			if (fill == null)
				return;
			Vector2 max = fill.anchorMax;
			max.x = Mathf.Clamp01(value);
			fill.anchorMax = max;
		}
	}
}
