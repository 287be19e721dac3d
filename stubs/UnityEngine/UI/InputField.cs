// Stand-in for UnityEngine.UI.InputField (Unity 4.6/5.x uGUI): holds its text and fires onValueChange when it changes and onEndEdit when the field is deselected; there is no typing and no touch keyboard unless one is set.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		protected TouchScreenKeyboard m_Keyboard;
		[SerializeField] protected string m_Text = "";
		[SerializeField] OnChangeEvent m_OnValueChange = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string newText = value ?? "";
				if(m_Text == newText)
					return;
				m_Text = newText;
				UpdateLabel();
				m_OnValueChange.Invoke(m_Text);
			}
		}

		public OnChangeEvent onValueChange
		{
			get { return m_OnValueChange; }
			set { m_OnValueChange = value; }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		// A touch keyboard that has closed ends the edit, as in Unity
		protected virtual void LateUpdate()
		{
			if(m_Keyboard != null && !m_Keyboard.active)
				OnDeselect(null);
		}

		// Ends the edit: lets go of the touch keyboard and fires onEndEdit with the text
		public override void OnDeselect(BaseEventData eventData)
		{
			m_Keyboard = null;
			m_OnEndEdit.Invoke(m_Text);
			base.OnDeselect(eventData);
		}

		// Shows the text in the label; nothing is drawn
		protected void UpdateLabel()
		{
		}
	}
}
