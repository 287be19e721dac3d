// Stand-in for UnityEngine.UI.Text (Unity uGUI): holds its string; draws nothing. Its preferred height counts lines at the default font size, as no font is measured.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		const int defaultFontSize = 14;

		[SerializeField] string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public virtual float preferredHeight
		{
			get { return m_Text.Split('\n').Length * (float)defaultFontSize; }
		}
	}
}
