// Stand-in for UnityEngine.MeshRenderer (Unity engine): the renderer of a MeshFilter's mesh; plain.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
