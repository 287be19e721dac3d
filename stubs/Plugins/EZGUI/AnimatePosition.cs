// Stand-in for AnimatePosition (AnBSoft EZ GUI): moves a GameObject's local position over game time, then calls back.
using UnityEngine;

public class AnimatePosition : EZAnimation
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
		Vector3 current = subject.transform.localPosition;
		if(fromGiven)
		{
			subject.transform.localPosition = start;
			return;
		}
		start = current;
		end = mode == ANIM_MODE.By ? current + given : given;
	}

	protected override void Apply(float t)
	{
		subject.transform.localPosition = start + (end - start) * t;
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimatePosition anim = new AnimatePosition();
		anim.subject = sub;
		anim.given = dest;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		AnimatePosition anim = new AnimatePosition();
		anim.subject = sub;
		anim.start = start;
		anim.end = dest;
		anim.fromGiven = true;
		anim.Setup(mode, interp, dur, delay, startDel, del);
		anim.Launch();
		return anim;
	}
}
