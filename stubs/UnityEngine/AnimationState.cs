// Stand-in for UnityEngine.AnimationState (Unity engine): one clip's state in an Animation; its time runs with game time while it is enabled, and a clip that does not loop stops at its end.
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class AnimationState : TrackedReference
	{
		internal Animation owner;
		internal AnimationClip stateClip;
		internal string stateName = "";
		internal bool playing;
		internal float baseTime;
		internal float startStamp;
		internal float stateSpeed = 1f;
		internal float stateWeight;
		internal int stateLayer;
		internal WrapMode stateWrapMode;

		internal AnimationState()
		{
		}

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			stateClip = clip;
			stateName = name ?? "";
		}

		float Current()
		{
			if(!playing)
				return baseTime;
			return baseTime + (Time.time - startStamp) * stateSpeed;
		}

		void Rebase()
		{
			baseTime = Current();
			startStamp = Time.time;
		}

		internal WrapMode effectiveWrapMode
		{
			get
			{
				WrapMode mode = stateWrapMode;
				if(mode == WrapMode.Default && (object)owner != null)
					mode = owner.wrapMode;
				return mode == WrapMode.Default ? WrapMode.Once : mode;
			}
		}

		// Stops the state when a clip that does not loop has run to its end, as Unity does (the time goes back to the start)
		internal void Refresh()
		{
			if(!playing)
				return;
			WrapMode mode = effectiveWrapMode;
			if(mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
				return;
			float t = Current();
			if((stateSpeed >= 0f && t >= length) || (stateSpeed < 0f && t <= 0f))
			{
				playing = false;
				baseTime = 0f;
			}
		}

		internal bool isPlaying
		{
			get
			{
				Refresh();
				return playing;
			}
		}

		internal void StartPlaying()
		{
			Refresh();
			if(!playing)
			{
				playing = true;
				startStamp = Time.time;
			}
			stateWeight = 1f;
		}

		internal void StopAndRewind()
		{
			playing = false;
			baseTime = 0f;
			stateWeight = 0f;
		}

		public string name
		{
			get { return stateName; }
			set { stateName = value ?? ""; }
		}

		public AnimationClip clip
		{
			get { return stateClip; }
		}

		public bool enabled
		{
			get { return isPlaying; }
			set
			{
				Refresh();
				if(value == playing)
					return;
				if(value)
				{
					playing = true;
					startStamp = Time.time;
				}
				else
				{
					Rebase();
					playing = false;
				}
			}
		}

		public float time
		{
			get
			{
				Refresh();
				return Current();
			}
			set
			{
				baseTime = value;
				startStamp = Time.time;
			}
		}

		public float normalizedTime
		{
			get
			{
				float len = length;
				return len > 0f ? time / len : 0f;
			}
			set { time = value * length; }
		}

		public float speed
		{
			get { return stateSpeed; }
			set
			{
				Rebase();
				stateSpeed = value;
			}
		}

		public float length
		{
			get { return stateClip != null ? stateClip.length : 0f; }
		}

		public float weight
		{
			get { return stateWeight; }
			set { stateWeight = value; }
		}

		public int layer
		{
			get { return stateLayer; }
			set { stateLayer = value; }
		}

		public WrapMode wrapMode
		{
			get { return stateWrapMode; }
			set { stateWrapMode = value; }
		}

		public void AddMixingTransform(Transform mix)
		{
		}

		public void RemoveMixingTransform(Transform mix)
		{
		}
	}
}
