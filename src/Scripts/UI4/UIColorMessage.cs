/*
 * Modal color picker run as a coroutine. ShowColorMessage loads the color into colorElement, fades
 * the panel in, and waits until the OK, cross or fade button sets close. It then fades out and
 * copies the edited color into CurrentColor. A caller yields on it and then reads CurrentColor.
 */
using UnityEngine;
using System.Collections;

namespace UI4 {
	public class UIColorMessage : MonoBehaviour {
		[SerializeField]
		private UICanvasPanel panel;
		[SerializeField]
		private ButtonExtension buttonCross;
		[SerializeField]
		private ButtonExtension buttonOk;
		[SerializeField]
		private ButtonExtension buttonFade;
		[SerializeField]
		private UIColorElement colorElement;

		private bool close;

		public Color CurrentColor { get; private set; }

		private void Start() {
			if(buttonOk != null)
				buttonOk.Clicked = OnClose;
			if(buttonCross != null)
				buttonCross.Clicked = OnClose;
			if(buttonFade != null)
				buttonFade.Clicked = OnClose;
		}

		private void OnClose() {
			close = true;
		}

		public IEnumerator ShowColorMessage(Color c) {
			CurrentColor = c;

			if(colorElement!= null)
				colorElement.SetColor(c);

			if(panel != null) {
				panel.BringIn();
				while(panel.InTransition)
					yield return null;
			}

			while(!close)
				yield return null;

			if(panel != null) {
				panel.Dismiss();
				while(panel.InTransition)
					yield return null;
			}

			if(colorElement != null)
				CurrentColor = colorElement.CurrentColor;
			// Reset so the next ShowColorMessage waits for a new click.
			close = false;
		}
	}
}
