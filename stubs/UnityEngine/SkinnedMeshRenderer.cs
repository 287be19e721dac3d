// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): the renderer of a skinned mesh; plain.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
	}
}
