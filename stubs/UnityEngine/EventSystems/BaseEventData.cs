// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity uGUI): the data an event system passes with an event.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}
}
