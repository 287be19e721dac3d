// Stand-in for EZAnimation (AnBSoft EZ GUI, with the game's additions): the base of the timed animations (position, scale, sprite and text colour, waits) that EZAnimator runs over game time, with their easing curves and start and completion delegates.
using System;
using UnityEngine;

public abstract class EZAnimation
{
	public enum ANIM_TYPE
	{
		Translate,
		Scale,
		FadeSprite,
		FadeSpriteAlpha,
		FadeText,
		FadeTextAlpha,
		COLOR,
		WAIT
	}

	public enum ANIM_MODE
	{
		By,
		To,
		FromTo,
		PingPong,
		OnceReverse
	}

	public enum EASING_TYPE
	{
		Linear,
		QuadraticIn,
		QuadraticOut,
		QuadraticInOut,
		CubicIn,
		CubicOut,
		CubicInOut,
		SinusoidalIn,
		SinusoidalOut,
		SinusoidalInOut,
		ExponentialIn,
		ExponentialOut,
		ExponentialInOut,
		CircularIn,
		CircularOut,
		CircularInOut,
		BounceIn,
		BounceOut,
		BounceInOut,
		SpringIn,
		SpringOut,
		SpringInOut
	}

	public delegate void CompletionDelegate(EZAnimation anim);

	// Penner form: the value at time, going from start by delta over duration
	public delegate float Interpolator(float time, float start, float delta, float duration);

	protected ANIM_MODE mode;
	protected Interpolator interpolator;
	protected float duration;
	protected float delay;
	protected CompletionDelegate startDelegate;
	protected CompletionDelegate completedDelegate;
	float elapsed;
	bool started;
	bool running;
	bool reversing;

	public ANIM_MODE Mode
	{
		get { return mode; }
	}

	public float Duration
	{
		get { return duration; }
	}

	public float Delay
	{
		get { return delay; }
	}

	public bool Running
	{
		get { return running; }
	}

	// The game's addition: the completion delegate still to be called (null once the animation is over or cleared)
	public CompletionDelegate CompletedDelegate
	{
		get { return completedDelegate; }
		set { completedDelegate = value; }
	}

	public CompletionDelegate StartDelegate
	{
		get { return startDelegate; }
		set { startDelegate = value; }
	}

	// The object the animation changes, for EZAnimator.Stop(subject)
	public abstract object GetSubject();

	// Whether the object the animation changes is still there
	protected abstract bool SubjectAlive();

	// Takes the values to animate from; called when the delay is over
	protected abstract void Begin();

	// Sets the subject at a point of the way, 0 at the start value, 1 at the end value
	protected abstract void Apply(float t);

	protected void Setup(ANIM_MODE mode, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		this.mode = mode;
		interpolator = interp ?? GetInterpolator(EASING_TYPE.Linear);
		duration = Mathf.Max(0f, dur);
		this.delay = Mathf.Max(0f, delay);
		startDelegate = startDel;
		completedDelegate = del;
		elapsed = 0f;
		started = false;
		reversing = false;
		running = true;
	}

	internal void Launch()
	{
		EZAnimator.instance.AddAnimation(this);
	}

	// Moves the animation on; false once it is over
	internal bool Step(float dt)
	{
		if(!running)
			return false;
		if(!SubjectAlive())
		{
			running = false;
			completedDelegate = null;
			return false;
		}
		elapsed += dt;
		if(!started)
		{
			if(elapsed < delay)
				return true;
			elapsed -= delay;
			started = true;
			Begin();
			if(startDelegate != null)
				startDelegate(this);
			if(!running)
				return false;
		}
		if(duration <= 0f || elapsed >= duration)
		{
			if(mode == ANIM_MODE.PingPong || (mode == ANIM_MODE.OnceReverse && !reversing))
			{
				reversing = !reversing;
				elapsed = duration > 0f ? elapsed - duration : 0f;
				Apply(reversing ? 1f : 0f);
				return true;
			}
			Apply(mode == ANIM_MODE.OnceReverse ? 0f : 1f);
			Complete();
			return false;
		}
		float t = interpolator(elapsed, 0f, 1f, duration);
		Apply(reversing ? 1f - t : t);
		return true;
	}

	void Complete()
	{
		running = false;
		CompletionDelegate del = completedDelegate;
		completedDelegate = null;
		if(del != null)
			del(this);
	}

	// Stops where it is; the completion delegate is not called
	public void Stop()
	{
		running = false;
	}

	// Ends at once at the end value, calling the completion delegate
	public void End()
	{
		if(!running)
			return;
		if(!started)
		{
			started = true;
			if(SubjectAlive())
				Begin();
		}
		if(SubjectAlive())
			Apply(mode == ANIM_MODE.OnceReverse ? 0f : 1f);
		Complete();
	}

	// Drops the delegates
	public void Clear()
	{
		startDelegate = null;
		completedDelegate = null;
	}

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch(type)
		{
		case EASING_TYPE.QuadraticIn:
			return (t, b, c, d) => c * (t /= d) * t + b;
		case EASING_TYPE.QuadraticOut:
			return (t, b, c, d) => -c * (t /= d) * (t - 2f) + b;
		case EASING_TYPE.QuadraticInOut:
			return (t, b, c, d) => (t /= d / 2f) < 1f ? c / 2f * t * t + b : -c / 2f * ((--t) * (t - 2f) - 1f) + b;
		case EASING_TYPE.CubicIn:
			return (t, b, c, d) => c * (t /= d) * t * t + b;
		case EASING_TYPE.CubicOut:
			return (t, b, c, d) => c * ((t = t / d - 1f) * t * t + 1f) + b;
		case EASING_TYPE.CubicInOut:
			return (t, b, c, d) => (t /= d / 2f) < 1f ? c / 2f * t * t * t + b : c / 2f * ((t -= 2f) * t * t + 2f) + b;
		case EASING_TYPE.SinusoidalIn:
			return (t, b, c, d) => -c * Mathf.Cos(t / d * (Mathf.PI / 2f)) + c + b;
		case EASING_TYPE.SinusoidalOut:
			return (t, b, c, d) => c * Mathf.Sin(t / d * (Mathf.PI / 2f)) + b;
		case EASING_TYPE.SinusoidalInOut:
			return (t, b, c, d) => -c / 2f * (Mathf.Cos(Mathf.PI * t / d) - 1f) + b;
		case EASING_TYPE.ExponentialIn:
			return (t, b, c, d) => t <= 0f ? b : c * Mathf.Pow(2f, 10f * (t / d - 1f)) + b;
		case EASING_TYPE.ExponentialOut:
			return (t, b, c, d) => t >= d ? b + c : c * (-Mathf.Pow(2f, -10f * t / d) + 1f) + b;
		case EASING_TYPE.ExponentialInOut:
			return (t, b, c, d) =>
			{
				if(t <= 0f)
					return b;
				if(t >= d)
					return b + c;
				if((t /= d / 2f) < 1f)
					return c / 2f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
				return c / 2f * (-Mathf.Pow(2f, -10f * --t) + 2f) + b;
			};
		case EASING_TYPE.CircularIn:
			return (t, b, c, d) => -c * (Mathf.Sqrt(Mathf.Max(0f, 1f - (t /= d) * t)) - 1f) + b;
		case EASING_TYPE.CircularOut:
			return (t, b, c, d) => c * Mathf.Sqrt(Mathf.Max(0f, 1f - (t = t / d - 1f) * t)) + b;
		case EASING_TYPE.CircularInOut:
			return (t, b, c, d) => (t /= d / 2f) < 1f ? -c / 2f * (Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) - 1f) + b : c / 2f * (Mathf.Sqrt(Mathf.Max(0f, 1f - (t -= 2f) * t)) + 1f) + b;
		case EASING_TYPE.BounceIn:
			return (t, b, c, d) => c - BounceOut(d - t, 0f, c, d) + b;
		case EASING_TYPE.BounceOut:
			return BounceOut;
		case EASING_TYPE.BounceInOut:
			return (t, b, c, d) => t < d / 2f ? (c - BounceOut(d - t * 2f, 0f, c, d)) * 0.5f + b : BounceOut(t * 2f - d, 0f, c, d) * 0.5f + c * 0.5f + b;
		case EASING_TYPE.SpringIn:
			return (t, b, c, d) => c - SpringOut(d - t, 0f, c, d) + b;
		case EASING_TYPE.SpringOut:
			return SpringOut;
		case EASING_TYPE.SpringInOut:
			return (t, b, c, d) => t < d / 2f ? (c - SpringOut(d - t * 2f, 0f, c, d)) * 0.5f + b : SpringOut(t * 2f - d, 0f, c, d) * 0.5f + c * 0.5f + b;
		default:
			return (t, b, c, d) => c * t / d + b;
		}
	}

	static float BounceOut(float t, float b, float c, float d)
	{
		if((t /= d) < 1f / 2.75f)
			return c * (7.5625f * t * t) + b;
		if(t < 2f / 2.75f)
			return c * (7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f) + b;
		if(t < 2.5f / 2.75f)
			return c * (7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f) + b;
		return c * (7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f) + b;
	}

	// Overshoots the end and settles on it
	static float SpringOut(float t, float b, float c, float d)
	{
		if(t <= 0f)
			return b;
		if((t /= d) >= 1f)
			return b + c;
		float p = d * 0.3f;
		float s = p / 4f;
		return c * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * d - s) * (2f * Mathf.PI) / p) + c + b;
	}
}
