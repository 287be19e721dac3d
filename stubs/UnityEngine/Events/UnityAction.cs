// Stand-in for the UnityEngine.Events.UnityAction delegates (Unity engine): the listeners of a UnityEvent.
namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);
}
