// Stand-in for FadeText (AnBSoft EZ GUI): changes a SpriteText's colour (or only its alpha) over game time, then calls back.
using UnityEngine;

public class FadeText : EZAnimation
{
	SpriteText subject;
	Color start;
	Color end;
	Color given;
	bool fromGiven;
	bool alphaOnly;
	bool meshOnly;

	public override object GetSubject()
	{
		return subject;
	}

	protected override bool SubjectAlive()
	{
		return subject != null;
	}

	protected override void Begin()
	{
		if(fromGiven)
		{
			subject.SetColor(start);
			return;
		}
		start = meshOnly ? subject.MeshColor : subject.color;
		end = mode == ANIM_MODE.By ? EZGUIUtil.Add(start, given) : given;
		if(alphaOnly)
			end = new Color(start.r, start.g, start.b, end.a);
	}

	protected override void Apply(float t)
	{
		if(meshOnly)
			subject.SetMeshColor(EZGUIUtil.Lerp(start, end, t));
		else
			subject.SetColor(EZGUIUtil.Lerp(start, end, t));
	}

	public static FadeText Do(SpriteText sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		FadeText anim = new FadeText();
		anim.subject = sub;
		anim.given = dest;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}

	public static FadeText Do(SpriteText sub, ANIM_MODE mode, Color start, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		FadeText anim = new FadeText();
		anim.subject = sub;
		anim.start = start;
		anim.end = dest;
		anim.fromGiven = true;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}

	// A fade of the alpha alone, as the transitions' FadeTextAlpha elements do
	internal static FadeText DoAlpha(SpriteText sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate del)
	{
		FadeText anim = new FadeText();
		anim.subject = sub;
		anim.given = dest;
		anim.alphaOnly = true;
		anim.Setup(mode, interp, dur, delay, null, del);
		anim.Launch();
		return anim;
	}

	// A tint of the mesh alone, leaving the colour set on the text, as the transitions' COLOR elements (the game's) do
	internal static FadeText DoMeshColor(SpriteText sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay)
	{
		FadeText anim = new FadeText();
		anim.subject = sub;
		anim.given = dest;
		anim.meshOnly = true;
		anim.Setup(mode, interp, dur, delay, null, null);
		anim.Launch();
		return anim;
	}
}
