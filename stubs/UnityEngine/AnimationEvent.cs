// Stand-in for UnityEngine.AnimationEvent (Unity engine): the data of an event on an animation clip, held as given.
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class AnimationEvent
	{
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
		public string functionName = "";
		public float time;
		[NonSerialized] internal AnimationState state;

		public AnimationEvent()
		{
		}

		public AnimationState animationState
		{
			get { return state; }
		}
	}
}
