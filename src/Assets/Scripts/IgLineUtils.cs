/*
 * Stores a segment as origin, unit direction and length, so any point is origin plus direction
 * times length times t, where t is 0 at the start and 1 at the end.
 */
using UnityEngine;

[System.Serializable]
public struct IgLine
{
	[SerializeField]
	public Vector3 origin;
	[SerializeField]
	public Vector3 direction;
	[SerializeField]
	public float length;
	public IgLine(Vector3 origin, Vector3 direction, float length) {
		this.origin    = origin;
		this.direction = direction;
		this.length    = length;
	}
	/// <summary>
	/// Every field is assigned first because a struct constructor must set all fields before it may
	/// call an instance method such as Set.
	/// </summary>
	public IgLine(Vector3 bgn, Vector3 end) {
		origin    = bgn;
		direction = Vector3.zero;
		length    = 0;
		Set(bgn, end);
	}

	public Vector3 bgn    { get { return origin; } }
	public Vector3 end    { get { return origin+direction*length; } }
	public Vector3 center { get { return origin+direction*(length*0.5f); } }

	public void Set(Vector3 bgn, Vector3 end) {
		origin    = bgn;
		direction = end-bgn;
		length    = direction.magnitude;
		direction.Normalize();
	}
	public Vector3 Point(float t) {
		return origin+direction*(length*t);
	}

	public float Projection(Vector3 pt) {
        if (length<float.Epsilon)
            return 0;
		// Gives t for the perpendicular foot of pt, not clamped: from (0,0,0) to (4,0,0), pt
		// (1,5,0) gives 1/4 = 0.25.
		return Vector3.Dot(pt-bgn, direction)/length;
	}
}
