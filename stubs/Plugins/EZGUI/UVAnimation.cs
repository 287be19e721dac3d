// Stand-in for UVAnimation (AnBSoft SpriteManager 2): a named run of sprite frames (UV rectangles) that a sprite can play.
using System;
using UnityEngine;

[Serializable]
public class UVAnimation
{
	public string name;
	public int index = -1;
	public int loopCycles;
	public bool loopReverse;
	public float framerate = 15f;
	public SPRITE_FRAME[] frames = new SPRITE_FRAME[0];

	public UVAnimation()
	{
	}

	public UVAnimation(string name, int index, SPRITE_FRAME[] frames)
	{
		this.name = name;
		this.index = index;
		this.frames = frames ?? new SPRITE_FRAME[0];
	}

	public SPRITE_FRAME GetFrame(int frame)
	{
		return frames[frame];
	}

	public int GetFrameCount()
	{
		return frames == null ? 0 : frames.Length;
	}

	public UVAnimation Clone()
	{
		UVAnimation copy = (UVAnimation)MemberwiseClone();
		copy.frames = frames == null ? new SPRITE_FRAME[0] : (SPRITE_FRAME[])frames.Clone();
		return copy;
	}
}

// One frame of a UVAnimation: where it sits in the atlas
[Serializable]
public struct SPRITE_FRAME
{
	public Rect uvs;
	public Vector2 scaleFactor;
	public Vector2 topLeftOffset;
	public Vector2 bottomRightOffset;

	public SPRITE_FRAME(Rect uvs)
	{
		this.uvs = uvs;
		scaleFactor = new Vector2(0.5f, 0.5f);
		topLeftOffset = new Vector2(-1f, 1f);
		bottomRightOffset = new Vector2(1f, -1f);
	}
}
