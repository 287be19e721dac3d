// Stand-in for AnimateScale (AnBSoft EZ GUI): scales a GameObject (local scale) over game time, then calls back.
using UnityEngine;

public class AnimateScale : EZValueAnimation<GameObject, Vector3>
{
	protected override Vector3 Value
	{
		get { return subject.transform.localScale; }
		set { subject.transform.localScale = value; }
	}

	protected override Vector3 By(Vector3 from, Vector3 delta)
	{
		return Vector3.Scale(from, delta);
	}

	protected override Vector3 Lerp(Vector3 from, Vector3 to, float t)
	{
		return from + (to - from) * t;
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new AnimateScale(), sub, mode, dest, interp, dur, delay, startDel, del);
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new AnimateScale(), sub, mode, start, dest, interp, dur, delay, startDel, del);
	}
}
