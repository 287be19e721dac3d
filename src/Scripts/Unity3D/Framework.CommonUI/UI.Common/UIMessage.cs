/*
 * Shows a message panel and waits, as a coroutine, for a yes or no answer, then runs the matching
 * callback. Start binds the OK, cross, fade and no buttons to a NO answer and the yes button to
 * YES. ShowMessage chooses which buttons show, animates the panel in, polls the shared state field
 * until a button sets it, animates the panel out and resets state.
 */
using System.Collections;
using UnityEngine;

namespace UI4 {
	public class UIMessage : MonoBehaviour {
		public UIMessage() {
		}


		private void Start() {
			if(this.buttonOk != null) {
				this.buttonOk.Clicked = new System.Action(this.OnNo);
			}
			if(this.buttonCross != null) {
				this.buttonCross.Clicked = new System.Action(this.OnNo);
			}
			if(this.buttonFade != null) {
				this.buttonFade.Clicked = new System.Action(this.OnNo);
			}
			if(this.buttonNo != null) {
				this.buttonNo.Clicked = new System.Action(this.OnNo);
			}
			if(this.buttonYes != null) {
				this.buttonYes.Clicked = new System.Action(this.OnYes);
			}
		}

		private void OnNo() {
			this.state = UIMessage.State.NO;
		}

		private void OnYes() {
			this.state = UIMessage.State.YES;
		}

		public IEnumerator ShowMessage(string _text) {
			return this.ShowMessage(_text, null);
		}

		/// <summary>
		/// The single callback is passed as onNo because the OK button records a NO answer, so
		/// clicking OK runs onOk.
		/// </summary>
		public IEnumerator ShowMessage(string _text, System.Action onOk) {
			return this.ShowMessage(_text, null, onOk);
		}

		public IEnumerator ShowMessage(string _text, System.Action onYes, System.Action onNo) {
			// With onYes set, the yes and no buttons show and OK hides; with onYes null, only OK
			// shows.
			if(this.buttonYes != null) {
				Util.SetActiveSafe(this.buttonYes.gameObject, onYes != null, false);
			}
			if(this.buttonNo != null) {
				Util.SetActiveSafe(this.buttonNo.gameObject, onYes != null, false);
			}
			if(this.buttonOk != null) {
				Util.SetActiveSafe(this.buttonOk.gameObject, onYes == null, false);
			}
			if(this.textArea != null) {
				this.textArea.OriginalText = _text;
			}
			if(this.panel != null) {
				this.panel.BringIn();
				while(this.panel.InTransition) {
					yield return null;
				}
			}
			while(this.state == UIMessage.State.NONE) {
				yield return null;
			}
			if(panel != null) {
				this.panel.Dismiss();
				while(this.panel.InTransition) {
					yield return null;
				}
			}



			// State is cleared before the callback runs, so the callback can open the next message
			// on this same component.
			UIMessage.State s = this.state;
			this.state = UIMessage.State.NONE;
			switch(s) {
				case UIMessage.State.YES:
				if(onYes != null) {
					onYes();
				}
				break;
				case UIMessage.State.NO:
				if(onNo != null) {
					onNo();
				}
				break;
			}
		}

		[SerializeField]
		private UICanvasPanel panel;
		[SerializeField]
		private UITextArea textArea;
		[SerializeField]
		private ButtonExtension buttonCross;
		[SerializeField]
		private ButtonExtension buttonOk;
		[SerializeField]
		private ButtonExtension buttonYes;
		[SerializeField]
		private ButtonExtension buttonNo;
		[SerializeField]
		private ButtonExtension buttonFade;
		private UIMessage.State state = UIMessage.State.NONE;

		private enum State {
			NONE,
			YES,
			NO
		}
	}
}
