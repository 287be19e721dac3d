/*
 * A toggle selector whose toggles show their id as label text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI4 {
	[RequireComponent(typeof(RectTransform))]
	public class UIStringSelector : UIToggleSelector<UIStringSelector.StringToggle> {
		[ComponentsAllToGet]
		public class StringToggle : UIToggleSelector<UIStringSelector.StringToggle>.SelectorToggle {
			protected Text _text;
			public override void SetInfo(string _id, bool lk) {
				// The label is rewritten only when the id changes, before base SetInfo stores the
				// new id.
				if(this._text != null && this.id != _id) {
					this._text.text = _id;
				}
				base.SetInfo(_id, lk);
			}
		}
	}
}
