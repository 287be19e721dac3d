// Stand-in for UnityEngine.Light (Unity engine): plain, holds its settings and lights nothing.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		int mask = -1;

		public int cullingMask
		{
			get { return mask; }
			set { mask = value; }
		}
	}
}
