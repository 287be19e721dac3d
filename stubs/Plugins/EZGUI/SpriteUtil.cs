// Stand-in for SpriteUtil (SpriteManager 2, part of AnBSoft EZ GUI): the area of a texture that its opaque pixels occupy.
using UnityEngine;

public static class SpriteUtil
{
	// The smallest rectangle, in pixels, holding every pixel that is not fully transparent
	public static Rect GetOccupiedRect(Texture2D tex)
	{
		Color[] pixels = tex.GetPixels();
		int minX = tex.width, minY = tex.height, maxX = -1, maxY = -1;
		for(int y = 0; y < tex.height; y++)
		{
			for(int x = 0; x < tex.width; x++)
			{
				if(pixels[y * tex.width + x].a <= 0f)
					continue;
				minX = Mathf.Min(minX, x);
				minY = Mathf.Min(minY, y);
				maxX = Mathf.Max(maxX, x);
				maxY = Mathf.Max(maxY, y);
			}
		}
		if(maxX < 0)
			return new Rect(0f, 0f, 0f, 0f);
		return Rect.MinMaxRect(minX, minY, maxX + 1, maxY + 1);
	}
}
