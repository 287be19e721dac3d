/*
 * Navigation data plus a flag that decides whether the root becomes active.
 */
namespace UI4 {
	public class NavigationElement : NavigationData {
		public NavigationElement() {
		}
		public bool show;
	}
}
