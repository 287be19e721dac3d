/*
 * Integer grid cell with a row and a column, packable into one int id. That id is also its hash,
 * so it can serve as a dictionary key. Neighbour helpers take row and column offsets from
 * IgSideDesc. Distances and angles are computed from the difference of two coordinates via
 * operator-.
 */
using System;
using UnityEngine;

[Serializable][SaveGameSerialize]
public struct IgCoord
{
	public int row;
	public int col;

	public IgCoord(int id)
	{
		Unpack(id, out row, out col);
	}

	public IgCoord(int row, int col)
	{
		this.row = row;
		this.col = col;
	}

	/// <summary>
	/// Sentinel checked by isValid; any other coordinate counts as valid.
	/// </summary>
	public static readonly IgCoord invalid = new IgCoord(short.MaxValue, short.MaxValue);
	public static readonly int invalidId = int.MaxValue;
	public static readonly IgCoord zero = new IgCoord(0, 0);

	public int id
	{
		get { return Pack(row, col); }
		set { Unpack(value, out row, out col); }
	}

	/// <summary>
	/// Row goes into the low 16 bits and column into the high 16. Unpack sign-extends both through
	/// short, so row -1, col 2 packs to 0x2FFFF and unpacks back to {-1,2}. Values outside the
	/// short range do not round-trip.
	/// </summary>
	public static int Pack(int row, int col)
	{
		return (row & ushort.MaxValue) | (col << 16);
	}

	public static void Unpack(int id, out int row, out int col)
	{
		row = (short)(id & ushort.MaxValue);
		col = (short)(id >> 16);
	}

	public override bool Equals(object other)
	{
		if(other == null)
			return false;
		try
		{
			// Unboxing throws for a non-IgCoord object, and the catch turns that into false.
			var coord = (IgCoord)other;

			return col == coord.col && row == coord.row;
		}
		catch
		{
			return false;
		}
	}

	public static int Comparer(IgCoord c1, IgCoord c2)
	{
		return c1 == c2 ? 0 : 1;
	}

	public override int GetHashCode()
	{
		return id; // for dictionary
	}

	public Vector2 AsVector2()
	{
		return new Vector2(col, row);
	}

	public Vector3 AsVector3()
	{
		// Column maps to x and row to z, with y fixed at 0.
		return new Vector3(col, 0, row);
	}

	public int ManhattanDistance(IgCoord other)
	{
		var diff = this - other;
		return Mathf.Abs(diff.col) + Mathf.Abs(diff.row);
	}

	public static int ManhattanDistance(IgCoord a, IgCoord b)
	{
		var diff = a - b;
		return Mathf.Abs(diff.col) + Mathf.Abs(diff.row);
	}

	public int IntDistanceSqr(IgCoord other)
	{
		var offset = this - other;
		return offset.col*offset.col + offset.row*offset.row;
	}

	public float RealDistanceSqr(IgCoord other)
	{
		var offset = this - other;
		return offset.col*offset.col + offset.row*offset.row;
	}

	public float RealDistance(IgCoord other)
	{
		return Mathf.Sqrt(RealDistanceSqr(other));
	}

	public float DirectionAngle(IgCoord other)
	{
		var offset = this - other;

		if(offset.col == 0 && offset.row == 0)
			return 0;

		// Gives the direction from other to this in degrees, within [0, 360). A larger column
		// gives 0 and a smaller row gives 90; for example, this {-1,0} from {0,0} gives Atan2(1,0)
		// = 90.
		var angle = Mathf.Atan2(-offset.row, offset.col)*Mathf.Rad2Deg;
		if(angle < 0)
			angle += 360.0f;
		return angle;
	}

	public IgCoord north { get { return NeighbourCoord(IgSide.North); } }
	public IgCoord east { get { return NeighbourCoord(IgSide.East); } }
	public IgCoord south { get { return NeighbourCoord(IgSide.South); } }
	public IgCoord west { get { return NeighbourCoord(IgSide.West); } }
	public IgCoord northWest { get { return NeighbourCoord(IgSide.North, IgSide.West); } }
	public IgCoord northEast { get { return NeighbourCoord(IgSide.North, IgSide.East); } }
	public IgCoord southWest { get { return NeighbourCoord(IgSide.South, IgSide.West); } }
	public IgCoord southEast { get { return NeighbourCoord(IgSide.South, IgSide.East); } }

	public IgCoord[] GetNeigboursCross()
	{
		return new IgCoord[]{ north, east, south, west };
	}

	public IgCoord NeighbourCoord(IgSide side)
	{
		var d = IgSideDesc.Get(side);
		return new IgCoord(row + d.indexOffsetRow, col + d.indexOffsetCol);
	}

	/// <summary>
	/// The row offset comes from the first side and the column offset from the second, so (North,
	/// West) moves diagonally.
	/// </summary>
	public IgCoord NeighbourCoord(IgSide rowSide, IgSide colSide)
	{
		var rowDesc = IgSideDesc.Get(rowSide);
		var colDesc = IgSideDesc.Get(colSide);
		return new IgCoord(row + rowDesc.indexOffsetRow, col + colDesc.indexOffsetCol);
	}

	public static bool NeighbourSide(IgCoord coord1, IgCoord coord2, out IgSide side)
	{
		var diff = coord2 - coord1;
		// Only IgSide values 0 to 3 are tried, so only exact one-step offsets match; otherwise
		// side is set to North.
		for(int i=0; i<4; ++i)
		{
			var desc = IgSideDesc.Get((IgSide)i);
			if(desc.indexOffsetCol == diff.col && desc.indexOffsetRow == diff.row)
			{
				side = (IgSide)i;
				return true;
			}
		}
		side = IgSide.North;
		return false;
	}

	public bool IsCoordInRange(IgCoord c, int range)
	{
		// Uses Manhattan distance, so the covered area is a diamond.
		return ManhattanDistance(c) <= range;
	}

	public bool isValid
	{
		get
		{ 
			return this != invalid;
		}
	}

	/// <summary>
	/// Bounds are seeded from cells[0], so an empty array throws IndexOutOfRangeException.
	/// </summary>
	public static void ZoneRectangle(IgCoord[] cells, out IgCoord min, out IgCoord max)
	{
		int minCol, maxCol;
		minCol = maxCol = cells[0].col;
		int minRow, maxRow;
		minRow = maxRow = cells[0].row;
		foreach(IgCoord c in cells)
		{
			IgMath.UpdateMin(ref minCol, c.col);
			IgMath.UpdateMax(ref maxCol, c.col);
			IgMath.UpdateMin(ref minRow, c.row);
			IgMath.UpdateMax(ref maxRow, c.row);
		}
		min = new IgCoord(minRow, minCol);
		max = new IgCoord(maxRow, maxCol);
	}

	public override string ToString()
	{
		return "{" + row + "," + col + "}";
	}

	public static bool operator==(IgCoord a, IgCoord b)
	{
		return a.col==b.col && a.row==b.row;
	}

	public static bool operator!=(IgCoord a, IgCoord b)
	{
		return a.col!=b.col || !(a.row==b.row);
	}

	public static IgCoord operator+(IgCoord c1, IgCoord c2)
	{
		return new IgCoord(c1.row + c2.row, c1.col + c2.col);
	}

	public static IgCoord operator-(IgCoord c1, IgCoord c2)
	{
		return new IgCoord(c1.row - c2.row, c1.col - c2.col);
	}
}
