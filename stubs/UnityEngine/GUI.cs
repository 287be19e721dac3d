// Stand-in for UnityEngine.GUI (Unity engine): the immediate-mode GUI of OnGUI; draws nothing, no button is ever clicked and a text field keeps its text.
namespace UnityEngine
{
	public class GUI
	{
		public static void Label(Rect position, string text)
		{
		}

		public static void Box(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static string TextField(Rect position, string text)
		{
			return text;
		}
	}
}
