// Stand-in for UnityEngine.AsyncOperation (Unity engine): a load that completes over the next frames.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal int framesLeft = 2;

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; }

		internal AsyncOperation(bool done)
		{
			isDone = done;
			progress = done ? 1f : 0f;
			allowSceneActivation = true;
		}
	}
}
