/*
 * Turns the ButtonExtension children into a single-choice group keyed by button Id. Buttons are
 * collected once, including inactive ones, when Start runs. Every public method calls Start first,
 * so the group works even before Unity's own Start. Tapping and ContainsId compare ids
 * case-insensitively. The early return in SetSelected compares them exactly.
 */
using System;
using UnityEngine;
using QuataNor;

namespace UI4 {
	[RequireComponent(typeof(RectTransform))]
	public class UIButtonSelector : MonoBehaviour {

		[SerializeField]
		private string autoSelect = string.Empty;

		private string selected = string.Empty;
		private ButtonExtension[] buttons;

		public Action OnChangeSelection;

		protected bool wasStarted;
		protected virtual void Start() {
			if(wasStarted)
				return;
			wasStarted = true;
			buttons = gameObject.GetComponentsInChildren<ButtonExtension>(true);
			if(buttons == null || buttons.Length == 0)
				return;
			foreach(ButtonExtension b in buttons) {
				string tts = b.Id;
				b.Clicked += () => {
					SetSelected(tts);
				};
			}
			if(!string.IsNullOrEmpty(autoSelect))
				SetSelected(autoSelect);
		}

		public string GetSelected() {
			if(!wasStarted)
				Start();
			return selected;
		}

		/// <summary>
		/// Clears the selection and the button looks without raising OnChangeSelection.
		/// </summary>
		public void SetUnselected() {
			selected = string.Empty;
			if(!wasStarted)
				Start();

			if(buttons == null || buttons.Length == 0)
				return;

			foreach(ButtonExtension b in buttons)
				b.Tap = false;
		}

		public void SetSelected(string id) {
			if(!wasStarted)
				Start();
			// Reselecting the current id does nothing, so OnChangeSelection fires only on a
			// change. An id differing only in case still counts as a change.
			if(selected == id)
				return;
			selected = id;
			if(buttons == null || buttons.Length == 0)
				return;

			foreach(ButtonExtension b in buttons)
				b.Tap = b.Id.ToUpper() == selected.ToUpper();
			if(OnChangeSelection != null)
				OnChangeSelection();
		}

		/// <summary>
		/// A null id is compared as an empty string. With no buttons collected, it returns false.
		/// </summary>
		public bool ContainsId(string id) {
			if(!wasStarted)
				Start();
			if(buttons == null)
				return false;
			if(id == null)
				id = string.Empty;
			else
				id = id.ToUpper();
			foreach(ButtonExtension b in buttons)
				if(b.Id.ToUpper() == id)
					return true;
			return false;
		}
	}
}
