// Stand-in for UnityEngine.Sprite (Unity engine, the uGUI sprite asset): art, so only a named placeholder.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		internal Sprite()
		{
		}
	}
}
