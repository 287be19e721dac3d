/*
 * Finds the closest cells between units that cover several cells. Each zone cell is shifted by how
 * far source lies from the unit's current cell, so the unit can be tested as if it stood
 * elsewhere, and the smallest Manhattan distance wins; single-cell units use their given cell.
 */
using UnityEngine;

public partial class IgCombat
{
    /// <summary>
    /// Example: a unit at (0,0) covering (0,0) and (0,1), source (2,0), target (2,5). The
    /// candidates are (2,0) and (2,1) at distances 5 and 4, so (2,1) is returned. On a tie, the
    /// first cell wins.
    /// </summary>
    public static IgCoord ManhattanNearestCell(IgUnit unit, IgCoord source, IgCoord target)
    {
        if (unit.unitZone == null)
            return source;

        IgCoord nearestCell = unit.coord;
        int distance = int.MaxValue;
        foreach (IgCoord c in unit.unitZone.cells)
        {
            IgCoord node = c + (source - unit.coord);
            int f = node.ManhattanDistance(target);
            if (f < distance)
            {
                distance = f;
                nearestCell = node;
            }
        }
        return nearestCell;
    }

    /// <summary>
    /// Tests every pair of cells. Only the first unit's cells are shifted; the second unit stays at
    /// its current position.
    /// </summary>
    public static void ManhattanNearestCells(IgUnit unit1, IgCoord source1, IgUnit unit2, out IgCoord cell1, out IgCoord cell2)
    {
        if (unit1.unitZone == null)
        {
            cell1 = source1;
            cell2 = ManhattanNearestCell(unit2, unit2.coord, cell1);
            return;
        }
        if (unit2.unitZone == null)
        {
            cell2 = unit2.coord;
            cell1 = ManhattanNearestCell(unit1, source1, cell2);
            return;
        }
        cell1 = unit1.coord;
        cell2 = unit2.coord;
        int minDistance = int.MaxValue;
        foreach (IgCoord c1 in unit1.unitZone.cells)
        {
            foreach (IgCoord c2 in unit2.unitZone.cells)
            {
                IgCoord node = c1 + (source1 - unit1.coord);
                int f = node.ManhattanDistance(c2);
                if (f < minDistance)
                {
                    minDistance = f;
                    cell1 = node;
                    cell2 = c2;
                }
            }
        }
    }
}
