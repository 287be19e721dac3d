// Stand-in for UnityEngine.CanvasGroup (Unity uGUI): holds the alpha of a uGUI subtree; nothing is drawn.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = value; }
		}
	}
}
