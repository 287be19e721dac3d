// Stand-in for UnityEngine.Texture (Unity engine): the base of the texture assets; plain, holds its size and filter mode.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int textureWidth;
		internal int textureHeight;
		FilterMode filter = FilterMode.Bilinear;

		internal Texture()
		{
		}

		public int width
		{
			get { return textureWidth; }
		}

		public int height
		{
			get { return textureHeight; }
		}

		public FilterMode filterMode
		{
			get { return filter; }
			set { filter = value; }
		}
	}
}
