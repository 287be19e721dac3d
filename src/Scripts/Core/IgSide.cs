/*
 * Describes the four grid sides through value-type descriptors. Each descriptor indexes parallel
 * static tables by (int)side, and every table is ordered North, East, South, West. Each one yields
 * grid offsets, a world direction on the XZ plane, its opposite, the sides to its left and right,
 * and a bit mask. Static helpers map an angle, a vector or a coordinate offset back to a side.
 */
using UnityEngine;

public struct IgSideDesc
{
	public readonly IgSide side;
	
	IgSideDesc(IgSide side)
	{
		this.side = side;
	}
	
	public static readonly IgSideDesc North = new IgSideDesc(IgSide.North);
	public static readonly IgSideDesc East = new IgSideDesc(IgSide.East);
	public static readonly IgSideDesc South = new IgSideDesc(IgSide.South);
	public static readonly IgSideDesc West = new IgSideDesc(IgSide.West);
	
	static readonly IgSideDesc[] sides = 
		new IgSideDesc[] {
			North, East, South, West
	};
	
	public static IgSideDesc Get(IgSide side)
	{
		return sides[(int)side];
	}

	static readonly IgSideDesc[] opposites = 
		new IgSideDesc[] {
			South, West, North, East
	};

	static readonly IgSideDesc[] lefts = 
		new IgSideDesc[] {
			West, North, East, South
	};

	static readonly IgSideDesc[] rights = 
		new IgSideDesc[] {
			East, South, West, North
	};

	/// <summary>
	/// Each row is {col, row}: North {0, 1} moves one row up, and East {1, 0} moves one column
	/// right.
	/// </summary>
	static readonly int[,] indexOffsets = new int[,] {
		{ 0, 1 }, { 1, 0 }, { 0, -1 }, { -1, 0 }
	};
	
	/// <summary>
	/// Built from the offsets with column as x and row as z, so North is (0, 0, 1) and East is (1,
	/// 0, 0).
	/// </summary>
	static readonly Vector3[] directions = new Vector3[] {
		new Vector3(indexOffsets[0, 0], 0.0f, indexOffsets[0, 1]),
		new Vector3(indexOffsets[1, 0], 0.0f, indexOffsets[1, 1]),
		new Vector3(indexOffsets[2, 0], 0.0f, indexOffsets[2, 1]),
		new Vector3(indexOffsets[3, 0], 0.0f, indexOffsets[3, 1])
	};

	/// <summary>
	/// One bit per side (North 1, East 2, South 4, West 8), so sets of sides combine with OR.
	/// </summary>
	static readonly int[] masks = new int[] { 
		1 << 0, 1 << 1, 1 << 2, 1 << 3
	};
	
	public static IgSide NearestToAngle(float angle)
	{
		return NearestToDirection(IgMath.YawToDirection(angle));
	}
	
	/// <summary>
	/// Picks the side whose direction has the largest dot product with the input. The strict
	/// comparison keeps the earlier side on ties, so a zero vector, where every dot is 0 and beats
	/// -1, yields North.
	/// </summary>
	public static IgSide NearestToDirection(Vector3 direction)
	{
		IgSide nearest = IgSide.North;
		
		float maxDt = -1f;
		for(int i = 0; i < 4; i++)
		{
			float dt = Vector3.Dot(direction, directions[i]);
			if(dt > maxDt)
			{
				maxDt = dt;
				nearest = (IgSide)i;
			}
		}
		
		return nearest;
	}
	
	public static bool IsSideDirection(IgCoord c)
	{
		return (c.col == 0 && c.row != 0) || (c.col != 0 && c.row == 0);
	}

	/// <summary>
	/// Assumes IsSideDirection holds. (0, 0) gives South, and a diagonal such as (2, 3) gives East
	/// from the column sign alone.
	/// </summary>
	public static IgSide GetSideDirection(IgCoord c)
	{
		if(c.col == 0)
		{
			return c.row > 0 ? IgSide.North : IgSide.South;
		}
		else
		{
			return c.col > 0 ? IgSide.East : IgSide.West;
		}
	}

	public IgCoord GetCoordOffset()
	{
		return new IgCoord(this.indexOffsetRow, this.indexOffsetCol);
	}
	
	// *** PROPERTYS ***
	public int indexOffsetCol
	{
		get { return indexOffsets[(int)side, 0]; }
	}

	public int indexOffsetRow
	{
		get { return indexOffsets[(int)side, 1]; }
	}
	
	public Vector3 direction
	{
		get { return directions[(int)side]; }
	}

	public Vector2 direction2D
	{
		get { return direction.To2D(); }
	}
	
	public IgSideDesc opposite
	{
		get { return opposites[(int)side]; }
	}
	
	public IgSideDesc left
	{
		get { return lefts[(int)side]; }
	}

	public IgSideDesc right
	{
		get { return rights[(int)side]; }
	}
	
	public int mask
	{
		get { return masks[(int)side]; }
	}
}
