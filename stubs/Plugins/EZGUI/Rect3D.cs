// Stand-in for Rect3D (AnBSoft EZ GUI): a rectangle in world space, given by three corners, that sprites and text are clipped to.
using System;
using UnityEngine;

[Serializable]
public struct Rect3D
{
	Vector3 topLeft;
	Vector3 topRight;
	Vector3 bottomLeft;

	public Rect3D(Vector3 tl, Vector3 tr, Vector3 bl)
	{
		topLeft = tl;
		topRight = tr;
		bottomLeft = bl;
	}

	// From a rectangle in the XY plane, its y growing upward from yMin
	public Rect3D(Rect r)
	{
		topLeft = new Vector3(r.xMin, r.yMax, 0f);
		topRight = new Vector3(r.xMax, r.yMax, 0f);
		bottomLeft = new Vector3(r.xMin, r.yMin, 0f);
	}

	public void FromPoints(Vector3 tl, Vector3 tr, Vector3 bl)
	{
		topLeft = tl;
		topRight = tr;
		bottomLeft = bl;
	}

	// Transforms the corners by a matrix (as from local to world space)
	public void MultFast(Matrix4x4 matrix)
	{
		topLeft = matrix.MultiplyPoint3x4(topLeft);
		topRight = matrix.MultiplyPoint3x4(topRight);
		bottomLeft = matrix.MultiplyPoint3x4(bottomLeft);
	}

	public Vector3 TopLeft
	{
		get { return topLeft; }
	}

	public Vector3 TopRight
	{
		get { return topRight; }
	}

	public Vector3 BottomLeft
	{
		get { return bottomLeft; }
	}

	public Vector3 BottomRight
	{
		get { return topRight + (bottomLeft - topLeft); }
	}

	public float width
	{
		get { return Vector3.Distance(topLeft, topRight); }
	}

	public float height
	{
		get { return Vector3.Distance(topLeft, bottomLeft); }
	}

	// The rectangle's extent in the XY plane
	public Rect GetRect()
	{
		float xMin = Mathf.Min(topLeft.x, topRight.x, bottomLeft.x, BottomRight.x);
		float xMax = Mathf.Max(topLeft.x, topRight.x, bottomLeft.x, BottomRight.x);
		float yMin = Mathf.Min(topLeft.y, topRight.y, bottomLeft.y, BottomRight.y);
		float yMax = Mathf.Max(topLeft.y, topRight.y, bottomLeft.y, BottomRight.y);
		return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}
}
