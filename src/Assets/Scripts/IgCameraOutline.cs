/*
 * Draws outlines around units, boss attack targets, spawn targets and drops that are hidden behind
 * walls or stand on locked visibility cells. A timer in LateUpdate, or a forced update such as a
 * world change, rebuilds the enabled groups. Each group is a root object whose renderers are
 * collected once and cached, placed on a friendly or enemy outline layer and marked for a partial
 * or full contour. After the attached camera renders, OnPostRender moves those renderers into the
 * outline layers, draws them through a hidden camera with replacement shaders, then restores their
 * layers.
 */
using UnityEngine;

public class IgCameraOutline : IgSingletonMonoBehaviour<IgCameraOutline>
{
    /// <summary>
    /// One entry per root object, kept across updates; enabled, layer, style and unit are rewritten
    /// on each update, while the collected objects are reused.
    /// </summary>
    struct OutlineGroups
    {
        public GameObject root;
        public IgUnit unit;
        public OutlineObject[] objects;
        public int outlineLayer;
        public bool enabled;
        public bool fullContour;
    };

    struct OutlineObject
    {
        public GameObject obj;
        public int oldLayer;
    }

    /// <summary>
    /// Objects already on this layer are never moved into an outline layer.
    /// </summary>
    private const int CharacterSceneInterfaceLayer = 17;

    /// <summary>
    /// outlineLayer1 takes friendly and player objects and outlineLayer2 enemy ones; the hidden
    /// camera renders everything on these layers.
    /// </summary>
    public int outlineLayer1;
    public int outlineLayer2;
    public LayerMask wallsLayerMask;

    public bool forseUpdate = false;

    private OutlineGroups[] _outlineGroups = new OutlineGroups[0];

    private Camera _sceneCamera;
    private Shader _outlineShaderPass1A;
    private Shader _outlineShaderPass1B;
    private Shader _outlineShaderPass2A;
    private Shader _outlineShaderPass2B;
    private Shader _outlineShaderPass2C;
    private Shader _outlineShaderPass2D;
    /// <summary>
    /// Sum of the object counts of groups added in the latest update; zero skips all outline
    /// rendering.
    /// </summary>
    private int _objectsCount = 0;
    private float _timer;
    private static readonly float _updatePeriod = 0.1f;
    /// <summary>
    /// The wall test aims at a point sphereOffset above the object and sweeps a sphere of radius
    /// sphereRadius.
    /// </summary>
    public float sphereOffset = 0.7f;
    public float sphereRadius = 0.2f;

    public override bool Awake()
    {
        if (!base.Awake())
            return false;

        return true;
    }

    private void Start()
    {
        var go = new GameObject("CameraOutline");
        go.transform.parent = gameObject.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        // Kept disabled so it renders only through the explicit RenderWithShader calls.
        _sceneCamera = go.AddComponent<Camera>();
        _sceneCamera.enabled = false;

        _outlineShaderPass1A = (Shader) Resources.Load("Shaders/IgOutlinePass1a");
        _outlineShaderPass1B = (Shader) Resources.Load("Shaders/IgOutlinePass1b");
        _outlineShaderPass2A = (Shader) Resources.Load("Shaders/IgOutlinePass2a");
        _outlineShaderPass2B = (Shader) Resources.Load("Shaders/IgOutlinePass2b");
        _outlineShaderPass2C = (Shader) Resources.Load("Shaders/IgOutlinePass2c");
        _outlineShaderPass2D = (Shader) Resources.Load("Shaders/IgOutlinePass2d");

        _timer = 0;

        // A world change makes the next LateUpdate rebuild the groups immediately.
        IgSingletonMonoBehaviour<IgGame>.i.ChangeWorldEvent += ForseUpdate;
    }

    /// <summary>
    /// Handles only enabled groups whose contour style matches. Destroyed objects are removed
    /// first, so the loop never reads a missing object. Returns whether any object was moved, which
    /// lets the caller skip an empty draw.
    /// </summary>
    bool SetLayers(bool fullContour)
    {
        bool result = false;
        for (var gi = 0; gi < _outlineGroups.Length; gi++)
        {
            ref var outlineGroup = ref _outlineGroups[gi];
            if (!outlineGroup.enabled) continue;
            if (outlineGroup.fullContour != fullContour) continue;
            IgUtils.ArrayRemoveIf(ref outlineGroup.objects, i => i.obj == null);
            for (var i = 0; i < outlineGroup.objects.Length; i++)
            {
                outlineGroup.objects[i].oldLayer = outlineGroup.objects[i].obj.layer;
                if(outlineGroup.objects[i].obj.layer == CharacterSceneInterfaceLayer)
                    continue;

                result = true;
                outlineGroup.objects[i].obj.layer = outlineGroup.outlineLayer;
            }
        }

        return result;
    }

    /// <summary>
    /// Covers every enabled group, not just the style just drawn, and restores only objects still
    /// on their group's outline layer; objects skipped on the interface layer keep their own layer.
    /// </summary>
    void RestoreLayers()
    {
        for (var gi = 0; gi < _outlineGroups.Length; gi++)
        {
            ref var outlineGroup = ref _outlineGroups[gi];
            if (!outlineGroup.enabled) continue;
            IgUtils.ArrayRemoveIf(ref outlineGroup.objects, i => i.obj == null);
            foreach (var outlineObject in outlineGroup.objects)
            {
                if (outlineObject.obj.layer == outlineGroup.outlineLayer)
                    outlineObject.obj.layer = outlineObject.oldLayer;
            }
        }
    }

    /// <summary>
    /// The first pass draws both layers together with a shell shader and clears depth first only
    /// for full contours. The second pass draws each layer alone with its own shader, without
    /// clearing. Full contours use shaders 1B, 2C and 2D; partial contours use 1A, 2A and 2B.
    /// </summary>
    void DrawContours(bool fullContour)
    {
        //Draw shells
        _sceneCamera.cullingMask = 1 << outlineLayer1 | 1 << outlineLayer2;
        _sceneCamera.clearFlags = fullContour ? CameraClearFlags.Depth : CameraClearFlags.Nothing;
        _sceneCamera.RenderWithShader(fullContour ? _outlineShaderPass1B : _outlineShaderPass1A, null);

        //Draw outlines
        _sceneCamera.cullingMask = 1 << outlineLayer1;
        _sceneCamera.clearFlags = CameraClearFlags.Nothing;
        _sceneCamera.RenderWithShader(fullContour ? _outlineShaderPass2C : _outlineShaderPass2A, null);

        _sceneCamera.cullingMask = 1 << outlineLayer2;
        _sceneCamera.clearFlags = CameraClearFlags.Nothing;
        _sceneCamera.RenderWithShader(fullContour ? _outlineShaderPass2D : _outlineShaderPass2B, null);
    }

    /// <summary>
    /// Runs after the attached camera renders; the hidden camera copies that camera each time so
    /// both views match.
    /// </summary>
    private void OnPostRender()
    {
        if (_objectsCount == 0) return;
        if (_sceneCamera == null) return;
        _sceneCamera.CopyFrom(camera);
        var flags = _sceneCamera.clearFlags;
        var mask = _sceneCamera.cullingMask;

        // Partial contours are drawn and restored before full ones, because each SetLayers call
        // moves only the groups of its own style.
        try
        {
            if (SetLayers(false))
            {
                DrawContours(false);
                RestoreLayers();
            }

            if (SetLayers(true))
            {
                DrawContours(true);
                RestoreLayers();
            }
        }
        catch
        {
            // Any failure while drawing puts the layers back so no object stays on an outline
            // layer; the exception is not rethrown.
            RestoreLayers();
        }

        // Leaves the hidden camera with the clear flags and mask it copied from the attached
        // camera.
        _sceneCamera.clearFlags = flags;
        _sceneCamera.cullingMask = mask;
    }

    private void AddUnit(IgUnit unit, bool fullContour)
    {
        AddGroup(unit.gameObject, IsEnemyLayer(unit.team) ? outlineLayer2 : outlineLayer1, unit, fullContour);
    }

    /// <summary>
    /// In single player the AI team counts as the enemy. In multiplayer, or when there is no
    /// IgGame, a team is an enemy when it is hostile to the team whose turn it is.
    /// </summary>
    private static bool IsEnemyLayer(IgTeam team) =>
        IgGame.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer
            ? team.isAITeam
            : team.RelationTo(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam) == IgTeam.Relation.Enemy;

    /// <summary>
    /// Groups are looked up by root, and renderers are collected only when a group is first
    /// created; later calls update only the layer, style and unit. Each call adds the group's
    /// object count to _objectsCount.
    /// </summary>
    private void AddGroup(GameObject root, int layer, IgUnit unit, bool fullContour)
    {
        var index = System.Array.FindIndex(_outlineGroups, x => x.root == root);
        if (index == -1)
        {
            index = _outlineGroups.Length;
            System.Array.Resize(ref _outlineGroups, index + 1);
            _outlineGroups[index].root = root;
            _outlineGroups[index].objects = new OutlineObject[0];
            CollectOutlineObjects(root, ref _outlineGroups[index].objects);
        }

        _objectsCount += _outlineGroups[index].objects.Length;
        _outlineGroups[index].outlineLayer = layer;
        _outlineGroups[index].fullContour = fullContour;
        _outlineGroups[index].enabled = true;
        _outlineGroups[index].unit = unit;

        if (unit)
            unit.isOutlined = true;
    }

    /// <summary>
    /// An object marked by IgObjectWithoutContour is skipped together with all of its children.
    /// </summary>
    private void CollectOutlineObjects(GameObject obj, ref OutlineObject[] objects)
    {
        if (IgObjectWithoutContour.Check(obj))
            return;

        // Takes only objects with a renderer, except those named shadow or whose name contains
        // FX_Shell; the children are visited either way.
        if (obj.renderer != null && obj.name != "shadow" && !obj.name.Contains("FX_Shell"))
        {
            var index = objects.Length;
            System.Array.Resize(ref objects, index + 1);

            objects[index].obj = obj;
        }

        for (int i = 0, n = Util.ChildCount(obj.transform); i < n; i++)
            CollectOutlineObjects(obj.transform.GetChild(i).gameObject, ref objects);
    }

    public void ForseUpdate()
    {
        forseUpdate = true;
    }

    /// <summary>
    /// With the 0.1 second period at 60 frames per second, a rebuild runs about every sixth frame;
    /// a forced update runs at once and restarts the timer.
    /// </summary>
    public void LateUpdate()
    {
        _timer -= Time.deltaTime;

        if (_timer <= 0 || forseUpdate)
        {
            _timer = _updatePeriod;
            forseUpdate = false;
            ProcessUpdate();
        }
    }

    private static bool IsCellInvisible(IgCoord coord)
    {
        var visibility = IgGame.instance.visibility;
        var nodeIndex = visibility.FindNodeIndexAt(coord);
        return visibility.IsNodeLocked(nodeIndex);
    }

    /// <summary>
    /// Returns true when the object is visible. A locked cell gives false with a full contour;
    /// otherwise a wall hit by the sphere cast gives false with a partial contour.
    /// </summary>
    private bool CheckObjectVisibility(IgCoord coord, Vector3 position, out bool fullContour)
    {
        if (IsCellInvisible(coord))
        {
            fullContour = true;
            return false;
        }

        fullContour = false;
        return CheckObjectSphere(position);
    }

    /// <summary>
    /// Any locked cell marks the object hidden without a wall test. With 3 cells and 1 locked the
    /// contour is partial; with all 3 locked it is full.
    /// </summary>
    private bool CheckObjectVisibility(IgCoord[] coords, Vector3 position, out bool fullContour)
    {
        if (CheckCellsInvisible(coords, out fullContour))
            return false;

        fullContour = false;
        return CheckObjectSphere(position);
    }

    /// <summary>
    /// Sweeps a sphere from the camera toward the raised point against the wall layers, and a hit
    /// means hidden. A point closer than 1E-5 to the camera counts as visible.
    /// </summary>
    private bool CheckObjectSphere(Vector3 position)
    {
        var objPos = position + Vector3.up * sphereOffset;
        var start = camera.transform.position;
        var delta = objPos - start;
        var distance = delta.magnitude;
        if (distance > 1E-5f)
        {
            delta /= distance;
            var mask = wallsLayerMask.value;
            if (Physics.SphereCast(start, sphereRadius, delta, out _, distance, mask))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Reports whether any cell is locked and sets fullContour when all of them are; an empty array
    /// reports false.
    /// </summary>
    private bool CheckCellsInvisible(IgCoord[] cells, out bool fullContour)
    {
        var count = 0;
        foreach (var coord in cells)
            if (IsCellInvisible(coord))
                count++;

        fullContour = count == cells.Length;
        return count > 0;
    }

    /// <summary>
    /// Every group is disabled and every unit's outline flag is cleared first, so only objects
    /// added below are outlined after this update.
    /// </summary>
    private void ProcessUpdate()
    {
        int i;
        for (i = 0; i < _outlineGroups.Length; i++)
        {
            _outlineGroups[i].enabled = false;
            if (_outlineGroups[i].unit)
                _outlineGroups[i].unit.isOutlined = false;
        }

        _objectsCount = 0;

        foreach (var unit in IgUnit.units)
        {
            if (unit.isBuried)
                continue;

            if (!unit.drawContour)
                continue;

            // A unit without a zone is outlined when its cell is locked or a wall hides it. A unit
            // with a zone is outlined only when some of its cells are locked, and no wall test is
            // made.
            if (unit.unitZone == null)
            {
                if (!CheckObjectVisibility(unit.coord, unit.position, out bool isFullContour))
                    AddUnit(unit, isFullContour);
            }
            else if (CheckCellsInvisible(unit.unitZone.cells, out bool fullContour))
                AddUnit(unit, fullContour);
        }

        // Boss attack targets and spawn targets always use the enemy layer.
        if (IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated &&
            IgSingletonMonoBehaviour<IgGrid>.isInstantiated &&
            IgSingletonMonoBehaviour<IgSceneUI>.i.bossAttackTargetObjects != null)
        {
            foreach (var targetObject in IgSingletonMonoBehaviour<IgSceneUI>.i.bossAttackTargetObjects)
            {
                if (targetObject != null)
                {
                    var coord = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(targetObject.transform.position);
                    if (!CheckObjectVisibility(coord, targetObject.transform.position, out var fullContour))
                        AddGroup(targetObject, outlineLayer2, null, fullContour);
                }
            }
        }
        
        if (IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated &&
            IgSingletonMonoBehaviour<IgGrid>.isInstantiated &&
            IgSingletonMonoBehaviour<IgSceneUI>.i.spawnTargets != null)
        {
            foreach (var targetObject in IgSingletonMonoBehaviour<IgSceneUI>.i.spawnTargets)
            {
                if (targetObject != null)
                {
                    var coord = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(targetObject.transform.position);
                    if (!CheckObjectVisibility(coord, targetObject.transform.position, out var fullContour))
                        AddGroup(targetObject, outlineLayer2, null, fullContour);
                }
            }
        }

        // A drop uses the enemy layer only when the owner of its skill is on an enemy team; a drop
        // with no skill or no owner uses the friendly layer.
        if (IgSingletonMonoBehaviour<IgCombat>.isInstantiated &&
            IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects() != null)
        {
            foreach (var dropObject in IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects())
            {
                if (dropObject != null &&
                    dropObject.model != null &&
                    !CheckObjectVisibility(dropObject.coords, dropObject.model.transform.position, out bool fullContour))
                {
                    var isPlayer = true;
                    if (dropObject.skill != null &&
                        dropObject.skill.owner != null &&
                        IsEnemyLayer(dropObject.skill.owner.team))
                    {
                        isPlayer = false;
                    }

                    AddGroup(dropObject.model.gameObject, isPlayer ? outlineLayer1 : outlineLayer2, null, fullContour);
                }
            }
        }
    }
}
