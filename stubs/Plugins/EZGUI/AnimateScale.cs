// Stand-in for AnimateScale (AnBSoft EZ GUI): scales a GameObject (local scale) over game time, then calls back.
using UnityEngine;

public class AnimateScale : EZAnimation
{
	GameObject subject;
	Vector3 start;
	Vector3 end;
	Vector3 given;
	bool fromGiven;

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
		Vector3 current = subject.transform.localScale;
		if(fromGiven)
		{
			subject.transform.localScale = start;
			return;
		}
		start = current;
		end = mode == ANIM_MODE.By ? Vector3.Scale(current, given) : given;
	}

	protected override void Apply(float t)
	{
		subject.transform.localScale = start + (end - start) * t;
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateScale anim = new AnimateScale();
		anim.subject = sub;
		anim.given = dest;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimateScale anim = new AnimateScale();
		anim.subject = sub;
		anim.start = start;
		anim.end = dest;
		anim.fromGiven = true;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}
}
