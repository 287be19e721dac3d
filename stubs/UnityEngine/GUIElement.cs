// Stand-in for UnityEngine.GUIElement (Unity engine): the base of the old screen-space GUIText; plain.
namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
	}
}
