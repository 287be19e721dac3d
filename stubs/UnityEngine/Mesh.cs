// Stand-in for UnityEngine.Mesh (Unity engine): plain, holds the arrays the code gives it (vertices, uv, colours, triangles, normals, tangents) and keeps real bounds of its vertices; draws nothing.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		Vector2[] uvArray = new Vector2[0];
		Color[] colorArray = new Color[0];
		int[] triangleArray = new int[0];
		Vector3[] normalArray = new Vector3[0];
		Vector4[] tangentArray = new Vector4[0];
		Bounds meshBounds;

		public Mesh()
		{
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set
			{
				vertexArray = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvArray.Clone(); }
			set { uvArray = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])colorArray.Clone(); }
			set { colorArray = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set { triangleArray = value != null ? (int[])value.Clone() : new int[0]; }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normalArray.Clone(); }
			set { normalArray = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])tangentArray.Clone(); }
			set { tangentArray = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
		}

		public int vertexCount
		{
			get { return vertexArray.Length; }
		}

		public Bounds bounds
		{
			get { return meshBounds; }
		}

		public void Clear()
		{
			vertexArray = new Vector3[0];
			uvArray = new Vector2[0];
			colorArray = new Color[0];
			triangleArray = new int[0];
			normalArray = new Vector3[0];
			tangentArray = new Vector4[0];
			meshBounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if(vertexArray.Length == 0)
			{
				meshBounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(vertexArray[0], Vector3.zero);
			foreach(Vector3 v in vertexArray)
				b.Encapsulate(v);
			meshBounds = b;
		}

		// Flat normals: each vertex takes the summed normals of the triangles it is in
		public void RecalculateNormals()
		{
			Vector3[] result = new Vector3[vertexArray.Length];
			for(int i = 0; i + 2 < triangleArray.Length; i += 3)
			{
				int a = triangleArray[i];
				int b = triangleArray[i + 1];
				int c = triangleArray[i + 2];
				if(a >= result.Length || b >= result.Length || c >= result.Length)
					continue;
				Vector3 n = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
				result[a] += n;
				result[b] += n;
				result[c] += n;
			}
			for(int i = 0; i < result.Length; i++)
				result[i] = result[i].normalized;
			normalArray = result;
		}
	}
}
