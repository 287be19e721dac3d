/*
 * Ellipse centered at the origin with semi-axes a along x and b along y. The radius at polar angle
 * θ is b / sqrt(1 - e²cos²θ), which gives a at θ = 0 and b at θ = PI/2.
 */
using UnityEngine;

public struct IgEllips
{
	public readonly float a; // большая полуось
	public readonly float b; // малая полуось
	public readonly float e; // эксцентриситет
	
	public IgEllips(float _a, float _b)
	{
		a = _a;
		b = _b;        
		e = Mathf.Sqrt(1 - (b*b)/(a*a));
	}
	
    public float Radius(float _a_rad)
    {
        return RadiusByCos(Mathf.Cos(_a_rad));
    }

	public float RadiusByCos(float _cos_a)
	{
		return b / Mathf.Sqrt(1 - (e*e)*(_cos_a*_cos_a));
	}

	public Vector2 Point(float _a_rad)
	{
        float CosA = Mathf.Cos(_a_rad);
        float r = RadiusByCos(CosA);

        Vector2 _point;
        _point.x = CosA * r;
        _point.y = Mathf.Sin(_a_rad) * r;

        return _point;
	}
}
