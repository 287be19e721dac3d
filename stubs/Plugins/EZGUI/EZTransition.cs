// Stand-in for EZTransition (AnBSoft EZ GUI, with the game's additions): a named set of animation elements run together over game time on a main subject and its sub-subjects (fades on their sprites and texts, the game's COLOR as a mesh tint, moves and scales on the main subject, the game's WAIT as a pause); over when every element's time is over.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EZTransition
{
	public string name;
	public EZAnimation.ANIM_TYPE[] animationTypes = new EZAnimation.ANIM_TYPE[0];
	public AnimParams[] animParams = new AnimParams[0];

	[NonSerialized] public GameObject mainSubject;
	[NonSerialized] List<GameObject> subSubjects = new List<GameObject>();
	[NonSerialized] List<EZAnimation> running = new List<EZAnimation>();
	[NonSerialized] List<EZAnimation> timers = new List<EZAnimation>();
	[NonSerialized] internal Action<EZTransition> onceEnded;
	[NonSerialized] bool active;

	public EZTransition()
	{
	}

	public EZTransition(string name)
	{
		this.name = name;
	}

	public AnimParams AddElement(EZAnimation.ANIM_TYPE type)
	{
		AnimParams parms = new AnimParams();
		int count = animParams == null ? 0 : animParams.Length;
		Array.Resize(ref animParams, count + 1);
		Array.Resize(ref animationTypes, count + 1);
		animParams[count] = parms;
		animationTypes[count] = type;
		return parms;
	}

	public void AddSubSubject(GameObject go)
	{
		if(go != null && !subSubjects.Contains(go))
			subSubjects.Add(go);
	}

	public void ClearSubSubjects()
	{
		subSubjects.Clear();
	}

	// Longest delay plus duration of its elements
	public float Duration()
	{
		float result = 0f;
		if(animParams == null)
			return result;
		foreach(AnimParams parms in animParams)
		{
			if(parms != null)
				result = Mathf.Max(result, parms.delay + parms.duration);
		}
		return result;
	}

	public bool IsRunning()
	{
		return active;
	}

	// Starts every element on its subjects; one that lasts no time ends here and now
	public void Start()
	{
		StopAnimations();
		active = true;
		if(animParams != null)
		{
			for(int i = 0; i < animParams.Length; i++)
			{
				AnimParams parms = animParams[i];
				if(parms == null)
					continue;
				EZAnimation.ANIM_TYPE type = animationTypes != null && i < animationTypes.Length ? animationTypes[i] : EZAnimation.ANIM_TYPE.WAIT;
				StartElement(type, parms);
			}
		}
		if(timers.Count == 0 || Duration() <= 0f)
			End();
	}

	// Each element runs its animations and a timer of its whole time; the timers tell when the transition is over
	void StartElement(EZAnimation.ANIM_TYPE type, AnimParams parms)
	{
		EZAnimation.Interpolator interp = EZAnimation.GetInterpolator(parms.easing);
		bool fromTo = parms.mode == EZAnimation.ANIM_MODE.FromTo;
		switch(type)
		{
		case EZAnimation.ANIM_TYPE.Translate:
			if(mainSubject != null)
				running.Add(fromTo ? AnimatePosition.Do(mainSubject, parms.mode, parms.vec, parms.vec2, interp, parms.duration, parms.delay)
					: AnimatePosition.Do(mainSubject, parms.mode, parms.vec, interp, parms.duration, parms.delay));
			break;
		case EZAnimation.ANIM_TYPE.Scale:
			if(mainSubject != null)
				running.Add(fromTo ? AnimateScale.Do(mainSubject, parms.mode, parms.vec, parms.vec2, interp, parms.duration, parms.delay)
					: AnimateScale.Do(mainSubject, parms.mode, parms.vec, interp, parms.duration, parms.delay));
			break;
		case EZAnimation.ANIM_TYPE.WAIT:
			break;
		default:
			bool sprites = type != EZAnimation.ANIM_TYPE.FadeText && type != EZAnimation.ANIM_TYPE.FadeTextAlpha;
			bool texts = type != EZAnimation.ANIM_TYPE.FadeSprite && type != EZAnimation.ANIM_TYPE.FadeSpriteAlpha;
			bool alpha = type == EZAnimation.ANIM_TYPE.FadeSpriteAlpha || type == EZAnimation.ANIM_TYPE.FadeTextAlpha;
			bool tint = type == EZAnimation.ANIM_TYPE.COLOR;
			foreach(GameObject go in Subjects())
			{
				if(sprites)
				{
					foreach(SpriteRoot sprite in go.GetComponents<SpriteRoot>())
						running.Add(new FadeSprite().RunElement(sprite, parms, interp, tint, alpha));
				}
				if(texts)
				{
					foreach(SpriteText text in go.GetComponents<SpriteText>())
						running.Add(new FadeText().RunElement(text, parms, interp, tint, alpha));
				}
			}
			break;
		}
		timers.Add(Wait.Do(parms.duration + parms.delay, TimerDone));
	}

	List<GameObject> Subjects()
	{
		List<GameObject> result = new List<GameObject>();
		if(mainSubject != null)
			result.Add(mainSubject);
		foreach(GameObject go in subSubjects)
		{
			if(go != null && !result.Contains(go))
				result.Add(go);
		}
		return result;
	}

	void TimerDone(EZAnimation timer)
	{
		timers.Remove(timer);
		if(active && timers.Count == 0)
			End();
	}

	void StopAnimations()
	{
		foreach(EZAnimation anim in running)
			anim.Stop();
		foreach(EZAnimation timer in timers)
			timer.Stop();
		running.Clear();
		timers.Clear();
	}

	void Finish()
	{
		active = false;
		Action<EZTransition> once = onceEnded;
		onceEnded = null;
		if(once != null)
			once(this);
	}

	// Ends every element at once at its end value and reports the end
	public void End()
	{
		if(!active)
			return;
		foreach(EZAnimation anim in running.ToArray())
			anim.End();
		foreach(EZAnimation timer in timers.ToArray())
			timer.Stop();
		running.Clear();
		timers.Clear();
		Finish();
	}

	// Ends it safely where it would end (as End), doing nothing when it is not running
	public void StopSafe()
	{
		End();
	}

	// A timer element: does nothing for its time
	class Wait : EZAnimation
	{
		static readonly object nothing = new object();

		public override object GetSubject()
		{
			return nothing;
		}

		protected override bool SubjectAlive()
		{
			return true;
		}

		protected override void Begin()
		{
		}

		protected override void Apply(float t)
		{
		}

		public static Wait Do(float dur, CompletionDelegate del)
		{
			Wait anim = new Wait();
			anim.Setup(ANIM_MODE.To, null, dur, 0f, null, del);
			anim.Launch();
			return anim;
		}
	}
}
