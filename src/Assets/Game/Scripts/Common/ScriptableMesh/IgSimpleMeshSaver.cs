/*
 * Keeps a mesh's geometry in serialized arrays and rebuilds a fresh Mesh from them for the
 * MeshFilter whenever the component is enabled, and also at Start in play mode. SetMesh captures
 * the arrays from an existing mesh.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IgSimpleMeshSaver
    : MonoBehaviour
{
	#region Variables

    public Mesh mesh;
    [HideInInspector]
    public Vector3[] vertices;
    [HideInInspector]
    public Vector4[] tangents;
    [HideInInspector]
    public Vector3[] normals;
    [HideInInspector]
    public int[] triangles;
    [HideInInspector]
    public Vector2[] uv;
    [HideInInspector]
    public Color[] colors;
	#endregion

	#region Methods

    private void Start()
    {
        if (Application.isPlaying)
        {
            OnStart();
        }
    }

    public void OnStart()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            return;
        }

        mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.tangents = tangents;
        mesh.uv = uv;
        mesh.colors = colors;
        // Triangles go in after vertices because Unity checks triangle indices against the vertex
        // count. Normals are recomputed rather than taken from the stored array.
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        filter.sharedMesh = mesh;
    }

    public void SetMesh(Mesh m)
    {
        mesh = m;
        vertices = mesh.vertices;
        tangents = mesh.tangents;
        normals = mesh.normals;
        triangles = mesh.triangles;
        uv = mesh.uv;
        colors = mesh.colors;
    }

    private void OnEnable()
    {
        OnStart();
    }
	#endregion
}
