// Stand-in for UnityEngine.AudioListener (Unity engine): the ears of the scene; plain, with the global volume held.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		static float globalVolume = 1f;

		public static float volume
		{
			get { return globalVolume; }
			set { globalVolume = value; }
		}

		// Back to full volume (between tests)
		internal static void Reset()
		{
			globalVolume = 1f;
		}
	}
}
