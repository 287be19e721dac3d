// Stand-in for UnityEngine.Canvas (Unity uGUI): the root of a uGUI tree, holding its camera; nothing is drawn, so there is nothing to update.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField] Camera m_Camera;

		public Camera worldCamera
		{
			get { return m_Camera; }
			set { m_Camera = value; }
		}

		// Brings the layout of every canvas up to date; the stand-in's rects are always computed when read
		public static void ForceUpdateCanvases()
		{
		}
	}
}
