/*
 * Draws the tactical combat overlay: selection marks, attack-range outlines, movement cells, the
 * planned path, close-attack marks, attackable cells and enemy sight cells. It builds them as
 * DrawCommand records (template mesh, cell id, colour, position, yaw) and merges them into the one
 * mesh on this object's MeshFilter. Combat and game events only raise flags. Update sees
 * needUpdate and rebuilds the command arrays in UpdateDrawData, which sets dirty, and LateUpdate
 * then compiles the mesh. Template meshes are loaded once in Start into prefabs, indexed by
 * MeshId, and all building depends on them. Separate objects hold the rotating enemy selector, the
 * spawn markers, the boss target markers and the pooled, fading skill-area meshes, and the class
 * also tracks which enemies have newly noticed the active ally.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class IgSceneUI : IgSingletonMonoBehaviour<IgSceneUI>
{
	/// <summary>
	/// Each MeshObject copies this material in Create, so fading one skill overlay changes neither
	/// the asset nor the other overlays.
	/// </summary>
	public Material materialAffectedBySkill;

	/// <summary>
	/// These colours become per-vertex colours of the compiled overlay mesh, set through the
	/// DrawCommand each builder emits.
	/// </summary>
	public Color colorAllySelect = new Color(0.07f, 0.78f, 0, 1);
	public Color colorAllyAttackRange = new Color(0.87f, 0.09f, 0, 0.5f);

	public Color colorEnemySelect = new Color(0.78f, 0.07f, 0, 1);
	public Color colorEnemyAttackRange = new Color(0.55f, 0.06f, 0, 0.8f);
	/// <summary>
	/// Used for the cells BuildCanSeeCells returns, which are built only for units outside the
	/// player team.
	/// </summary>
	public Color colorEnemyCanSee = new Color(0.55f, 0.06f, 0, 0.8f);

	public Color colorPathAvailable = new Color(0.07f, 0.78f, 0, 1);
	public Color colorPathUnavailable = new Color(0.72f, 0.72f, 0.72f, 1);

	/// <summary>
	/// Fist colours tint close-attack marks: the enemy colour when the unit is not on the current
	/// turn team, the ally colour otherwise.
	/// </summary>
	public Color colorAllyFists = new Color32(255, 210, 0, 255);
	public Color colorEnemyFists = new Color32(199, 18, 0, 255);

	public Color colorAffectedBySkill = new Color(1, 0.5f, 0, 1);

	public Color colorMoveRange = new Color(0.8f, 0.8f, 0.8f, 0.5f);
	public Color colorCanAttack = new Color(1, 0, 0, 0.7f);
	public Color colorBossAttack = new Color(1, 0, 0, 0.7f);
	/// <summary>
	/// Written into the vertex colours of all seven spawn marker templates once, in LoadResources,
	/// so later changes to this field do not recolour them.
	/// </summary>
	public Color colorEnemySpawnCell = new Color(0, 0, 1, 0.7f);

	/// <summary>
	/// Alpha curve for skill-area overlays, going from 1 at time 0 to 0 at time 3.
	/// StartAlphaAnimation takes the last key's time as the duration, so with this default the
	/// overlay fades over three seconds and is then hidden.
	/// </summary>
	public AnimationCurve alphaAffectedBySkill = AnimationCurve.EaseInOut(0, 1, 3, 0);

	[HideInInspector]
	public ICollection<EnemySpawnInfo> enemiesSpawnInfo;
	public GameObject bossAttackTargetPrefab;

	/// <summary>
	/// Update turns this into degrees per second as rpm * 360 / 60, so the default gives 120°/s; a
	/// negative value turns the selector the other way.
	/// </summary>
	public float enemySelectorRPM = 20;// 20 revolutions per minute
	/// <summary>
	/// When true, BuildContour lays the whole outline at the highest cell height found along it,
	/// instead of following each cell's own height.
	/// </summary>
	public bool sameHeightForContour = true;

	/// <summary>
	/// One slot per cell passed to SetBossAttackCells; a slot stays null if cloning failed.
	/// </summary>
	public GameObject[] bossAttackTargetObjects { get; private set; }
	/// <summary>
	/// Sized to the spawn count but filled from the front, so cells missing from the grid leave
	/// trailing null slots.
	/// </summary>
	public GameObject[] spawnTargets { get; private set; }

	/// <summary>
	/// Set by FocusOnUnit and cleared each turn; range overlays are built only when this equals the
	/// active ally or the target enemy.
	/// </summary>
	private IgUnit unitInFocus = null;
	/// <summary>
	/// ModTag snapshots taken at the last UpdateDrawData; Update compares them with the current
	/// tags to catch unit changes that raised no event.
	/// </summary>
	private IgModTag allyTag = IgModTag.zero;
	private IgModTag enemyTag = IgModTag.zero;

	/// <summary>
	/// Enemy/ally pairs already counted this turn; OnStartTurn clears it so each pair can raise the
	/// notice again next turn.
	/// </summary>
	private readonly HashSet<EnemySeenAlly> enemiesThatSeenAlly = new HashSet<EnemySeenAlly>();
	private readonly List<MeshObject> affectedBySkill = new List<MeshObject>();

	/// <summary>
	/// Result of the previous visibility check; the notice and enemy turning happen only when this
	/// goes from false to true.
	/// </summary>
	private bool enemyCanSeeAlly;

	/// <summary>
	/// Cached command arrays that UpdateMeshImpl merges; null means nothing to draw, and
	/// UpdateDrawData resets them all before rebuilding.
	/// </summary>
	private DrawCommand allySelect;
	private DrawCommand[] attackRange;
	private DrawCommand[] moveRange;
	/// <summary>
	/// OnPathNodeEnter trims this from the front as the unit walks, so only the part not yet walked
	/// stays drawn.
	/// </summary>
	private DrawCommand[] allyPath;
	private DrawCommand[] closeAttack;
	private DrawCommand[] canAttackCells;
	private DrawCommand[] enemyCanSeeCells;

	/// <summary>
	/// Owned by this component and destroyed before each replacement so older meshes do not pile
	/// up.
	/// </summary>
	private Mesh compiledMesh;

	/// <summary>
	/// Points straight at a template instance in prefabs, not a clone; that instance is moved,
	/// shown and rotated in place.
	/// </summary>
	private GameObject enemySelectorObject = null;
	/// <summary>
	/// Parent of all spawn markers; destroyed and rebuilt whole on each SetEnemySpawnCells call.
	/// </summary>
	private GameObject enemySpawnsObjects = null;

	/// <summary>
	/// Units between OnStartMoving and OnEndMoving; their selection, ranges and cell marks are
	/// hidden while they walk.
	/// </summary>
	private List<IgUnit> movingUnits = new List<IgUnit>();

	/// <summary>
	/// Selector yaw in degrees, built up by Update and set back to 0 when the target enemy changes.
	/// </summary>
	private float enemySelectorAngle = 0;
	private float enemySelectorOffset = 0;
	private bool rotateEnemySelectorAlways = false;

	/// <summary>
	/// Templates must be loaded before any rebuild, since UpdateMeshImpl returns early while
	/// prefabs is null. The handlers only set flags, so the real rebuild happens in the next Update
	/// and LateUpdate.
	/// </summary>
	void Start()
	{
		LoadResources();

		IgSingletonMonoBehaviour<IgCombat>.i.ChangeActiveAllyEvent += this.OnChangeActiveAlly;
		IgSingletonMonoBehaviour<IgCombat>.i.ChangeTargetEnemyEvent += this.OnChangeTargetEnemy;
		IgSingletonMonoBehaviour<IgCombat>.i.ChangeUnitPointsEvent += this.OnChangeUnitPoints;

		IgSingletonMonoBehaviour<IgGame>.i.TurnNextEvent += this.OnNextTurn;
		IgSingletonMonoBehaviour<IgGame>.i.TurnStartEvent += this.OnStartTurn;
		IgSingletonMonoBehaviour<IgGame>.i.ChangeWorldEvent += this.OnChangeWorld;
		IgSingletonMonoBehaviour<IgGame>.i.OneOfUnitsChangeEvent += this.OnOneOfUnitsChange;

		IgTutorialHacks.OnChangeBlock += this.UpdateMesh;

		IgSingletonClassic<IgGameOptions>.i.OnChangeOptions += this.UpdateMesh;
	}

	/// <summary>
	/// Frees every pooled skill-area mesh and its copied material before the base teardown.
	/// </summary>
	public override void OnDestroy()
	{
		IgTutorialHacks.OnChangeBlock -= this.UpdateMesh;

		IgSingletonClassic<IgGameOptions>.i.OnChangeOptions -= this.UpdateMesh;

		foreach (MeshObject meshObject in affectedBySkill)
			meshObject.Destroy();

		affectedBySkill.Clear();

		base.OnDestroy();
	}

	/// <summary>
	/// Each value is an index into prefabs, and LoadResources sizes that array from the enum count,
	/// so a new value gets a slot but still needs its own LoadMesh call.
	/// </summary>
	private enum MeshId
	{
		SelectAlly,
		SelectEnemy,
		SelectEnemyBossDesperado,
		SelectEnemyBossMoro,
		SelectCell,
		PathLine,
		PathCorner1,
		PathCorner2,
		EnemyAttackRange_Line,
		EnemyAttackRange_CornerInner,
		EnemyAttackRange_CornerOuter,
		MoveRangeCell,
		CanAttackCell,
		EnemyCanSeeCell,
		CloseAttack,
		AffectedBySkill,
		SpawnAssault,
		SpawnGrenade,
		SpawnMachineguner,
		SpawnScout,
		SpawnSniper,
		SpawnSuicide,
		SpawnUnits,
		SpawnUnitsSelect,
	}

	/// <summary>
	/// Copies the template's geometry once so CompileMesh can read plain arrays. MeshFilter.mesh
	/// gives this object its own mesh copy, so the vertex colours ChangeMeshColor writes later do
	/// not touch the shared asset. A missing prefab, filter or mesh leaves the arrays null.
	/// </summary>
	private struct PrefabData
	{
		public GameObject prefab;
		public Vector3[] vertices;
		public Vector2[] uvs;
		public int[] indices;

		public void Set(GameObject obj)
		{
			prefab = obj;
			if (prefab == null)
				return;
			MeshFilter mfilter = prefab.GetComponent<MeshFilter>();
			if (mfilter == null)
				return;
			Mesh mesh = mfilter.mesh;
			if (mesh == null)
				return;
			vertices = mesh.vertices;
			uvs = mesh.uv;
			indices = mesh.triangles;
		}
	}
	private PrefabData[] prefabs;

	private void LoadResources()
	{
		// One slot per MeshId value, filled by the LoadMesh calls below.
		prefabs = new PrefabData[Enum.GetValues(typeof(MeshId)).Length];

		LoadMesh(MeshId.SelectAlly, "Prefabs/Path/SelectCharPlane");
		// SelectAlly and SelectEnemy load the same path as separate instances, so recolouring
		// SelectEnemy's mesh leaves SelectAlly as it was.
		LoadMesh(MeshId.SelectEnemy, "Prefabs/Path/SelectCharPlane");
		ChangeMeshColor(prefabs[(int)MeshId.SelectEnemy].prefab, colorEnemySelect);
		LoadMesh(MeshId.SelectCell, "Prefabs/Path/SelectGridPlane");
		LoadMesh(MeshId.PathLine, "Prefabs/Path/TrackPlane");
		LoadMesh(MeshId.PathCorner1, "Prefabs/Path/TrackCornerPlane");
		LoadMesh(MeshId.PathCorner2, "Prefabs/Path/TrackCorner2Plane");
		LoadMesh(MeshId.EnemyAttackRange_Line, "Prefabs/Path/ZoneEnemySidePlane");
		LoadMesh(MeshId.EnemyAttackRange_CornerInner, "Prefabs/Path/ZoneEnemyCornerPlane");
		LoadMesh(MeshId.EnemyAttackRange_CornerOuter, "Prefabs/Path/ZoneEnemyCorner2Plane");
		LoadMesh(MeshId.MoveRangeCell, "Prefabs/Path/NavPointsPlane");
		LoadMesh(MeshId.CanAttackCell, "Prefabs/Path/NavPointsAttacPlane");
		LoadMesh(MeshId.EnemyCanSeeCell, "Prefabs/Path/NavPointsSensorPlane");
		LoadMesh(MeshId.CloseAttack, "Prefabs/Path/SpecAttackPlane");
		LoadMesh(MeshId.AffectedBySkill, "Prefabs/Path/AffectedBySkill");

		// The two boss markers come from another folder and are shown only as the enemy selector,
		// never through CompileMesh.
		LoadMesh(MeshId.SelectEnemyBossDesperado, "Prefabs/FX/OBJ_Marker_Desperado");
		LoadMesh(MeshId.SelectEnemyBossMoro, "Prefabs/FX/OBJ_Marker_Morro");

		LoadMesh(MeshId.SpawnUnitsSelect, "Prefabs/FX/OBJ_Spawn_Target");

		LoadMesh(MeshId.SpawnAssault, "Prefabs/Path/SpawnAssault");
		LoadMesh(MeshId.SpawnGrenade, "Prefabs/Path/SpawnGrenade");
		LoadMesh(MeshId.SpawnMachineguner, "Prefabs/Path/SpawnMachineguner");
		LoadMesh(MeshId.SpawnScout, "Prefabs/Path/SpawnScout");
		LoadMesh(MeshId.SpawnSniper, "Prefabs/Path/SpawnSniper");
		LoadMesh(MeshId.SpawnSuicide, "Prefabs/Path/SpawnSuicide");
		LoadMesh(MeshId.SpawnUnits, "Prefabs/Path/SpawnUnits");

		ChangeMeshColor(prefabs[(int)MeshId.SpawnAssault].prefab, colorEnemySpawnCell);
		ChangeMeshColor(prefabs[(int)MeshId.SpawnGrenade].prefab, colorEnemySpawnCell);
		ChangeMeshColor(prefabs[(int)MeshId.SpawnMachineguner].prefab, colorEnemySpawnCell);
		ChangeMeshColor(prefabs[(int)MeshId.SpawnScout].prefab, colorEnemySpawnCell);
		ChangeMeshColor(prefabs[(int)MeshId.SpawnSniper].prefab, colorEnemySpawnCell);
		ChangeMeshColor(prefabs[(int)MeshId.SpawnSuicide].prefab, colorEnemySpawnCell);
		ChangeMeshColor(prefabs[(int)MeshId.SpawnUnits].prefab, colorEnemySpawnCell);
	}

	/// <summary>
	/// Each template is instantiated under the id's name and deactivated at once, so it serves only
	/// as a geometry source or a source for clones and never shows by itself.
	/// </summary>
	private void LoadMesh(MeshId id, string prefabPath)
	{
		GameObject go = IgUtils.InstantiatePrefab(prefabPath, id.ToString());
		Util.SetActiveRecursivelySafe(go, false);

		prefabs[(int)id].Set(go);
	}

	/// <summary>
	/// Inactive children are included (true) because the templates are deactivated. Every vertex of
	/// every child mesh gets the same colour, so any vertex colours the mesh had before are lost.
	/// </summary>
	private void ChangeMeshColor(GameObject obj, Color color)
	{
		MeshFilter[] meshFilters = obj.GetComponentsInChildren<MeshFilter>(true);
		if (meshFilters == null || meshFilters.Length == 0)
			return;
		for (int i = 0; i < meshFilters.Length; i++)
		{
			Mesh mesh = meshFilters[i].mesh;
			if ( mesh == null )
				continue;
			Color[] color2vert = new Color[mesh.vertexCount];
			for (int k = 0; k < color2vert.Length; k++)
				color2vert[k] = color;
			mesh.colors = color2vert;
		}
	}

	/// <summary>
	/// The array is replaced through ref by IgUtils.ArrayAppend, so callers start from an empty
	/// array and pass the same variable each time.
	/// </summary>
	private void AddCommand(ref DrawCommand[] commands, MeshId meshId, int coordId, Color color, Vector3 position, float yaw)
	{
		IgUtils.ArrayAppend(ref commands, new DrawCommand(meshId, coordId, color, position, yaw));
	}

	private void AddCommand(ref DrawCommand[] commands, MeshId meshId, int coordId, Color color, Vector3 position)
	{
		AddCommand(ref commands, meshId, coordId, color, position, 0);
	}

	/// <summary>
	/// The output is an empty array, never null, when the skill is missing, has no owner, is a
	/// single-target skill of a boss, or is blocked. Custom zones map their cells to nodes of the
	/// visibility graph. Other zones use BuildAttackZone around the centre with the skill range.
	/// The outline is always traced on the visibility graph.
	/// </summary>
	private void BuildAttackRange(IgCoord center, IgSkill skill, bool enemy, out DrawCommand[] commands)
	{
		commands = new DrawCommand[0];
		if (skill == null || skill.owner == null || (skill.owner.isMaxiBoss && skill.raw.zone == IgSkill.Zone.Single) || skill.isBlocked)
			return;

		MeshId lineId = MeshId.EnemyAttackRange_Line;
		MeshId innerCornerId = MeshId.EnemyAttackRange_CornerInner;
		MeshId outerCornerId = MeshId.EnemyAttackRange_CornerOuter;
		Color color = (enemy) ? colorEnemyAttackRange : colorAllyAttackRange;

		IgGame game = IgSingletonMonoBehaviour<IgGame>.i;

		IgIntSet nodes = null;
		if ( skill.zone == IgSkill.Zone.Custom ) {
			IgZone zone = skill.GetCustomZone();
			if ( zone != null ) {
				nodes = new IgIntSet();
				foreach ( IgCoord coord in zone.cells )
					nodes.Add( game.visibility.FindNodeIndexAt(coord) );
			}
		} else {
			nodes = game.BuildAttackZone(center, skill.range);
		}

		if (nodes != null)
			BuildContour(game.visibility, nodes, color, lineId, innerCornerId, outerCornerId, ref commands);
	}

	/// <summary>
	/// Returns null when nothing is reachable. The predicate is false for the start node and
	/// otherwise defers to the graph's lock delegate, and the loop skips the start index again so
	/// the unit's own cell gets no mark.
	/// </summary>
	private DrawCommand[] BuildMoveRange(IgCoord center, int steps)
	{
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
		int startIndex = graph.FindNodeIndexAt(center);
		IgIntSet nodes = graph.FindReachableNodes(center, steps, id => id != startIndex && graph.GetNodeLockDelegate()(id));
		if (nodes.Count == 0)
			return null;
		DrawCommand[] commands = new DrawCommand[0];
		foreach (int index in nodes)
		{
			if (index == startIndex)
				continue;
			IgGraph.Node node = graph[index];
			AddCommand(ref commands, MeshId.MoveRangeCell, node.coord.id, colorMoveRange, node.position);
		}
		return commands;
	}

	/// <summary>
	/// Leaves commands null when the game reports no attackable cells, so UpdateMeshImpl skips the
	/// layer.
	/// </summary>
	private void BuildCanAttackCells(IgUnit unit, out DrawCommand[] commands)
	{
		commands = null;
		IgIntSet cells = IgSingletonMonoBehaviour<IgGame>.i.BuildCanAttackCells(unit);
		if (cells.Count == 0)
			return;
		commands = new DrawCommand[0];
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
		foreach (int index in cells)
		{
			IgGraph.Node node = graph[index];
			AddCommand(ref commands, MeshId.CanAttackCell, node.coord.id, colorCanAttack, node.position);
		}
	}

	/// <summary>
	/// Returns null for units without a team and for the player team, so sight cells are drawn only
	/// for opposing units.
	/// </summary>
	private DrawCommand[] BuildCanSeeCells(IgUnit unit)
	{
		if (unit == null || unit.team == null || unit.team.isPlayerTeam)
			return null;
		IgIntSet cells = IgSingletonMonoBehaviour<IgGame>.i.BuildCanSeeCells(unit);
		if (cells.Count == 0)
			return null;
		DrawCommand[] commands = new DrawCommand[0];
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
		foreach (int index in cells)
		{
			IgGraph.Node node = graph[index];
			AddCommand(ref commands, MeshId.EnemyCanSeeCell, node.coord.id, colorEnemyCanSee, node.position);
		}
		return commands;
	}

	/// <summary>
	/// Turns a set of graph nodes into outline pieces. Node ids become coordinates, dropping -1
	/// entries, and the array is trimmed to the ones kept. IgContour then gives side, inner-corner
	/// and outer-corner elements. Each piece is rotated by its side enum value times 90°; inner
	/// corners use the side to the left.
	/// </summary>
	private void BuildContour(IgGraph graph, IgIntSet nodes, Color color, MeshId lineId, MeshId innerCornerId, MeshId outerCornerId, ref DrawCommand[] commands)
	{
		IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;

		IgCoord[] coords = new IgCoord[nodes.Count];
		int coordCount = 0;
		foreach (int nodeId in nodes)
		{
			if (nodeId == -1)
				continue;
			coords[coordCount++] = graph[nodeId].coord;
		}
		Array.Resize(ref coords, coordCount);

		List<IgContour.ContourElement> contour = IgContour.BuildContourElements(coords);

		float contourHeight = 0;
		bool contourHeightFound = false;
		// Example: outline cells of heights 0.2, 0.5 and 0.3 all get y = 0.5. The first cell found
		// sets the starting value, so an outline that is all negative is not held at 0.
		if ( sameHeightForContour ) {
			foreach (IgContour.ContourElement el in contour) {
				int cellId = el.begin.cell.id;
				int cellIndex = grid.FindCellIndexById( cellId );
				if ( cellIndex < 0 )
					continue;
				if ( ! contourHeightFound ) {
					contourHeightFound = true;
					contourHeight = grid[cellIndex].height;
				}
				IgMath.UpdateMax(ref contourHeight, grid[cellIndex].height);
			}
		}

		foreach (IgContour.ContourElement el in contour)
		{
			int cellId = el.begin.cell.id;
			Vector3 pos = el.corner;
			pos.y = contourHeight;
			// If no outline cell was found in the grid, or the shared height is off, each piece
			// uses its own cell's height, or 0 when the cell is missing.
			if ( ! contourHeightFound ) {
				int cellIndex = grid.FindCellIndexById( cellId );
				pos.y = ( cellIndex == -1 )? 0 : grid[cellIndex].height;
			}
			switch (el.element)
			{
				case IgContour.ContourElement.Element.Side:
					AddCommand(ref commands, lineId, cellId, color, pos, (int)el.begin.side.side * 90f);
					break;

				case IgContour.ContourElement.Element.InnerCorner:
					AddCommand(ref commands, innerCornerId, cellId, color, pos, (int)el.begin.side.left.side * 90f);
					break;

				case IgContour.ContourElement.Element.OuterCorner:
					AddCommand(ref commands, outerCornerId, cellId, color, pos, (int)el.begin.side.side * 90f);
					break;
			}
		}
	}

	/// <summary>
	/// Lays one close-attack mark per cell from CloseAttackCells, honouring the skill's smoke
	/// setting and custom-single zone. Each mark is turned by the direction angle from the centre
	/// to its cell, and cells missing from the grid are skipped.
	/// </summary>
	private DrawCommand[] BuildCloseAttack( IgCoord center, Color col, IgSkill skill )
	{
		DrawCommand[] commands = new DrawCommand[0];
		IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;

		IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;
		
		foreach ( IgCoord c in combat.CloseAttackCells(center, skill.targetIgnoreSmoke, skill.zone == IgSkill.Zone.Custom_Single) ) {
			int i = grid.FindCellIndexById( c.id );
			if ( i == -1 )
				continue;

			AddCommand( ref commands, MeshId.CloseAttack, c.id, col, grid.CalcCellCenterByIndex(i), center.DirectionAngle(c) );
		}
		return commands;
	}

	/// <summary>
	/// Returns false when the two nodes are not neighbours. Otherwise side holds the direction from
	/// node m to node n.
	/// </summary>
	private bool GetPathConnectionType( int m, int n, out IgSide side )
	{
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
		IgGraph.Node nodeBeg = graph[m];
		return IgCoord.NeighbourSide( nodeBeg.coord, graph[n].coord, out side );
	}

	/// <summary>
	/// sideIn is the step into the current cell and sideOut the step out of it. Equal sides give a
	/// straight piece turned by the direction of travel. Different sides pick one of two corner
	/// meshes and an angle. For example, North in and West out gives PathCorner2 at 0°, while North
	/// in and East out gives PathCorner1 at -90°.
	/// </summary>
	private void SelectPathMeshIdAndAngle( IgSide sideIn, IgSide sideOut, out MeshId id, out float angle )
	{
		angle = 0;
		if ( sideIn == sideOut ) {
			id = MeshId.PathLine;
			switch ( sideIn ) {
				case IgSide.North: {
					angle = 180;
					break;
				}
				case IgSide.East: {
					angle = 270;
					break;
				}
				case IgSide.South: {
					angle = 0;
					break;
				}
				case IgSide.West: {
					angle = 90;
					break;
				}
			}
		} else {
			id = MeshId.PathCorner1;
			switch ( sideIn ) {
				case IgSide.North: {
					if ( sideOut == IgSide.West ) {
						id = MeshId.PathCorner2;
						angle = 0;
					} else {
						id = MeshId.PathCorner1;
						angle = -90;
					}
					break;
				}
				case IgSide.East: {
					if ( sideOut == IgSide.North ) {
						id = MeshId.PathCorner2;
						angle = 90;
					} else {
						id = MeshId.PathCorner1;
						angle = 0;
					}
					break;
				}
				case IgSide.South: {
					if ( sideOut == IgSide.East ) {
						id = MeshId.PathCorner2;
						angle = 180;
					} else {
						id = MeshId.PathCorner1;
						angle = 90;
					}
					break;
				}
				case IgSide.West: {
					if ( sideOut == IgSide.South ) {
						id = MeshId.PathCorner2;
						angle = -90;
					} else {
						id = MeshId.PathCorner1;
						angle = 180;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Starts at i = 1 so the unit's own cell gets nothing. The last node, and the node at
	/// stepsAvailable, get a SelectCell mark. Nodes past stepsAvailable are grey. Example: 6 nodes
	/// with stepsAvailable 3 give green pieces at 1–2, a green mark at 3, a grey piece at 4 and a
	/// grey mark at 5.
	/// </summary>
	private DrawCommand[] BuildPath(IgCombat.PathDetails pathDetails)
	{
		DrawCommand[] commands = new DrawCommand[0];
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;

		int[] path = pathDetails.path;
		for (int i = 1; i < path.Length; i++)
		{
			MeshId meshId = MeshId.PathLine;
			Color color = colorPathAvailable;

			Vector3 position = graph[path[i]].position;
			float yaw = 0;

			int coorId = graph[path[i]].coord.id;

			if (i == path.Length - 1 || i == pathDetails.stepsAvailable)
			{
				meshId = MeshId.SelectCell;
			}
			else
			{
				// Reading path[i + 1] is within bounds because this branch never runs for the last
				// index. If either step is not between neighbours, the piece stays a straight line
				// at yaw 0.
				IgSide sidePrev, sideNext;
				if (GetPathConnectionType(path[i - 1], path[i], out sidePrev) && GetPathConnectionType(path[i], path[i + 1], out sideNext))
				{
					SelectPathMeshIdAndAngle(sidePrev, sideNext, out meshId, out yaw);
				}
			}

			if ( i > pathDetails.stepsAvailable )
				color = colorPathUnavailable;

			AddCommand(ref commands, meshId, coorId, color, position, yaw);
		}
		return commands;
	}

	/// <summary>
	/// Обновляет визуальное отображение меша.
	/// </summary>
	private bool dirty = false;
	/// <summary>
	/// Only marks the mesh stale, so any number of calls in one frame cost a single rebuild in
	/// LateUpdate.
	/// </summary>
	public void UpdateMesh()
	{
		dirty = true;
	}
	/// <summary>
	/// Runs after every Update, so draw data rebuilt in Update appears in the same frame.
	/// </summary>
	public void LateUpdate()
	{
		if ( dirty ) {
			UpdateMeshImpl();
			dirty = false;
		}
	}

	/// <summary>
	/// Обновляет визуальное отображение меша.
	/// </summary>
	private void UpdateMeshImpl()
	{
		// Does nothing until LoadResources has filled prefabs.
		if (prefabs == null || prefabs.Length == 0)
			return;

		// Every layer starts on; the game options are read only when the tutorial is not set to
		// ignore them.
		bool cellsInfoOn = true;
		bool attackRangeOn = true;
		bool moveRange = true;

		bool enemyCanSeeCells = true;
		bool closeAttackOn = true;
		bool canAttackOn = true;
		
		bool mouseInfoOn = true;

		if (!IgTutorialHacks.ignoreOptionsCellsInfo)
		{
			cellsInfoOn = (IgSingletonClassic<IgGameOptions>.instance.showInfographics != 0);
			enemyCanSeeCells = IgSingletonClassic<IgGameOptions>.instance.showEnemyVisibilityRadius;
			closeAttackOn = IgSingletonClassic<IgGameOptions>.instance.showAllyCloseAttack;
			canAttackOn = IgSingletonClassic<IgGameOptions>.instance.showAllyCanAttackCells;
			mouseInfoOn = (IgSingletonClassic<IgGameOptions>.instance.showInfographics != 0);

			// Focusing the active ally uses the ally range options; any other focused unit uses
			// the enemy ones.
			if (unitInFocus == IgSingletonMonoBehaviour<IgCombat>.i.activeAlly)
			{
				attackRangeOn = IgSingletonClassic<IgGameOptions>.instance.showAllyAttackRange;
				moveRange = IgSingletonClassic<IgGameOptions>.instance.showAllyWalkRadius;
			}
			else
			{
				attackRangeOn = IgSingletonClassic<IgGameOptions>.instance.showEnemyAttackRange;
				moveRange = IgSingletonClassic<IgGameOptions>.instance.showEnemyWalkRadius;
			}
		}

		bool selectEnemyRotateEnabled = false;

		// Cell layers are added only on a player-controlled turn, so on other turns the list stays
		// empty and the compiled mesh has no geometry. The local moveRange and enemyCanSeeCells
		// flags hide the fields of the same name, which are reached through this.
		List<DrawCommand> commands = new List<DrawCommand>();
		if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
		{
			if (cellsInfoOn)
			{
				// While the active ally walks, its selection mark, close-attack marks and
				// attackable cells are left out; range layers are left out while the focused unit
				// walks.
				bool activeAllyMoving = movingUnits.Contains(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly);

				if (!IgTutorialHacks.blockCellsInfo)
				{
					if (allySelect != null && !activeAllyMoving)
						commands.Add(allySelect);
					if (!movingUnits.Contains(unitInFocus))
					{
						if (!IgTutorialHacks.blockAttackRange)
						{
							if (attackRange != null)
							{
								if (attackRangeOn)
									commands.AddRange(attackRange);
							}
						}
						if (this.moveRange != null)
						{
							if (moveRange)
								commands.AddRange(this.moveRange);
						}
						if (this.enemyCanSeeCells != null)
						{
							if (enemyCanSeeCells)
								commands.AddRange(this.enemyCanSeeCells);
						}
					}
				}
				
				if ( closeAttack != null && ! activeAllyMoving && ! IgTutorialHacks.blockCloseAttackInfo && closeAttackOn ) {
					commands.AddRange( closeAttack );
				}
				
				// The path stays drawn while the ally walks, showing the part OnPathNodeEnter has
				// not yet trimmed off.
				if (allyPath != null && !IgTutorialHacks.blockAllyPathInfo)
					commands.AddRange(allyPath);

				if ( ! IgTutorialHacks.blockCellsInfo && canAttackCells != null && !activeAllyMoving )
				{
					if (canAttackOn)
					{
						commands.AddRange( canAttackCells );					
					}
				}
				
				// The selector is reselected and placed each rebuild, only for a live target,
				// raised by the offset CreateEnemySelector chose.
				if (!IgTutorialHacks.blockEnemySelector)
				{
					IgUnit enemy = IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy;
					selectEnemyRotateEnabled = enemy != null && enemy.alive;
					if (selectEnemyRotateEnabled)
					{
						CreateEnemySelector(enemy);
						if (enemySelectorObject != null)
							enemySelectorObject.transform.position = enemy.position + new Vector3(0, enemySelectorOffset, 0);
					}
				}
			}
		}

		if (mouseInfoOn)
		{
			// Spawn markers render only during a player-controlled turn, and this is applied only
			// when mouse info is on.
			if (enemySpawnsObjects != null)
			{
				enemySpawnsObjects.SetRenderableRecursively(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled);
			}
		}

		ShowBossAttackTargetObjects(IgTutorialHacks.blockCellsInfo ? false : cellsInfoOn);

		// commands is never null here, so CompileMesh always returns a mesh, even an empty one.
		if (compiledMesh != null)
			Destroy(compiledMesh);
		compiledMesh = CompileMesh(commands.ToArray());
		MeshFilter filter = this.GetComponent<MeshFilter>();
		if (filter)
			filter.sharedMesh = compiledMesh;

		// Hides the selector whenever there is no live target this rebuild.
		if (enemySelectorObject != null)
			IgUtils.SetRenderableRecursively(enemySelectorObject, selectEnemyRotateEnabled);
	}

	/// <summary>
	/// Merges all commands into one mesh. Each template is placed by a TRS of the command position
	/// and a yaw around Y, applied after the template's own localToWorld matrix so its offset, tilt
	/// and scale are kept. Indices are shifted by the vertex count so far. Example: if the first
	/// template has 4 vertices, the second starts at offset 4 and its index 2 becomes 6. The shared
	/// buffer lists are reused between calls.
	/// </summary>
	private Mesh CompileMesh(DrawCommand[] commands)
	{
		if (commands == null)
			return null;

		compileMeshVertices.Clear();
		compileMeshUVs.Clear();
		compileMeshColors.Clear();
		compileMeshIndices.Clear();

		foreach (DrawCommand command in commands)
		{
			Color color = command.meshColor;
			PrefabData prefab = prefabs[(int)command.meshId];

			Matrix4x4 matrix = new Matrix4x4();
			matrix.SetTRS(command.position, Quaternion.Euler(0, command.yaw, 0), Vector3.one);
			// The template's own transform comes first, then the command's placement, because
			// Matrix4x4 products apply right to left to a point.
			matrix = matrix * prefab.prefab.transform.localToWorldMatrix;
			int indexOffset = compileMeshVertices.Count;
			for (int i = 0; i < prefab.vertices.Length; i++)
			{
				compileMeshVertices.Add(matrix.MultiplyPoint(prefab.vertices[i]));
				compileMeshUVs.Add(prefab.uvs[i]);
				compileMeshColors.Add(color);
			}
			foreach (int index in prefab.indices)
				compileMeshIndices.Add(indexOffset + index);
		}

		// An empty command array gives a mesh with no vertices and no triangles.
		return new Mesh() { vertices = compileMeshVertices.ToArray(), uv = compileMeshUVs.ToArray(), colors = compileMeshColors.ToArray(), triangles = compileMeshIndices.ToArray() };
	}

	/// <summary>
	/// coordId is the cell id the mark stands on; OnPathNodeEnter uses it to find how far along the
	/// path the walking unit is.
	/// </summary>
	private class DrawCommand
	{
		public MeshId meshId;
		public int coordId;
		public Color meshColor;
		public Vector3 position;
		public float yaw;
		public DrawCommand(MeshId meshId, int coordId, Color meshColor, Vector3 position, float yaw)
		{
			this.meshId = meshId;
			this.coordId = coordId;
			this.meshColor = meshColor;
			this.position = position;
			this.yaw = yaw;
		}
	}

	/// <summary>
	/// Attack range is built only when the unit's node is not visibility-blocked; otherwise it
	/// stays as UpdateDrawData left it, null. If the tutorial blocks the real attack skill, the
	/// first of secondaryA and secondaryB that is not blocked is shown instead. Move range uses the
	/// unit's remaining steps. Close-attack marks appear only for a range-1 secondaryA.
	/// </summary>
	private void UpdateAllyRanges(IgUnit unit)
	{
		if (unit == null)
			return;
		
		if (!IgSingletonMonoBehaviour<IgCombat>.instance.IsNodeVisibilityBlocked(unit.coord))
		{
			IgSkill skill = unit.realAttackSkill;

			if (IgTutorialHacks.IsSkillBlocked(skill))
			{
				if (unit.parms.secondaryA != null && !IgTutorialHacks.IsSkillBlocked(unit.parms.secondaryA))
				{
					skill = unit.parms.secondaryA;
				}
				else if (unit.parms.secondaryB != null && !IgTutorialHacks.IsSkillBlocked(unit.parms.secondaryB))
				{
					skill = unit.parms.secondaryB;
				}
			}
			BuildAttackRange(unit.coord, skill, false, out this.attackRange);
		}
		this.moveRange = BuildMoveRange(unit.coord, unit.availableSteps);
		BuildCanAttackCells(unit, out canAttackCells);

		if (unit.parms.secondaryA != null && !IgTutorialHacks.IsSkillBlocked(unit.parms.secondaryA) && unit.parms.secondaryA.range == 1)
			closeAttack = BuildCloseAttack(unit.coord, (unit.team != IgSingletonMonoBehaviour<IgCombat>.i.turnTeam) ? colorEnemyFists : colorAllyFists, unit.parms.secondaryA);
	}

	/// <summary>
	/// Move range here comes from full action points: maxAp 10 with moveCost 3 gives 3 cells, since
	/// integer division drops the remainder. Sight cells are also built, which BuildCanSeeCells
	/// allows only for units outside the player team.
	/// </summary>
	private void UpdateEnemyRanges(IgUnit unit)
	{
		if (unit == null)
			return;
		if (!IgSingletonMonoBehaviour<IgCombat>.instance.IsNodeVisibilityBlocked(unit.coord))
			BuildAttackRange(unit.coord, unit.realAttackSkill, true, out attackRange);
		int availableCells = unit.maxAp / unit.moveCost;
		moveRange = BuildMoveRange(unit.coord, availableCells);
		this.enemyCanSeeCells = BuildCanSeeCells(unit);

		if (unit.parms.secondaryA != null && !IgTutorialHacks.IsSkillBlocked(unit.parms.secondaryA) && unit.parms.secondaryA.range == 1)
			closeAttack = BuildCloseAttack(unit.coord, (unit.team != IgSingletonMonoBehaviour<IgCombat>.i.turnTeam) ? colorEnemyFists : colorAllyFists, unit.parms.secondaryA);
	}

	/// <summary>
	/// Replaces the whole spawn marker set; null or empty input just clears it. Each known cell
	/// gets a class marker, turned by the camera yaw minus 150°, and a SpawnUnitsSelect marker
	/// recorded in spawnTargets. Both sit 0.05 above the cell centre, and dead bodies in that cell
	/// are buried.
	/// </summary>
	public void SetEnemySpawnCells(ICollection<EnemySpawnInfo> esi)
	{
		enemiesSpawnInfo = esi;
		if (enemySpawnsObjects != null)
		{
			spawnTargets = null;
			Util.DestroyImmediateSafe(enemySpawnsObjects);
			enemySpawnsObjects = null;
		}
		if (esi == null || esi.Count == 0)
		{
			enemiesSpawnInfo = null;
			spawnTargets = null;
			return;
		}
		enemySpawnsObjects = new GameObject("Enemies Spawns");
		enemySpawnsObjects.transform.position = Vector3.zero;

		Vector3 yawRotation = new Vector3(0, IgSingletonMonoBehaviour<IgCamera>.i.common.yaw - 150f, 0);

		IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;

		int objIdx = 0;
		spawnTargets = new GameObject[esi.Count];

		foreach (EnemySpawnInfo esp in esi)
		{
			int cellIdx = grid.FindCellIndexById(esp.coordId);
			if (cellIdx == -1)
				continue;

			MeshId meshId = GetMeshIdForSpawnClass(esp.clas);
			GameObject target = Radical.AddChild(enemySpawnsObjects, prefabs[(int)meshId].prefab.transform);
			if (target != null)
			{
				target.transform.position = grid.CalcCellCenterByIndex(cellIdx) + new Vector3(0, 0.05f, 0);
				target.transform.localEulerAngles += yawRotation;
			}

			meshId = MeshId.SpawnUnitsSelect;
			target = Radical.AddChild(enemySpawnsObjects, prefabs[(int)meshId].prefab.transform);
			if (target != null)
			{
				target.transform.position = grid.CalcCellCenterByIndex(cellIdx) + new Vector3(0, 0.05f, 0);
				spawnTargets[objIdx] = target;
				objIdx++;
			}

			IgSingletonMonoBehaviour<IgGame>.instance.BuryDeadBodyInCell(new IgCoord(esp.coordId), null);
		}

		UpdateMesh();
	}

	/// <summary>
	/// A null class, or any class not listed here, falls back to the generic SpawnUnits marker.
	/// </summary>
	private MeshId GetMeshIdForSpawnClass(IgUnit.Class? clas)
	{
		if (!clas.HasValue)
			return MeshId.SpawnUnits;

		switch (clas.Value)
		{
			case IgUnit.Class.Assault:
				return MeshId.SpawnAssault;

			case IgUnit.Class.Sniper:
				return MeshId.SpawnSniper;

			case IgUnit.Class.Grenade:
				return MeshId.SpawnGrenade;

			case IgUnit.Class.Scout:
				return MeshId.SpawnScout;

			case IgUnit.Class.Suicide:
				return MeshId.SpawnSuicide;

			case IgUnit.Class.Machinegun:
				return MeshId.SpawnMachineguner;

			default:
				return MeshId.SpawnUnits;
		}
	}


	/// <summary>
	/// Adding a unit twice has no effect. Only the mesh is refreshed, since the cached data is
	/// unchanged and is merely filtered by movingUnits.
	/// </summary>
	public void OnStartMoving( IgUnit unit )
	{
		if ( unit == null )
			return;
		if ( ! movingUnits.Contains(unit) )
			movingUnits.Add(unit);
		UpdateMesh();
	}

	/// <summary>
	/// Ignores units not tracked as moving. A full data rebuild is scheduled because the unit now
	/// stands somewhere new.
	/// </summary>
	public void OnEndMoving( IgUnit unit )
	{
		if ( unit == null )
			return;
		if ( ! movingUnits.Contains(unit) )
			return;
		movingUnits.Remove(unit);
		NeedUpdateDrawData();
	}

	/// <summary>
	/// For a live unit of the player-controlled turn team, reruns the sight check at the entered
	/// cell and lets it show the notice and turn enemies. Then it drops the path commands up to and
	/// including the entered cell. Example: commands for cells A, B, C, D and entering B (index 1)
	/// leave 4 - 1 - 1 = 2 commands, C and D. Cells not on the path change nothing.
	/// </summary>
	public void OnPathNodeEnter(IgCoord nodeCoord, IgUnit unit)
	{
		if (IgSingletonMonoBehaviour<IgCombat>.i.IsTurnTeam(unit))
		{
			if (unit.alive && IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
			{
				UpdateCanAnyEnemySeeAlly(nodeCoord, showNotice: true, rotateEnemies: true);
			}
		}

		if (allyPath == null)
			return;

		int index = Array.FindIndex(allyPath, node => node.coordId == nodeCoord.id);
		if (index < 0)
			return;

		DrawCommand[] commands = allyPath;
		allyPath = new DrawCommand[allyPath.Length - index - 1];
		Array.Copy(commands, index + 1, allyPath, 0, allyPath.Length);

		UpdateMesh();
	}

	/// <summary>
	/// Lays one mark per cell, read as graph node indices, or as cell ids mapped through
	/// FindNodeIndexAt when isCoordid is true. When both an active ally and a target exist, the
	/// marks face from the ally toward the target plus 90°. The result goes into a pooled
	/// MeshObject and starts its own fade. Empty input returns at once.
	/// </summary>
	public void ShowAffectedBySkill(int[] _cells, IgGraph _graph, bool isCoordid = false)
	{
		if (_cells.Length == 0)
			return;

		DrawCommand[] commands = new DrawCommand[0];

		MeshId meshId = MeshId.AffectedBySkill;
		Color color = colorAffectedBySkill;
		float yaw = 0;

		if( IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != null && IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != null )
			yaw = 90 + IgMath.DirectionToYaw( IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy.position - IgSingletonMonoBehaviour<IgCombat>.i.activeAlly.position );

		foreach (int index in _cells)
		{
			if (!isCoordid)
			{
				AddCommand(ref commands, meshId, _graph[index].coord.id, color, _graph[index].position, yaw);
			}
			else
			{
				AddCommand(ref commands, meshId, index, color, _graph[_graph.FindNodeIndexAt(index)].position, yaw);
			}
		}

		// find available mesh object
		MeshObject targetMesh = null;
		foreach (MeshObject mesh in affectedBySkill)
		{
			if (mesh.isActive)
				continue;

			targetMesh = mesh;
			break;
		}

		// create new mesh if it hasn't been found
		if (targetMesh == null)
		{
			targetMesh = new MeshObject();
			affectedBySkill.Add(targetMesh);
		}

		targetMesh.Create("AffectedBySkill", CompileMesh(commands), materialAffectedBySkill, transform);
		targetMesh.StartAlphaAnimation(alphaAffectedBySkill);

		UpdateMesh();
	}

	/// <summary>
	/// Paused during deserialization. Otherwise it advances the skill-area fades, schedules a
	/// rebuild when either unit's ModTag changed, runs at most one rebuild per frame and spins the
	/// selector.
	/// </summary>
	private void Update()
	{
		if (LevelSerializer.IsDeserializing)
			return;

		foreach (MeshObject mesh in affectedBySkill)
		{
			mesh.UpdateTime();
		}

		IgUnit activeAlly = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
		IgUnit targetEnemy = IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy;
		// && binds tighter than ||, so this reads as (ally present and changed) or (enemy present
		// and changed).
		if (activeAlly != null && allyTag != activeAlly.ModTag() || targetEnemy != null && enemyTag != targetEnemy.ModTag())
		{
			NeedUpdateDrawData();
		}

		if (needUpdate)
		{
			needUpdate = false;
			UpdateDrawData();
		}

		// rotate enemy selector
		if (enemySelectorObject != null && targetEnemy != null && targetEnemy.alive)
		{
			// Mathf.Abs keeps the stored angle growing; the RPM sign is applied on the yaw below.
			// At 20 RPM and 60 fps that is about 2° per frame.
			float angleAbs = Mathf.Abs(Time.deltaTime * enemySelectorRPM * 360 / 60);
			enemySelectorAngle += angleAbs;
			enemySelectorAngle = IgMath.AngleNormalize(enemySelectorAngle);
			Vector3 eulers = enemySelectorObject.transform.eulerAngles;
			eulers.y = enemySelectorAngle * Mathf.Sign(enemySelectorRPM);
			enemySelectorObject.transform.eulerAngles = eulers;
		}
	}

	/// <summary>
	/// First of two stages: needUpdate makes Update rebuild the command arrays, and that rebuild
	/// sets dirty so LateUpdate rebuilds the mesh.
	/// </summary>
	private bool needUpdate = false;

	public void NeedUpdateDrawData()
	{
		needUpdate = true;
	}

	/// <summary>
	/// Clears every cached layer first so no stale overlay survives, but keeps the old path so it
	/// can be reused while the ally walks along it. On a turn that is not player-controlled it
	/// stops there, leaving every layer null.
	/// </summary>
	private void UpdateDrawData()
	{
		allySelect = null;
		attackRange = null;
		moveRange = null;
		closeAttack = null;
		canAttackCells = null;
		enemyCanSeeCells = null;

		DrawCommand[] oldPath = allyPath;
		allyPath = null;
		if (! IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
			return;
		IgUnit ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
		IgUnit enemy = IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy;

		allyTag = ( ally != null )? ally.ModTag() : IgModTag.zero;
		enemyTag = ( enemy != null )? enemy.ModTag() : IgModTag.zero;

		bool allyAlive = ( ally != null ) && ally.alive;
		bool enemyAlive = ( enemy != null ) && enemy.alive;

		// Ranges are built only for the focused unit, and only when it is the live active ally or
		// the target enemy.
		if ( unitInFocus == ally && allyAlive ) 
		{
			UpdateAllyRanges(unitInFocus);
			IgCombat.PathDetails activePath = IgSingletonMonoBehaviour<IgCombatUI>.i.activePath;
			if (activePath.IsValid() && activePath.path.Length > 1)
			{
				// A fresh path is built unless the planned path belongs to this ally and the ally
				// is walking; then the trimmed old path is kept, so walked cells do not reappear.
				if (activePath.unit != ally || !movingUnits.Contains(ally))
				{
					allyPath = BuildPath(activePath);
				}
				else
				{
					allyPath = oldPath;
				}
			}
			else
			{
				// With no usable path, the hovered cell, if valid, on the graph and not the ally's
				// own cell, gets a single grey SelectCell mark.
				if (IgSingletonMonoBehaviour<IgCombat>.i.activeCell >= 0 && IgSingletonMonoBehaviour<IgCombat>.i.activeCell < IgSingletonMonoBehaviour<IgGrid>.i.cellCount)
				{
					IgCoord cell = IgSingletonMonoBehaviour<IgGrid>.i[IgSingletonMonoBehaviour<IgCombat>.i.activeCell].coord;
					if (cell.isValid && cell != ally.coord)
					{
						IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
						int cellIndex = graph.FindNodeIndexAt(cell);
						if (cellIndex >= 0)
						{
							allyPath = new DrawCommand[] { new DrawCommand(MeshId.SelectCell, cell.id, colorPathUnavailable, graph[cellIndex].position, 0) };
						}
					}
				}
			}
		}
		else if ( unitInFocus == enemy ) 
		{
			if ( enemyAlive )
				UpdateEnemyRanges(unitInFocus);
		}

		// The ally selection mark is set whenever the active ally is alive, whichever unit is in
		// focus.
		if ( allyAlive )
			allySelect = new DrawCommand(MeshId.SelectAlly, ally.coord.id, colorAllySelect, ally.position, 0);

		UpdateMesh();
	}

	/// <summary>
	/// The silent sight check records the new ally's state without a notice, so only later changes
	/// raise one.
	/// </summary>
	private void OnChangeActiveAlly()
	{
		needUpdate = true;
		UpdateCanAnyEnemySeeAlly(null, false, false);
	}

	/// <summary>
	/// Resets the spin so a new target's selector starts from 0°.
	/// </summary>
	private void OnChangeTargetEnemy()
	{
		enemySelectorAngle = 0;
		needUpdate = true;
	}
	
	/// <summary>
	/// Returns true only if at least one enemy/ally pair is new since the set was last cleared, and
	/// records those pairs. Example: E1 and E2 see ally A, so the first call returns true; the same
	/// pair later returns false; E3 joining returns true again.
	/// </summary>
	private bool ProcessEnemiesSeeAlly(IgUnit ally, IgUnit[] enemies)
	{
		if (enemies == null)
			return false;
		bool enemyCanSeeAlly = false;

		foreach (IgUnit enemy in enemies)
		{
			var pair = new EnemySeenAlly(enemy, ally);
			if (!enemiesThatSeenAlly.Contains(pair))
			{
				enemyCanSeeAlly = true;
				enemiesThatSeenAlly.Add(pair);
			}
		}
		return enemyCanSeeAlly;
	}

	/// <summary>
	/// Checks sight at the given cell, or the ally's own cell when node is null. Enemies that see
	/// the ally are merged without duplicates with enemies the AI reports as alert to it. Enemies
	/// with a follow-path, move or special-move task queued are dropped. The notice and enemy
	/// turning happen only on a false-to-true change during a player-controlled turn, and each is
	/// gated by its flag.
	/// </summary>
	private void UpdateCanAnyEnemySeeAlly(IgCoord? node, bool showNotice, bool rotateEnemies)
	{
		IgUnit ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
		if (ally == null || !ally.alive)
			return;
		IgCoord coord = node ?? ally.coord;
		IgUnit[] enemies = IgSingletonMonoBehaviour<IgCombat>.i.GetEnemiesThatSeeTarget(coord, ally.team);

		// get other enemies that are in alert
		IgUnit[] enemiesBecauseAlert = IgSingletonMonoBehaviour<IgAi>.i.GetEnemiesThatSeeUnit(ally);

		// add these enemies to list
		if (enemiesBecauseAlert != null)
		{
			foreach ( IgUnit unit in enemiesBecauseAlert )
				IgUtils.ArrayAppendUnique( ref enemies, unit );
		}

		IgUtils.ArrayRemoveIf(
            ref enemies, 
            (IgUnit obj) => 
            {
                if( obj.taskQueue != null )
                {
                    bool hasMoveTask = 
                        obj.taskQueue.FindByType<IgAiTaskFollowPath>() != null ||
                        obj.taskQueue.FindByType<IgAiTaskMove>() != null ||
                        obj.taskQueue.FindByType<IgAiTaskSpecialMove>() != null;

                    return hasMoveTask;
                }
                else 
        		    return false;
            } );

		bool enemyCanSeeAlly = ProcessEnemiesSeeAlly(ally, enemies);


		if (!this.enemyCanSeeAlly)
		{
			if (enemyCanSeeAlly && IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
			{
				if (showNotice)
					IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(ally, new IgLocString(IgLocTag.TLP_NOTICED));
				if (rotateEnemies)
				{
					if (enemies != null)
					{
						foreach (IgUnit enemy in enemies)
						{
							enemy.FaceTarget(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(coord));
						}
					}
				}
			}
		}
		// Stored even when no notice was shown, so the next call compares against this result.
		this.enemyCanSeeAlly = enemyCanSeeAlly;
	}

	private void OnChangeWorld()
	{
		needUpdate = true;

		// The sight check runs only once the game state is at UpdateGame or later in the enum
		// order.
		if ( IgSingletonMonoBehaviour<IgGame>.i.gameState >= IgGame.GameState.UpdateGame )
			UpdateCanAnyEnemySeeAlly(null, true, true);
	}

	private void OnOneOfUnitsChange()
	{
		UpdateCanAnyEnemySeeAlly(null, true, true);
	}

	private void OnChangeUnitPoints(IgUnit unit, int amount, IgUnit.ChangePoints type)
	{
		if (unit == null)
			return;
		// Changes to any unit other than the active ally or the target enemy are ignored.
		if (unit != IgSingletonMonoBehaviour<IgCombat>.i.activeAlly && unit != IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy)
			return;
		needUpdate = true;
	}

	/// <summary>
	/// Clears moving units and focus, then refreshes only the mesh; the cached arrays stay until
	/// the next data rebuild.
	/// </summary>
	private void OnNextTurn()
	{
		movingUnits.Clear();
		unitInFocus = null;
		UpdateMesh();
	}

	/// <summary>
	/// With the pairs cleared, the silent check sets a baseline for the new turn without showing a
	/// notice.
	/// </summary>
	private void OnStartTurn()
	{
		enemiesThatSeenAlly.Clear();
		UpdateCanAnyEnemySeeAlly(null, false, false);
	}

	/// <summary>
	/// Hides the previous selector, then picks the default marker, or a boss marker when statId
	/// matches one of two ids ignoring case. The boss markers carry their own vertical offset,
	/// which UpdateMeshImpl applies. The selector field then points at the chosen template and
	/// shows it.
	/// </summary>
	private void CreateEnemySelector(IgUnit enemy)
	{
		if (enemySelectorObject != null)
			Util.SetActiveSafe(enemySelectorObject, false, true);
		enemySelectorOffset = 0;
		MeshId prefabId = MeshId.SelectEnemy;
		rotateEnemySelectorAlways = false;
		if (enemy.statId.EqualsIgnoreCase("ELDEDEX_BOSS_Machinegun"))
		{
			prefabId = MeshId.SelectEnemyBossDesperado;
			enemySelectorOffset = -0.05f;
			rotateEnemySelectorAlways = true;
		}
		else if (enemy.statId.EqualsIgnoreCase("KOR_BOSS_Grenade"))
		{
			prefabId = MeshId.SelectEnemyBossMoro;
			enemySelectorOffset = 0.1f;
			rotateEnemySelectorAlways = true;
		}
		enemySelectorObject = prefabs[(int)prefabId].prefab;
		if (enemySelectorObject != null)
			Util.SetActiveSafe(enemySelectorObject, true, true);
	}

	/// <summary>
	/// Old markers are removed first, so null or empty cells, or a null graph, simply clear them.
	/// Each cell gets a clone of bossAttackTargetPrefab parented to this object and placed at the
	/// node position. If no prefab is set, none are created.
	/// </summary>
	public void SetBossAttackCells(int[] cells, IgGraph graph)
	{
		UpdateMesh();
		DestroyBossAttackTargetObjects();

		if (cells == null || cells.Length == 0 || graph == null)
		{
			return;
		}

		if (bossAttackTargetPrefab == null)
		{
			return;
		}

		bossAttackTargetObjects = new GameObject[cells.Length];

		for (int i = 0; i < cells.Length; i++)
		{
			bossAttackTargetObjects[i] = Radical.AddChild(gameObject, bossAttackTargetPrefab.transform);
			if (bossAttackTargetObjects[i] == null)
			{
				continue;
			}
			IgGraph.Node node = graph[cells[i]];
			bossAttackTargetObjects[i].transform.position = node.position;
		}
	}

	private void DestroyBossAttackTargetObjects()
	{
		if (bossAttackTargetObjects == null)
		{
			return;
		}

		foreach (GameObject obj in bossAttackTargetObjects)
		{
			if (obj != null)
			{
				Util.DestroyImmediateSafe(obj);
			}
		}

		bossAttackTargetObjects = null;
	}

	/// <summary>
	/// Turns each marker's activation, not just its rendering, on or off with the cell-info
	/// setting.
	/// </summary>
	private void ShowBossAttackTargetObjects(bool show)
	{
		if (bossAttackTargetObjects == null)
		{
			return;
		}

		foreach (GameObject obj in bossAttackTargetObjects)
		{
			if (obj != null)
			{
				Util.SetActiveRecursivelySafe(obj, show);
			}
		}
	}

	/// <summary>
	/// Refocusing the same unit does nothing; any change schedules a full data rebuild.
	/// </summary>
	public void FocusOnUnit(IgUnit unit)
	{
		if (unit == unitInFocus)
			return;
		unitInFocus = unit;
		needUpdate = true;
	}

	/// <summary>
	/// coordId is a grid cell id; a null clas gives the generic spawn marker.
	/// </summary>
	public class EnemySpawnInfo
	{
		public int coordId;
		public IgUnit.Class? clas;
	}

	/// <summary>
	/// A struct uses field-by-field equality by default, so the HashSet treats the same enemy and
	/// ally pair as one entry.
	/// </summary>
	private struct EnemySeenAlly
	{
		public IgUnit enemy;
		public IgUnit ally;
		public EnemySeenAlly(IgUnit enemy, IgUnit ally)
		{
			this.enemy = enemy;
			this.ally = ally;
		}
	}

	/// <summary>
	/// Pooled fading overlay for ShowAffectedBySkill. It counts as active while it holds a mesh.
	/// Hide drops the mesh and makes it free for reuse, and Destroy also frees its material copy.
	/// </summary>
	private class MeshObject
	{
		public GameObject obj;
		public Mesh mesh;
		public float time;
		public float duration;
		public AnimationCurve alphaAnimation;

		/// <summary>
		/// A null mesh just hides the object. Otherwise the previous mesh is destroyed, and the
		/// child object is created once, with shadows off and its own material copy, then reused on
		/// later calls.
		/// </summary>
		public void Create(string name, Mesh newMesh, Material material, Transform transform)
		{
			if (newMesh == null)
			{
				Hide();
				return;
			}

			if (mesh != null)
				UnityEngine.Object.Destroy(mesh);

			mesh = newMesh;
			if (obj == null)
			{
				obj = new GameObject();
				obj.name = name;
				obj.transform.parent = transform;
				MeshRenderer mrenderer = obj.AddComponent<MeshRenderer>();
				mrenderer.castShadows = false;
				mrenderer.receiveShadows = false;
				mrenderer.sharedMaterial = new Material( material );
				// Alpha starts at 0 so nothing shows until UpdateTime writes the first value from
				// the curve.
				mrenderer.sharedMaterial.color = new Color( 0.5f, 0.5f, 0.5f, 0 );
				obj.AddComponent<MeshFilter>();
			}

			MeshFilter mfilter = obj.GetComponent<MeshFilter>();
			mfilter.sharedMesh = mesh;
			Util.SetActiveSafe(obj, true, true);
		}

		/// <summary>
		/// Destroying the mesh makes isActive false, which returns this object to the free pool.
		/// </summary>
		public void Hide()
		{
			if (obj != null)
			{
				Util.SetActiveSafe(obj, false, true);
				obj.GetComponent<MeshFilter>().sharedMesh = null;
			}
			IgUtils.SafeDestroy(ref mesh);
		}

		/// <summary>
		/// Uses immediate destruction because it is called from the owner's OnDestroy.
		/// </summary>
		public void Destroy()
		{
			if (obj != null)
			{
				obj.GetComponent<MeshFilter>().sharedMesh = null;
			}
			IgUtils.SafeDestroyImmediate(ref mesh);
			if ( obj != null && obj.renderer != null && obj.renderer.sharedMaterial != null ) {
				Util.DestroyImmediateSafe(obj.renderer.sharedMaterial);
				obj.renderer.sharedMaterial = null;
			}
			obj = null;
			alphaAnimation = null;
		}

		/// <summary>
		/// Duration is the last key's time, 3 for the default curve, and time restarts from 0 on
		/// each reuse.
		/// </summary>
		public void StartAlphaAnimation(AnimationCurve alpha)
		{
			alphaAnimation = alpha;
			int lastKeyId = alphaAnimation.keys.Length;
			duration = (lastKeyId > 0) ? alphaAnimation.keys[lastKeyId - 1].time : 0;
			time = 0;
		}

		/// <summary>
		/// Hide runs on the first frame time passes duration. After that, time &gt; duration stays
		/// true and every later call returns at once until StartAlphaAnimation resets time.
		/// Example: duration 3 hides at about 3.01.
		/// </summary>
		public void UpdateTime()
		{
			if (time > duration)
				return;

			time += Time.deltaTime;

			if (time <= duration)
			{
				if (mesh == null)
					return;
				if (obj == null)
					return;
				if (alphaAnimation == null)
					return;
				float alpha = alphaAnimation.Evaluate(time);
				obj.renderer.sharedMaterial.color = new Color(0.5f, 0.5f, 0.5f, alpha);
			}
			else
			{
				Hide();
			}
		}

		public bool isActive { get { return mesh != null; } }
	}


	/// <summary>
	/// Scratch buffers shared by all CompileMesh calls, cleared at the start of each call so they
	/// are not reallocated.
	/// </summary>
	private readonly List<Vector3> compileMeshVertices = new List<Vector3>();
	private readonly List<Vector2> compileMeshUVs = new List<Vector2>();
	private readonly List<Color> compileMeshColors = new List<Color>();
	private readonly List<int> compileMeshIndices = new List<int>();
}
