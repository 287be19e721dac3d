/*
 * Builds a vertical strip mesh for a HUD panel whose middle section grows taller with the icon
 * count, sized in pixels by width. Start finds or adds the MeshFilter, MeshRenderer and shared
 * mesh, then UpdateMesh rebuilds the vertices, UVs, colors and triangles. UpdateMesh initialises
 * the mesh itself if it is called before Start. OnDestroy destroys the mesh through Util.
 */
using UnityEngine;

public class IgHUDPanel : MonoBehaviour
{
	private Mesh mesh;
	public int width = 128;
	public int DefaultCount = 1;

	private void Start()
	{
		this.InitMesh();
		this.UpdateMesh(this.DefaultCount);
	}

	private void InitMesh()
	{
		MeshFilter meshFilter = base.gameObject.GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = base.gameObject.AddComponent<MeshFilter>();
		}
		MeshRenderer meshRenderer = base.gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		// An existing shared mesh is kept and rebuilt in place.
		if (!meshFilter.sharedMesh)
		{
			meshFilter.sharedMesh = new Mesh();
		}
		this.mesh = meshFilter.sharedMesh;
	}

	private void OnDestroy()
	{
		Util.DestroyImmediateSafe(this.mesh);
	}

	public void UpdateMesh(int numberIcons)
	{
		if (this.mesh == null)
		{
			this.InitMesh();
		}
		float num = 0.15f;
		float num2 = 0f;
		if (numberIcons > 0)
		{
			// Stretch height in multiples of width: with width 128 and 3 icons, 2 * 83 / 128 =
			// 1.296875, so 166 px; one icon gives 0 and drops the section.
			num2 = (float)(numberIcons - 1) * (83f / (float)this.width);
		}
		float[] array = new float[]
		{
			0.5f,
			num,
			1f,
			num2,
			0.5f
		};
		// V coordinate per vertex row; rows 3 and 4 both use 0.25, so the stretch segment repeats
		// one texture line however tall it gets.
		float[] array2 = new float[]
		{
			1f,
			0.75f,
			0.75f,
			0.25f,
			0.25f,
			0f
		};
		Vector3[] array3 = new Vector3[12];
		Vector2[] array4 = new Vector2[12];
		Color[] array5 = new Color[12];
		int[] array6 = new int[30];
		Color color = new Color(1f, 1f, 1f, 1f);
		float num3 = 0f;
		int num4 = 0;
		// Runs one past the end of array because 5 segments need 6 vertex rows; each row steps
		// further down from y = 0.
		for (int i = 0; i <= array.Length; i++)
		{
			int num5 = i * 2;
			array3[num5] = new Vector3(0f, (float)this.width * num3, 0f);
			array3[num5 + 1] = new Vector3((float)this.width, (float)this.width * num3, 0f);
			array4[num5] = new Vector2(0f, array2[i]);
			array4[num5 + 1] = new Vector2(1f, array2[i]);
			array5[num5] = color;
			array5[num5 + 1] = color;
			// A zero-height segment gets no quad, leaving 24 indices that the resize below trims
			// to.
			if (i < array.Length && array[i] != 0f)
			{
				num3 -= array[i];
				array6[num4] = num5;
				array6[num4 + 1] = num5 + 1;
				array6[num4 + 2] = num5 + 2;
				array6[num4 + 3] = num5 + 1;
				array6[num4 + 4] = num5 + 3;
				array6[num4 + 5] = num5 + 2;
				num4 += 6;
			}
		}
		if (num4 < array6.Length)
		{
			System.Array.Resize<int>(ref array6, num4);
		}
		this.mesh.Clear();
		this.mesh.vertices = array3;
		this.mesh.uv = array4;
		this.mesh.triangles = array6;
		this.mesh.colors = array5;
	}
}
