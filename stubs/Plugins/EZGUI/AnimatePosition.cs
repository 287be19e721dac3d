// Stand-in for AnimatePosition (AnBSoft EZ GUI): moves a GameObject's local position over game time, then calls back.
using UnityEngine;

public class AnimatePosition : EZValueAnimation<GameObject, Vector3>
{
	protected override Vector3 Value
	{
		get { return subject.transform.localPosition; }
		set { subject.transform.localPosition = value; }
	}

	protected override Vector3 By(Vector3 from, Vector3 delta)
	{
		return from + delta;
	}

	protected override Vector3 Lerp(Vector3 from, Vector3 to, float t)
	{
		return from + (to - from) * t;
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new AnimatePosition(), sub, mode, dest, interp, dur, delay, startDel, del);
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new AnimatePosition(), sub, mode, start, dest, interp, dur, delay, startDel, del);
	}
}
