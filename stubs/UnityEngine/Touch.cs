// Stand-in for UnityEngine.Touch (Unity engine): one finger on the screen; there is no touch screen, so none is ever given.
namespace UnityEngine
{
	public struct Touch
	{
		Vector2 m_Position;

		public Vector2 position
		{
			get { return m_Position; }
		}
	}
}
