// Stand-in for UnityEngine.TrackedReference (Unity engine): the base of AnimationState, a plain object that tests as false when null.
using System;

namespace UnityEngine
{
	[Serializable]
	public class TrackedReference
	{
		/// <summary>
		/// Compares references; Unity compares the native objects the wrappers point to.
		/// </summary>
		public static bool operator ==(TrackedReference x, TrackedReference y)
		{
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(TrackedReference x, TrackedReference y)
		{
			return !ReferenceEquals(x, y);
		}

		public override bool Equals(object o)
		{
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static implicit operator bool(TrackedReference exists)
		{
			return !ReferenceEquals(exists, null);
		}
	}
}
