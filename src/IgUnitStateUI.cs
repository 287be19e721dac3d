/*
 * Draws a unit's floating status badge as one mesh that is rebuilt only when something visible
 * changes. The badge holds a health arc, an optional action-point arc, armor pips, and an optional
 * sign and team badge. LateUpdate follows the unit's state anchor, turns with the camera yaw, and
 * compares the cached health, AP and armor values with the unit's. On a change, UpdateMesh has
 * each helper add geometry to the same ref arrays, starting from null, then writes them into the
 * shared mesh. SetUnit must be called first; with no unit, or when the unit hides its UI, the
 * object is deactivated.
 */
using System;
using UnityEngine;

public class IgUnitStateUI : MonoBehaviour
{
    [Serializable]
    public struct MeshData
    {
        public Rect uv;
        public Vector2 pos;
        public Vector2 size;

        public MeshData(Rect _uv, Vector2 _pos, Vector2 _size)
        {
            uv = _uv;
            pos = _pos;
            size = _size;
        }
    }

    public Rect barUV = new Rect(0, 0, 1, 1);
    public Rect backUV = new Rect(0, 0, 1, 1);
    public Rect armorUV = new Rect(0, 0, 1, 1);

    public float angle0;
    public float angle1;
    public Vector2 hpSize;
    public Vector2 apSize;
    public Vector2 armorSize;
    public float armorOffset;
    public float armorBgn;
    public float armorStep;

    public MeshData signData = new MeshData(new Rect(0.5f, 0, 0.5f, 0.5f), new Vector2(-0.04f, -0.25f), new Vector2(0.73f, 0.73f));

    public bool addsign;

    public MeshData teamData = new MeshData(new Rect(0.5f, 0, 0.5f, 0.5f), new Vector2(-0.04f, -0.25f), new Vector2(0.73f, 0.73f));
    public MeshData teamDataBack = new MeshData(new Rect(0.5f, 0, 0.5f, 0.5f), new Vector2(-0.04f, -0.25f), new Vector2(0.73f, 0.73f));
    public bool addTeam;

    public float up = 0.02f;

    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Captured in Awake so LateUpdate can put the camera-yaw turn in front of the rotation set on
    /// the object.
    /// </summary>
    private Quaternion defaultRotation;

    /// <summary>
    /// The -1 values differ from any non-negative ratio or armor count, so the first LateUpdate
    /// always builds the mesh.
    /// </summary>
    private float hpValue = -1;
    private float apValue = -1;
    private int armorValue = -1;

    [SerializeField]
    private bool auto_update_in_editor;

    public IgUnit unit { get; private set; }

    #region MonoBehaviour

    private void Awake()
    {
        defaultRotation = transform.localRotation;
    }

    // Use this for initialization
    private void Start()
    {
        if (mesh == null)
            InitMesh();
    }

    #endregion

    #region Unit State UI

    public void Show(bool show)
    {
        // Activating needs both a unit and its showStateUI flag, but hiding always goes through.
        Util.SetActiveRecursivelySafe(gameObject, show && unit && unit.showStateUI);
    }

    public virtual void SetUnit(IgUnit _unit)
    {
        unit = _unit;
    }

    private void LateUpdate()
    {
        if (unit && unit.showStateUI)
        {
            if (mesh == null)
                InitMesh();

            transform.position = unit.GetAnchorPosition(IgUnitResources.Anchor.State);
            transform.localRotation = Quaternion.Euler(new Vector3(0, IgSingletonMonoBehaviour<IgCamera>.i.common.yaw - 150, 0)) * defaultRotation;

            // In play mode inside the editor, with the flag set, the mesh is rebuilt every frame
            // so inspector changes show at once.
            bool val = auto_update_in_editor && Application.isEditor && Application.isPlaying;

            float d = Mathf.Abs(hpValue - unit.visualHealthRatio);

            // Changes of 0.01 or less are ignored, and the cached value stays at what was last
            // drawn: going from 0.500 to 0.505 does not rebuild.
            if (d > 0.01f)
            {
                hpValue = unit.visualHealthRatio;

                val = true;
            }

            // Guards against a zero maxAp; for example 3 of 4 points gives 0.75.
            float ap = (unit.maxAp != 0) ? (float)unit.visualActionPoints / (float)unit.maxAp : 0f;

            float d2 = Mathf.Abs(apValue - ap);

            if (d2 > 0.01f)
            {
                apValue = ap;

                val = true;
            }

            if (armorValue != unit.actualArmor)
            {
                armorValue = unit.actualArmor;
                val = true;
            }

            if (val)
            {
                UpdateMesh();
            }
        }
        else
        {
            Show(false);
        }
    }

    private void UpdateMesh()
    {
        // Null means empty; every helper below grows or appends to these arrays and replaces them
        // through ref.
        Vector3[] verts = null;
        Vector2[] uvs = null;
        int[] faces = null;
        Color[] colors = null;

        // The health ratio is turned into an arc angle, and the result is kept within 0 to 180
        // degrees.
        float hpAngle = Mathf.Clamp(IgMath.LinearClamp(hpValue, 0, 1, angle0, angle1), 0, 180);

        IgArcBar.CreateMesh(hpAngle, hpSize * 0.5f, IgSingletonMonoBehaviour<IgCombatUI>.i.HealthColor(hpValue),
            barUV, backUV,
            ref verts, ref uvs, ref faces, ref colors);

        if (!unit.parms.raw.hide_ap)
        {
            float apAngle = Mathf.Clamp(IgMath.LinearClamp(apValue, 0, 1, angle0, angle1), 0, 180);

            IgArcBar.CreateMesh(apAngle, apSize * 0.5f, IgSingletonMonoBehaviour<IgCombatUI>.i.APColor,
                barUV, backUV,
                ref verts, ref uvs, ref faces, ref colors);
        }

        if (armorValue > 0)
            AddArmors(armorValue, ref verts, ref uvs, ref faces, ref colors);

        if (addsign)
            AddSign(Color.white, signData, ref verts, ref uvs, ref faces, ref colors);

        // isInstantiated is checked before i, so there is no lookup when no game instance exists.
        if (addTeam && IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
            AddTeam(unit.team.InterfaceColor, ref verts, ref uvs, ref faces, ref colors);

        // Moves every vertex the same amount along local z.
        if (up != 0)
        {
            for (int i = 0; i < verts.Length; ++i)
                verts[i].z += up;
        }

        // Clearing first stops the old triangles from pointing past the end of a shorter vertex
        // array when the new one is assigned.
        mesh.Clear();
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = faces;
        mesh.colors = colors;
    }

    /// <summary>
    /// Adds n copies of one quad. Each copy is shifted down by armorOffset and turned about z by
    /// -(armorBgn + armorStep*i) degrees; with armorBgn 30 and armorStep 10, the third pip turns
    /// -50 degrees.
    /// </summary>
    private void AddArmors(int n, ref Vector3[] verts, ref Vector2[] uvs, ref int[] faces, ref Color[] colors)
    {
        Vector3[] aVerts = new Vector3[] {new Vector3(-armorSize.x, -armorSize.y - armorOffset, 0f), new Vector3(-armorSize.x, armorSize.y - armorOffset, 0f), new Vector3(armorSize.x, armorSize.y - armorOffset, 0f), new Vector3(armorSize.x, -armorSize.y - armorOffset, 0f) };
        Vector2[] aUvs = new Vector2[] {new Vector2(armorUV.xMin, armorUV.yMin), new Vector2(armorUV.xMin, armorUV.yMax), new Vector2(armorUV.xMax, armorUV.yMax), new Vector2(armorUV.xMax, armorUV.yMin) };
        int[] aFaces = new int[] { 0, 1, 2, 0, 2, 3 };

        // The current vertex count is the base index of the first new quad; uvs and colors are
        // expected to be the same length as verts.
        int p1 = (verts != null) ? verts.Length : 0;

        // Each array is grown once to its final size; for example, 10 vertices with n = 3 become
        // 22, and faces gain 18 indices.
        IgUtils.ArrayGrow(ref verts, p1 + (aVerts.Length * n));
        IgUtils.ArrayGrow(ref uvs, p1 + (aVerts.Length * n));
        IgUtils.ArrayGrow(ref colors, p1 + (aVerts.Length * n));

        int p2 = (faces != null) ? faces.Length : 0;
        IgUtils.ArrayGrow(ref faces, p2 + (aFaces.Length * n));

        for (int i = 0; i < n; ++i)
        {
            for (int j = 0; j < aFaces.Length; ++j)
            {
                // p1 still points at this quad's first vertex here, because the inner vertex loop
                // below is what moves it forward.
                faces[p2++] = aFaces[j] + p1;
            }

            float a = armorBgn + armorStep * i;

            Quaternion rot = Quaternion.Euler(0f, 0f, -a);

            for (int j = 0; j < aVerts.Length; ++j)
            {
                verts[p1] = rot * aVerts[j];
                uvs[p1] = aUvs[j];
                colors[p1] = Color.white;
                p1++;
            }
        }
    }

    #endregion

    #region Draw mesh

    /// <summary>
    /// Runs from Start or LateUpdate, whichever comes first; it reuses an existing filter, renderer
    /// and mesh and only creates the ones that are missing.
    /// </summary>
    private void InitMesh()
    {
        meshFilter = gameObject.GetComponent<MeshFilter>();

        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        meshRenderer = gameObject.GetComponent<MeshRenderer>();

        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        if (!meshFilter.sharedMesh)
        {
            meshFilter.sharedMesh = new Mesh();
        }

        mesh = meshFilter.sharedMesh;
    }

    /// <summary>
    /// Adds one quad centred on md.pos with md.size as its full size; with pos (-0.04, -0.25) and
    /// size 0.73, x runs from -0.405 to 0.325. The indices are offset by the existing vertex count
    /// p.
    /// </summary>
    private void AddSign(Color scol, MeshData md, ref Vector3[] verts, ref Vector2[] uvs, ref int[] faces, ref Color[] colors)
    {
        Vector3[] aVerts = new Vector3[] { new Vector3(md.pos.x - md.size.x / 2, md.pos.y - md.size.y / 2, 0f), new Vector3(md.pos.x - md.size.x / 2, md.pos.y + md.size.y / 2, 0f), new Vector3(md.pos.x + md.size.x / 2, md.pos.y + md.size.y / 2, 0f), new Vector3(md.pos.x + md.size.x / 2, md.pos.y - md.size.y / 2, 0f) };
        Vector2[] aUvs = new Vector2[] { new Vector2(md.uv.xMin, md.uv.yMin), new Vector2(md.uv.xMin, md.uv.yMax), new Vector2(md.uv.xMax, md.uv.yMax), new Vector2(md.uv.xMax, md.uv.yMin) };
        int p = (verts != null) ? verts.Length : 0;
        int[] aFaces = new int[] { p, p + 1, p + 2, p, p + 2, p + 3 };
        Color[] aCol = new Color[] { scol, scol, scol, scol };

        IgUtils.ArrayAppend<Vector3>(ref verts, aVerts);
        IgUtils.ArrayAppend<Vector2>(ref uvs, aUvs);
        IgUtils.ArrayAppend<int>(ref faces, aFaces);
        IgUtils.ArrayAppend<Color>(ref colors, aCol);
    }

    private void AddTeam(Color col, ref Vector3[] verts, ref Vector2[] uvs, ref int[] faces, ref Color[] colors)
    {
        // The white back plate is added before the coloured front quad, so its triangles come
        // first in the arrays.
        AddSign(Color.white, teamDataBack, ref verts, ref uvs, ref faces, ref colors);
        AddSign(col, teamData, ref verts, ref uvs, ref faces, ref colors);
    }

    #endregion
}
