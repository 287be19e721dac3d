using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneUITests : GameTest
{
	static readonly string[] pieces = { "SelectCharPlane", "SelectGridPlane", "TrackPlane", "TrackCornerPlane", "TrackCorner2Plane", "ZoneEnemySidePlane", "ZoneEnemyCornerPlane", "ZoneEnemyCorner2Plane", "NavPointsPlane", "NavPointsAttacPlane", "NavPointsSensorPlane", "SpecAttackPlane", "AffectedBySkill" };

	readonly BattleScene level;
	readonly IgSceneUI ui;
	readonly IgUnit ally;
	readonly IgUnit enemy;

	// A battle level with its overlay, the combat started, a soldier of the player with 24 points (4 steps) at (0,0)
	// and a bandit at (2,6). The overlay's pieces are art: here each is a flat square of one by one around its origin.
	public SceneUITests()
	{
		foreach(string piece in pieces)
		{
			// Corners at ±0.5 give a diagonal of √2, the size Pieces checks each piece against.
			Mesh square = new Mesh { vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f) }, uv = new Vector2[4], triangles = new[] { 0, 1, 2, 0, 2, 3 } };
			((GameObject)Resources.Load("Prefabs/Path/" + piece)).GetComponent<MeshFilter>().sharedMesh = square;
		}
		level = new BattleScene(new[] { "..........", ".##.......", ".........." });
		level.combat.OnStart("", 0);
		ui = IgSceneUI.i;
		// The overlay is switched on so it draws.
		ui.enabled = true;
		ally = level.Spawn("CHA_Assault_1", level.game.GetPlayerTeam(), 0, 0);
		enemy = level.Spawn("ENM_BanditHood", level.game.GetAITeam(), 2, 6);
		EngineHost.RunFrames(1);
	}

	// The cells under the pieces of the overlay's mesh of the colour (each piece four corners around its cell's centre)
	IgCoord[] Cells(Color color)
	{
		return Pieces(ui.GetComponent<MeshFilter>().sharedMesh, color).Select(p => level.grid.RemapToCoord(p)).ToArray();
	}

	static Vector3[] Pieces(Mesh mesh, Color color)
	{
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		Assert.Equal(0, vertices.Length % 4);
		List<Vector3> result = new List<Vector3>();
		for(int i = 0; i < vertices.Length; i += 4)
		{
			Vector3 center = (vertices[i] + vertices[i + 1] + vertices[i + 2] + vertices[i + 3]) / 4;
			// A diagonal of √2 shows the four vertices are one unscaled square piece.
			Assert.Equal(Mathf.Sqrt(2), (vertices[i] - vertices[i + 2]).magnitude, 3);
			// A piece's first vertex colour stands for the whole piece.
			if(colors[i] == color)
				result.Add(center);
		}
		return result.ToArray();
	}

	static IgCoord[] Coords(params (int row, int col)[] cells)
	{
		return cells.Select(c => new IgCoord(c.row, c.col)).ToArray();
	}

	static void SameCells(IgCoord[] expected, IgCoord[] actual)
	{
		// Both sides are sorted by id so the order the pieces are drawn in does not matter.
		Assert.Equal(expected.OrderBy(c => c.id), actual.OrderBy(c => c.id));
	}

	// The player selects the soldier, then a cell (as the combat HUD does): the overlay shows where it stands, the
	// cells it can reach, its fists' cells, where it can shoot the bandit from, and the path to the cell
	[Fact]
	public void OverlayShowsTheSelectedUnitsRangesAndPath()
	{
		level.game.SelectAlly(ally);
		ui.FocusOnUnit(ally);
		EngineHost.RunFrames(2);

		SameCells(Coords((0, 0)), Cells(ui.colorAllySelect));
		// With 4 steps and walls at (1,1) and (1,2), (0,4), (1,3) and (2,2) are each four steps
		// away; the unit's own cell is not in the range.
		SameCells(Coords((0, 1), (0, 2), (0, 3), (0, 4), (1, 0), (1, 3), (2, 0), (2, 1), (2, 2)), Cells(ui.colorMoveRange));
		SameCells(Coords((0, 1), (1, 0)), Cells(ui.colorAllyFists));
		// where it can still shoot the bandit from after its walk
		SameCells(Coords((0, 3), (2, 1)), Cells(ui.colorCanAttack));

		IgCombatUI.i.SelectCell(level.grid.FindCellIndexById(new IgCoord(2, 4).id), false);
		EngineHost.RunFrames(2);
		IgCombat.PathDetails path = IgCombatUI.i.activePath;
		// Skip(1) drops the start cell, leaving the six steps to (2,4).
		IgCoord[] way = path.path.Skip(1).Select(n => level.game.graph[n].coord).ToArray();
		Assert.Equal(6, way.Length);
		Assert.Equal(new IgCoord(2, 4), way[5]);
		// The 24 points pay for the first four steps, the last two not; the unit's own cell may
		// also carry the path colour and is left out.
		SameCells(way.Take(4).ToArray(), Cells(ui.colorPathAvailable).Where(c => c != ally.coord).ToArray());
		SameCells(way.Skip(4).ToArray(), Cells(ui.colorPathUnavailable));
	}

	// Each piece of a range's contour stands on a corner of the grid between cells in reach and cells out of it (or
	// the level's edge), one piece on each such corner
	void ContourRunsRound(IgIntSet nodes, IEnumerable<Vector3> pieces)
	{
		HashSet<IgCoord> zone = new HashSet<IgCoord>(nodes.Select(n => level.game.visibility[n].coord));
		List<Vector3> corners = new List<Vector3>();
		// A 3 by 10 grid has 4 by 11 corners; corner (row, col) lies at world (col*2, row*2),
		// cells being 2 units wide.
		for(int row = 0; row <= 3; ++row)
		{
			for(int col = 0; col <= 10; ++col)
			{
				// Cells past the grid's edge are never in the zone, so the edge counts as out of
				// reach.
				int inside = new[] { new IgCoord(row - 1, col - 1), new IgCoord(row - 1, col), new IgCoord(row, col - 1), new IgCoord(row, col) }.Count(zone.Contains);
				if(inside > 0 && inside < 4)
					corners.Add(new Vector3(col * 2, 0, row * 2));
			}
		}
		Assert.NotEmpty(corners);
		// Positions are rounded so float noise in the mesh does not fail the comparison.
		Assert.Equal(corners.OrderBy(v => v.x).ThenBy(v => v.z), pieces.Select(v => new Vector3(Mathf.Round(v.x), v.y, Mathf.Round(v.z))).OrderBy(v => v.x).ThenBy(v => v.z));
	}

	// The shooting range of the unit in focus is drawn as a contour round the cells its main weapon reaches; an enemy
	// in focus shows its own, and the cells it walks to with all its points (three steps), spent or not
	[Fact]
	public void RangeContourRunsRoundTheCellsInReach()
	{
		level.game.SelectAlly(ally);
		ui.FocusOnUnit(ally);
		EngineHost.RunFrames(2);
		Mesh mesh = ui.GetComponent<MeshFilter>().sharedMesh;
		ContourRunsRound(level.game.BuildAttackZone(ally.coord, 5), Pieces(mesh, ui.colorAllyAttackRange));

		// With no points the enemy's walk range is still shown in full.
		enemy.SetupActionPoints(0);
		level.combat.SelectTargetEnemy(enemy);
		ui.FocusOnUnit(enemy);
		EngineHost.RunFrames(2);
		mesh = ui.GetComponent<MeshFilter>().sharedMesh;
		// the cells the enemy sees have the colour of its range, but stand at the cells' centres
		ContourRunsRound(level.game.BuildAttackZone(enemy.coord, 4), Pieces(mesh, ui.colorEnemyAttackRange).Where(p => Mathf.Round(p.x) % 2 == 0));
		// The cells within three steps of (2,6), less its own cell.
		SameCells(Coords((0, 5), (0, 6), (0, 7), (1, 4), (1, 5), (1, 6), (1, 7), (1, 8), (2, 3), (2, 4), (2, 5), (2, 7), (2, 8), (2, 9)), Cells(ui.colorMoveRange));
		Assert.Empty(Cells(ui.colorCanAttack));
	}

	// While the unit walks its path it is shown neither selected nor with its ranges, and each cell it enters leaves
	// the path; at its end the ranges come back round its new cell with the points it has left
	[Fact]
	public void WalkingUnitLeavesItsPathBehind()
	{
		level.game.SelectAlly(ally);
		ui.FocusOnUnit(ally);
		EngineHost.RunFrames(2);
		// a double tap on the cell: the path is shown and walked
		IgCombatUI.i.SelectCell(level.grid.FindCellIndexById(new IgCoord(0, 3).id), true);
		List<string> shown = new List<string>();
		// Runs until an empty path has been recorded, at most 120 frames.
		for(int frame = 0; frame < 120 && (shown.Count == 0 || shown[shown.Count - 1] != ""); ++frame)
		{
			EngineHost.RunFrame();
			IgCoord[] path = Cells(ui.colorPathAvailable).Where(c => c != new IgCoord(0, 0)).ToArray();
			// The full path has three cells, so fewer means the walk has begun.
			if(path.Length < 3)
			{
				Assert.Empty(Cells(ui.colorMoveRange));
				Assert.DoesNotContain(ally.coord, Cells(ui.colorAllySelect));
			}
			string cells = string.Join(" ", path.Select(c => c.row + "," + c.col));
			if(shown.Count == 0 || shown[shown.Count - 1] != cells)
				shown.Add(cells);
		}
		Assert.Equal(new[] { "0,1 0,2 0,3", "0,2 0,3", "0,3", "" }, shown);

		EngineHost.RunFrames(10);
		Assert.Equal(new IgCoord(0, 3), ally.coord);
		Assert.Contains(new IgCoord(0, 3), Cells(ui.colorAllySelect));
		// Three steps spend 15 of 24 points; the 9 left pay for one more step, to the neighbours
		// of (0,3).
		SameCells(Coords((0, 2), (0, 4), (1, 3)), Cells(ui.colorMoveRange));
	}

	// A skill's hit marks its cells with a mesh of their own that fades out along its curve and then hides; the next
	// hit takes a hidden mesh again, one that still shows stays
	[Fact]
	public void HitCellsAreMarkedForAWhile()
	{
		// The mark's fade is read from this material's colour alpha.
		ui.materialAffectedBySkill = new Material(Shader.Find("Diffuse"));
		IgGraph graph = level.game.visibility;
		int[] cells = { graph.FindNodeIndexAt(new IgCoord(2, 6)), graph.FindNodeIndexAt(new IgCoord(2, 5)), graph.FindNodeIndexAt(new IgCoord(1, 6)) };
		ui.ShowAffectedBySkill(cells, graph);
		EngineHost.RunFrames(1);
		Transform marks = ui.transform.Find("AffectedBySkill");
		Assert.True(marks.gameObject.activeSelf);
		Mesh mesh = marks.GetComponent<MeshFilter>().sharedMesh;
		SameCells(Coords((2, 6), (2, 5), (1, 6)), Pieces(mesh, ui.colorAffectedBySkill).Select(p => level.grid.RemapToCoord(p)).ToArray());
		Assert.InRange(marks.renderer.sharedMaterial.color.a, 0.9f, 1f);

		EngineHost.RunFrames(45);
		// Forty-five frames in, the mark is halfway through its fade.
		Assert.InRange(marks.renderer.sharedMaterial.color.a, 0.3f, 0.7f);
		ui.ShowAffectedBySkill(new[] { graph.FindNodeIndexAt(new IgCoord(0, 0)) }, graph);
		EngineHost.RunFrames(1);
		// A hit while the first mark still shows takes a second mesh.
		Assert.Equal(2, ui.transform.Cast<Transform>().Count(t => t.name == "AffectedBySkill" && t.gameObject.activeSelf));

		EngineHost.RunFrames(60);
		Assert.False(marks.gameObject.activeSelf);
		// A mark that has faded is hidden and loses its mesh.
		Assert.Null(marks.GetComponent<MeshFilter>().sharedMesh);
		ui.ShowAffectedBySkill(new[] { graph.FindNodeIndexAt(new IgCoord(1, 0)) }, graph);
		EngineHost.RunFrames(1);
		Assert.True(marks.gameObject.activeSelf);
		// The hidden mark is reused, so there are still only two.
		Assert.Equal(2, ui.transform.Cast<Transform>().Count(t => t.name == "AffectedBySkill"));
	}
}
