// Stand-in for UnityEngine.GUIText (Unity engine): old screen-space text; plain, holds its text.
namespace UnityEngine
{
	public sealed class GUIText : GUIElement
	{
		string guiText = "";

		public string text
		{
			get { return guiText; }
			set { guiText = value; }
		}
	}
}
