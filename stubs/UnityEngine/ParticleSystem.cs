// Stand-in for UnityEngine.ParticleSystem (Unity engine): plain, shows nothing; a played system waits its start delay, emits for its duration (5 s, not looping) and its particles live 5 s more, by game time; Stop ends the emission, Clear the particles.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		float systemDuration = 5f;
		float lifetime = 5f;
		float delay;
		bool playing;
		float playStart;
		float aliveUntil = float.NegativeInfinity;
		bool looping;

		public float duration
		{
			get { return systemDuration; }
		}

		public bool loop
		{
			get { return looping; }
			set { looping = value; }
		}

		public float startDelay
		{
			get { return delay; }
			set { delay = value; }
		}

		void Refresh()
		{
			if(playing && !looping && Time.time - playStart >= delay + systemDuration)
				playing = false;
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				return playing;
			}
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				system.Refresh();
				if(system.playing)
					continue;
				system.playing = true;
				system.playStart = Time.time;
				system.aliveUntil = Time.time + system.delay + system.systemDuration + system.lifetime;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				system.Refresh();
				if(!system.playing)
					continue;
				system.playing = false;
				system.aliveUntil = Math.Min(system.aliveUntil, Time.time + system.lifetime);
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				system.Refresh();
				system.aliveUntil = system.playing ? system.playStart + system.delay + system.systemDuration + system.lifetime : float.NegativeInfinity;
			}
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				if(system.isPlaying || Time.time < system.aliveUntil)
					return true;
			}
			return false;
		}
	}
}
