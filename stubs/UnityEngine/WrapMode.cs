// Stand-in for UnityEngine.WrapMode (Unity engine): how an animation behaves at the end of its clip.
namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}
}
