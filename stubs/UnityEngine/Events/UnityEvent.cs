// Stand-in for UnityEngine.Events.UnityEvent (Unity engine): an event without argument; Invoke runs the listeners in the order they were added.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction call)
		{
			RemoveCall(call);
		}

		/// <summary>
		/// Unlike Unity, no persistent listeners are held or run here.
		/// </summary>
		public void Invoke()
		{
			foreach(Delegate call in Calls())
				((UnityAction)call)();
		}
	}
}
