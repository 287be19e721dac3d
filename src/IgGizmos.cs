/*
 * Wraps Unity's Gizmos calls so each takes a color, and builds closed outlines from point lists:
 * circles in the horizontal plane, grid cell quads and path node squares all go through
 * DrawContour. Gizmos.color is shared global state, so each helper sets it before drawing and
 * leaves it set afterwards. The cell and path helpers read the grid or graph from the IgGame
 * singleton, so that instance must exist when they run.
 */
using UnityEngine;

public static class IgGizmos
{
    public static void DrawLine(Vector3 start, Vector3 end, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawLine(start, end);
    }

    public static void DrawWireSphere(Vector3 center, float radius, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawWireSphere(center, radius);
    }
    
    public static void DrawContour(Vector3[] points, Color color)
    {
        Gizmos.color = color;

        // Joins consecutive points, then closes the loop from the last point back to the first; it
        // needs at least one point, and a single point gives a zero-length line to itself.
        for (int i = 0; i < points.Length - 1; i++)
            Gizmos.DrawLine(points[i], points[i + 1]);

        Gizmos.DrawLine(points[points.Length - 1], points[0]);
    }

    public static void DrawCircle(Vector3 position, float radius, int segments, Color color)
    {
        if (segments < 3)
            return;

        // Holds segments + 1 points because i runs to segments inclusive; the last angle is 2π, so
        // the last point repeats the first and the closing line has zero length. With segments = 4
        // the angles are 0, π/2, π, 3π/2 and 2π.
        Vector3[] points = new Vector3[segments + 1];
        for (int i = 0; i <= segments; ++i)
        {
            float angle = (float)i * 2 * Mathf.PI / segments;
            points[i].x = position.x + (float)(radius * Mathf.Cos(angle));
            points[i].y = position.y;
            points[i].z = position.z + (float)(radius * Mathf.Sin(angle));
        }

        DrawContour(points, color);
    }

    public static void DrawCellAt(Vector3 v)
    {
        IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;
        int index = grid.FindCellIndexAt(v);
        DrawContour(grid.CalcCellQuadByIndex(index, 0.001f), Color.green);
    }

    public static void DrawCellAtGrid(Vector3 v, IgGrid grid)
    {
        int index = grid.FindCellIndexAt(v);
        DrawContour(grid.CalcCellQuadByIndex(index, 0.001f), Color.green);
    }

    public static void DrawPath(IgCombat.PathDetails pathDetails)
    {
        var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
        for (int i = 0; i < pathDetails.path.Length; ++i)
        {
            Vector3 nodePosition = graph.GetNodePosition(pathDetails.path[i]);
            Vector3[] nodeQuad = new Vector3[4];
            nodeQuad[0] = nodePosition + new Vector3(-0.6f, 0.1f, -0.6f);
            nodeQuad[1] = nodePosition + new Vector3(-0.6f, 0.1f, 0.6f);
            nodeQuad[2] = nodePosition + new Vector3(0.6f, 0.1f, 0.6f);
            nodeQuad[3] = nodePosition + new Vector3(0.6f, 0.1f, -0.6f);

            // Each node is outlined by a 1.2-wide square raised 0.1 on y; indices up to and
            // including stepsAvailable are green and later ones white, so stepsAvailable = 2
            // colors nodes 0 to 2 green.
            DrawContour(nodeQuad, i > pathDetails.stepsAvailable ? Color.white : Color.green);
        }
    }
}
