/*
 * Toggle selector whose toggles are color swatches. Each swatch's color comes from UICustomizer
 * for the toggle's id. SetInfo compares against the inherited id before calling base SetInfo, so
 * the image is recolored only when a different id arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using UI4;


namespace UI4 {
	[RequireComponent(typeof(RectTransform))]
	public class UIColorSelector : UIToggleSelector<UIColorSelector.ColorToggle> {
		[ComponentsAllToGet]
		public class ColorToggle : UIToggleSelector<UIColorSelector.ColorToggle>.SelectorToggle {
			private Image _color;

			public override void SetInfo(string _id, bool lk) {
				if(_color != null && _id != id)
					_color.color = UICustomizer.i.Color(_id);
				base.SetInfo(_id, lk);
			}
		}
	}
}
