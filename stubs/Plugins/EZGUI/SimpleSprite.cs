// Stand-in for SimpleSprite (AnBSoft SpriteManager 2): a sprite showing one rectangle of its texture, given in pixels.
using UnityEngine;

public class SimpleSprite : SpriteRoot
{
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
	[SerializeField] protected Vector2 textureSize = new Vector2(1f, 1f);

	public void SetPixelToUV(int texWidth, int texHeight)
	{
		textureSize = new Vector2(texWidth, texHeight);
		UpdatePixelUVs();
	}

	public void SetPixelToUV(Texture tex)
	{
		if(tex != null)
			SetPixelToUV(tex.width, tex.height);
	}

	public void SetLowerLeftPixel(Vector2 lowerLeft)
	{
		lowerLeftPixel = lowerLeft;
		UpdatePixelUVs();
	}

	public void SetLowerLeftPixel(int x, int y)
	{
		SetLowerLeftPixel(new Vector2(x, y));
	}

	public void SetPixelDimensions(Vector2 size)
	{
		pixelDimensions = size;
		UpdatePixelUVs();
	}

	public void SetPixelDimensions(int x, int y)
	{
		SetPixelDimensions(new Vector2(x, y));
	}

	public void Setup(float w, float h, Vector2 lowerleftPixel, Vector2 pixeldimensions)
	{
		SetSize(w, h);
		lowerLeftPixel = lowerleftPixel;
		pixelDimensions = pixeldimensions;
		UpdatePixelUVs();
	}

	public void Setup(float w, float h, Vector2 lowerleftPixel, Vector2 pixeldimensions, Material material)
	{
		Setup(w, h, lowerleftPixel, pixeldimensions);
		SetMaterial(material);
	}

	public override void InitUVs()
	{
		UpdatePixelUVs();
	}

	void UpdatePixelUVs()
	{
		if(textureSize.x <= 0f || textureSize.y <= 0f)
			return;
		uvRect = new Rect(lowerLeftPixel.x / textureSize.x, 1f - lowerLeftPixel.y / textureSize.y, pixelDimensions.x / textureSize.x, pixelDimensions.y / textureSize.y);
	}

	public override void CalcSize()
	{
		if(pixelPerfect)
			SetSize(pixelDimensions.x, pixelDimensions.y);
	}

	public override void Copy(SpriteRoot s)
	{
		base.Copy(s);
		SimpleSprite other = s as SimpleSprite;
		if(other == null)
			return;
		lowerLeftPixel = other.lowerLeftPixel;
		pixelDimensions = other.pixelDimensions;
		textureSize = other.textureSize;
	}
}
