using System;
using System.Collections.Generic;

using UnityEngine;

public static class IgMath
{
	#region Min / max

	// Обновляет значение, если новое больше; true - обновлено
	public static bool UpdateMax(ref int value, int x)
	{
		if(x <= value) return false;
		value = x;
		return true;
	}

	public static bool UpdateMax(ref float value, float x)
	{
		if(x <= value) return false;
		value = x;
		return true;
	}

	public static bool UpdateMax(ref Vector3 value, Vector3 x)
	{
		Vector3 old = value;
		value = new Vector3(Mathf.Max(value.x, x.x), Mathf.Max(value.y, x.y), Mathf.Max(value.z, x.z));
		return value != old;
	}

	// Обновляет значение, если новое меньше; true - обновлено
	public static bool UpdateMin(ref int value, int x)
	{
		if(x >= value) return false;
		value = x;
		return true;
	}

	public static bool UpdateMin(ref float value, float x)
	{
		if(x >= value) return false;
		value = x;
		return true;
	}

	public static bool UpdateMin(ref Vector3 value, Vector3 x)
	{
		Vector3 old = value;
		value = new Vector3(Mathf.Min(value.x, x.x), Mathf.Min(value.y, x.y), Mathf.Min(value.z, x.z));
		return value != old;
	}

	#endregion

	#region Numbers

	public static int Sign(float x)
	{
		return x > 0f ? 1 : (x < 0f ? -1 : 0);
	}

	public static float Sqr(float x)
	{
		return x * x;
	}

	// Округление вверх до кратного step
	public static int RoundIntUp(int value, int step)
	{
		if(step <= 0) return value;
		int rest = value % step;
		if(rest == 0) return value;
		return rest > 0 ? value - rest + step : value - rest;
	}

	public static bool CompareFloats(float a, float b, float epsilon)
	{
		return Mathf.Abs(a - b) <= epsilon;
	}

	public static bool CompareVectors(Vector2 a, Vector2 b, float epsilon)
	{
		return (a - b).sqrMagnitude <= epsilon * epsilon;
	}

	public static bool CompareVectors(Vector3 a, Vector3 b, float epsilon)
	{
		return (a - b).sqrMagnitude <= epsilon * epsilon;
	}

	// Линейное отображение x из [x0, x1] в [y0, y1]
	public static float Linear(float x, float x0, float x1, float y0, float y1)
	{
		if(x1 == x0) return y0;
		return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
	}

	// То же, с x, ограниченным отрезком [x0, x1]
	public static float LinearClamp(float x, float x0, float x1, float y0, float y1)
	{
		if(x1 == x0) return y0;
		return Linear(x0 + Mathf.Clamp01((x - x0) / (x1 - x0)) * (x1 - x0), x0, x1, y0, y1);
	}

	#endregion

	#region Angles

	// Угол в градусах в (-180, 180]
	public static float AngleNormalize(float angle)
	{
		angle %= 360f;
		if(angle > 180f) angle -= 360f;
		else if(angle <= -180f) angle += 360f;
		return angle;
	}

	// Угол в радианах в (-PI, PI]
	public static float AngleNormalizeRad(float angle)
	{
		const float twoPi = 2f * Mathf.PI;
		angle %= twoPi;
		if(angle > Mathf.PI) angle -= twoPi;
		else if(angle <= -Mathf.PI) angle += twoPi;
		return angle;
	}

	// Кратчайший поворот от угла from к углу to, в градусах
	public static float AngleDiff(float from, float to)
	{
		return AngleNormalize(to - from);
	}

	// Рыскание (угол вокруг оси Y, как transform.eulerAngles.y) по направлению
	public static float DirectionToYaw(Vector3 direction)
	{
		return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
	}

	public static Vector3 YawToDirection(float yaw)
	{
		float a = yaw * Mathf.Deg2Rad;
		return new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
	}

	#endregion

	#region Geometry

	// Приводит точку внутрь прямоугольника; true - точка была снаружи
	public static bool TruncByRect(ref Vector2 point, Rect rect)
	{
		Vector2 p = new Vector2(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax));
		bool outside = p != point;
		point = p;
		return outside;
	}

	public static float DistanceToSegment(Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 ab = b - a;
		float len2 = ab.sqrMagnitude;
		float t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / len2) : 0f;
		return Vector2.Distance(a + ab * t, point);
	}

	// Расстояние до луча из source через target
	public static float DistanceToRay(Vector2 source, Vector2 target, Vector2 point)
	{
		Vector2 dir = target - source;
		float len2 = dir.sqrMagnitude;
		float t = len2 > 0f ? Mathf.Max(0f, Vector2.Dot(point - source, dir) / len2) : 0f;
		return Vector2.Distance(source + dir * t, point);
	}

	#endregion

	#region Random

	// Случайный индекс массива; -1 для пустого
	public static int RandomItem<T>(T[] items)
	{
		if(items == null || items.Length == 0) return -1;
		return UnityEngine.Random.Range(0, items.Length);
	}

	// Случайный индекс с весами; -1, если все веса нулевые
	public static int RandomItem(IList<int> weights)
	{
		return RandomItem(weights, w => w);
	}

	public static int RandomItem<T>(IList<T> items, Func<T, int> weight)
	{
		if(items == null) return -1;
		int total = 0;
		foreach(T item in items)
			total += Mathf.Max(0, weight(item));
		if(total <= 0) return -1;

		int r = UnityEngine.Random.Range(0, total);
		for(int i = 0; i < items.Count; ++i)
		{
			r -= Mathf.Max(0, weight(items[i]));
			if(r < 0) return i;
		}
		return items.Count - 1;
	}

	// Случайное число из [min, max), не равное except (если есть из чего выбрать)
	public static int RandomExcept(int min, int max, int except)
	{
		if(except < min || except >= max || max - min < 2)
			return UnityEngine.Random.Range(min, max);
		int r = UnityEngine.Random.Range(min, max - 1);
		return r >= except ? r + 1 : r;
	}

	#endregion
}
