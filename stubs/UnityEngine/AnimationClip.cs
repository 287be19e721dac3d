// Stand-in for UnityEngine.AnimationClip (Unity engine): an art asset that is never shipped; a blank clip holds its name and a length of one second.
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		internal float clipLength = 1f;

		public AnimationClip()
		{
		}

		public float length
		{
			get { return clipLength; }
		}
	}
}
