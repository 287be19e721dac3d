// Stand-in for UnityEngine.Animation (Unity engine): the legacy animation component; it holds its clips as AnimationStates, Play and CrossFade start a state, and game time runs it until the clip's length unless it loops. Nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 5
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		AnimationClip defaultClip;
		List<AnimationState> states = new List<AnimationState>();
		WrapMode mode;
		AnimationCullingType culling;

		public AnimationClip clip
		{
			get { return defaultClip; }
			set { defaultClip = value; }
		}

		public WrapMode wrapMode
		{
			get { return mode; }
			set
			{
				mode = value;
				foreach(AnimationState state in states)
					state.wrapMode = value;
			}
		}

		// Not Unity API: the clips a prefab lists (Unity serializes them with the component), each under its own name
		internal AnimationClip[] clips
		{
			set
			{
				foreach(AnimationClip c in value)
					AddClip(c, c.name);
			}
		}

		public AnimationCullingType cullingType
		{
			get { return culling; }
			set { culling = value; }
		}

		public AnimationState this[string name]
		{
			get { return FindState(name); }
		}

		AnimationState FindState(string name)
		{
			foreach(AnimationState state in states)
			{
				if(state.name == name)
					return state;
			}
			return null;
		}

		public bool isPlaying
		{
			get
			{
				foreach(AnimationState state in states)
				{
					if(state.isPlaying)
						return true;
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = FindState(name);
			return state != null && state.isPlaying;
		}

		AnimationState DefaultState()
		{
			if(defaultClip == null)
				return null;
			AnimationState state = FindState(defaultClip.name);
			if(state == null)
				state = AddState(defaultClip, defaultClip.name);
			return state;
		}

		AnimationState AddState(AnimationClip clip, string name)
		{
			AnimationState state = new AnimationState(this, clip, name);
			state.wrapMode = mode;
			states.Add(state);
			return state;
		}

		bool Start(AnimationState state, PlayMode playMode)
		{
			if(state == null)
				return false;
			foreach(AnimationState other in states)
			{
				if(other != state && (playMode == PlayMode.StopAll || other.layer == state.layer))
					other.StopAndRewind();
			}
			state.StartPlaying();
			return true;
		}

		public bool Play()
		{
			return Start(DefaultState(), PlayMode.StopSameLayer);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			return Start(FindState(animation), mode);
		}

		// Queued after the others: it starts when the longest of them has run out
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState state = FindState(animation);
			if(state == null)
				return null;
			float wait = 0f;
			foreach(AnimationState other in states)
			{
				if(queue == QueueMode.CompleteOthers && other != state && other.isPlaying && other.effectiveWrapMode == WrapMode.Once)
					wait = Mathf.Max(wait, (other.length - other.time) / Mathf.Max(other.speed, 0.0001f));
			}
			state.StartPlaying();
			state.baseTime = -wait * state.speed;
			return state;
		}

		public void CrossFade(string animation, float fadeLength)
		{
			CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			Start(FindState(animation), mode);
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = FindState(animation);
			if(state == null)
				return;
			state.enabled = true;
			state.weight = targetWeight;
		}

		public void Stop()
		{
			foreach(AnimationState state in states)
				state.StopAndRewind();
		}

		public void Stop(string name)
		{
			AnimationState state = FindState(name);
			if(state != null)
				state.StopAndRewind();
		}

		public void Rewind()
		{
			foreach(AnimationState state in states)
				state.time = 0f;
		}

		public void Rewind(string name)
		{
			AnimationState state = FindState(name);
			if(state != null)
				state.time = 0f;
		}

		public void Sample()
		{
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if(clip == null)
				return;
			AnimationState state = FindState(newName);
			if(state != null)
				states.Remove(state);
			AddState(clip, newName);
		}

		public void RemoveClip(AnimationClip clip)
		{
			states.RemoveAll(s => s.clip == clip);
			if(defaultClip == clip)
				defaultClip = null;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = FindState(name);
			return state != null ? state.clip : null;
		}

		public int GetClipCount()
		{
			return states.Count;
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(states).GetEnumerator();
		}
	}
}
