using UnityEngine;

public static class IgColorExtensions
{
    public static bool CompareColor(this Color c, Color d, bool alpha = true)
    {
        // float.Epsilon is the smallest positive float, so this is effectively an exact
        // comparison.
        return (Mathf.Abs(c.r - d.r) < float.Epsilon && Mathf.Abs(c.g - d.g) < float.Epsilon && Mathf.Abs(c.b - d.b) < float.Epsilon && (!alpha || Mathf.Abs(c.a - d.a) < float.Epsilon));
    }
    
    // returns the RGB values of d and the alpha of c
    public static Color ColorRGB(this Color c, Color d)
    {
        return new Color(d.r, d.g, d.b, c.a);
    }
}
