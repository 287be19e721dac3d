// Stand-in for UnityEngine.TextMesh (Unity engine): 3D text; plain, holds its text.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		string meshText = "";

		public string text
		{
			get { return meshText; }
			set { meshText = value; }
		}
	}
}
