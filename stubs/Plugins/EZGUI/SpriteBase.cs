// Stand-in for SpriteBase (AnBSoft SpriteManager 2): a sprite that can play UV animations; the animation state is held, no frames are drawn.
using System;
using UnityEngine;

public abstract class SpriteBase : SpriteRoot
{
	[NonSerialized] protected bool animating;
	[NonSerialized] protected UVAnimation curAnim;

	public virtual void StopAnim()
	{
		animating = false;
	}

	public virtual void PlayAnim(UVAnimation anim)
	{
		curAnim = anim;
		animating = anim != null;
		if(anim != null && anim.GetFrameCount() > 0)
			SetUVs(anim.GetFrame(0).uvs);
	}

	public UVAnimation GetCurAnim()
	{
		return curAnim;
	}
}
