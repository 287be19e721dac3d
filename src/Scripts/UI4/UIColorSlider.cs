/*
 * Edits one channel of a color with a 0-1 slider. colorType R, G, B, A maps to color indices 0-3.
 * leftColor and rightColor show the current color with that channel at 0 and at 1. colorTypeImage
 * shows the pure channel. OnColorChanged fires only when the slider moves the channel to a new
 * value.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuataNor;

namespace UI4 {
	public class UIColorSlider : MonoBehaviour {

		[SerializeField]
		private Color defaultColor = Color.white;

		[SerializeField]
		private Image leftColor;
		[SerializeField]
		private Image rightColor;
		[SerializeField]
		private Slider slider;
		[SerializeField]
		private ColorType colorType;
		[SerializeField]
		private Image colorTypeImage;

		public Action<float, int> OnColorChanged;

		public enum ColorType {
			R, G, B, A
		}

		private void Start() {
			if(slider != null) {
				slider.maxValue = 1;
				slider.minValue = 0;
				slider.onValueChanged.AddListener(UpdateInfo);
			}
			if(colorTypeImage != null) {
				Color c = new Color(0, 0, 0, 1);
				// Shows the channel on black. G gives (0,1,0,1). A gives (0,0,0,1), since alpha is
				// already 1.
				c[(int)colorType] = 1;
				colorTypeImage.color = c;
			}
			SetColor(defaultColor);
		}

		/// <summary>
		/// Checks for a change before storing the value, so the event reports real edits only. Both
		/// gradient images are refreshed on every call.
		/// </summary>
		private void UpdateInfo(float f) {
			bool colorCompare = !Mathf.Approximately(f, defaultColor[(int)colorType]);
			defaultColor[(int)colorType] = f;
			if(leftColor != null) {
				Color cColor = new Color(defaultColor.r, defaultColor.g, defaultColor.b, defaultColor.a);
				cColor[(int)colorType] = 0;
				leftColor.color = cColor;
			}
			if(rightColor != null) {
				Color cColor = new Color(defaultColor.r, defaultColor.g, defaultColor.b, defaultColor.a);
				cColor[(int)colorType] = 1;
				rightColor.color = cColor;
			}
			if(colorCompare && OnColorChanged != null)
				OnColorChanged(f, (int)colorType);
		}

		/// <summary>
		/// Setting slider.value may trigger UpdateInfo through onValueChanged. Because defaultColor
		/// was already stored, that call sees no change and raises no event. The explicit
		/// UpdateInfo below refreshes the gradients when other channels changed but the slider
		/// value did not.
		/// </summary>
		public void SetColor(Color c) {
			bool colorCompare = !IgColorExtensions.CompareColor(defaultColor, c);
			defaultColor = c;
			if(slider != null)
				slider.value = c[(int)colorType];
			if(colorCompare)
				UpdateInfo(defaultColor[(int)colorType]);
		}
	}
}
