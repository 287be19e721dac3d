/*
 * Fades a panel's CanvasGroup alpha between shown and dismissed over fadeTime, driven in
 * LateUpdate by IgUtils.RealTimeStep. State moves UNKNOWN to SHOW_TO/DISMISS_TO to
 * SHOWN/DISMISSED. With lockInput set, input is locked on EventSystemExtensions and UIManager
 * while a transition runs. With setActive set, the GameObject is activated on show and deactivated
 * once dismissed. UpdateAction chains fade-out, a callback and fade-in for content rebuilds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuataNor;
using System;

namespace UI4 {
	[RequireComponent(typeof(CanvasGroup))]
	public class UICanvasPanel : MonoBehaviour {

		[SerializeField]
		private string id = string.Empty;
		public string Id {
			get {
				return id;
			}
		}
		[SerializeField]
		private bool lockInput = true;
		[SerializeField]
		private bool setActive = true;

		public enum State {
			UNKNOWN, /// Неизвестно
			DISMISSED, /// Панель выключена
			DISMISS_TO, /// Выключается
			SHOW_TO, /// Включается
			SHOWN /// Панель включена
		}

		/// <summary>
		/// Stays UNKNOWN until the first show or dismiss, which Start or any public call performs.
		/// </summary>
		private State _currentState = State.UNKNOWN;
		private State CurrentState {
			get {
				return _currentState;
			}
			// Every assignment re-evaluates the input lock. Transition states lock it, and the end
			// states unlock it, so the lock is released when a fade finishes.
			set {
				if(!wasStarted)
					Start();
				_currentState = value;
				if(lockInput) {
					bool locked = _currentState == State.DISMISS_TO || _currentState == State.SHOW_TO;
					if(locked) {
						EventSystemExtensions.i.LockInput(this);
						if(UIManager.IsInstantiated)
							UIManager.instance.LockInput(this);
					}
					else {
						EventSystemExtensions.i.UnlockInput(this);
						if(UIManager.IsInstantiated)
							UIManager.instance.UnlockInput(this);
					}
				}	
			}
		}

		public bool InTransition {
			get {
				return CurrentState == State.DISMISS_TO || CurrentState == State.SHOW_TO;
			}
		}

		public bool NeedActive { get { return setActive; } }

		private CanvasGroup cgroup;
		[SerializeField]
		[Range(0.01f, 5f)]
		private float fadeTime = 0.3f;
		[SerializeField]
		private bool showInStart = false;
		[SerializeField]
		private bool immediateInStart = true;
		private float time = 0;

		/// <summary>
		/// Public show/dismiss methods set this before calling Start, so the explicit call wins
		/// over the showInStart default.
		/// </summary>
		private bool makedStart = false;
		private bool wasStarted = false;
		private void Start() {
			if(wasStarted)
				return;
			wasStarted = true;

			cgroup = GetComponent<CanvasGroup>();

			if(!makedStart) {
				makedStart = true;
				if(showInStart) {
					if(immediateInStart)
						BringInImmediate();
					else
						BringIn();
				}
				else {
					if(immediateInStart)
						DismissImmediate();
					else
						Dismiss();
				}
			}
		}

		/// <summary>
		/// time counts down from fadeTime to zero. With fadeTime 0.3 and 0.1 left while showing,
		/// alpha is 1 - 0.1/0.3 ≈ 0.67. While dismissing it would be 0.33.
		/// </summary>
		void LateUpdate() {
			if(CurrentState == State.DISMISS_TO || CurrentState == State.SHOW_TO) {
				time -= IgUtils.RealTimeStep();
				if(time <= 0) {
					time = 0;
					if(CurrentState == State.DISMISS_TO) {
						cgroup.alpha = 0f;
						CurrentState = State.DISMISSED;
						if(setActive)
							Util.SetActiveSafe(gameObject, false);
					} else {
						cgroup.alpha = 1f;
						CurrentState = State.SHOWN;
					}
				} else {
					if(CurrentState == State.DISMISS_TO) {
						cgroup.alpha = time / fadeTime;
					} else {
						cgroup.alpha = 1f - (time / fadeTime);
					}
				}
			}
		}

		/// <summary>
		/// Re-locks UIManager input when the panel is re-enabled during a transition.
		/// </summary>
		void OnEnable() {
			if(lockInput && InTransition && UIManager.IsInstantiated)
				UIManager.instance.LockInput(this);
		}

		/// <summary>
		/// A panel disabled mid-transition would never reach an end state, so its locks are
		/// released here.
		/// </summary>
		void OnDisable() {
			if(CurrentState == State.DISMISS_TO || CurrentState == State.SHOW_TO) {
				if(lockInput && EventSystemExtensions.isInstantiated)
					EventSystemExtensions.i.UnlockInput(this);
				if(lockInput && UIManager.IsInstantiated)
					UIManager.instance.UnlockInput(this);
			}
		}

		public void BringIn() {
			if(!wasStarted) {
				makedStart = true;
				Start();
			}
			if(CurrentState == State.SHOW_TO || CurrentState == State.SHOWN)
				return;
			CurrentState = State.SHOW_TO;
			if(setActive) {
				Util.SetActiveSafe(gameObject, true);
				// Reverses a partial fade. If a dismiss had 0.1 of 0.3 left (alpha 0.33), showing
				// starts with 0.2 left, which gives alpha 0.33, so there is no jump.
				time = fadeTime - time;
			} else if(!Util.IsActiveSafe(gameObject))
				BringInImmediate();
		}

		public void Dismiss() {
			if(!wasStarted) {
				makedStart = true;
				Start();
			}
			if(CurrentState == State.UNKNOWN) {
				DismissImmediate();
				return;
			}
			if(CurrentState == State.DISMISS_TO || CurrentState == State.DISMISSED)
				return;
			// An inactive object gets no LateUpdate, so it is dismissed at once instead of fading.
			if(!Util.IsActiveSafe(gameObject))
				DismissImmediate();
			else {
				time = fadeTime - time;
				CurrentState = State.DISMISS_TO;
			}
		}

		public void BringInImmediate() {
			if(!wasStarted) {
				makedStart = true;
				Start();
			}
			if(CurrentState == State.SHOWN)
				return;
			time = 0;
			cgroup.alpha = 1;
			CurrentState = State.SHOWN;
			if(setActive)
				Util.SetActiveSafe(gameObject, true);
		}

		public void DismissImmediate() {
			if(!wasStarted) {
				makedStart = true;
				Start();
			}
			if(CurrentState == State.DISMISSED)
				return;
			time = 0;
			cgroup.alpha = 0;
			CurrentState = State.DISMISSED;
			if(setActive)
				Util.SetActiveSafe(gameObject, false);
		}

		/// <summary>
		/// Stops coroutines on this component and releases the given locker's EventSystemExtensions
		/// lock.
		/// </summary>
		public void StopUpdate(object locker) {
			StopAllCoroutines();
			if(locker != null && EventSystemExtensions.isInstantiated)
				EventSystemExtensions.i.UnlockInput(locker);
		}

		/// <summary>
		/// Waits until no transition runs and the parent is active in the hierarchy, then locks
		/// input for locker. It fades out, or dismisses at once when inactive, and waits an extra
		/// frame. Then it runs onUpdate, waits one more frame, fades back in, waits for the fade,
		/// and unlocks.
		/// </summary>
		public IEnumerator UpdateAction(Action onUpdate, object locker) {
			while(InTransition)
				yield return null;
			while(transform.parent != null && transform.parent.gameObject != null && !transform.parent.gameObject.activeInHierarchy)
				yield return null;
			if(locker != null && EventSystemExtensions.isInstantiated)
				EventSystemExtensions.i.LockInput(locker);
			if(Util.IsActiveSafe(gameObject) && gameObject.activeInHierarchy) {
				Dismiss();
				while(InTransition)
					yield return null;
				yield return null;
			} else
				DismissImmediate();
			if(onUpdate != null) {
				onUpdate();
				yield return null;
			}
			if(setActive || Util.IsActiveSafe(this.gameObject))
				BringIn();
			else
				BringInImmediate();
			while(InTransition)
				yield return null;

			if(locker != null && EventSystemExtensions.isInstantiated)
				EventSystemExtensions.i.UnlockInput(locker);
		}
	}
}
