// Stand-in for UnityEngine.UIVertex (Unity uGUI): a vertex of a uGUI mesh; the stand-in builds no mesh.
namespace UnityEngine
{
	public struct UIVertex
	{
		public Color32 color;
	}
}
