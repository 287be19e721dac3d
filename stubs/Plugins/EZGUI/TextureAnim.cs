// Stand-in for TextureAnim (AnBSoft SpriteManager 2 / EZ GUI): a named state of an atlas sprite or control, with its packed frames; the UVAnimations are built from it.
using System;
using UnityEngine;

[Serializable]
public class TextureAnim
{
	public string name;
	public int loopCycles;
	public bool loopReverse;
	public float framerate = 15f;
	public CSpriteFrame[] spriteFrames = new CSpriteFrame[0];

	public TextureAnim()
	{
	}

	public TextureAnim(string name)
	{
		this.name = name;
	}

	public UVAnimation ToUVAnimation(int index)
	{
		int count = spriteFrames == null ? 0 : spriteFrames.Length;
		SPRITE_FRAME[] frames = new SPRITE_FRAME[count];
		for(int i = 0; i < count; i++)
			frames[i] = spriteFrames[i] == null ? new SPRITE_FRAME(new Rect(0f, 0f, 1f, 1f)) : spriteFrames[i].ToStruct();
		UVAnimation anim = new UVAnimation(name, index, frames);
		anim.loopCycles = loopCycles;
		anim.loopReverse = loopReverse;
		anim.framerate = framerate;
		return anim;
	}
}

// A frame of a TextureAnim as the atlas builder stores it
[Serializable]
public class CSpriteFrame
{
	public Rect uvs = new Rect(0f, 0f, 1f, 1f);
	public Vector2 scaleFactor = new Vector2(0.5f, 0.5f);
	public Vector2 topLeftOffset = new Vector2(-1f, 1f);
	public Vector2 bottomRightOffset = new Vector2(1f, -1f);

	public SPRITE_FRAME ToStruct()
	{
		SPRITE_FRAME frame = new SPRITE_FRAME(uvs);
		frame.scaleFactor = scaleFactor;
		frame.topLeftOffset = topLeftOffset;
		frame.bottomRightOffset = bottomRightOffset;
		return frame;
	}
}
