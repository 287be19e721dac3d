// Stand-in for UnityEngine.Events.UnityEvent<T0> (Unity engine): an event with one argument; Invoke runs the listeners in the order they were added.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach(Delegate call in Calls())
				((UnityAction<T0>)call)(arg0);
		}
	}
}
