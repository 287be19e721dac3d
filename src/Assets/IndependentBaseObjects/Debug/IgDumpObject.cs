/*
 * Builds one-line text dumps of a GameObject and its camera, renderer and mesh components for
 * debug logging. DumpGameObject writes the name, active state, layer and transform. It then walks
 * the object's components and appends the matching dump for each Camera, Renderer or MeshFilter.
 * Other components are skipped. Each dump returns "Null" for a null argument instead of throwing,
 * and DumpMesh also returns "Null" when the filter has no mesh.
 */
using UnityEngine;
using System.Text;

public static class IgDumpObject
{
	public static string DumpGameObject(GameObject obj) 
	{
		if(obj == null) return "Null";
		
		StringBuilder str = new StringBuilder();
		
		str.Append("GameObject '");str.Append(obj.name);str.Append("'; ");
		
		str.Append("active = ");str.Append(Util.IsActiveSafe(obj).ToString());str.Append("; ");
		str.Append("layer = ");str.Append(obj.layer.ToString());str.Append("; ");
		str.Append("position  = ");str.Append(obj.transform.position.ToString());str.Append("; ");
		str.Append("angles  = ");str.Append(obj.transform.eulerAngles.ToString());str.Append("; ");
		str.Append("scale  = ");str.Append(obj.transform.localScale);str.Append("; ");
		
        // Components are visited in the order GetComponents returns them; the if/else chain dumps
        // each component at most once, testing Camera first.
        Component[] components = obj.GetComponents<Component>();
		foreach(Component component in components)
		{
			if(component is Camera)
			{
				str.Append(DumpCamera(component as Camera));
			}
			else if(component is Renderer)
			{
				str.Append(DumpRenderer(component as Renderer));
			}
			else if(component is MeshFilter)
			{
				str.Append(DumpMesh(component as MeshFilter));
			}
		}
		
		return str.ToString();
	}

	public static string DumpCamera(Camera cam)
	{
		if(cam == null) return "Null";
		
		StringBuilder str = new StringBuilder();
		
		str.Append("Camera ");
		str.Append("enabled = ");str.Append(cam.enabled.ToString());str.Append("; ");
		str.Append("cullingMask = ");str.Append(cam.cullingMask.ToString());str.Append("; ");
		str.Append("orthographicSize = ");str.Append(cam.orthographicSize.ToString());str.Append("; ");

		return str.ToString();
	}
	
	public static string DumpRenderer(Renderer ren)
	{
		if(ren == null) return "Null";
		
		StringBuilder str = new StringBuilder();
		
		str.Append("Renderer ");
		str.Append("enabled = ");str.Append(ren.enabled.ToString());str.Append("; ");
		
		// The shared material is read so the dump does not create a per-renderer material copy;
		// its colour is appended only when a material is set.
		Material mat = ren.sharedMaterial;
		if(mat != null) 
		{
			str.Append("material color  = ");str.Append(mat.color.ToString());str.Append("; ");
		}
		
		return str.ToString();
	}
	
	public static string DumpMesh(MeshFilter meshFilter)
	{
		if(meshFilter == null) return "Null";
		if(meshFilter.sharedMesh == null) return "Null";
		
		Mesh mesh = meshFilter.sharedMesh;
		
		StringBuilder str = new StringBuilder();
		str.Append("Mesh  ");
		
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		Vector2[] uvs = mesh.uv;
		// Each vertex prints its position, then its colour and UV when those arrays are long
		// enough; a mesh with 3 vertices and no colours prints v0 to v2 with positions and UVs
		// only.
		for(int i=0;i<vertices.Length;i++) 
		{
			str.Append("v");str.Append(i);str.Append(": ");str.Append(vertices[i]);str.Append(" ");
			if(colors != null && i < colors.Length) {str.Append(colors[i]);str.Append(" ");}
			if(uvs != null && i < uvs.Length) {str.Append(uvs[i]);str.Append(" ");}
		}
		
		return str.ToString();
	}
}
