// Stand-in for AnimParams (AnBSoft EZ GUI): the settings of one element of a transition (mode, delay, duration, easing, and the colour or vector it goes to or from).
using System;
using UnityEngine;

[Serializable]
public class AnimParams
{
	public EZAnimation.ANIM_MODE mode = EZAnimation.ANIM_MODE.To;
	public float delay;
	public float duration = 0.25f;
	public EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear;
	public Color color = Color.white;
	public Color color2 = Color.white;
	public Vector3 vec;
	public Vector3 vec2;
}
