// Stand-in for FadeText (AnBSoft EZ GUI): changes a SpriteText's colour (or only its alpha) over game time, then calls back.
using UnityEngine;

public class FadeText : EZFadeAnimation<SpriteText>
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

	public static FadeText Do(SpriteText sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new FadeText(), sub, mode, dest, interp, dur, delay, startDel, del);
	}

	public static FadeText Do(SpriteText sub, ANIM_MODE mode, Color start, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new FadeText(), sub, mode, start, dest, interp, dur, delay, startDel, del);
	}
}
