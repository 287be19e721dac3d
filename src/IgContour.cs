/*
 * Traces the outline of a set of grid cells as straight and quarter-arc pieces.
 * BuildContourElements labels the cells into 4-connected groups and merges groups that touch only
 * at a diagonal. It then slides a 2x2 window over a padded occupancy map and turns each window's
 * pattern into elements. LinkContour chains those elements end to begin, and ContourElement.point
 * samples positions along one element.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class IgContour
{
	public class ContourElement
	{
		public enum Element
		{
			Side,
			InnerCorner,
			OuterCorner,
		}
		private const float contourInnerOffset = 0.05f;

		public Element element;
		
		public ContourPoint begin;
		public ContourPoint end;

		/// <summary>
		/// Arc length that point() divides by. Corners are quarter circles: PI/2 times radius 0.45
		/// gives the 0.225 factor and radius 0.55 gives 0.275, so with cellSize 1 they are about
		/// 0.707 and 0.864.
		/// </summary>
		public float length
		{
			get
			{
				switch(element)
				{
					case Element.Side:
						return IgGrid.i.cellSize;
					case Element.InnerCorner:
						return IgGrid.i.cellSize * Mathf.PI * 0.225f;
					case Element.OuterCorner:
						return IgGrid.i.cellSize * Mathf.PI * 0.275f;
					default:
						return 0;
				}
			}
		}

		public Vector3 corner
		{
			get
			{
				return IgGrid.i.CalcCellCenter(begin.cell) + (begin.side.direction + begin.side.right.direction) * (IgGrid.i.cellSize * 0.5f);
			}
		}
		
		/// <summary>
		/// A quarter turn inside one cell from side to side.right, emitted where a 2x2 window holds
		/// only that occupied cell.
		/// </summary>
		public static ContourElement InnerCorner(int row, int col, IgSideDesc side)
		{
			ContourElement ret = new ContourElement();
			ret.element = Element.InnerCorner;
			ret.begin.cell = ret.end.cell = new IgCoord(row, col);
			
			ret.begin.side = side;
			ret.end.side = side.right;
			
			return ret;
		}

		/// <summary>
		/// Called with the empty cell of a window. The endpoints lie in the neighbours across side
		/// and across side.left, each on the side facing the given cell.
		/// </summary>
		public static ContourElement OuterCorner(int row, int col, IgSideDesc side)
		{
			ContourElement ret = new ContourElement();
			ret.element = Element.OuterCorner;

			ret.begin.cell = new IgCoord(row + side.indexOffsetRow, col + side.indexOffsetCol);
			ret.begin.side = side.opposite;
			
			IgSideDesc nDesc = side.left;
			ret.end.cell = new IgCoord(row + nDesc.indexOffsetRow, col + nDesc.indexOffsetCol);
			ret.end.side = nDesc.opposite;
			
			return ret;
		}

		public static ContourElement Side(int row, int col, IgSideDesc side)
		{
			ContourElement ret = new ContourElement();
			ret.element = Element.Side;

			ret.begin.cell = new IgCoord(row, col);

			IgSideDesc nDesc = side.right;
			ret.end.cell = new IgCoord(row + nDesc.indexOffsetRow, col + nDesc.indexOffsetCol);
			
			ret.begin.side = ret.end.side = side;
			
			return ret;
		}

		/// <summary>
		/// Side midpoint pulled in to 0.45 cellSize from the center, so the outline runs 0.05
		/// cellSize inside the cell edge.
		/// </summary>
		private static Vector3 ContourSideCenter(ContourPoint point)
		{
			return IgGrid.i.CalcCellCenter(point.cell) + point.side.direction * (IgGrid.i.cellSize * 0.45f);
		}

		/// <summary>
		/// Offset is a distance along the element, clamped to the two endpoints, then turned into
		/// the fraction k of length.
		/// </summary>
		public Vector3 point(float offset)
		{
			if(offset <= 0)
				return ContourSideCenter(begin);
			
			float l = length;
			if(offset >= l)
				return ContourSideCenter(end);
			
			float k = offset / l;
			float f = 0;
			switch(element)
			{
				case Element.Side:
					return ContourSideCenter(begin)*(1 - k) + ContourSideCenter(end)*k;
				case Element.InnerCorner:
					// Arc of radius 0.45 cellSize around the begin cell's center. At k = 0.5 the
					// angle is PI/4 and both directions weigh about 0.707.
					f = k * Mathf.PI * 0.5f;
					return IgGrid.i.CalcCellCenter(begin.cell) + 
						(begin.side.direction * Mathf.Cos(f) + end.side.direction * Mathf.Sin(f)) * 0.45f * IgGrid.i.cellSize;
				case Element.OuterCorner:
					// Arc of radius 0.55 cellSize around the point one cellSize from the begin
					// cell's center along begin.side.direction.
					f = 0f + k * Mathf.PI * 0.5f;

					return IgGrid.i.CalcCellCenter(begin.cell) + 
						(begin.side.direction * IgGrid.i.cellSize) +
						(begin.side.opposite.direction * Mathf.Cos(f) + end.side.opposite.direction * Mathf.Sin(f)) * 0.55f * IgGrid.i.cellSize;
				default:
					return ContourSideCenter(begin);
			}
		}
	}
	public struct ContourPoint
	{
		public IgCoord cell;
		public IgSideDesc side;
	}

	/// <summary>
	/// Bits of the 2x2 window whose lower-right cell is (row, col): 1 northwest, 2 northeast, 4
	/// southwest, 8 southeast, each set for a non-zero value. Row and col must be at least 1.
	/// </summary>
	private static int MakeCornerMask(int row, int col, int[,] map)
	{
		bool nw = !(map[row-1, col-1] == 0);
		bool ne = !(map[row-1, col] == 0);
		bool sw = !(map[row, col-1] == 0);
		bool se = !(map[row, col] == 0);

		return (nw ? 1 : 0) | (ne ? 2 : 0) | (sw ? 4 : 0) | (se ? 8 : 0);
	}

	private static void RepaintArea(int oldId, int newId, int rowSize, int colSize, int[,] map)
	{
		for(int row = 0; row < rowSize; ++row)
			for(int col = 0; col <  colSize; ++col)
				if(map[row, col] == oldId)
					map[row, col] = newId;
	}

	public static List<ContourElement> BuildContourElements(IgCoord[] cells)
	{
		// конструируем очерчивающий контур многоугольника
		List<ContourElement> lret = new List<ContourElement>();

		if(cells.Length == 0)
			return lret;

		IgCoord bgn, end;
		IgCoord.ZoneRectangle(cells, out bgn, out end);
		
		// The map adds one empty cell on every side of the bounding rectangle so edge windows stay
		// in range. With bgn (5,5) and end (6,7), drow = dcol = 4 and the map is 4 by 5, with the
		// cells at local rows 1 to 2 and cols 1 to 3.
		int dcol = bgn.col - 1, drow = bgn.row - 1;
		int colSize = end.col + 2, rowSize = end.row + 2;
		
		int nrowSize = rowSize - drow, ncolSize = colSize - dcol;
		int[,] map = new int[nrowSize, ncolSize];
		bool[,] repaint = new bool[nrowSize, ncolSize];
		for(int row = 0; row < nrowSize; ++row)
			for(int col = 0; col <  ncolSize; ++col)
			{
				map[row, col] = 0;
				repaint[row, col] = false;
			}
		
		// -1 means occupied but not yet labelled, while 0 stays empty.
		foreach(IgCoord cell in cells)
			map[cell.row - drow, cell.col - dcol] = -1;
		
		// Each pass seeds label i from the first unlabelled cell and flood-fills its 4-connected
		// group with a stack. When no -1 cell is left, i equals the group count.
		List<IgCoord> st = new List<IgCoord>();
		int i = 0;
		while(true)
		{
			foreach(IgCoord cell in cells)
			{
				if(map[cell.row - drow, cell.col - dcol] == -1)
				{
					IgCoord nCell = new IgCoord(cell.row - drow, cell.col - dcol);
					++i;
					map[nCell.row, nCell.col] = i;
					st.Add(nCell);
					break;
				}
			}
			
			if(st.Count == 0)
				break;
			
			while(st.Count > 0)
			{
				IgCoord cur = st[st.Count - 1];
				st.RemoveAt(st.Count - 1);

				if(cur.row > 0)
					if(map[cur.row - 1, cur.col] == -1)
					{
						map[cur.row - 1, cur.col] = i;
						st.Add(new IgCoord(cur.row - 1, cur.col));
					}

				if(cur.row + 1 < nrowSize)
					if(map[cur.row + 1, cur.col] == -1)
					{
						map[cur.row + 1, cur.col] = i;
						st.Add(new IgCoord(cur.row + 1, cur.col));
					}

				if(cur.col > 0)
					if(map[cur.row, cur.col - 1] == -1)
					{
						map[cur.row, cur.col - 1] = i;
						st.Add(new IgCoord(cur.row, cur.col - 1));
					}

				if(cur.col + 1 < ncolSize)
					if(map[cur.row, cur.col + 1] == -1)
					{
						map[cur.row, cur.col + 1] = i;
						st.Add(new IgCoord(cur.row, cur.col + 1));
					}
			}
		}

		// The first diagonal window (mask 9 or 6) found between two different labels merges them
		// and is marked in repaint. Emission bridges marked windows with two outer corners, while
		// any other diagonal window gets two inner corners.
		if(i > 1)
		{
			for(int row = 1; row < nrowSize; ++row)
				for(int col = 1; col <  ncolSize; ++col)
				{
					int mask = MakeCornerMask(row, col, map);
					if(mask == 9)
					{
						if(map[row-1,col-1] != map[row,col])
						{
							repaint[row, col] = true;
							RepaintArea(map[row, col], map[row-1, col-1], nrowSize, ncolSize, map);
						}
					}
					else if(mask == 6)
					{
						if(map[row-1,col] != map[row,col-1])
						{
							repaint[row, col] = true;
							RepaintArea(map[row-1, col], map[row, col-1], nrowSize, ncolSize, map);
						}
					}
				}
		}

		// In a window, one occupied cell gives an inner corner and three give an outer corner
		// around the empty cell. Two side by side give a straight side, two on a diagonal give two
		// corners, and 0 or 15 give nothing. Adding drow and dcol restores grid coordinates.
		for(int row = 1; row < nrowSize; ++row)
			for(int col = 1; col <  ncolSize; ++col)
			{
				int mask = MakeCornerMask(row, col, map);
				switch(mask)
				{
					case 1:
						lret.Add(ContourElement.InnerCorner(row - 1 + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.North)));
						break;
					case 2:
						lret.Add(ContourElement.InnerCorner(row - 1 + drow, col + dcol, IgSideDesc.Get(IgSide.West)));
						break;
					case 4:
						lret.Add(ContourElement.InnerCorner(row + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.East)));
						break;
					case 8:
						lret.Add(ContourElement.InnerCorner(row + drow, col + dcol, IgSideDesc.Get(IgSide.South)));
						break;
					case 7:
						lret.Add(ContourElement.OuterCorner(row + drow, col + dcol, IgSideDesc.Get(IgSide.West)));
						break;
					case 11:
						lret.Add(ContourElement.OuterCorner(row + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.South)));
						break;
					case 13:
						lret.Add(ContourElement.OuterCorner(row - 1 + drow, col + dcol, IgSideDesc.Get(IgSide.North)));
						break;
					case 14:
						lret.Add(ContourElement.OuterCorner(row - 1 + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.East)));
						break;
					case 3:
						lret.Add(ContourElement.Side(row - 1 + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.North)));
						break;
					case 12:
						lret.Add(ContourElement.Side(row + drow, col + dcol, IgSideDesc.Get(IgSide.South)));
						break;
					case 5:
						lret.Add(ContourElement.Side(row + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.East)));
						break;
					case 10:
						lret.Add(ContourElement.Side(row - 1 + drow, col + dcol, IgSideDesc.Get(IgSide.West)));
						break;
					case 9:
						if(repaint[row, col])
						{
							lret.Add(ContourElement.OuterCorner(row - 1 + drow, col + dcol, IgSideDesc.Get(IgSide.North)));
							lret.Add(ContourElement.OuterCorner(row + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.South)));
						}
						else
						{
							lret.Add(ContourElement.InnerCorner(row - 1 + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.North)));
							lret.Add(ContourElement.InnerCorner(row + drow, col + dcol, IgSideDesc.Get(IgSide.South)));
						}
						break;
					case 6:
						if(repaint[row, col])
						{
							lret.Add(ContourElement.OuterCorner(row - 1 + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.East)));
							lret.Add(ContourElement.OuterCorner(row + drow, col + dcol, IgSideDesc.Get(IgSide.West)));
						}
						else
						{
							lret.Add(ContourElement.InnerCorner(row - 1 +drow, col + dcol , IgSideDesc.Get(IgSide.West)));
							lret.Add(ContourElement.InnerCorner(row + drow, col - 1 + dcol, IgSideDesc.Get(IgSide.East)));
						}
						break;
				}
			}
		
		return lret;
	}
	
	/// <summary>
	/// Keys the elements by begin point, then follows the one whose begin equals the current end,
	/// removing each as it is used. When there is no match, the chain ends and an arbitrary
	/// remaining element starts the next one, so separate loops follow one another unmarked. Empty
	/// input returns null, and a duplicate begin makes Dictionary.Add throw.
	/// </summary>
	public static ContourElement[] LinkContour(List<ContourElement> elements)
	{
		List<ContourElement> lret = new List<ContourElement>();
		if(elements.Count == 0)
			return null;

		Dictionary<ContourPoint, ContourElement> cont = new Dictionary<ContourPoint, ContourElement>();
		foreach(ContourElement el in elements)
			cont.Add(el.begin, el);

		ContourElement cur = null;
		while(cont.Count != 0)
		{
			if(cur == null)
			{
				cur = cont.First().Value;
				cont.Remove(cur.begin);
				lret.Add(cur);
			}
			else
			{
				ContourElement el = null;
				if(cont.TryGetValue(cur.end, out el) == false)
				{
					cur = null;
				}
				else
				{
					cur = el;
					cont.Remove(cur.begin);
					lret.Add(cur);
				}
			}
		}

		ContourElement[] ret = new ContourElement[lret.Count]; int k = 0;
		foreach(ContourElement element in lret)
			ret[k++] = element;

		return ret;
	}

	public static float ContourLength(List<ContourElement> elements)
	{
		float fret = 0f;
		foreach(ContourElement element in elements)
			fret += element.length;

		return fret;
	}
}
