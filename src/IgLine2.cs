using UnityEngine;

// Отрезок на плоскости: начало, единичное направление и длина
public struct IgLine2
{
	public Vector2 origin;
	public Vector2 direction;
	public float length;

	public IgLine2(Vector2 origin, Vector2 direction, float length)
	{
		this.origin = origin;
		this.direction = direction;
		this.length = length;
	}

	// Отрезок от a до b
	public void Set(Vector2 a, Vector2 b)
	{
		Vector2 d = b - a;
		origin = a;
		length = d.magnitude;
		// A zero-length segment gets a zero direction, so Point returns origin and Cross returns
		// 0.
		direction = length > 0f ? d / length : Vector2.zero;
	}

	// Точка отрезка по параметру t: 0 - начало, 1 - конец
	public Vector2 Point(float t)
	{
		return origin + direction * (length * t);
	}

	// Параметр проекции точки на прямую отрезка
	public float Projection(Vector2 point)
	{
		// With origin (0,0), direction (1,0) and length 4, the point (2,3) gives 0.5.
		return length > 0f ? Vector2.Dot(point - origin, direction) / length : 0f;
	}

	// > 0 - точка слева от направления отрезка, < 0 - справа
	public float Cross(Vector2 point)
	{
		Vector2 p = point - origin;
		return direction.x * p.y - direction.y * p.x;
	}
}
