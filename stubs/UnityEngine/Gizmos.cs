// Stand-in for UnityEngine.Gizmos (Unity engine): editor drawing; draws nothing.
namespace UnityEngine
{
	public sealed class Gizmos
	{
		public static Color color = new Color(1f, 1f, 1f, 1f);

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}
}
