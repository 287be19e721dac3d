/*
 * Pairs an id with the root GameObject shown or hidden for it.
 */
using UnityEngine;

namespace UI4 {
	public class NavigationData {
		public string id;
		public GameObject root;
	}
}
