// Stand-in for FadeSprite (AnBSoft EZ GUI): changes a sprite's colour (or only its alpha) over game time, then calls back.
using UnityEngine;

public class FadeSprite : EZFadeAnimation<SpriteRoot>
{
	protected override Color Value
	{
		get { return meshOnly ? subject.MeshColor : subject.color; }
		set
		{
			if(meshOnly)
				subject.SetMeshColor(value);
			else
				subject.SetColor(value);
		}
	}

	public static FadeSprite Do(SpriteRoot sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new FadeSprite(), sub, mode, dest, interp, dur, delay, startDel, del);
	}

	public static FadeSprite Do(SpriteRoot sub, ANIM_MODE mode, Color start, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new FadeSprite(), sub, mode, start, dest, interp, dur, delay, startDel, del);
	}
}
