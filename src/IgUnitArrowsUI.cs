/*
 * During a player-controlled turn, draws arrows as quads in a single mesh on this object, one per
 * target point: living units not on the turn team, or enemy spawn cells when onUnits is false.
 * LateUpdate projects each target into UI space and clamps it to an inset UI rect. Points for
 * which TruncByRect returns true go to RecalculateArrow, which fills arrow slots in order.
 * Leftover slots are switched off, and the mesh is rebuilt only when something changed. The
 * material colour pulses between color1 and color2, and Awake must run first to create the mesh
 * and renderer.
 */
using System;
using UnityEngine;

public class IgUnitArrowsUI : MonoBehaviour {
	public Material material;
	public float arrowSize = 10f;
	public float updateThreshold = 0.01f;
	public Color color1 = Color.red;
	public Color color2 = Color.yellow;
	public float blinkPeriod = 1f;
	public bool onUnits = true;

	/// <summary>
	/// pt is the clamped UI point and rot the arrow's facing; updated marks slots whose quad must
	/// be rewritten this frame.
	/// </summary>
	private struct Arrow {
		public bool active;
		public bool updated;
		public Vector2 pt;
		public Quaternion rot;
	}

	/// <summary>
	/// Slots are refilled from index 0 in target order each frame; the array grows to the number of
	/// candidate targets and is emptied only when there is no spawn info.
	/// </summary>
	private Arrow[] arrows = new Arrow[16];
	private Mesh mesh;
	private MeshFilter meshFilter;
	private float time;

	public void Show(bool s)
	{
		this.SetActiveRecursivelySafe(s);
	}

	void LateUpdate()
	{
		IgCombat combat = IgCombat.i;
		IgCombatUI combatUI = IgCombatUI.i;
		if (combat == null || combatUI == null || combatUI.camera == null || !combatUI.camera.gameObject.IsActiveSafe())
			return;

		int ai = 0;
		bool changed = false;

		if (combat.turnTeam.isPlayerControlled) {
			Rect uiRect = combatUI.ScreenRect();
			// Inset by arrowSize so a quad of half-size arrowSize around a clamped point stays
			// inside; e.g. arrowSize 10 on a rect 0..800 wide limits x to 10..790.
			uiRect.xMin += arrowSize;
			uiRect.yMin += arrowSize;
			uiRect.xMax -= arrowSize;
			uiRect.yMax -= arrowSize;
			float camAspect = combatUI.camera.aspect;

			if (onUnits) {
				if (arrows.Length < IgUnit.units.Length)
					Array.Resize(ref arrows, IgUnit.units.Length);

				foreach (var unit in IgUnit.units) {
					if (!unit.alive)
						continue;
					if (unit.team == combat.turnTeam)
						continue;

					Vector2 uiPt = combatUI.WorldToUISpace(unit.transform.position);
					if (IgMath.TruncByRect(ref uiPt, uiRect)) {
						changed |= RecalculateArrow(ref ai, uiPt, camAspect);
					}
				}
			} else if (IgSceneUI.instance.enemiesSpawnInfo != null) {
				if (arrows.Length < IgSceneUI.instance.enemiesSpawnInfo.Count)
					Array.Resize(ref arrows, IgSceneUI.instance.enemiesSpawnInfo.Count);

				foreach (var spawn in IgSceneUI.instance.enemiesSpawnInfo) {
					Vector2 uiPt = combatUI.WorldToUISpace(IgGame.instance.grid.CalcCellCenter(spawn.coordId));
					if (IgMath.TruncByRect(ref uiPt, uiRect)) {
						changed |= RecalculateArrow(ref ai, uiPt, camAspect);
					}
				}
			} else {
				// No targets at all: every quad is dropped by forcing a rebuild with zero active
				// arrows.
				arrows = new Arrow[0];
				changed = true;
			}
		}

		// ai now counts filled slots; any slot past it that was active last frame is switched off
		// and forces a rebuild.
		int activeCount = ai;
		for (; ai < arrows.Length; ++ai) {
			if (arrows[ai].active)
				changed = true;
			arrows[ai].active = false;
		}

		if (changed) {
			var vertices = mesh.vertices;
			var uv = mesh.uv;
			var colors = mesh.colors;
			var triangles = mesh.triangles;

			bool topologyChanged = false;
			topologyChanged |= IgUtils.ArrayGrow(ref vertices, activeCount * 4);
			topologyChanged |= IgUtils.ArrayGrow(ref uv, activeCount * 4);
			topologyChanged |= IgUtils.ArrayGrow(ref colors, activeCount * 4);
			// Exactly six indices per active arrow, so quads beyond activeCount are no longer
			// drawn.
			Array.Resize(ref triangles, activeCount * 6);

			for (int i = 0; i < activeCount; ++i) {
				Arrow a = arrows[i];
				// An unmoved arrow keeps the vertices and indices already read back from the mesh.
				if (!a.updated)
					continue;

				int vi = i * 4;

				// Corners of a 2*arrowSize square, rotated by rot and moved to pt, in the same
				// order as the uv corners below.
				vertices[vi] = a.rot * new Vector3(-arrowSize, -arrowSize, 0.0f) + (Vector3)a.pt;
				vertices[vi + 1] = a.rot * new Vector3(arrowSize, -arrowSize, 0.0f) + (Vector3)a.pt;
				vertices[vi + 2] = a.rot * new Vector3(arrowSize, arrowSize, 0.0f) + (Vector3)a.pt;
				vertices[vi + 3] = a.rot * new Vector3(-arrowSize, arrowSize, 0.0f) + (Vector3)a.pt;

				uv[vi].Set(0.0f, 0.0f);
				uv[vi + 1].Set(1.0f, 0.0f);
				uv[vi + 2].Set(1.0f, 1.0f);
				uv[vi + 3].Set(0.0f, 1.0f);

				colors[vi] = Color.white;
				colors[vi + 1] = Color.white;
				colors[vi + 2] = Color.white;
				colors[vi + 3] = Color.white;

				int ti = i * 6;
				// Two triangles, 0-1-2 and 2-3-0, cover the quad.
				triangles[ti] = vi;
				triangles[ti + 1] = vi + 1;
				triangles[ti + 2] = vi + 2;
				triangles[ti + 3] = vi + 2;
				triangles[ti + 4] = vi + 3;
				triangles[ti + 5] = vi;
			}

			if (topologyChanged)
				mesh.Clear();
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.colors = colors;
			mesh.triangles = triangles;
		}

		// a runs 0..2 over one period and the lerp factor goes 0→1→0; e.g. blinkPeriod 1 and time
		// 0.75 give a 1.5 and factor 0.5.
		time += Time.deltaTime;
		if (time >= blinkPeriod)
			time = 0.0f;
		{
			float a = time / blinkPeriod * 2.0f;
			renderer.material.color = Color.Lerp(color1, color2, a <= 1.0f ? a : 2.0f - a);
		}
	}

	/// <summary>
	/// Rewrites the slot at index when it was inactive or its point moved beyond updateThreshold,
	/// returning true then; index always advances by one.
	/// </summary>
	bool RecalculateArrow(ref int index, Vector2 uiPt, float aspect)
	{
		bool changed = false;
		if (!arrows[index].active || !IgMath.CompareVectors(arrows[index].pt, uiPt, updateThreshold)) {
			arrows[index].active = true;
			arrows[index].updated = true;
			arrows[index].pt = uiPt;
			// Scaling y by the camera aspect, the arrow's local +y is turned toward the point's
			// direction from the UI origin; a point straight above (x 0, y > 0) gives 0 degrees.
			float angleZ = Mathf.Atan2(-uiPt.x, uiPt.y * aspect) * Mathf.Rad2Deg;
			arrows[index].rot = Quaternion.Euler(0f, 0f, angleZ);
			changed = true;
		} else {
			arrows[index].updated = false;
		}
		++index;
		return changed;
	}

	void Awake()
	{
		if (meshFilter == null)
			meshFilter = gameObject.AddComponent<MeshFilter>();
		if (renderer == null)
			gameObject.AddComponent<MeshRenderer>();
		if (mesh == null)
		    mesh = new Mesh();
		meshFilter.sharedMesh = mesh;
		renderer.sharedMaterial = material;
	}

	void OnDestroy()
	{
	}
}
