// Stand-in for UnityEngine.FilterMode (Unity engine): how a texture is filtered, held and unused.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}
}
