// Stand-in for UnityEngine.AudioClip (Unity engine): a sound asset that is never shipped; a blank clip holds its name and a length of one second.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float clipLength = 1f;

		internal AudioClip()
		{
		}

		public float length
		{
			get { return clipLength; }
		}
	}
}
