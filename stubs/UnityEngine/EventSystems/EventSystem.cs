// Stand-in for UnityEngine.EventSystems.EventSystem (Unity uGUI): the current event system and the selected GameObject; selecting another object deselects the last one's Selectables. There is no pointer input.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static EventSystem currentSystem;

		GameObject selected;

		public static EventSystem current
		{
			get { return currentSystem; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return selected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if(this.selected == selected)
				return;
			GameObject last = this.selected;
			this.selected = selected;
			if(last != null)
			{
				BaseEventData eventData = new BaseEventData(this);
				foreach(Selectable selectable in last.GetComponents<Selectable>())
					selectable.OnDeselect(eventData);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			currentSystem = this;
		}

		protected override void OnDisable()
		{
			if(currentSystem == this)
				currentSystem = null;
			base.OnDisable();
		}
	}
}
