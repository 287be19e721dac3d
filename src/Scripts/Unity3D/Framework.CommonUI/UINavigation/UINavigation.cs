/*
 * Keeps registered navigation data and shows or hides root objects when an element is invoked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI4 {
	public class UINavigation : MonoBehaviour {
		private List<NavigationData> collection = new List<NavigationData>();

		public void InvokeNavigation(NavigationElement e) {
			if(e == null) {
				return;
			}
			// A direct root wins. Otherwise every registered entry with the same id is toggled,
			// not just the first.
			if(e.root != null) {
				this.AnimateNavigation(e.root, e.show);
			} else {
				foreach(NavigationData navigationData in this.collection) {
					if(navigationData.id == e.id) {
						this.AnimateNavigation(navigationData.root, e.show);
					}
				}
			}
		}

		public void AnimateNavigation(GameObject root, bool show) {
			// SetActiveSafe is called only when the active state actually changes.
			if(Util.IsActiveSafe(root) != show) {
				Util.SetActiveSafe(root, show, true);
			}
		}

		private void RegisterNavigation(IHasNavigation ihn) {
			if(ihn == null) {
				return;
			}
			List<NavigationData> list = ihn.RegisterNavigation(this);
			if(list == null || list.Count == 0) {
				return;
			}
			this.collection.AddRange(list);
		}
	}
}
