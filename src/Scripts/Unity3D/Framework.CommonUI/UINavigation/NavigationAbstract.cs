/*
 * Base for components that turn inspector-set buttons into navigation. RegisterNavigation stores
 * the UINavigation owner and then calls SetNavigation. SetNavigation wires each button's click to
 * its elements and returns the elements that name a root object, for the navigation to keep.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI4 {
	public abstract class NavigationAbstract : MonoBehaviour, IHasNavigation {
		private UINavigation uvn;
		[SerializeField]
		protected NavigationAbstract.NavigationButton[] buttons;


		protected NavigationAbstract() {
		}
		/// <summary>
		/// Returns null when there are no buttons; otherwise it returns a list, which may be empty.
		/// An entry is skipped entirely if it has no button, no elements array or an empty one.
		/// Elements whose root is null are still invoked by the click but are not returned.
		/// </summary>
		protected virtual List<NavigationData> SetNavigation() {
			if(this.buttons == null || this.buttons.Length == 0) {
				return null;
			}
			List<NavigationData> list = new List<NavigationData>();
			for(int i = 0; i < this.buttons.Length; i++) {
				NavigationAbstract.NavigationButton navigationButton = this.buttons[i];
				if(navigationButton != null) {
					if(!(navigationButton.button == null) && navigationButton.elements != null) {
						if(navigationButton.elements.Length != 0) {
							navigationButton.button.Clicked = delegate() {
								this.InvokeNavigation(navigationButton.elements);
							};
							for(int j = 0; j < navigationButton.elements.Length; j++) {
								NavigationElement navigationElement = navigationButton.elements[j];
								if(!(navigationElement == null)) {
									if(!(navigationElement.root == null)) {
										list.Add(navigationElement);
									}
								}
							}
						}
					}
				}
			}
			return list;
		}

		protected virtual void InvokeNavigation(NavigationElement[] elements) {
			if(this.uvn == null || elements == null || elements.Length == 0) {
				return;
			}
		}

		public List<NavigationData> RegisterNavigation(UINavigation _uvn) {
			this.uvn = _uvn;
			return this.SetNavigation();
		}

		[Serializable]
		protected class NavigationButton {
			public ButtonExtension button;
			public NavigationElement[] elements;
		}
	}
}
