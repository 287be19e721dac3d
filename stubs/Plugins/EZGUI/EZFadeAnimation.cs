// Part of the EZ GUI stand-in: the base of FadeSprite and FadeText; changes the colour of a sprite or text (or only its alpha, or only its mesh's tint) over game time.
using UnityEngine;

public abstract class EZFadeAnimation<TSubject> : EZValueAnimation<TSubject, Color> where TSubject : Object
{
	protected bool alphaOnly;
	protected bool meshOnly;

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
