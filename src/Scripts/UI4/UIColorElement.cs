/*
 * Holds one editable color, shows it on colorImage and keeps every UIColorSlider in step. A slider
 * reports a channel index 0-3 with its value. That value is written into the color and pushed back
 * to all sliders. Sliders only re-raise their event when their channel actually changes, so the
 * round trip ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	public class UIColorElement : MonoBehaviour {
		[SerializeField]
		private Color defaultColor = Color.white;

		[SerializeField]
		private Image colorImage;
		[SerializeField]
		private UIColorSlider[] sliders = new UIColorSlider[0];

		/// <summary>
		/// Returns the live color, including edits made through the sliders.
		/// </summary>
		public Color CurrentColor {
			get {
				return defaultColor;
			}
		}

		private void Start() {
			foreach(UIColorSlider cs in sliders) {
				if(cs != null)
					cs.OnColorChanged += OnColorChanged;
			}
			SetColor(defaultColor);
		}

		/// <summary>
		/// Indices outside 0-3 are ignored because Unity's Color indexer only accepts r, g, b, a as
		/// 0-3.
		/// </summary>
		private void OnColorChanged(float f, int t) {
			if(t < 0 || t > 3)
				return;
			defaultColor[t] = f;
			SetColor(defaultColor);
		}

		public void SetColor(Color c) {
			defaultColor = c;
			if(colorImage != null)
				colorImage.color = defaultColor;

			foreach(UIColorSlider cs in sliders) {
				if(cs != null)
					cs.SetColor(defaultColor);
			}
		}
	}
}
