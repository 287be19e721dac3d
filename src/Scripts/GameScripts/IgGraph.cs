using UnityEngine;

using System;
using System.Collections.Generic;

// Graph of the battle grid: one node per grid cell (node index == grid cell index), so the
// movement graph and the visibility graph built from the same grid share their indices.
// A node belongs to the graph (isValid) if its cell can be walked (movement) or seen through
// (visibility); links join side neighbours that no fence separates.
public class IgGraph
{
	//--- public:

	public delegate bool NodeLockDelegate( int nodeIndex );

	public enum Kind {
		Movement,		// walkable cells; any enabled fence and the door fences block a step
		Visibility		// cells that are not opaque; tall enabled fences block the sight
	}

	public struct Node {

		public Node( IgCoord coord, Vector3 position, bool valid ) {
			this.coord = coord;
			this.position = position;
			this.valid = valid;
			north = east = south = west = -1;
		}

		public static readonly Node invalid = new Node( IgCoord.invalid, Vector3.zero, false );

		public IgCoord coord;
		public Vector3 position;

		// indices of the linked neighbour nodes, -1 if there is no way to that side
		public int north;
		public int east;
		public int south;
		public int west;

		bool valid;

		public bool isValid { get { return valid; } }

		public int Neighbour( IgSide side ) {
			switch ( side ) {
				case IgSide.North: return north;
				case IgSide.East: return east;
				case IgSide.South: return south;
				default: return west;
			}
		}

		internal void SetNeighbour( IgSide side, int index ) {
			switch ( side ) {
				case IgSide.North: north = index; break;
				case IgSide.East: east = index; break;
				case IgSide.South: south = index; break;
				default: west = index; break;
			}
		}

		public int[] validNeighbours {
			get {
				int[] result = new int[4];
				int count = 0;
				for ( int side = 0; side < 4; ++side ) {
					int n = Neighbour( (IgSide)side );
					if ( n != -1 )
						result[count++] = n;
				}
				Array.Resize( ref result, count );
				return result;
			}
		}
	}

	// Replaces the lock delegate of a graph while it lives: using (new IgGraph.ReplaceNodeLockDelegate(graph, id => ...)) { ... }
	public class ReplaceNodeLockDelegate : IDisposable {

		readonly IgGraph graph;
		readonly NodeLockDelegate previous;

		public ReplaceNodeLockDelegate( IgGraph graph, NodeLockDelegate nodeLock ) {
			this.graph = graph;
			previous = graph.GetNodeLockDelegate();
			graph.SetNodeLockDelegate( nodeLock );
		}

		public void Dispose() {
			graph.SetNodeLockDelegate( previous );
		}
	}

	public IgGraph( IgGrid grid, Kind kind ) {
		this.grid = grid;
		this.kind = kind;

		nodes = new Node[grid.cellCount];
		for ( int i = 0; i < nodes.Length; ++i ) {
			IgGrid.Cell cell = grid[i];
			nodes[i] = new Node( cell.coord, grid.CalcCellCenterByIndex( i ), IsNodeCell( cell ) );
		}

		UpdateFences();
	}

	public readonly Kind kind;

	// Links the nodes again after fences or doors changed.
	public void UpdateFences() {
		for ( int i = 0; i < nodes.Length; ++i ) {
			if ( !nodes[i].isValid )
				continue;
			for ( int side = 0; side < 4; ++side )
				nodes[i].SetNeighbour( (IgSide)side, FindLink( i, (IgSide)side ) );
		}
	}

	//node queries:

	public int nodeCount { get { return nodes.Length; } }

	public Node this[ int index ] { get { return nodes[index]; } }

	public int FindNodeIndexAt( IgCoord coord ) {
		return FindNodeIndexAt( coord.id );
	}

	public int FindNodeIndexAt( int cellId ) {
		return ValidIndex( grid.FindCellIndexById( cellId ) );
	}

	public int FindNodeIndexAt( Vector3 position ) {
		return ValidIndex( grid.FindCellIndexAt( position ) );
	}

	public Vector3 GetNodePosition( int index ) {
		return nodes[index].position;
	}

	//locks:

	public NodeLockDelegate GetNodeLockDelegate() {
		return nodeLock;
	}

	public void SetNodeLockDelegate( NodeLockDelegate nodeLock ) {
		this.nodeLock = nodeLock;
	}

	public bool IsNodeLocked( int index ) {
		return nodeLock( index );
	}

	//searches:

	// Shortest walk from start to goal through the nodes that are not locked (the start node is where
	// the walker stands and is never checked). path runs from start to goal, both included.
	public bool FindPath( int start, int goal, out int[] path ) {
		path = new int[0];
		if ( !IsValidIndex( start ) || !IsValidIndex( goal ) )
			return false;
		if ( start != goal && IsNodeLocked( goal ) )
			return false;

		int[] parents = new int[nodes.Length];
		for ( int i = 0; i < parents.Length; ++i )
			parents[i] = -1;
		parents[start] = start;

		Queue<int> open = new Queue<int>();
		open.Enqueue( start );
		while ( open.Count > 0 && parents[goal] == -1 ) {
			int current = open.Dequeue();
			for ( int side = 0; side < 4; ++side ) {
				int n = nodes[current].Neighbour( (IgSide)side );
				if ( n == -1 || parents[n] != -1 || IsNodeLocked( n ) )
					continue;
				parents[n] = current;
				open.Enqueue( n );
			}
		}

		if ( parents[goal] == -1 )
			return false;

		List<int> reversed = new List<int>();
		for ( int n = goal; n != start; n = parents[n] )
			reversed.Add( n );
		reversed.Add( start );
		reversed.Reverse();
		path = reversed.ToArray();
		return true;
	}

	public bool FindPath( Vector3 from, Vector3 to, out int[] path ) {
		return FindPath( FindNodeIndexAt( from ), FindNodeIndexAt( to ), out path );
	}

	// Nodes within the given number of steps from start, start included, walking only through
	// nodes that isLocked lets pass (the start itself too).
	public IgIntSet FindReachableNodes( IgCoord start, int steps, Func<int, bool> isLocked ) {
		IgIntSet result = new IgIntSet();
		int startIndex = FindNodeIndexAt( start );
		if ( startIndex == -1 || isLocked( startIndex ) )
			return result;

		result.Add( startIndex );
		List<int> front = new List<int> { startIndex };
		for ( int step = 0; step < steps && front.Count > 0; ++step ) {
			List<int> next = new List<int>();
			foreach ( int current in front ) {
				for ( int side = 0; side < 4; ++side ) {
					int n = nodes[current].Neighbour( (IgSide)side );
					if ( n == -1 || result.Contains( n ) || isLocked( n ) )
						continue;
					result.Add( n );
					next.Add( n );
				}
			}
			front = next;
		}
		return result;
	}

	// The nearest node (in steps) that acceptable takes, walking from start through the nodes
	// that canPass lets through; -1 if there is none. acceptStart: the start itself may be the answer.
	public int FindNearestAcceptableNode( int start, Func<Node, bool> acceptable, Func<int, bool> canPass, bool acceptStart = true ) {
		if ( !IsValidIndex( start ) )
			return -1;

		bool[] visited = new bool[nodes.Length];
		visited[start] = true;
		Queue<int> open = new Queue<int>();
		open.Enqueue( start );
		while ( open.Count > 0 ) {
			int current = open.Dequeue();
			if ( ( current != start || acceptStart ) && acceptable( nodes[current] ) )
				return current;
			for ( int side = 0; side < 4; ++side ) {
				int n = nodes[current].Neighbour( (IgSide)side );
				if ( n == -1 || visited[n] || !canPass( n ) )
					continue;
				visited[n] = true;
				open.Enqueue( n );
			}
		}
		return -1;
	}

	// The node of cells nearest in steps to from, walking past the nodes that isLocked holds;
	// distance is its number of steps. Node.invalid if none can be reached.
	public Node FindNearestNode( IgCoord from, IgCoord[] cells, Func<int, bool> isLocked, out int distance ) {
		distance = int.MaxValue;
		int start = FindNodeIndexAt( from );
		if ( start == -1 || cells == null || cells.Length == 0 )
			return Node.invalid;

		HashSet<int> targets = new HashSet<int>();
		foreach ( IgCoord c in cells )
			targets.Add( c.id );

		int[] steps = new int[nodes.Length];
		for ( int i = 0; i < steps.Length; ++i )
			steps[i] = -1;
		steps[start] = 0;
		Queue<int> open = new Queue<int>();
		open.Enqueue( start );
		while ( open.Count > 0 ) {
			int current = open.Dequeue();
			if ( targets.Contains( nodes[current].coord.id ) ) {
				distance = steps[current];
				return nodes[current];
			}
			for ( int side = 0; side < 4; ++side ) {
				int n = nodes[current].Neighbour( (IgSide)side );
				if ( n == -1 || steps[n] != -1 || isLocked( n ) )
					continue;
				steps[n] = steps[current] + 1;
				open.Enqueue( n );
			}
		}
		return Node.invalid;
	}

	// The free neighbour of a node that lies farthest from point (on the ground plane), skipping
	// the excluded nodes; -1 if there is none.
	public int FindFarthermostNeighbour( int index, Vector3 point, ICollection<int> excluded ) {
		if ( !IsValidIndex( index ) )
			return -1;

		int result = -1;
		float maxDistance = -1;
		foreach ( int n in nodes[index].validNeighbours ) {
			if ( ( excluded != null && excluded.Contains( n ) ) || IsNodeLocked( n ) )
				continue;
			Vector3 delta = nodes[n].position - point;
			float distance = delta.x * delta.x + delta.z * delta.z;
			if ( distance > maxDistance ) {
				maxDistance = distance;
				result = n;
			}
		}
		return result;
	}

	// One step to the given side: the neighbour node, or -1 if there is no way or it is locked.
	public int TryStep( int index, IgSide side ) {
		if ( !IsValidIndex( index ) )
			return -1;
		int n = nodes[index].Neighbour( side );
		if ( n == -1 || IsNodeLocked( n ) )
			return -1;
		return n;
	}

	// Whether the straight line between the centres of two cells runs through the graph: every cell it
	// crosses is an unlocked node and every border it crosses is linked. On the visibility graph this
	// is the line of sight, on the movement graph a straight walk. Where the line passes exactly
	// through a corner, either way round the corner will do.
	public bool CheckLine( IgCoord from, IgCoord to ) {
		int start = FindNodeIndexAt( from );
		int goal = FindNodeIndexAt( to );
		if ( start == -1 || goal == -1 || IsNodeLocked( start ) || IsNodeLocked( goal ) )
			return false;

		int dx = to.col - from.col;
		int dy = to.row - from.row;
		int nx = Mathf.Abs( dx );
		int ny = Mathf.Abs( dy );
		IgSide sideX = dx >= 0 ? IgSide.East : IgSide.West;
		IgSide sideY = dy >= 0 ? IgSide.North : IgSide.South;

		int current = start;
		int ix = 0, iy = 0;
		while ( ix < nx || iy < ny ) {
			// compare where the line meets the next vertical and the next horizontal border
			long tx = (long)( 1 + 2 * ix ) * ny;
			long ty = (long)( 1 + 2 * iy ) * nx;
			if ( ix < nx && iy < ny && tx == ty ) {
				int corner = StepFree( StepFree( current, sideX ), sideY );
				if ( corner == -1 )
					corner = StepFree( StepFree( current, sideY ), sideX );
				current = corner;
				++ix;
				++iy;
			} else if ( iy >= ny || ( ix < nx && tx < ty ) ) {
				current = StepFree( current, sideX );
				++ix;
			} else {
				current = StepFree( current, sideY );
				++iy;
			}
			if ( current == -1 )
				return false;
		}
		return current == goal;
	}

	// Points for a unit to walk a path along: the centre of the start node, the middle of each border the path
	// crosses and the centre of the goal node, so a turn cuts across its corner node. nodeIds holds for each point
	// the node the walker is in up to that point: passing a border it enters the node of the next point
	// (IgAiTaskFollowPath charges a step and calls OnNodeEnter there).
	public void OptimizeMovePath( int[] path, out Vector3[] nodePositions, out int[] nodeIds ) {
		nodePositions = new Vector3[path.Length + 1];
		nodeIds = new int[path.Length + 1];

		nodePositions[0] = nodes[path[0]].position;
		nodeIds[0] = path[0];
		for ( int i = 1; i < path.Length; ++i ) {
			nodePositions[i] = ( nodes[path[i - 1]].position + nodes[path[i]].position ) * 0.5f;
			nodeIds[i] = path[i - 1];
		}
		nodePositions[path.Length] = nodes[path[path.Length - 1]].position;
		nodeIds[path.Length] = path[path.Length - 1];
	}

	//--- private:

	readonly IgGrid grid;

	readonly Node[] nodes;

	NodeLockDelegate nodeLock = delegate( int nodeIndex ) { return false; };

	bool IsNodeCell( IgGrid.Cell cell ) {
		if ( kind == Kind.Movement )
			return cell.type == IgGrid.Cell.Type.Walkable;
		return cell.type != IgGrid.Cell.Type.NotWalkableOpaque;
	}

	bool IsValidIndex( int index ) {
		return index >= 0 && index < nodes.Length && nodes[index].isValid;
	}

	int ValidIndex( int index ) {
		return IsValidIndex( index ) ? index : -1;
	}

	int StepFree( int index, IgSide side ) {
		return index == -1 ? -1 : TryStep( index, side );
	}

	int FindLink( int index, IgSide side ) {
		IgCoord from = nodes[index].coord;
		IgCoord to = from.NeighbourCoord( side );
		int n = ValidIndex( grid.FindCellIndexById( to.id ) );
		if ( n == -1 )
			return -1;

		int fence = grid.FindFence( from, to );
		if ( fence != -1 ) {
			if ( grid.IsFenceEnabled( fence ) && ( kind == Kind.Movement || grid.IsTallFence( fence ) ) )
				return -1;
			// a door fence closes one way (or both) for the walkers
			if ( kind == Kind.Movement && grid.IsDoorFence( fence, from, to ) )
				return -1;
		}

		// cells that drop objects fence in (IgSkill.DropObject.noFencePass) can't be walked into or out of
		if ( kind == Kind.Movement && IgSingletonMonoBehaviour<IgCombat>.isInstantiated ) {
			IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;
			if ( combat.IsBlockedFenceWalkableNodes( index ) || combat.IsBlockedFenceWalkableNodes( n ) )
				return -1;
		}

		return n;
	}
}
