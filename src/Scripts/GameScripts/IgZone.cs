using UnityEngine;

using System;
using System.Collections.Generic;

// A set of grid cells placed in a scene (door, trigger, spawn, shadow and skill zones).
[SaveGameSerialize]
public class IgZone : MonoBehaviour {

	//--- public:

	public IgCoord[] cells = new IgCoord[0];

	[DoNotSerialize]
	public int[] CellIds {
		get {
			if ( cells == null )
				return new int[0];
			int[] ids = new int[cells.Length];
			for ( int i = 0; i < cells.Length; ++i )
				ids[i] = cells[i].id;
			return ids;
		}
	}

	public bool Check( IgCoord coord ) {
		if ( cells == null )
			return false;
		for ( int i = 0; i < cells.Length; ++i ) {
			if ( cells[i] == coord )
				return true;
		}
		return false;
	}

	public void Add( IgCoord coord ) {
		if ( Check( coord ) )
			return;
		if ( cells == null )
			cells = new IgCoord[0];
		Array.Resize( ref cells, cells.Length + 1 );
		cells[cells.Length - 1] = coord;
	}

	public void Clear() {
		cells = new IgCoord[0];
	}

	// The cell of the zone nearest to its middle.
	public IgCoord NearestToCenterCell() {
		if ( cells == null || cells.Length == 0 )
			return IgCoord.invalid;

		float row = 0, col = 0;
		foreach ( IgCoord c in cells ) {
			row += c.row;
			col += c.col;
		}
		row /= cells.Length;
		col /= cells.Length;

		IgCoord result = cells[0];
		float best = float.MaxValue;
		foreach ( IgCoord c in cells ) {
			float d = ( c.row - row ) * ( c.row - row ) + ( c.col - col ) * ( c.col - col );
			if ( d < best ) {
				best = d;
				result = c;
			}
		}
		return result;
	}

	// The cell of the zone nearest to coord in Manhattan distance.
	public IgCoord NearestManhattan( IgCoord coord ) {
		if ( cells == null || cells.Length == 0 )
			return IgCoord.invalid;

		IgCoord result = cells[0];
		int best = int.MaxValue;
		foreach ( IgCoord c in cells ) {
			int d = c.ManhattanDistance( coord );
			if ( d < best ) {
				best = d;
				result = c;
			}
		}
		return result;
	}

	// The units of a team standing in the zone (only the living ones if alive).
	public IgUnit[] FindUnitsInZone( IgTeam team, bool alive ) {
		return Array.FindAll( IgUnit.units, u => u != null && u.team == team && ( !alive || u.alive ) && Check( u.coord ) );
	}

	// Indices of the graph nodes on the zone's cells.
	public int[] GraphNodes( IgGraph graph ) {
		List<int> result = new List<int>();
		if ( cells != null ) {
			foreach ( IgCoord c in cells ) {
				int index = graph.FindNodeIndexAt( c );
				if ( index != -1 )
					result.Add( index );
			}
		}
		return result.ToArray();
	}

	// Whether a cell of other falls into zone when the zone is used from source. A skill zone lies
	// around the unit that carries it, so it moves by source minus that unit's cell.
	public static bool CheckIntersection( IgZone zone, IgZone other, IgCoord source ) {
		if ( zone == null || other == null || other.cells == null )
			return false;

		IgCoord shift = IgCoord.zero;
		IgUnit owner = FindOwner( zone );
		if ( owner != null )
			shift = source - owner.coord;

		foreach ( IgCoord c in other.cells ) {
			if ( zone.Check( c - shift ) )
				return true;
		}
		return false;
	}

	// The cells of each zone that lie nearest (Manhattan) to the other zone.
	public static void FindNearests( IgZone zone1, IgZone zone2, out IgCoord[] cells1, out IgCoord[] cells2 ) {
		List<IgCoord> nearest1 = new List<IgCoord>();
		List<IgCoord> nearest2 = new List<IgCoord>();

		int best = int.MaxValue;
		foreach ( IgCoord c1 in zone1.cells ) {
			foreach ( IgCoord c2 in zone2.cells ) {
				int d = c1.ManhattanDistance( c2 );
				if ( d > best )
					continue;
				if ( d < best ) {
					best = d;
					nearest1.Clear();
					nearest2.Clear();
				}
				if ( !nearest1.Contains( c1 ) )
					nearest1.Add( c1 );
				if ( !nearest2.Contains( c2 ) )
					nearest2.Add( c2 );
			}
		}

		cells1 = nearest1.ToArray();
		cells2 = nearest2.ToArray();
	}

	//--- private:

	static IgUnit FindOwner( IgZone zone ) {
		return Array.Find( IgUnit.units, u => u != null && u.skillZones != null && Array.Exists( u.skillZones, z => z != null && z.zone == zone ) );
	}
}
