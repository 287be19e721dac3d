#if !NGUI
using UnityEngine;

using System;
using System.Collections.Generic;

//custom serialization
[SaveGameSerialize]
public class IgGrid : IgSingletonMonoBehaviour<IgGrid> {

	//--- public:

	[Serializable]
	public class Cell {

		//constructors:
		public Cell( int id ) { this.id = id; }
		public Cell( int row, int col ) { this.id = IgCoord.Pack(row, col); }
		
		//types:
		public enum Type {
			Walkable,
			NotWalkableOpaque,
			NotWalkableTransparent
		}

		//data:
		public int id;
		public Type type;
		public float height;

		//queries:
		public IgCoord coord { get { return new IgCoord(id); } }
	};

	[DoNotSerialize]
    public float cellSize;

	[Serializable]
	public class Fence {
		
		public enum Surface {
			Unknown,	
			Metal,
			Door = 10,
			None = 100,
		}

		public int cellCoord1;				//ID of neighbouring cell coord
		public int cellCoord2;				//ID of neighbouring cell coord
		public bool tall;					//this fence is tall	
		public Surface surface;			
	};


	[DoNotSerialize]
    public IgCoord minCoord {  get; private set;  }

	[DoNotSerialize]
    public IgCoord maxCoord  { get; private set; }

	//setup:

	public void Init( float newCellSize ) {

        cells = new Cell[0];
        fences = new Fence[0];
        cellCoordToIndexMap = new Dictionary<int, int>();
        minCoord = maxCoord = new IgCoord(0,0);

		disabledFences = new int[0];

        cellSize = newCellSize;
    }

    public bool IsInsideBounds(IgCoord c)
    {
        return (c.row >= minCoord.row && c.row <= maxCoord.row && c.col >= minCoord.col && c.col <= maxCoord.col);
    }

	//proxy:

	[DoNotSerialize]
	public int cellCount { get { return cells == null ? 0 : cells.Length; } }
	[DoNotSerialize]
	public int fenceCount { get { return fences == null ? 0 : fences.Length; } }

	//cell queries:

	public Cell this[ int i ] { get { return cells[i]; } }

    public Cell getCell(IgCoord coord)
    {
        int index = FindCellIndexById(coord.id);
        if (index == -1) return null;
        return cells[index];
    }

	public bool IsValidCellId( int i ) { return i >= 0 && i < cellCount; }

	public void SetCellType( int index, Cell.Type type ) {
		if ( cells == null || index < 0 || index >= cells.Length )
			return;
		cells[index].type = type;
	}

	public void SetCellHeight( int index, float height ) {
		if ( cells == null || index < 0 || index >= cells.Length )
			return;
		cells[index].height = height;
	}

	//grid/world position remapping:
   
	public void RemapToUnitGrid( Vector3 position, out int row, out int col ) {
		row = Mathf.FloorToInt( position.z / cellSize );
        col = Mathf.FloorToInt( position.x / cellSize );
	}
    public Vector3 RemapFromUnitGrid(IgCoord coord)
    {
        return RemapFromUnitGrid(coord.row, coord.col);
    }
    public Vector3 RemapFromUnitGrid(int row, int col)
    {
        return new Vector3(col, 0, row) * cellSize;
    }
	
	public int RemapToCellId( int row, int col ) {
		return IgCoord.Pack( row, col );
	}

    public int RemapToCellId(Vector3 position)
    {
        int row, col;
        RemapToUnitGrid(position, out row, out col);
        return RemapToCellId(row, col);
    }

    public IgCoord RemapToCoord(Vector3 position)
    {
        int row, col;
        RemapToUnitGrid(position, out row, out col);
        return new IgCoord(row,col);
    }

    public void RemapFromCellId(int id, out int row, out int col)
    {
        IgCoord.Unpack(id, out row, out col);
	}

    public Vector3 RemapFromCellId(int id)
    {
        int row, col;
        RemapFromCellId(id, out row, out col);
        return RemapFromUnitGrid(row, col);
    }



	//simple unoptimal cache for grid type index
	[DoNotSerialize]
	Dictionary<int, int> cellCoordToIndexMap;

	void UpdateCellIndexCache() {

		cellCoordToIndexMap = new Dictionary<int, int>();

		int minCol = int.MaxValue;
		int maxCol = int.MinValue;
		int minRow = int.MaxValue;
		int maxRow = int.MinValue;

        for (int i = 0; i < cells.Length; ++i)
        {
            Cell e = cells[i];
			cellCoordToIndexMap[cells[i].id] = i;
			IgMath.UpdateMin(ref minCol, e.coord.col);
			IgMath.UpdateMax(ref maxCol, e.coord.col);
			IgMath.UpdateMin(ref minRow, e.coord.row);
			IgMath.UpdateMax(ref maxRow, e.coord.row);
		}

		minCoord = new IgCoord(minRow, minCol);
		maxCoord = new IgCoord(maxRow, maxCol);
	}

    public int FindCellIndexById(int id)
    {
		if ( cellCoordToIndexMap == null )
			UpdateCellIndexCache();

		int c;
		if ( cellCoordToIndexMap.TryGetValue(id, out c) ) {
			return c;
		}
		return -1;
    }

    public int FindCellIndexAt(Vector3 position)
    {
        return FindCellIndexById(RemapToCellId(position));
    }

	public int FindCellIndexByIdAndType( int id, Cell.Type type ) {
		int index = FindCellIndexById( id );
		if ( index == -1 || cells[index].type != type )
			return -1; // not found
		return index;
	}

    //center of a cell doesnt chanage with cellHeight
    public Vector3 CalcCellCenter(int row, int col)
    {
        return new Vector3(col + 0.5f, 0, row + 0.5f) * cellSize;
    }
    public Vector3 CalcCellCenter(IgCoord crd)
    {
        return new Vector3(crd.col + 0.5f, 0, crd.row + 0.5f) * cellSize;
    }
    public Vector3 CalcCellCenter(int id)
    {
        int row, col;
        RemapFromCellId(id, out row, out col);
        return CalcCellCenter(row, col);
    }
    public Vector3 CalcCellCenterByIndex(int index)
    {
        Vector3 ret = CalcCellCenter(cells[index].id);
        ret.y = cells[index].height;
        return ret;
    }
    public Vector3 CalcCellCenterWithHeight(IgCoord crd)
    {
        int indexOfAdjCell = FindCellIndexById(crd.id);
        if (indexOfAdjCell == -1)
        {
            return CalcCellCenter(crd);
        }
        return CalcCellCenterByIndex(indexOfAdjCell);
    }
    public void CalcCellBoundsById(int id, out Vector3 mins, out Vector3 maxs)
    {
        mins = RemapFromCellId(id);
        maxs = mins + new Vector3(cellSize, 0, cellSize);
    }
	public void CalcCellBoundsByIndex( int index, out Vector3 mins, out Vector3 maxs ) {
        mins = RemapFromCellId(cells[index].id);
		maxs = mins + new Vector3( cellSize, cells[index].height, cellSize );
	}
	public Vector3[] CalcCellQuadById( int id, float y ) {
		Vector3 mins, maxs;
		CalcCellBoundsById( id, out mins, out maxs );
		mins.y = maxs.y = y;
		return new Vector3[] { 
			mins, new Vector3( maxs.x, mins.y, mins.z ), maxs, new Vector3( mins.x, mins.y, maxs.z )
		};
	}

	public Vector3[] CalcCellQuadByIndex( int index, float y ) {
		Vector3 mins, maxs;
		CalcCellBoundsByIndex( index, out mins, out maxs );
		mins.y = maxs.y = y;
		return new Vector3[] { 
			mins, new Vector3( maxs.x, mins.y, mins.z ), maxs, new Vector3( mins.x, mins.y, maxs.z )
		};
	}
    public Vector3[] CalcFenceQuadByCellIndexAndSide(int cellIndex, IgSide side, bool tall)
    {
        return CalcFenceQuadByCellIdAndSide(cells[cellIndex].id, side, tall);
    }
    public Vector3[] CalcFenceQuadByCellIdAndSide(int cellId, IgSide side, bool tall)
    {
        float hgh = 0;
        int index = FindCellIndexById(cellId);
        if (index != -1) hgh = cells[index].height;

        Vector3[] cQuad = CalcCellQuadById(cellId, hgh);
        float h = tall ? cellSize : (cellSize / 2);
        Vector3 hd = new Vector3(0, h, 0);
        Vector3[] ret = new Vector3[4];
        switch (side)
        {
            case IgSide.North: ret[0] = cQuad[2]; ret[1] = cQuad[3]; break;
            case IgSide.East: ret[0] = cQuad[1]; ret[1] = cQuad[2]; break;
            case IgSide.West: ret[0] = cQuad[3]; ret[1] = cQuad[0]; break;
            case IgSide.South: ret[0] = cQuad[0]; ret[1] = cQuad[1]; break;
        }
        ret[2] = ret[1] + hd;
        ret[3] = ret[0] + hd;
        return ret;
    }
    public Vector3[] CalcFenceQuadByIndex(int index)
    {
        Fence f = fences[index];
        IgCoord crd1 = new IgCoord(f.cellCoord1);
        IgCoord crd2 = new IgCoord(f.cellCoord2);

        IgSide side;
        if (IgCoord.NeighbourSide(crd1, crd2, out side))
        {
            return CalcFenceQuadByCellIdAndSide(crd1.id, side, f.tall);
        }
        IgUtils.Assert(false);
        return null;
    }
	public int AddCellAt( int row, int col ) {
		int id = RemapToCellId( row, col );
		int existingCell = FindCellIndexById( id );
		if ( existingCell == -1 ) {

			existingCell = IgUtils.ArrayAppend( ref cells, new Cell( id ) );

			cellCoordToIndexMap[id] = existingCell;

			if ( cells.Length == 1 ) {
				minCoord = maxCoord = new IgCoord( row, col );
			} else {
				minCoord = new IgCoord( Mathf.Min( minCoord.row, row ), Mathf.Min( minCoord.col, col ) );
				maxCoord = new IgCoord( Mathf.Max( maxCoord.row, row ), Mathf.Max( maxCoord.col, col ) );
			}

			OnGridChanged();
		}
		return existingCell;
	}

    public int AddCellAt(Vector3 position)
    {
        int row, col;
        RemapToUnitGrid(position, out row, out col);
        return AddCellAt(row, col);
    }

    public void RemoveCellAt( Vector3 position ) {
		
		int index = FindCellIndexAt( position );
		if ( index != -1 )
			RemoveCellByIndex( index );
	}

	public void RemoveCellByIndex( int index ) {
        IgUtils.ArrayRemoveAt( ref cells, index );
		UpdateCellIndexCache();
		OnGridChanged();
	}

	void OnGridChanged() {
	}

	//--- private:

	[DoNotSerialize][SerializeField]
	Cell[] cells;

	public IgGridCorners gridCorners;

	[DoNotSerialize][SerializeField]
	Fence[] fences;

	[Serialize][SerializeField]
	int[] disabledFences;		

	void Reset() {
		Shutdown();
	}

	public bool IsInited() {
		return cells != null;
	}

	public void Shutdown() {
		cells = null;
		cellCoordToIndexMap = null;
		fences = null;
	}

	public void OnDrawGizmos() {
		if ( cellCount == 0 ) return;
		if ( IgGrid.disableGizmos ) return;

		if ( ( Camera.current.cullingMask & 1 << gameObject.layer ) == 0 )
			return;

		DrawGrid();
	}

	public void OnRenderObject() {

	}


	[DoNotSerialize]
    public static bool disableGizmos = false;

	[DoNotSerialize]
	Material drawGridMaterial;

	public void DrawGrid() {

		float y = 0;
		float alpha = 0.3f;

		if ( drawGridMaterial == null ) {
			drawGridMaterial = new Material( Shader.Find( "Debug/VertexColor" ) );
		}
		drawGridMaterial.SetPass( 0 );

		GL.PushMatrix();

        GL.Begin(GL.QUADS);

		for ( int i = 0; i < cellCount; ++i ) {
			Vector3[] verts = CalcCellQuadById( cells[i].id, cells[i].height + y );
			Color c = Color.white;
			switch ( cells[i].type ) {
				case Cell.Type.Walkable:
					c = new Color( 0, 1, 0, alpha );
					break;
				case Cell.Type.NotWalkableOpaque:
					c = new Color( 1, 0, 0, alpha );
					break;
				case Cell.Type.NotWalkableTransparent:
					c = new Color( 0, 0, 1, alpha );
					break;
			}

            GL.Color(c);
            GL.Vertex(verts[0]);
            GL.Vertex(verts[1]);
            GL.Vertex(verts[2]);
            GL.Vertex(verts[3]);
        }
        GL.End();


        GL.Begin(GL.LINES);

        GL.Color(Color.white);
		for ( int i = 0; i < cellCount; ++i ) {

			Vector3[] verts = CalcCellQuadById( cells[i].id, cells[i].height + y );

			GL.Vertex( verts[0] );
			GL.Vertex( verts[1] );

			GL.Vertex( verts[1] );
			GL.Vertex( verts[2] );

			GL.Vertex( verts[2] );
			GL.Vertex( verts[3] );

			GL.Vertex( verts[3] );
			GL.Vertex( verts[0] );
		}
		GL.End();




		//Fences
		//draw cell faces
        GL.Begin(GL.QUADS);
        for ( int i = 0; i < fences.Length; ++i ) {
            Vector3[] quad = CalcFenceQuadByIndex( i );

            if ( quad != null ) {
                Color c = fences[i].tall ? Color.red : Color.blue;
                c.a = IsFenceEnabled( i ) ? 0.4f : 0.1f;
                GL.Color( c );
                GL.Vertex( quad[0] );
                GL.Vertex( quad[1] );
                GL.Vertex( quad[2] );
                GL.Vertex( quad[3] );
            }
        }
        GL.End();


        //draw grid over
        GL.Begin(GL.LINES);
        GL.Color(Color.white);
        for ( int i = 0; i < fences.Length; ++i ) {
            Vector3[] quad = CalcFenceQuadByIndex( i );
            if ( quad != null ) {
                GL.Vertex( quad[0] );
                GL.Vertex( quad[1] );
                GL.Vertex( quad[1] );
                GL.Vertex( quad[2] );
                GL.Vertex( quad[2] );
                GL.Vertex( quad[3] );
                GL.Vertex( quad[3] );
                GL.Vertex( quad[0] );
            }
        }

		GL.End();


		GL.PopMatrix();

	}

//CAREFUL:
//some functions in this section assume Y-up plane grid for speed up

	public int TraceCell( Ray ray, out Vector2 uv ) {

		// assume Y-up plane cells
		for ( int i = 0; i < cells.Length; ++i ) {
			Vector3 mins = RemapFromCellId( cells[i].id );
			mins.y = cells[i].height;

			Plane p = new Plane( Vector3.up, mins );
			float rayEnter = 0;
			if ( p.Raycast( ray, out rayEnter ) ) {

				Rect r = new Rect( mins.x, mins.z, cellSize, cellSize );
				Vector2 raypos = ray.GetPoint( rayEnter ).To2D();

				if ( r.Contains( raypos ) ) {
					uv.x = ( raypos.x - r.xMin ) / r.width;
					uv.y = ( raypos.y - r.yMin ) / r.height;
					return i;
				}
			}
		}

		uv = Vector2.zero;
		return -1;
	}


	public int AddFence( IgCoord cell1, IgCoord cell2, bool tall, Fence.Surface surface ) {

		int id = FindFence( cell1, cell2 );
		if (id == -1) {
			Fence e = new Fence();
            e.cellCoord1 = cell1.id;
            e.cellCoord2 = cell2.id;
			e.tall = tall;
			e.surface = surface;

			if ( e.cellCoord1 > e.cellCoord2 )
                IgUtils.Swap<int>(ref e.cellCoord1, ref e.cellCoord2);

			id = fences.Length;
			IgUtils.ArrayAppend(ref fences, e);
		}
        else
        {
			fences[id].tall = tall;
			fences[id].surface = surface;
		}

		return id;
	}

	public void RemoveFence( IgCoord cell1, IgCoord cell2 ) {
		int id = FindFence( cell1, cell2 );
        if (id != -1)
        {
            IgUtils.ArrayRemoveAt(ref fences, id);

			for ( int i = disabledFences.Length-1; i >= 0 ; --i ) {
				if (disabledFences[i] == id) {
                    IgUtils.ArrayRemoveAt(ref disabledFences, i);
                }
                else if (disabledFences[i] > id)
                {
                    disabledFences[i]--;
                }
			}
		}
	}

	public bool IsTallFence( int index ) {
		return fences[index].tall;
	}

	public Fence GetFence( int index ) {
		return fences[index];
	}

	public int FindFence( IgCoord cell1, IgCoord cell2 ) {
        int c1 = cell1.id;
        int c2 = cell2.id;
        if (c1 > c2) IgUtils.Swap<int>(ref c1, ref c2);
        return Array.FindIndex(fences, (Fence e) => e.cellCoord1 == c1 && e.cellCoord2 == c2);
	}

	public Fence FindFenceData( IgCoord cell1, IgCoord cell2 ) {
		int id = FindFence( cell1, cell2 );
        if (id < 0) return null; 
		return fences[id];
	}

	public void EnableFence( int index, bool enable ) {
		if ( enable ) {
			if (disabledFences != null)
                IgUtils.ArrayRemove(ref disabledFences, index);
        }
        else {
			if ( disabledFences == null )
				disabledFences = new int[] { index };
			else
				IgUtils.ArrayAppendUnique( ref disabledFences, index );
		}
	}

	public bool IsFenceEnabled( int index ) {
		return Array.IndexOf( disabledFences, index ) == -1;
	}

	public bool AlignPoint( ref Vector3 pt ) {

        int c = RemapToCellId(pt);

		int index = FindCellIndexById( c );
		if ( index != -1 ) {
            pt = CalcCellCenter(c);
			pt.y = this[index].height;
			return true;
		}

		return false;
	}

	public override void OnDestroy () {

        IgUtils.SafeDestroyImmediate(ref drawGridMaterial);

		base.OnDestroy();
	}

	[SaveGameSerialize]
	struct DoorFence {
		public bool forward;
		public bool reverse;
		public IgCoord[] triggerCells;
	}

	public IgZone blockLootZone;

	[Serialize]
	DoorFence[] doorFences;

	public void ClearDoorFences() {
		doorFences = new DoorFence[fences.Length];
	}

	public object BackupDoorFences() {
		return doorFences;
	}

	public void RestoreDoorFences( object obj ) {
		doorFences = obj as DoorFence[];
	}

	public void AddDoorFence( IgCoord from, IgCoord to, IgCoord[] triggerCells ) {

		if ( triggerCells == null )
			return;

		int index = FindFence( from, to );

		IgUtils.Assert( doorFences != null && index >= 0 && index < doorFences.Length && ( doorFences[index].triggerCells == null || doorFences[index].triggerCells == triggerCells ) );

		if ( doorFences == null )
			return;

		if ( index < 0 )
			return;

		if ( index >= doorFences.Length ) {
			return;
		}

		if ( from.id < to.id )
			doorFences[index].forward = true;
		else
			doorFences[index].reverse = true;

		doorFences[index].triggerCells = triggerCells;
	}

	public bool IsDoorFence( int id, IgCoord from, IgCoord to ) {

		if ( doorFences == null )
			return false;

		if ( id < 0 || id >= doorFences.Length )
			return false;

		if ( from.id < to.id ) {
			return doorFences[id].forward;
		} else {
			return doorFences[id].reverse;
		}
	}
}
#endif
