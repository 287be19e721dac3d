// Stand-in for UnityEngine.Sprite (Unity engine, the uGUI sprite asset): art, so only a named placeholder.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		internal Sprite()
		{
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			return sprite;
		}
	}
}
