// Stand-in for UnityEngine.Resolution (Unity engine): a screen size.
namespace UnityEngine
{
	public struct Resolution
	{
		int m_Width;
		int m_Height;

		public int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		/// <summary>
		/// Unlike Unity, no refresh rate is appended.
		/// </summary>
		public override string ToString()
		{
			return m_Width + " x " + m_Height;
		}
	}
}
