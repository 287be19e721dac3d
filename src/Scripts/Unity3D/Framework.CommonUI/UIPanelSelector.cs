/*
 * Switches between the UICanvasPanel children of this object so only the selected one is shown,
 * following either a UIButtonSelector's tabs or an id set directly. Each change runs one coroutine
 * that optionally locks input, dismisses the other panels, waits for every transition to end,
 * brings in the selected panel and unlocks input. Start is lazy: each public method calls it, and
 * a new change cancels the coroutine already running. OnDisable and OnEnable work together through
 * needOnEnable to snap half-animated panels to a final state after the object was switched off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	[RequireComponent(typeof(RectTransform))]
	public class UIPanelSelector : MonoBehaviour {
		private UICanvasPanel[] panels;

		[SerializeField]
		private UIButtonSelector tabs;

		private RadicalRoutine routine;

		protected bool wasStarted;

		private bool needOnEnable;

		[SerializeField]
		private bool lockInput = true;

		private string selected = string.Empty;
		public bool InTransition {
			get {
				if(this.panels == null || this.panels.Length == 0) {
					return false;
				}
				for(int i = 0; i < this.panels.Length; i++) {
					if(this.panels[i].InTransition) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The guard lets the public methods' early calls and Unity's own Start share one run. Only
		/// direct children are scanned, in sibling order.
		/// </summary>
		protected virtual void Start() {
			if(this.wasStarted) {
				return;
			}
			this.wasStarted = true;
			int childCount = base.transform.childCount;
			for(int i = 0; i < childCount; i++) {
				Transform child = base.transform.GetChild(i);
				UICanvasPanel component = child.gameObject.GetComponent<UICanvasPanel>();
				if(component != null) {
					IgUtils.ArrayAppend<UICanvasPanel>(ref this.panels, component);
				}
			}
			if(this.tabs != null) {
				this.tabs.OnChangeSelection += new System.Action(this.UpdateSelection);
			}
			this.UpdateSelection();
		}

		private void OnEnable() {
			if(!this.wasStarted) {
				return;
			}
			if(!this.needOnEnable) {
				return;
			}
			this.needOnEnable = false;
			if(this.routine != null) {
				this.routine.Cancel();
				this.routine = null;
			}
			if(this.lockInput) {
				IgSingletonMonoBehaviour<EventSystemExtensions>.i.UnlockInput(this, string.Empty);
			}
			if(this.panels == null || this.panels.Length == 0) {
				return;
			}
			for(int i = 0; i < this.panels.Length; i++) {
				UICanvasPanel panel = this.panels[i];
				// Panels caught mid-transition jump to their end state: the selected id, compared
				// ignoring case, comes in and the others go out. If OnDisable cleared selected,
				// every such panel is dismissed.
				if(panel.InTransition) {
					if(panel.Id.ToUpper() != this.selected.ToUpper()) {
						panel.DismissImmediate();
					} else {
						panel.BringInImmediate();
					}
				}
			}
		}

		private void OnDisable() {
			if(this.routine != null) {
				this.routine.Cancel();
				this.routine = null;
				// selected is cleared only when a change was interrupted, so the next
				// UpdateSelection from the tabs is not skipped as unchanged.
				this.selected = string.Empty;
			}
			if(this.lockInput && IgSingletonMonoBehaviour<EventSystemExtensions>.isInstantiated) {
				IgSingletonMonoBehaviour<EventSystemExtensions>.i.UnlockInput(this, string.Empty);
			}
			this.needOnEnable = true;
		}

		public void SetUnselected(bool imm = false) {
			if(!this.wasStarted) {
				this.Start();
			}
			this.selected = string.Empty;
			if(this.tabs != null) {
				this.tabs.SetUnselected();
			}
			if(this.panels == null || this.panels.Length == 0) {
				return;
			}
			for(int i = 0; i < this.panels.Length; i++) {
				if(imm) {
					this.panels[i].DismissImmediate();
				} else {
					this.panels[i].Dismiss();
				}
			}
		}

		public void SetSelected(string id) {
			if(!this.wasStarted) {
				this.Start();
			}
			// With tabs, the panels change through UpdateSelection, which Start subscribed to the
			// tabs' OnChangeSelection.
			if(this.tabs != null) {
				this.tabs.SetSelected(id);
			} else {
				this.selected = id;
				this.UpdateSelection();
			}
		}

		public void UpdateSelection() {
			if(!this.wasStarted) {
				this.Start();
			}
			if(this.tabs != null) {
				string selected = this.tabs.GetSelected();
				// Returns when the tabs report the same id, so repeated notifications start no new
				// animation.
				if(selected == this.selected) {
					return;
				}
				this.selected = selected;
			}
			if(this.panels == null || this.panels.Length == 0) {
				return;
			}
			if(this.routine != null) {
				this.routine.Cancel();
				this.routine = null;
			}
			this.routine = RadicalRoutine.Create(this.UpdateSelectionImpl(null));
			this.routine.dontSerialize = true;
			this.routine.Run();
			this.needOnEnable = false;
		}

		/// <summary>
		/// Unlike the other overload, this one runs even when the selection is unchanged. act runs
		/// between hiding and showing, or at once when there are no panels, and newSelected
		/// overrides the tabs.
		/// </summary>
		public void UpdateSelection(System.Action act, string newSelected = null) {
			if(!this.wasStarted) {
				this.Start();
			}
			if(newSelected == null) {
				if(this.tabs != null) {
					string selected = this.tabs.GetSelected();
					this.selected = selected;
				}
			} else {
				this.selected = newSelected;
			}
			if(this.panels == null || this.panels.Length == 0) {
				if(act != null) {
					act();
				}
				return;
			}
			if(this.routine != null) {
				this.routine.Cancel();
				this.routine = null;
			}
			this.routine = RadicalRoutine.Create(this.UpdateSelectionImpl(act));
			this.routine.dontSerialize = true;
			this.routine.Run();
			this.needOnEnable = false;
		}

		private IEnumerator UpdateSelectionImpl(System.Action act) {
			if(this.lockInput && IgSingletonMonoBehaviour<EventSystemExtensions>.isInstantiated) {
				IgSingletonMonoBehaviour<EventSystemExtensions>.i.LockInput(this, string.Empty);
			}
			UICanvasPanel[] list = this.panels;
			for(int i = 0; i < list.Length; i++) {
				UICanvasPanel panel = list[i];
				// With an act, every panel is dismissed, including the selected one, which is
				// brought in again after act.
				if(act != null || panel.Id.ToUpper() != this.selected.ToUpper()) {
					panel.Dismiss();
				}
			}
			bool doContinue = true;
			while(doContinue) {
				doContinue = false;
				list = this.panels;
				for(int i = 0; i < list.Length; i++) {
					UICanvasPanel panel = list[i];
					if(panel.InTransition) {
						doContinue = true;
						break;
					}
				}
				yield return null;
			}
			yield return null;
			if(act != null) {
				foreach(UICanvasPanel panel in this.panels) {
					// Selected panels flagged NeedActive are activated before act runs, so act can
					// work on an active object.
					if(panel.NeedActive && panel.Id.ToUpper() == this.selected.ToUpper()) {
						Util.SetActiveSafe(panel.gameObject, true, true);
					}
				}
				act();

				yield return null;
			}
			foreach(UICanvasPanel panel in this.panels) {
				if(panel.Id.ToUpper() == this.selected.ToUpper()) {
					panel.BringIn();
				}
			}
			doContinue = true;
			while(doContinue) {
				doContinue = false;
				foreach(UICanvasPanel panel in this.panels) {
					if(panel.InTransition) {
						doContinue = true;
						break;
					}
				}
				yield return null;
			}
			if(this.lockInput && IgSingletonMonoBehaviour<EventSystemExtensions>.isInstantiated) {
				IgSingletonMonoBehaviour<EventSystemExtensions>.i.UnlockInput(this, string.Empty);
			}
		}
	}
}
