using System;
using System.Linq;
using Xunit;

public class GraphTests : GameTest
{
	static int[] Sorted(IgIntSet nodes)
	{
		// The nodes are sorted so the comparison does not depend on the set's order.
		return nodes.OrderBy(n => n).ToArray();
	}

	static int[] Nodes(BattleScene level, params (int row, int col)[] cells)
	{
		return cells.Select(c => level.Node(c.row, c.col)).OrderBy(n => n).ToArray();
	}

	[Fact]
	public void PathGoesRoundFencesAndLockedNodes()
	{
		// fences between the columns 1 and 2 but on the north row
		BattleScene level = new BattleScene(new[] { "....", "....", "...." }, BattleScene.Fence(0, 1, 0, 2), BattleScene.Fence(1, 1, 1, 2));
		IgGraph graph = level.game.graph;
		int[] path;

		Assert.True(graph.FindPath(level.Node(0, 1), level.Node(0, 2), out path));
		Assert.Equal(new[] { level.Node(0, 1), level.Node(1, 1), level.Node(2, 1), level.Node(2, 2), level.Node(1, 2), level.Node(0, 2) }, path);

		// a lock put on the graph for a while, as the combat and the mission scripts do
		using(new IgGraph.ReplaceNodeLockDelegate(graph, id => id == level.Node(2, 2)))
			Assert.False(graph.FindPath(level.Node(0, 1), level.Node(0, 2), out path));
		using(new IgGraph.ReplaceNodeLockDelegate(graph, id => id == level.Node(0, 2)))
			Assert.False(graph.FindPath(level.Node(0, 1), level.Node(0, 2), out path));
		// Disposing the replacement puts the earlier lock delegate back.
		Assert.True(graph.FindPath(level.Node(0, 1), level.Node(0, 2), out path));

		// the game locks the cells the units stand in, but for the start of the walker
		level.Unit(2, 2);
		Assert.False(graph.FindPath(level.Node(0, 1), level.Node(0, 2), out path));
		Assert.True(graph.FindPath(level.Node(2, 2), level.Node(0, 2), out path));
		// (2,2), (1,2) and (0,2): the walker's own cell counts in the path.
		Assert.Equal(3, path.Length);
	}

	[Fact]
	public void ReachableNodesCountTheStepsPastFencesCellsAndUnits()
	{
		// the cell (1,1) can't be walked, a fence stands between (0,1) and (0,2)
		BattleScene level = new BattleScene(new[] { "....", ".o..", "...." }, BattleScene.Fence(0, 1, 0, 2));
		IgGraph graph = level.game.graph;
		IgUnit walker = level.Unit(0, 0);
		int start = graph.FindNodeIndexAt(walker.coord);
		// as the combat and the scene UI ask for them: the walker's own node is not locked for it
		Func<int, bool> locked = id => id != start && graph.GetNodeLockDelegate()(id);

		// At 2 steps, (2,1) is missing: it takes 3 steps by way of (1,0) and (2,0), so steps are
		// orthogonal only. (0,2) lies behind the fence.
		Assert.Equal(Nodes(level, (0, 0), (1, 0), (0, 1), (2, 0)), Sorted(graph.FindReachableNodes(walker.coord, 2, locked)));
		Assert.Equal(Nodes(level, (0, 0), (1, 0), (0, 1), (2, 0), (2, 1)), Sorted(graph.FindReachableNodes(walker.coord, 3, locked)));

		level.Unit(1, 0);
		// The unit at (1,0) cuts off everything beyond it, leaving only (0,1).
		Assert.Equal(Nodes(level, (0, 0), (0, 1)), Sorted(graph.FindReachableNodes(walker.coord, 3, locked)));
	}

	[Fact]
	public void LineOfSightPassesLowFencesAndClearCellsOnly()
	{
		// an opaque cell at (1,2) and a cell seen through at (0,1); a tall fence on the north row, a low one on the south row
		BattleScene level = new BattleScene(new[] { ".....", "..#..", ".o..." }, BattleScene.Fence(2, 1, 2, 2, true), BattleScene.Fence(0, 2, 0, 3));

		Assert.True(IgCombat.CheckVisibility(new IgCoord(0, 0), new IgCoord(0, 4)));
		Assert.False(IgCombat.CheckVisibility(new IgCoord(1, 0), new IgCoord(1, 4)));
		Assert.False(IgCombat.CheckVisibility(new IgCoord(2, 0), new IgCoord(2, 4)));

		// a line through a corner passes if either way round it is clear
		Assert.True(IgCombat.CheckVisibility(new IgCoord(1, 3), new IgCoord(2, 2)));
		// From (1,1), (1,2) is opaque and the other way crosses the tall fence.
		Assert.False(IgCombat.CheckVisibility(new IgCoord(1, 1), new IgCoord(2, 2)));
	}
}
