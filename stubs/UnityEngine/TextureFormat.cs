// Stand-in for UnityEngine.TextureFormat (Unity engine): the pixel format of a Texture2D, held and unused.
namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
