/*
 * Draws a radial fill bar as a generated mesh on the object's MeshFilter and MeshRenderer. Setting
 * color or value only marks the mesh dirty, and the next Update rebuilds it, so many changes in
 * one frame cost one rebuild. The static CreateMesh builds a fan of triangles from the centre over
 * the left half of a width-by-height rectangle. The fan sweeps from straight down towards the top
 * as the angle grows from 0 to 180. CreateMesh also adds a background quad under the fan, and it
 * appends to caller-supplied arrays so several bars can share one set of buffers.
 */
using UnityEngine;


public class IgArcBar : MonoBehaviour
{
	public float width = 128;
	public float height = 128;
	public Rect barUV=new Rect(0,0,1,1);
	public Rect backUV=new Rect(0,0,1,1);
	Color _color = Color.white;
	
	public float angle0;
	public float angle1;
	
	Mesh mesh;
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;
	
	/// <summary>
	/// Dirty flag shared by the property setters, Start and InitMesh, and consumed by Update, which
	/// rebuilds the mesh at most once per frame.
	/// </summary>
	bool update = false;
	float _value;
	
	public Color color
	{
		get
		{
			return _color;
		}
		set
		{
			if (_color != value)
			{
				_color = value;
				update = true;
			}
		}
	}
	
	public float value
	{
		get
		{
			return _value;
		}
		set
		{
			if (_value!=value)
			{
				_value = value;
				update = true;
			}
		}
	}
	
	void Start()
	{
		if (mesh == null)
		{
			InitMesh();
		}
		
		update = true;
	}
	
	public void Update()
	{
		// Update can run as a public method before Start, so the mesh is created lazily here too.
		if (mesh == null)
		{
			InitMesh();
		}
		
		if (update)
		{
			update = false;
			// CreateMesh works in half extents, so a 128x128 bar spans -64..64 on each axis.
			UpdateMesh(_value, new Vector2(width, height) * 0.5f, _color);
		}
	}
	
	private void InitMesh()
	{
		meshFilter = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
		if (meshFilter == null)
		{
			meshFilter = (MeshFilter)gameObject.AddComponent(typeof(MeshFilter));
		}
		
		meshRenderer = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
		if (meshRenderer == null)
		{
			meshRenderer = (MeshRenderer)gameObject.AddComponent(typeof(MeshRenderer));
		}
		
		// An existing shared mesh is reused, so a mesh assigned beforehand is overwritten by the
		// generated one.
		if (!meshFilter.sharedMesh)
		{
			meshFilter.sharedMesh = new Mesh();
		}
		mesh = meshFilter.sharedMesh;
		
		update = true;
	}
	
	void UpdateMesh(float value, Vector2 hSz, Color color)
	{
		// LinearClamp takes value with the range 0..1 and angle0..angle1, and the result is
		// clamped to 0..180 degrees, the span the four cases in CreateMesh cover.
		float angle = Mathf.Clamp(
			IgMath.LinearClamp(value, 0, 1, angle0, angle1), 0, 180);
		
		Vector3[] verts = null;
		Vector2[] uvs = null;
		int[] faces = null;
		Color[] colors = null;
		
		// The arrays start null, so CreateMesh produces exactly the background quad and the fan
		// for this bar.
		CreateMesh(angle, hSz, 
		           color, barUV, backUV,
		           ref verts, ref uvs, ref faces, ref colors);
		
		mesh.Clear();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = faces;
		mesh.colors = colors;
	}
	
	/// <summary>
	/// Appends rather than replaces: verts, uvs and colors must come in with equal lengths (or be
	/// null), and new face indices are offset past the existing vertices.
	/// </summary>
	public static void CreateMesh(float angle, Vector2 hSz, Color color,
	                              Rect barUV, Rect backUV,
	                              ref Vector3[] verts, ref Vector2[] uvs, 
	                              ref int[] faces, ref Color[] colors)
	{
		
		Vector3[] v;
		Vector2[] uv;
		int[] f;
		
			
		// Vertex 0 is the centre and vertex 1 is bottom-centre; each later case adds one rectangle
		// corner and moves the leading edge along the next side. For example, angle 30 gives a =
		// tan 30 ≈ 0.577, so the edge ends on the bottom side at x = -0.577 * hSz.x.
		if (angle <=45)
		{
			float a = Mathf.Tan(angle * Mathf.Deg2Rad);
			
			v = new Vector3[]{
				new Vector3(0, 0, 0), 
				new Vector3(0, -hSz.y, 0),
				new Vector3(-a * hSz.x, -hSz.y, 0) };
			
			uv = new Vector2[]{
				new Vector2(barUV.center.x, barUV.center.y),
				new Vector2(barUV.center.x, barUV.yMin), 
				new Vector2(barUV.center.x - a * barUV.width * 0.5f, barUV.yMin)
			};
			
			f = new int[]{0,1,2};
			
		}
		else if (angle <= 90)
		{
			// The leading edge is on the left side below centre; at 60 degrees a = tan 30 ≈ 0.577,
			// so it ends at y = -0.577 * hSz.y.
			float a = Mathf.Tan((90-angle) * Mathf.Deg2Rad);
			
			v = new Vector3[] {
				new Vector3(0, 0, 0),
				new Vector3(0, -hSz.y, 0),
				new Vector3(-hSz.x, -hSz.y, 0),
				new Vector3(-hSz.x, -a * hSz.y, 0)
			};
			uv = new Vector2[]{
				new Vector2(barUV.center.x, barUV.center.y),
				new Vector2(barUV.center.x, barUV.yMin), 
				new Vector2(barUV.xMin, barUV.yMin),
				new Vector2(barUV.xMin, barUV.center.y - a * barUV.height * 0.5f)
			};
			
			f = new int[]{0,1,2,0,2,3};
		}
		else if (angle <= 135)
		{
			// The leading edge is on the left side above centre; at 120 degrees it ends at y =
			// +0.577 * hSz.y.
			float a = Mathf.Tan((angle - 90) * Mathf.Deg2Rad);
			
			v = new Vector3[] {
				new Vector3(0, 0, 0),
				new Vector3(0, -hSz.y, 0),
				new Vector3(-hSz.x, -hSz.y, 0),
				new Vector3(-hSz.x, 0, 0),
				new Vector3(-hSz.x, a * hSz.y, 0)
			};
			uv = new Vector2[]{
				new Vector2(barUV.center.x, barUV.center.y),
				new Vector2(barUV.center.x, barUV.yMin), 
				new Vector2(barUV.xMin, barUV.yMin),
				new Vector2(barUV.xMin, barUV.center.y),
				new Vector2(barUV.xMin, barUV.center.y + a * barUV.height * 0.5f)
			};
			
			f = new int[]{0,1,2,0,2,3,0,3,4};
		}
		else
		{
			// The leading edge is on the top side; at 150 degrees it ends at x = -0.577 * hSz.x,
			// and at 180 it reaches top-centre.
			float a = Mathf.Tan((180-angle) * Mathf.Deg2Rad);
			
			v = new Vector3[] {
				new Vector3(0, 0, 0),
				new Vector3(0, -hSz.y, 0),
				new Vector3(-hSz.x, -hSz.y, 0),
				new Vector3(-hSz.x, 0, 0),
				new Vector3(-hSz.x, hSz.y, 0),
				new Vector3(-a * hSz.x, hSz.y, 0)
			};
			uv = new Vector2[]{
				new Vector2(barUV.center.x, barUV.center.y),
				new Vector2(barUV.center.x, barUV.yMin), 
				new Vector2(barUV.xMin, barUV.yMin),
				new Vector2(barUV.xMin, barUV.center.y),
				new Vector2(barUV.xMin, barUV.yMax),
				new Vector2(barUV.center.x - a * barUV.width * 0.5f, barUV.yMax)
			};
			
			f = new int[]{0,1,2,0,2,3,0,3,4,0,4,5};
		}
		
		/// back
		IgUtils.Assert((verts == null ? 0 : verts.Length) == (uvs == null ? 0 : uvs.Length));
		IgUtils.Assert((verts == null ? 0 : verts.Length) == (colors == null ? 0 : colors.Length));
		
		IgUtils.Assert(v.Length == uv.Length);
		
		// o0 is the index where the background quad's vertices start, used to offset its faces.
		int o0 = verts == null ? 0 : verts.Length;
		
		// The background covers the whole left half, from (-hSz.x, -hSz.y) to (0, hSz.y), and uses
		// the left half of backUV; it is always white.
		IgUtils.ArrayAppend(ref verts, new Vector3[] {
			new Vector3(-hSz.x, -hSz.y, 0),
			new Vector3(-hSz.x, hSz.y, 0),
			new Vector3(0, hSz.y, 0),
			new Vector3(0, -hSz.y, 0)
		});
		
		IgUtils.ArrayAppend(ref uvs, new Vector2[] {
			new Vector2(backUV.xMin, backUV.yMin), 
			new Vector2(backUV.xMin, backUV.yMax), 
			new Vector2(backUV.center.x, backUV.yMax), 
			new Vector2(backUV.center.x, backUV.yMin)
		});
		
		IgUtils.ArrayAppend(ref colors, new Color[]{Color.white,
			Color.white,
			Color.white,
			Color.white});
		
		AddFaces(ref faces, o0, new int[] {0,1,2,0,2,3});
		
		// o1 is where the fan's vertices start, after the background, so the background's
		// triangles come first in the index array.
		int o1 = verts == null ? 0 : verts.Length;
		
		IgUtils.ArrayAppend(ref verts, v);
		IgUtils.ArrayAppend(ref uvs, uv);
		
		// The colors array is grown to match the new vertex count, then only the fan's range is
		// filled with the bar color.
		IgUtils.ArrayGrow(ref colors, o1 + v.Length);
		IgUtils.ArrayFill(colors, o1, v.Length, color);
		
		AddFaces(ref faces, o1, f);
	}
	
	/// <summary>
	/// Grows faces and copies newFaces shifted by offset. For example, with faces of length 6 and
	/// offset 4, {0,1,2} is stored at indices 6..8 as {4,5,6}.
	/// </summary>
	static void AddFaces(ref int[] faces, int offset, int[] newFaces)
	{
		int l = faces == null ? 0 : faces.Length;
		IgUtils.ArrayGrow(ref faces, l + newFaces.Length);
		
		for(int i=0; i<newFaces.Length; ++i)
		{
			faces[i+l]=newFaces[i] + offset;
		}
	}
}
