// Stand-in for UnityEngine.UI.Selectable (Unity uGUI): the base of the uGUI controls, holding whether it is interactable.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		// Called by EventSystem.SetSelectedGameObject when another object is selected
		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}
}
