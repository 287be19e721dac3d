// Stand-in for UnityEngine.BoxCollider (Unity engine): a box given by centre and size in its transform's space; ray casts against it are real.
namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		Vector3 boxCenter;
		Vector3 boxSize = new Vector3(1f, 1f, 1f);

		public Vector3 center
		{
			get { return boxCenter; }
			set { boxCenter = value; }
		}

		public Vector3 size
		{
			get { return boxSize; }
			set { boxSize = value; }
		}

		internal override void LocalBox(out Vector3 center, out Vector3 size)
		{
			center = boxCenter;
			size = boxSize;
		}
	}
}
