// Stand-in for UnityEngine.UI.Image (Unity uGUI): holds the sprite it shows; draws nothing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite; }
			set { m_OverrideSprite = value; }
		}
	}
}
