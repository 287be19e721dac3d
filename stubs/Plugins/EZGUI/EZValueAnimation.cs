// Part of the EZ GUI stand-in: the base of the animations that move one value of their subject (a position, a scale, a colour) over game time, from where it is by or to a given value, or from one given value to another.
using UnityEngine;

public abstract class EZValueAnimation<TSubject, TValue> : EZAnimation where TSubject : Object
{
	protected TSubject subject;
	protected TValue start;
	protected TValue end;
	TValue given;
	bool fromGiven;

	// The value on the subject
	protected abstract TValue Value { get; set; }

	// Where a By animation ends
	protected abstract TValue By(TValue from, TValue delta);

	protected abstract TValue Lerp(TValue from, TValue to, float t);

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
			Value = start;
			return;
		}
		start = Value;
		end = mode == ANIM_MODE.By ? By(start, given) : given;
	}

	protected override void Apply(float t)
	{
		Value = Lerp(start, end, t);
	}

	// Launches anim on sub, going from the subject's value by or to dest
	protected static TAnim Run<TAnim>(TAnim anim, TSubject sub, ANIM_MODE mode, TValue dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del) where TAnim : EZValueAnimation<TSubject, TValue>
	{
		anim.subject = sub;
		anim.given = dest;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}

	// Launches anim on sub, going from one given value to another
	protected static TAnim Run<TAnim>(TAnim anim, TSubject sub, ANIM_MODE mode, TValue from, TValue dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del) where TAnim : EZValueAnimation<TSubject, TValue>
	{
		anim.start = from;
		anim.end = dest;
		anim.fromGiven = true;
		return Run(anim, sub, mode, dest, interp, dur, delay, startDel, del);
	}
}
