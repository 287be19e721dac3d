/*
 * Float interval with length and Mathf lerp helpers; for (2, 6), Lerp(0.5) gives 4 and
 * InverseLerp(5) gives 0.75.
 */
using UnityEngine;

public struct IgRange
{
	public float min;
	public float max;

	public IgRange(float _min, float _max)
	{
		min = _min;
		max = _max;
	}
	
	public float length
	{
		get { return max - min; }
	}
	
	public float Lerp(float t)
	{
		return Mathf.Lerp(min, max, t);
	}
	
	public float InverseLerp(float t)
	{
		return Mathf.InverseLerp(min, max, t);
	}
};
