// Stand-in for UnityEngine.Animator (Unity engine): the Mecanim animation component; plain, plays nothing.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		/// <summary>
		/// Empty here; in Unity it ends the Animator's playback mode.
		/// </summary>
		public void StopPlayback()
		{
		}
	}
}
