#if !NGUI
using System;
using System.Collections;

using UnityEngine;

[System.Serializable]
public class IgHeightMap
{
	//--- public:

	[SerializeField][HideInInspector]
	public int cols = 0;
	[SerializeField][HideInInspector]
	int rows = 0;

	[SerializeField][HideInInspector]
	int minRow = 0, minCol = 0;

    [SerializeField][HideInInspector]
	float[] heights = new float[] {};
    
    [SerializeField][HideInInspector]
    public float _cellSize = 2;

    public IgCoord min
    {
        get
        {
			return new IgCoord(this.minRow, this.minCol);
        }
    }

    public IgCoord max
    {
        get
        {
            return new IgCoord(this.maxRow, this.maxCol);
        }
    }

    public float cellSize
    {
        get
        {
            return _cellSize;
        }
    }

	private int maxRow { get { return minRow + rows - 1; } }
    private int maxCol { get { return minCol + cols - 1; } }

    public void Init( IgCoord min, IgCoord max, float cellSize )
	{
		_cellSize = cellSize;
		minRow = min.row;
		minCol = min.col;
        cols = Mathf.Max(max.col - min.col + 1, 0);
        rows = Mathf.Max(max.row - min.row + 1, 0);
		
		heights = new float[cols * rows];
	}

    public bool Resize(IgCoord min, IgCoord max)
    {
        IgMath.UpdateMax(ref max.row, min.row);
        IgMath.UpdateMax(ref max.col, min.col);

        //no changes;
        if (min.row == minRow && min.col == minCol && max.row == maxRow && max.col == maxCol)
            return false;

        IgCoord newMinCrd = new IgCoord(Mathf.Max(min.row,minRow), Mathf.Max(min.col,minCol));
        IgCoord newMaxCrd = new IgCoord(Mathf.Min(max.row,maxRow), Mathf.Min(max.col,maxCol));

        float[] oldHmap = heights;
        int oldMinRow = minRow, oldMinCol = minCol, oldCols = cols;
        Init(min, max, _cellSize);

        for (int irow = newMinCrd.row; irow <= newMaxCrd.row; irow++)
        {
            for (int icol = newMinCrd.col; icol <= newMaxCrd.col; icol++)
            {
                int oldind = (irow - oldMinRow) * oldCols + (icol - oldMinCol);
                heights[CoordToIndex(irow, icol)] = oldHmap[oldind];
            }
        }
        return true;
    }

	// Add rows and columns as needed so that the bounds defined by min and
	// max are within the height field.  If the height field is already large
	// enough, this does nothing.  Returns whether the field was resized.
	public bool Grow( IgCoord min, IgCoord max )
	{
        IgMath.UpdateMax(ref max.row, min.row);
        IgMath.UpdateMax(ref max.col, min.col);

		//no changes;
		if (min.row >= minRow && min.col >= minCol && max.row <= maxRow && max.col <= maxCol)
			return false;

        if (heights.Length > 0)
        {
            min = new IgCoord(Mathf.Min(min.row, minRow), Mathf.Min(min.col, minCol));
            max = new IgCoord(Mathf.Max(max.row, maxRow), Mathf.Max(max.col, maxCol));
        }
        
        return Resize(min, max);            
	}    		

	public float GetHeight( IgCoord coord )
	{
		if (coord.col < minCol || coord.col > maxCol) return 0.0f;
		int ind = CoordToIndex(coord.row, coord.col);
        if (ind < 0 || ind >= heights.Length) return 0.0f;
		return heights[ind];
	}

    public float GetHeight(Vector3 pt)
    {
        return GetHeight(CellAt(pt));
    }

    public float GetHeightInterpolated(Vector3 pt)
    {
        IgCoord cell = CellAt(pt);

        Vector3 center = CellCenter(cell);

        IgCoord nextRow = (pt.z < center.z ) ? cell.south : cell.north;
        Vector3 nextRowCenter = CellCenter(nextRow);

        IgCoord nextCol = (pt.x < center.x ) ? cell.west : cell.east;
        Vector3 nextColCenter = CellCenter(nextCol);


        IgCoord diag = new IgCoord(nextRow.row, nextCol.col);
        Vector3 diagCenter = CellCenter(diag);

        IgLine centersHorLine = new IgLine(new Vector3(center.x, 0, center.z), new Vector3(nextColCenter.x, 0, nextColCenter.z));
        float dstToHorCenter = centersHorLine.Projection(pt);

        float hghtHor1 = Mathf.Lerp(center.y, nextColCenter.y, dstToHorCenter);
        float hghtHor2 = Mathf.Lerp(nextRowCenter.y, diagCenter.y, dstToHorCenter);

        IgLine centersVerLine = new IgLine(new Vector3(center.x,0, center.z), new Vector3(nextRowCenter.x,0,nextRowCenter.z));
        float dstToVerCenter = centersVerLine.Projection(pt);


        float hgt = Mathf.Lerp(hghtHor1, hghtHor2, dstToVerCenter);
        return hgt;
    }
    

	public void SetHeight( IgCoord coord, float hgh )
	{
		int ind = CoordToIndex(coord.row, coord.col);
        heights[ind] = hgh;
    }

    public void SetHeight(int idx, float hgh)
    {
        heights[idx] = hgh;
    }

	int CoordToIndex( int row, int col )
	{
		row -= minRow;
		col -= minCol;
		
		return row * cols + col;
	}
    int CoordToIndex(IgCoord crd)
    {
        int row = crd.row - minRow;
        int col = crd.col - minCol;

        return row * cols + col;
    }

	public ArrayList ToArrayList()
	{
		return new ArrayList( heights );
	}

    public IgCoord CellAt(Vector3 position)
    {
        return CellAt(position,_cellSize);
    }

    public Vector3 CellCenter(IgCoord coord)
    {
        return CellCenter(coord,_cellSize,GetHeight(coord));
    }

    public void CellBounds(IgCoord coord, out  Vector3 min, out Vector3 max)
    {
        CellBounds(coord, _cellSize, GetHeight(coord), out min, out max);
    }

    public static IgCoord CellAt(Vector3 position, float cellSize)
    {
        IgCoord ret;
        ret.row = Mathf.FloorToInt(position.z / cellSize);
        ret.col = Mathf.FloorToInt(position.x / cellSize);
        return ret;
    }
    public static Vector3 CellCenter(IgCoord coord, float cellSize, float hgh )
    {
        return new Vector3((coord.col + 0.5f) * cellSize, hgh, (coord.row + 0.5f) * cellSize);
    }
    public static void CellBounds(IgCoord coord, float cellSize, float hgh, out  Vector3 min, out Vector3 max)
    {
        Vector3 center = CellCenter(coord, cellSize, hgh);
        Vector3 vec = new Vector3(cellSize * 0.5f, 0, cellSize * 0.5f);
        min = center - vec;
        max = center + vec;
    }
}
#endif
