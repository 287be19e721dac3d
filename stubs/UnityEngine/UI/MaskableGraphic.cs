// Stand-in for UnityEngine.UI.MaskableGraphic (Unity uGUI): a Graphic that a Mask above it may clip; holds whether it is maskable.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField] bool m_Maskable = true;

		public bool maskable
		{
			get { return m_Maskable; }
			set { m_Maskable = value; }
		}
	}
}
