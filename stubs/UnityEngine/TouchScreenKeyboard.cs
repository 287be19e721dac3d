// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): the on-screen keyboard of a touch device, as InputField holds it; the stand-in never opens one.
namespace UnityEngine
{
	public sealed class TouchScreenKeyboard
	{
		internal TouchScreenKeyboard()
		{
		}

		public string text { get; set; }

		public bool active { get; set; }
	}
}
