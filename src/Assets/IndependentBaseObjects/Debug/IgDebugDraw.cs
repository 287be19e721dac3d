using UnityEngine;

// Debug drawing: lines in world space, circles and rectangles in screen pixels
public static class IgDebugDraw
{
	public static void Line(Vector3 bgn, Vector3 end, Color color)
	{
		UnityEngine.Debug.DrawLine(bgn, end, color);
	}

	public static void PolyLine(Vector3[] points, Color color)
	{
		if (points == null)
			return;

		for (int i = 1; i < points.Length; i++)
			Line(points[i - 1], points[i], color);
	}

	public static void Circle2D(Vector2 center, float radius, int segments, Color color)
	{
		if (segments < 3)
			segments = 3;

		BeginScreenLines(color);
		Vector3 prev = new Vector3(center.x + radius, center.y, 0f);
		for (int i = 1; i <= segments; i++)
		{
			float angle = 2f * Mathf.PI * i / segments;
			Vector3 next = new Vector3(center.x + radius * Mathf.Cos(angle), center.y + radius * Mathf.Sin(angle), 0f);
			GL.Vertex(prev);
			GL.Vertex(next);
			prev = next;
		}
		EndScreenLines();
	}

	public static void Rect(Rect rect, Color color)
	{
		Vector3 a = new Vector3(rect.xMin, rect.yMin, 0f);
		Vector3 b = new Vector3(rect.xMax, rect.yMin, 0f);
		Vector3 c = new Vector3(rect.xMax, rect.yMax, 0f);
		Vector3 d = new Vector3(rect.xMin, rect.yMax, 0f);

		BeginScreenLines(color);
		GL.Vertex(a);
		GL.Vertex(b);
		GL.Vertex(b);
		GL.Vertex(c);
		GL.Vertex(c);
		GL.Vertex(d);
		GL.Vertex(d);
		GL.Vertex(a);
		EndScreenLines();
	}

	static void BeginScreenLines(Color color)
	{
		GL.PushMatrix();
		GL.LoadPixelMatrix(0f, Screen.width, 0f, Screen.height);
		GL.Begin(GL.LINES);
		GL.Color(color);
	}

	static void EndScreenLines()
	{
		GL.End();
		GL.PopMatrix();
	}
}
