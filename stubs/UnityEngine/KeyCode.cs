// Stand-in for UnityEngine.KeyCode (Unity engine): keys and mouse buttons, with Unity's values; none is ever pressed.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Mouse0 = 323,
		Mouse1 = 324
	}
}
