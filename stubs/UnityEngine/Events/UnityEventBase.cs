// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine): holds the runtime listeners of an event; they are not serialized, so Instantiate does not copy them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] List<Delegate> listeners;

		List<Delegate> Listeners
		{
			get
			{
				if(listeners == null)
					listeners = new List<Delegate>();
				return listeners;
			}
		}

		internal void AddCall(Delegate call)
		{
			if(call != null)
				Listeners.Add(call);
		}

		internal void RemoveCall(Delegate call)
		{
			if(call != null)
				Listeners.RemoveAll(d => d.Equals(call));
		}

		// The listeners as they stand when Invoke starts: a listener added or removed while invoking takes effect next time
		internal Delegate[] Calls()
		{
			return listeners == null ? new Delegate[0] : listeners.ToArray();
		}

		public void RemoveAllListeners()
		{
			if(listeners != null)
				listeners.Clear();
		}
	}
}
