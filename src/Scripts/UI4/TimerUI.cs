using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	// A number on a uGUI Text that runs to its new value over the given time (a count, a timer)
	public class TimerUI : MonoBehaviour {
		[SerializeField]
		private Text text;

		protected bool wasStarted;

		int from;
		int to;
		float duration;
		float time;

		protected virtual void Start() {
			if (wasStarted)
				return;
			wasStarted = true;
			if (text == null)
				text = GetComponent<Text>();
			Show(to);
		}

		public void SetTimer(int value) {
			SetTimer(value, 0f);
		}

		// From the number shown now to value
		public void SetTimer(int value, float _duration) {
			if (!wasStarted)
				Start();
			from = Current();
			to = value;
			duration = _duration;
			time = 0f;
			Show(Current());
		}

		protected virtual void LateUpdate() {
			if (time >= duration)
				return;
			time += IgUtils.RealTimeStep();
			Show(Current());
		}

		int Current() {
			if (duration <= 0f || time >= duration)
				return to;
			return Mathf.RoundToInt(Mathf.Lerp(from, to, time / duration));
		}

		void Show(int value) {
			if (text != null)
				text.text = value.ToString();
		}
	}
}
