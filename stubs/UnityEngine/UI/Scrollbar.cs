// Stand-in for UnityEngine.UI.Scrollbar (Unity uGUI): holds its value in 0..1, snapped to numberOfSteps when there are more than one, and fires onValueChanged when it changes; draws nothing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] float m_Value;
		[SerializeField] int m_NumberOfSteps;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public float value
		{
			get { return Stepped(m_Value); }
			set { Set(value); }
		}

		public int numberOfSteps
		{
			get { return m_NumberOfSteps; }
			set
			{
				if(m_NumberOfSteps == value)
					return;
				float old = this.value;
				m_NumberOfSteps = value;
				Changed(old);
			}
		}

		public ScrollEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		float Stepped(float raw)
		{
			if(m_NumberOfSteps > 1)
				return Mathf.Round(raw * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
			return raw;
		}

		// Stores the new value clamped to 0..1
		void Set(float input)
		{
			float old = value;
			m_Value = Mathf.Clamp01(input);
			Changed(old);
		}

		// Fires onValueChanged when the value (as stepped) differs from the old one
		void Changed(float old)
		{
			if(old != value)
				m_OnValueChanged.Invoke(value);
		}
	}
}
