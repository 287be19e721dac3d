// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity uGUI): a pointer (mouse or touch) event with its movement since the last one.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public Vector2 delta;
		public Vector2 scrollDelta;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
