// Part of the EZ GUI stand-in: the base of FadeSprite and FadeText, with their Do; changes the colour of a sprite or text (or only its alpha, or only its mesh's tint) over game time, then calls back.
using UnityEngine;

public abstract class EZFadeAnimation<TSubject, TFade> : EZValueAnimation<TSubject, Color> where TSubject : Object where TFade : EZFadeAnimation<TSubject, TFade>, new()
{
	protected bool alphaOnly;
	protected bool meshOnly;

	EZGUIUtil.IFaded Faded
	{
		get { return (EZGUIUtil.IFaded)subject; }
	}

	protected override Color Value
	{
		get { return meshOnly ? Faded.MeshColor : Faded.Color; }
		set
		{
			if(meshOnly)
				Faded.SetMeshColor(value);
			else
				Faded.SetColor(value);
		}
	}

	public static TFade Do(TSubject sub, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new TFade(), sub, mode, dest, interp, dur, delay, startDel, del);
	}

	public static TFade Do(TSubject sub, ANIM_MODE mode, Color start, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new TFade(), sub, mode, start, dest, interp, dur, delay, startDel, del);
	}

	protected override Color By(Color from, Color delta)
	{
		return EZGUIUtil.Add(from, delta);
	}

	protected override Color Lerp(Color from, Color to, float t)
	{
		return EZGUIUtil.Lerp(from, to, t);
	}

	protected override void Begin()
	{
		base.Begin();
		if(alphaOnly)
			end = new Color(start.r, start.g, start.b, end.a);
	}

	// A transition's element on sub: a tint of the mesh alone, leaving the colour set on the subject (the game's COLOR elements), a fade of the alpha alone (the FadeSpriteAlpha and FadeTextAlpha elements), or a fade of the colour
	internal EZAnimation RunElement(TSubject sub, AnimParams parms, Interpolator interp, bool tint, bool alpha)
	{
		meshOnly = tint;
		alphaOnly = alpha;
		if(!tint && !alpha && parms.mode == ANIM_MODE.FromTo)
			return Run(this, sub, parms.mode, parms.color, parms.color2, interp, parms.duration, parms.delay, null, null);
		return Run(this, sub, parms.mode, parms.color, interp, parms.duration, parms.delay, null, null);
	}
}
