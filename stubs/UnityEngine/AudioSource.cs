// Stand-in for UnityEngine.AudioSource (Unity engine): plain and silent; holds its settings, and Play keeps it playing for the clip's length in game time (for ever when it loops).
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public sealed class AudioSource : Behaviour
	{
		AudioClip sourceClip;
		float sourceVolume = 1f;
		float sourcePitch = 1f;
		bool looping;
		bool awakePlay = true;
		int sourcePriority = 128;
		float stereoPan;
		bool ignoreListener;
		float minimumDistance = 1f;
		float maximumDistance = 500f;
		AudioRolloffMode rolloff = AudioRolloffMode.Logarithmic;
		bool playing;
		float playStart;

		public AudioClip clip
		{
			get { return sourceClip; }
			set { sourceClip = value; }
		}

		public float volume
		{
			get { return sourceVolume; }
			set { sourceVolume = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return sourcePitch; }
			set { sourcePitch = value; }
		}

		public bool loop
		{
			get { return looping; }
			set { looping = value; }
		}

		public bool playOnAwake
		{
			get { return awakePlay; }
			set { awakePlay = value; }
		}

		public int priority
		{
			get { return sourcePriority; }
			set { sourcePriority = value; }
		}

		public float pan
		{
			get { return stereoPan; }
			set { stereoPan = value; }
		}

		public bool ignoreListenerVolume
		{
			get { return ignoreListener; }
			set { ignoreListener = value; }
		}

		public float minDistance
		{
			get { return minimumDistance; }
			set { minimumDistance = value; }
		}

		public float maxDistance
		{
			get { return maximumDistance; }
			set { maximumDistance = value; }
		}

		public AudioRolloffMode rolloffMode
		{
			get { return rolloff; }
			set { rolloff = value; }
		}

		public bool isPlaying
		{
			get
			{
				if(playing && !looping && (sourceClip == null || Time.time - playStart >= sourceClip.length / Mathf.Max(Mathf.Abs(sourcePitch), 0.01f)))
					playing = false;
				return playing;
			}
		}

		public void Play()
		{
			if(sourceClip == null)
				return;
			playing = true;
			playStart = Time.time;
		}

		public void Stop()
		{
			playing = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}
}
