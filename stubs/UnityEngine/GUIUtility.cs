// Stand-in for UnityEngine.GUIUtility (Unity engine): the system clipboard, held in memory.
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static string systemCopyBuffer = "";
	}
}
