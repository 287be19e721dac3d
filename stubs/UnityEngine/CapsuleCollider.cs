// Stand-in for UnityEngine.CapsuleCollider (Unity engine): a capsule given by centre, radius, height and axis; ray casts test the box around it.
namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		Vector3 capsuleCenter;
		float capsuleRadius = 0.5f;
		float capsuleHeight = 2f;
		int capsuleDirection = 1;

		public Vector3 center
		{
			get { return capsuleCenter; }
			set { capsuleCenter = value; }
		}

		public float radius
		{
			get { return capsuleRadius; }
			set { capsuleRadius = value; }
		}

		public float height
		{
			get { return capsuleHeight; }
			set { capsuleHeight = value; }
		}

		// The axis of the capsule: 0 is x, 1 is y, 2 is z
		public int direction
		{
			get { return capsuleDirection; }
			set { capsuleDirection = value; }
		}

		internal override void LocalBox(out Vector3 center, out Vector3 size)
		{
			float across = capsuleRadius * 2f;
			float along = Mathf.Max(capsuleHeight, across);
			center = capsuleCenter;
			size = new Vector3(capsuleDirection == 0 ? along : across, capsuleDirection == 1 ? along : across, capsuleDirection == 2 ? along : across);
		}
	}
}
