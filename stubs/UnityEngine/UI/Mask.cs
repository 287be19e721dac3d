// Stand-in for UnityEngine.UI.Mask (Unity uGUI): marks the RectTransform that clips its maskable children; nothing is drawn, so nothing is clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Mask : UIBehaviour
	{
	}
}
