/*
 * Keeps a convex 2D polygon, taking x and z from 3D input, as hull vertices plus cached edge
 * segments. Every Add rebuilds the convex hull of the old and new points with a monotone-chain
 * sweep, then rebuilds the segments. Only the vertices are serialized, and segments is rebuilt
 * lazily when it is null. Point tests, closest-point queries, vertex edits and offsetting all work
 * on those segments.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable][SaveGameSerialize]
public class IgConvexPolygon
{
	[DoNotSerialize] private IgLine2[] _segments;
	[SerializeField][Serialize] private Vector2[] _vertices = new Vector2[0];

	public Vector2[] vertices
	{
		get
		{
			return _vertices;
		}
	}
	
	public IgLine2[] segments
	{
		get
		{
			// _segments is not serialized, so after loading it is rebuilt on first use.
			if(_segments == null)
				MakeSegments(_vertices, out _segments);
			
			return _segments;
		}
	}

	public void Clear()
	{
		_vertices = new Vector2[0];
		_segments = null;
	}
	
	public void Add(Vector2[] points)
	{
		Vector2[] mPoints = new Vector2[_vertices.Length + points.Length];
		int i = 0;
		foreach(Vector2 point in _vertices)
			mPoints[i++] = point;
		
		foreach(Vector2 point in points)
			mPoints[i++] = point;

		MakeMonotoneConvexCountour(mPoints, out _vertices);
		MakeSegments(_vertices, out _segments);
	}

	public void Add(Vector3[] points)
	{
		Vector2[] mPoints = new Vector2[_vertices.Length + points.Length];
		int i = 0;
		foreach(Vector2 point in _vertices)
			mPoints[i++] = point;
		
		foreach(Vector3 point in points)
			mPoints[i++].Set(point.x, point.z);

		MakeMonotoneConvexCountour(mPoints, out _vertices);
		MakeSegments(_vertices, out _segments);
	}

	public void AddFromMesh(MeshFilter meshFilter)
	{
		Mesh msh = meshFilter.sharedMesh;
		if(msh != null)
		{
			Vector2[] mPoints = new Vector2[_vertices.Length + msh.vertices.Length];
			int i = 0;
			foreach(Vector2 point in _vertices)
				mPoints[i++] = point;

			foreach(Vector3 point in msh.vertices)
			{
				// Mesh vertices are local, so they are moved to world space before x and z are
				// taken.
				Vector3 _tpoint = meshFilter.transform.TransformPoint(point);
				mPoints[i++].Set(_tpoint.x, _tpoint.z);
			}

			MakeMonotoneConvexCountour(mPoints, out _vertices);
			MakeSegments(_vertices, out _segments);
		}
	}

	public bool IsValid()
	{
		return _vertices != null && _vertices.Length >= 3;
	}

	public void OffsetPolygon(float amount)
	{
		Vector2[] _vert = _vertices;
		OffsetContour(_vert, amount, out _vertices);
		MakeSegments(_vertices, out _segments);
	}
	
	/// <summary>
	/// Inside means no segment reports a negative Cross. A point on an edge counts as inside, and a
	/// polygon with no segments contains every point.
	/// </summary>
	public bool IsPointInside(Vector2 point)
	{
		foreach(IgLine2 seg in segments)
		{
			if(seg.Cross(point) < 0f)
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Returns true if any segment's Cross is negative. It still scans every segment, so
	/// closestPoint ends on the nearest boundary point, using each edge's projection clamped to
	/// 0..1.
	/// </summary>
	public bool IsPointOutside(Vector2 point, out Vector2 closestPoint)
	{
		closestPoint = point;
		float ds = float.MaxValue;
		bool ret = false;
		int i = 0;
		foreach(IgLine2 seg in segments)
		{
			if(ret == false)
			{
				if(seg.Cross(point) < 0f)
					ret = true;
			}
			
			Vector2 pnt = seg.Point(Mathf.Clamp01(seg.Projection(point)));
			if(IgMath.UpdateMin(ref ds, (point - pnt).SqrMagnitude()))
			{
				closestPoint = pnt;
			}			
			++i;
		}
		
		return ret;
	}

	public Vector2 FindClosestPoint(Vector2 point)
	{
		Vector2 ret;

		FindClosestSegmentIdx(point, out ret);
		
		return ret;
	}

	public IgLine2 FindClosestSegment(Vector2 point, out Vector2 p)
	{
		int segIdx = FindClosestSegmentIdx(point, out p);
		if(segIdx >= 0)
			return segments[segIdx];
		
		p = point;
		return new IgLine2(p, Vector2.zero, 0f);
	}
	
	/// <summary>
	/// Returns -1 and leaves p at zero when there are no segments.
	/// </summary>
	private int FindClosestSegmentIdx(Vector2 point, out Vector2 p)
	{
		p = Vector3.zero;
		int i = 0, si = -1;
		float ds = float.MaxValue;
		foreach(IgLine2 seg in segments)
		{
			Vector2 pnt = seg.Point(Mathf.Clamp01(seg.Projection(point)));
			if(IgMath.UpdateMin(ref ds, (point - pnt).SqrMagnitude()))
			{
				si = i;
				p = pnt;
			}
			++i;
		}
		
		return si;
	}

	/// <summary>
	/// Moves vertex idx while keeping the polygon convex. pt is tested against the extension of
	/// edge idx-2 to idx-1, then the chord idx-1 to idx+1, then the extension of edge idx+1 to
	/// idx+2. On the first test it fails, it is projected onto that infinite line (t is not
	/// clamped) and false is returned. True means pt was stored unchanged.
	/// </summary>
	public bool UpdateVertex(int idx, Vector2 pt)
	{
		if(_vertices.Length < 3)
		{
			_vertices[idx] = pt;
			return true;
		}
		
		Vector2[] vt = new Vector2[]{
			_vertices[(idx - 2 + _vertices.Length)%_vertices.Length], 
			_vertices[(idx - 1 + _vertices.Length)%_vertices.Length],
			_vertices[(idx + 1)%_vertices.Length],
			_vertices[(idx + 2)%_vertices.Length]};
		
		Vector2 P1, P2;
		if(Cross(pt, vt[0], vt[1]) < 0f)
		{
			P1 = vt[0];
			P2 = vt[1];
		}
		else if(Cross(pt, vt[1], vt[2]) > 0f)
		{
			P1 = vt[1];
			P2 = vt[2];
		}
		else if(Cross(pt, vt[3], vt[2]) > 0f)
		{
			P1 = vt[3];
			P2 = vt[2];
		}
		else
		{
			_vertices[idx] = pt; 
			MakeSegments(_vertices, out _segments);
			return true;
		}
		
		Vector2 A = P2 - P1;
		float t = (Vector2.Dot(pt - P1, A))/A.sqrMagnitude;
		_vertices[idx] = P1 + A*t;
		MakeSegments(_vertices, out _segments);

		return false;
	}

	private static int CompareMonotoneVector2(Vector2 a, Vector2 b)
	{
        return a.x < b.x || (a.x == b.x && a.y < b.y) ? -1 : 1;
    }

    public static float Cross(Vector2 O, Vector2 A, Vector2 B)
    {
		return (A.x - O.x) * (B.y - O.y) - (A.y - O.y) * (B.x - O.x);
	}	

	/// <summary>
	/// Monotone chain: points are sorted by x then y, and the lower then upper hull are built,
	/// popping on Cross &lt;= 0 so collinear points drop out. The sweep ends on the first point
	/// again, and the 0.05 distance filter removes that repeat along with any near-duplicate
	/// vertices.
	/// </summary>
	private static void MakeMonotoneConvexCountour(Vector2[] P, out Vector2[] contour)
    {
        int n = P.Length, k = 0;
        
		Vector2[] H = new Vector2[2 * n];

		// Sort points lexicographically
		
		Array.Sort(P, CompareMonotoneVector2);

    	// Build lower hull
        for (int i = 0; i < n; ++i) {
            while (k >= 2 && Cross(H[k - 2], H[k - 1], P[i]) <= 0) k--;
            H[k++] = P[i];
        }

        // Build upper hull
        
		int t = k + 1;
		for (int i = n - 2; i >= 0; --i) {
            while (k >= t && Cross(H[k - 2], H[k - 1], P[i]) <= 0) k--;
			H[k++] = P[i];
        }
		
		List<Vector2> lret = new List<Vector2>();
		for (int i = 0; i < k; ++i)
		{
			bool found = false;
			for (int j = 0; j < lret.Count; ++j)
			{
				if(Vector2.Distance(H[i], lret[j]) < 0.05f)
				{
					found = true;
					break;
				}
			}
			
			if(!found)
				lret.Add(H[i]);
		}

		contour = lret.ToArray();
    }
	
	private static void MakeSegments(Vector2[] vertices, out IgLine2[] segments)
	{
		segments = new IgLine2[vertices.Length];
		for(int i = 0; i < vertices.Length; ++i)
		{
			segments[i].Set(vertices[i], vertices[(i + 1) % vertices.Length]);
		}
	}
	
	/// <summary>
	/// Moves each vertex along the bisector of its two edges, toward the side they open to, by the
	/// offset's magnitude. The edges therefore shift less than that: at a 90 degree corner, each
	/// edge moves offset times 0.707.
	/// </summary>
	private static void OffsetContour(Vector2[] contour, float offset, out Vector2[] result)
	{
		int n = contour.Length;
		result = new Vector2[n];
		for(int i = 0; i < n; ++i)
		{
			Vector2 ne = (contour[(i + 1) % n] - contour[i]);
			Vector2 ie = (contour[(i - 1 + n) % n] - contour[i]);
			
			Vector2 _ivector = contour[i] + ne.normalized*offset + ie.normalized*offset;
			Vector2 _vec = (_ivector - contour[i]).normalized;
			result[i] = contour[i] + _vec*offset;
		}
	}
}
