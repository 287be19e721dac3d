/*
 * Extends InputField for one case: when a deselect with no event data arrives during the field's
 * own LateUpdate and the on-screen keyboard is closed, the keyboard's text is copied into the
 * field first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI4 {
	public class UIInputFieldExtension : InputField {
		private bool lateUpdateInProgress;
		protected override void LateUpdate() {
			lateUpdateInProgress = true;
			base.LateUpdate();
			lateUpdateInProgress = false;
		}

		public override void OnDeselect(BaseEventData eventData) {
			if(lateUpdateInProgress && eventData == null) {
				if(m_Keyboard != null && !m_Keyboard.active) {
					// m_Text is set directly here, so onValueChange and the label are refreshed by
					// hand.
					base.m_Text = m_Keyboard.text;
					this._SendOnValueChangedAndUpdateLabel();
				}
			}
			base.OnDeselect(eventData);
		}

		private void _SendOnValueChangedAndUpdateLabel() {
			if(onValueChange != null) {
				onValueChange.Invoke(text);
			}
			UpdateLabel();
		}
	}
}
