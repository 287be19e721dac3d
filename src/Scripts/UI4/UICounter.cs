/*
 * Integer counter shown through the TimerUI base. CountUp and CountDown step count within
 * count_min..count_max and animate the display with SetTimer over duration_change. At a bound the
 * count stays but SetTimer is still called. LockAnimation skips the base LateUpdate, freezing the
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	public class UICounter : TimerUI {

		[SerializeField]
		private int count_min = 0;

		private int count = 0;
		[SerializeField]
		private int count_max = 99;

		[SerializeField]
		private float duration_change = 0.3f;

		public bool LockAnimation {
			get;
			set;
		}

		/// <summary>
		/// The wasStarted guard keeps a second Start call from resetting the counter to 0.
		/// </summary>
		protected override void Start() {
			if(wasStarted)
				return;
			base.Start();
			SetTimer(0);
			count = 0;
		}

		protected override void LateUpdate() {
			if(LockAnimation)
				return;
			base.LateUpdate();
		}

		public void CountUp() {
			if(count < count_max)
				count++;
			SetTimer(count, duration_change);
		}

		public void CountDown() {
			if(count > count_min)
				count--;
			SetTimer(count, duration_change);
		}
	}
}
