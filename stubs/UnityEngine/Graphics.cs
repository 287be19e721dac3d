// Stand-in for UnityEngine.Graphics (Unity engine): drawing calls; draws nothing.
namespace UnityEngine
{
	public sealed class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt)
		{
		}

		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
		{
		}
	}
}
