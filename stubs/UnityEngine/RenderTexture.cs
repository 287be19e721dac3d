// Stand-in for UnityEngine.RenderTexture (Unity engine): a texture a camera would draw into; plain, holds its size and formats.
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
	}

	public class RenderTexture : Texture
	{
		int depthBits;
		RenderTextureFormat renderFormat;
		RenderTextureReadWrite readWrite;

		internal RenderTexture()
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			textureWidth = width;
			textureHeight = height;
			depthBits = depth;
			renderFormat = format;
			this.readWrite = readWrite;
		}
	}
}
