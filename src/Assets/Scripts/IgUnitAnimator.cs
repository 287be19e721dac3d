/*
 * Drives a character's legacy Animation component through idle, aiming, sitting, running and death
 * states, plus one-shot attack, hit, use and special-idle clips. Public commands either change the
 * state at once or set a pending state in setState, which Update applies on the next frame.
 * Follow-up clips wait in a queue, and Update starts each one fade seconds before
 * animationFinishTime, the end of the clip now playing. Aiming blends paired "_left"/"_right"
 * clips by aimRightWeight. Extra mixin clips run on their own layers and are replayed after every
 * StopAll cross-fade. Culling switches between AlwaysAnimate and BasedOnRenderers depending on
 * which clip is playing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class IgUnitAnimator : MonoBehaviour
{
    /// <summary>
    /// Sine of 75 degrees (about 0.966). Aim treats |sinAngle| below this as a blendable angle and
    /// scales the angle into a 0..1 right weight by it.
    /// </summary>
    static readonly float sinMaxAngle = Mathf.Sin( 75.0f * Mathf.Deg2Rad );

    /// <summary>
    /// Death clip speed used for allies by PlayDead; other units play it at 1.
    /// </summary>
    const float allyDeathAnimationSpeed = 0.5f;

    public enum AimSide
    {
        None,
        Left,
        Right,
        Blend
    }

    public enum State
    {
        Invalid,
        Idle,
        IdleAim,
        IdleSit,
        Run,
        Dead
    }

    /// <summary>
    /// Which side variant of sided clips is used; Blend mixes the "_left" and "_right" clips by
    /// aimRightWeight.
    /// </summary>
    [SerializeField]
    public AimSide aimSide { get; private set; }

    /// <summary>
    /// Current logical state. Some commands (Sit, Stand, Aim, StopAimingNow) set it before their
    /// queued clips have played.
    /// </summary>
    [SerializeField]
    public State state;
    /// <summary>
    /// Right-hand share of the aim blend, 0 = fully left, 1 = fully right; it is only meaningful as
    /// a mix while aimSide is Blend.
    /// </summary>
    float aimRightWeight;
    /// <summary>
    /// Game time up to which IsPlayingDead can report true; ChangeState sets it 5 seconds after a
    /// death starts, and ForceState does not touch it.
    /// </summary>
    float deathAnimationTime;

    /// <summary>
    /// Pending command that Update (or Attack/PlayUse) passes to ChangeState; Invalid means nothing
    /// is pending.
    /// </summary>
    State setState;

    /// <summary>
    /// Clips currently mixed on top of the base animation, each on its own layer; null until the
    /// first PlayMixin.
    /// </summary>
    Mixin[] mixins = null;
    /// <summary>
    /// Lowest layer a mixin may take; layers 0 and 1 are used by the base and one-shot blended
    /// clips.
    /// </summary>
    static readonly int MixinsLayer = 2;

    public static readonly string a_idle = "idle";
    public static readonly string a_run = "run";
    public static readonly string a_aim = "aim";
    public static readonly string a_idleToAim = "idle_to_aim";
    public static readonly string a_aimToIdle = "aim_to_idle";
    public static readonly string a_primaryAttack = "primary";
    public static readonly string a_secondaryAttack1 = "secondary_a";
    public static readonly string a_secondaryAttack2 = "secondary_b";
    public static readonly string a_mortal = "mortal";
	/// <summary>
	/// Candidate special idles; Awake keeps only those present on this model.
	/// </summary>
	public static readonly string[] a_specialIdle = new[] { "special_idle_1", "special_idle_2", "special_idle_3" };

    public static readonly string a_hitSingle = "hit_single";
    public static readonly string a_hitMultiple = "hit_multiple";
    public static readonly string a_hitAimSingle = "aim_to_hit_single";
    public static readonly string a_hitAimMultiple = "aim_to_hit_multiple";
    public static readonly string a_die = "die";
    public static readonly string a_use = "use";

    /// <summary>
    /// Sitting variants of the idle clips and the stand/sit transitions between them.
    /// </summary>
    public static readonly string a_sit_idle = "sets_idle";
    public static readonly string a_sit_specialIdle = "sets_special_idle";
    public static readonly string a_standToSit = "stand_idle_to_sets";
    public static readonly string a_sitToStand = "sets_to_stand_idle";

    public static readonly string secondary_a_idle = "secondary_a_idle";
    public static readonly string secondary_b_idle = "secondary_b_idle";

	string[] _specialIdle;

	/// <summary>
	/// Copies the special idle names that have clips into _specialIdle, keeping their order, then
	/// trims the array. Example: if only special_idle_1 and special_idle_3 exist, count ends at 2
	/// and the array becomes those two names.
	/// </summary>
	private void Awake()
	{
		_specialIdle = new string[a_specialIdle.Length];

		int count = 0;

		for( int i = 0; i < a_specialIdle.Length; ++i )
		{
			if( animation[ a_specialIdle[i] ] != null )
			{
				_specialIdle[ count++ ] = a_specialIdle[i];
			}
		}

		Array.Resize( ref _specialIdle, count );
	}

    /// <summary>
    /// Returns the clip's name when a clip is assigned, otherwise the given fallback.
    /// </summary>
    static string GetAnimName(AnimationClip clip, string defaultName)
    {
        return (clip)? clip.name : defaultName;
    }

	/// <summary>
	/// Called after ChangeState switches state, with the previous state as argument.
	/// </summary>
	public Action<State> OnChangeState;
	/// <summary>
	/// Blocks automatic special idles while it holds any lock; DisableSpecialIdles adds this
	/// component as one.
	/// </summary>
	public IgLocker disableSpecialIdle = new IgLocker();
	float deathAnimationSpeed = 1.0f;
  
    /// <summary>
    /// Has an empty body, so each call only builds its arguments.
    /// </summary>
    void Log(params object[] args)
    {
    }

	/// <summary>
	/// Game time at which the last started clip or blend is expected to end; the queue in Update is
	/// timed against it. Starts at -1 so the first queued entry runs at once.
	/// </summary>
	float animationFinishTime = -1;

	/// <summary>
	/// Finish time = current game time + duration, with duration already divided by speed by the
	/// callers.
	/// </summary>
	void UpdateAnimationFinishTime( float duration )
	{
		animationFinishTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + duration;
	}

    /// <summary>
    /// Plays a clip immediately on layer 0 with no fade; missing clips are ignored. Used only by
    /// ForceState, whose sample flag decides the culling handling.
    /// </summary>
    void AnimationPlayHook(string animation, bool sample)
    {
        Log("Play - " + animation);
        var state = this.animation[animation];

        if (state == null)
            return;

		SetupCullingType( animation, sample );

        state.layer = 0;
        this.animation.Play(animation);

		UpdateAnimationFinishTime( state.length / state.speed );
    }

    /// <summary>
    /// Stops a clip and returns it to layer 0. Hit and death callers stop first so a clip that is
    /// already playing starts again from the beginning instead of continuing.
    /// </summary>
    void AnimationStopHook(string animation)
    {
        Log("Stop - " + animation);
        var state = this.animation[animation];

        if (state == null)
            return;

        state.layer = 0;
        this.animation.Stop(animation);
    }

    /// <summary>
    /// Core cross-fade: sets the clip to layer 0 with the given speed and fades it in with StopAll.
    /// Because StopAll also stops mixin layers, RefreshMixins restarts them afterwards. Example: a
    /// 1.2 s clip at speed 2 gives a finish time 0.6 s from now.
    /// </summary>
    void AnimationCrossFadeHook(string animation, float fadeLength, float speedFactor)
    {
        Log("CrossFade - " + animation, fadeLength);
        var state = this.animation[animation];
        if (state == null)
            return;

		SetupCullingType( animation, false );

        state.layer = 0;
        state.speed = speedFactor;
        this.animation.CrossFade(animation, fadeLength, PlayMode.StopAll);
        
		UpdateAnimationFinishTime( state.length / state.speed );

		RefreshMixins();
    }

    /// <summary>
    /// True only when both the "_left" and "_right" variants exist, so a blend between them is
    /// possible.
    /// </summary>
    bool HasAnimationBlendLeftRight(string animation)
    {
        var rightAnim = animation + "_right";
        var leftAnim = animation + "_left";
        return (this.animation[rightAnim] != null && this.animation[leftAnim] != null);
    }

    /// <summary>
    /// Cross-fades to a left/right pair and moves the blend from oldRightWeight to newRightWeight
    /// over fadeLength. Negative weights mean no blend was requested and do nothing. Looping pairs
    /// stay on layer 0 and count as finished once the fade ends, so the queue can move on; Once
    /// pairs go to layer 1 and count as finished when the longer half ends.
    /// </summary>
    void AnimationBlendLeftRight(string animation, float fadeLength, float oldRightWeight, float newRightWeight)
    {
        var rightAnim = animation + "_right";
        var leftAnim = animation + "_left";

        var rightState = this.animation[rightAnim];
        var leftState = this.animation[leftAnim];
        if (rightState == null || leftState == null)
            return;

        if (oldRightWeight < 0 || newRightWeight < 0)
            return;

        Log("Blend - " + animation, fadeLength, " W: ", oldRightWeight, " - ", newRightWeight);

        float animationLength;

        if (rightState.wrapMode != WrapMode.Once)
        {
            rightState.layer = 0;
            leftState.layer = 0;
            animationLength = fadeLength;
        }
        else
        {
            rightState.layer = 1;
            leftState.layer = 1;
            animationLength = Mathf.Max(leftState.length / leftState.speed, rightState.length / rightState.speed);
        }

        // The left half is listed so that IsFiltered reports its events, while the right half's
        // events pass; the list is trimmed in Update once the state is disabled.
        if( !filteredEventStates.Contains( leftState ) )
            filteredEventStates.Add( leftState );

        // StopAll fades out everything else; the weights and times set just after override the
        // cross-fade's starting values so both halves start together from the old mix.
        this.animation.CrossFade( rightAnim, fadeLength, PlayMode.StopAll );

        rightState.weight = oldRightWeight;
        leftState.weight = 1.0f - oldRightWeight;

        rightState.time = 0;
        leftState.time = 0;

        this.animation.Blend(rightAnim, newRightWeight, fadeLength );
        this.animation.Blend(leftAnim, 1.0f - newRightWeight, fadeLength );

		UpdateAnimationFinishTime( animationLength );
		RefreshMixins();
    }

    /// <summary>
    /// Immediate (non-queued) cross-fade at normal speed and without side selection.
    /// </summary>
    void AnimationCrossFade(string animation, float fadeLength)
    {
        AnimationCrossFade(animation, fadeLength, 1.0f, false);
    }

    void AnimationCrossFade(string animation, float fadeLength, float speedFactor)
    {
        AnimationCrossFade(animation, fadeLength, speedFactor, false);
    }

    /// <summary>
    /// Cross-fades now and drops any queued follow-ups. When sided, a Blend pair is played at the
    /// current weight; otherwise the side variant is chosen, falling back to the plain name if that
    /// variant is missing.
    /// </summary>
    void AnimationCrossFade(string animation, float fadeLength, float speedFactor, bool sided)
    {
        // Clear anim queue.
        queue.Clear();

        if (sided)
        {
            if (aimSide == AimSide.Blend && HasAnimationBlendLeftRight(animation))
            {
                AnimationBlendLeftRight(animation, fadeLength, aimRightWeight, aimRightWeight);
            }
            else
            {
                animation = SelectSideAnimation(animation, aimSide, aimRightWeight);
                AnimationCrossFadeHook(animation, fadeLength, speedFactor);
            }
        }
        else
        {
            AnimationCrossFadeHook(animation, fadeLength, speedFactor);
        }
    }

    /// <summary>
    /// Queues a side-selected cross-fade; the -1 weights are ignored for Left, Right and None.
    /// </summary>
    void AnimationCrossFadeQueued(string animation, float fadeLength, AimSide side)
    {
        AnimationCrossFadeQueued(animation, fadeLength, side, -1, -1);
    }

    void AnimationCrossFadeQueued(string animation, float fadeLength, float oldRightWeight, float newRightWeight)
    {
        AnimationCrossFadeQueued(animation, fadeLength, AimSide.None, oldRightWeight, newRightWeight);
    }

    /// <summary>
    /// Queues a plain cross-fade. Update starts it when the current clip is within fade seconds of
    /// its end.
    /// </summary>
    void AnimationCrossFadeQueued(string animation, float fadeLength)
    {
        AnimationCrossFadeQueued(animation, fadeLength, AimSide.None, -1, -1);
    }

    /// <summary>
    /// Blend entries need a non-negative old weight; others are queued as given. Entries always
    /// carry speed 1.
    /// </summary>
    void AnimationCrossFadeQueued(string animation, float fadeLength, AimSide side, float oldRightWeight, float newRightWeight)
    {
        if (side == AimSide.Blend && oldRightWeight < 0)
            return;

        Log("Queued", animation, fadeLength, side, oldRightWeight, newRightWeight);

        queue.Enqueue(new QueueEntry(animation, fadeLength, side, oldRightWeight, newRightWeight));
    }

    /// <summary>
    /// Queues the resting clip for the current state: the aim pose (kept at the current side and
    /// weight), the seated idle, or the standing idle.
    /// </summary>
    void QueueRestoreIdleAnimation(float fade)
    {
        if (state == State.IdleAim)
            AnimationCrossFadeQueued(a_aim, fade, aimSide, aimRightWeight, aimRightWeight);
        else if( state == State.IdleSit )
            AnimationCrossFadeQueued( a_sit_idle, fade );
        else
            AnimationCrossFadeQueued(a_idle, fade);
    }

    /// <summary>
    /// Maps a skill type to its clip name; unknown types give null, which HasAnimation rejects.
    /// </summary>
    string SelectSkillAnimationName(IgSkill.Type type)
    {
        string animationName;
        switch (type)
		{
            case IgSkill.Type.Primary:      animationName = a_primaryAttack; break;
            case IgSkill.Type.SecondaryA:   animationName = a_secondaryAttack1; break;
            case IgSkill.Type.SecondaryB:   animationName = a_secondaryAttack2; break;
            case IgSkill.Type.Mortal:       animationName = a_mortal; break;
            default:                        animationName = null; break;
        }
        
        return animationName;
    }

    /// <summary>
    /// Appends the side suffix; Blend picks "_right" above weight 0.5, so 0.7 on "aim" yields
    /// "aim_right". Falls back to the plain name when the suffixed clip does not exist.
    /// </summary>
    string SelectSideAnimation(string animation, AimSide side, float weight )
    {
        string selectedAnim = animation;
        switch (side)
        {
            case AimSide.Left:  selectedAnim += "_left"; break;
            case AimSide.Right: selectedAnim += "_right"; break;
            case AimSide.Blend: selectedAnim += (weight > 0.5f) ? "_right" : "_left"; break;
        }

        return ( this.animation[ selectedAnim ] ) ? selectedAnim : animation;
    }

    bool HasAnimation(string animation)
    {
        return HasAnimation(animation, false);
    }

    /// <summary>
    /// With sided set, a Blend side counts as present if both halves exist; otherwise the chosen
    /// side variant (or its plain fallback) is checked.
    /// </summary>
    bool HasAnimation(string animation, bool sided)
    {
        if (animation == null)
            return false;

        if (this.animation == null)
            return false;

        if (sided)
        {
            if (aimSide == AimSide.Blend && HasAnimationBlendLeftRight(animation))
                return true;
            else
                animation = SelectSideAnimation(animation, aimSide, aimRightWeight);
        }

        return (this.animation[animation] != null);
    }

    float AnimationLength(string animation)
    {
        return AnimationLength(animation, false);
    }

    /// <summary>
    /// Returns the clip length in seconds at speed 1 and 0 for a missing or null name; for a Blend
    /// pair it is the longer half.
    /// </summary>
    float AnimationLength(string animation, bool sided)
    {
        if (animation == null)
            return 0;

        if (sided)
        {
            if (aimSide == AimSide.Blend)
            {
                var right = this.animation[animation + "_right"];
                var left = this.animation[animation + "_left"];
                if (right != null && left != null)
                    return Mathf.Max(right.length, left.length);
            }

            animation = SelectSideAnimation(animation, aimSide, aimRightWeight);
        }

        if (this.animation[animation] == null)
            return 0;

        return this.animation[animation].length;
    }

    /// <summary>
    /// Queues a blend of the aim pose from the current weight to a new one and returns how long it
    /// takes, or 0 when neither side is Blend or the aim pair is missing. Fixed sides count as
    /// weight 1 (Right) or 0 (Left).
    /// </summary>
    float ChangeAimDirectionQueued(AimSide newAimSide, float rightWeight)
    {
        // error checking
        if (newAimSide != AimSide.Blend && aimSide != AimSide.Blend)
            return 0;

        // get current weight
        float oldRightWeight = aimRightWeight;
        if (aimSide != AimSide.Blend)
            oldRightWeight = (aimSide == AimSide.Right) ? 1.0f : 0.0f;

        // set weights
        aimRightWeight = rightWeight;
        if (newAimSide != AimSide.Blend)
            aimRightWeight = (newAimSide == AimSide.Right) ? 1.0f : 0.0f;

        // calculate animation length
        float aimChangeAnimationLength = 1.0f;
        if (this.animation["aim_left_to_aim_right"] && this.animation["aim_right_to_aim_left"])
            aimChangeAnimationLength = ((this.animation["aim_left_to_aim_right"].length + this.animation["aim_right_to_aim_left"].length) * 0.5f);

        // calculate fade speed
        float aimChangeTime = Mathf.Abs(oldRightWeight - aimRightWeight) * aimChangeAnimationLength + 0.2f;

        // do it
        if (!HasAnimationBlendLeftRight(IgUnitAnimator.a_aim))
            return 0;

        aimSide = newAimSide;
        AnimationCrossFadeQueued(IgUnitAnimator.a_aim, aimChangeTime, AimSide.Blend, oldRightWeight, aimRightWeight);

        return aimChangeTime;
    }

    /// <summary>
    /// Turns the unit to aim at an angle given as its sine (positive = right) and returns the
    /// expected time until the aim pose is reached. Only works from Idle (which becomes IdleAim) or
    /// IdleAim; other states return 0. Clears the pending command and the queue, so it overrides
    /// earlier requests.
    /// </summary>
    public float Aim(float sinAngle, bool blend)
	{
		Log( "Comand Aim ", sinAngle, blend );
		this.setState = State.Invalid;

		float duration = 0;
		bool transition = false;

		Log("Queue clear");
		queue.Clear();

        // Hard side from the sign of the angle; zero counts as left.
        AimSide newAimSide = (sinAngle > 0.0f) ? AimSide.Right : AimSide.Left;
        
        //
        // ready
        if (state == IgUnitAnimator.State.Idle)
		{
            state = IgUnitAnimator.State.IdleAim;
            aimSide = newAimSide;
            // The state has already been switched to IdleAim at this point, even when no aim clip
            // exists.
            if (!HasAnimation(a_aim, true))
                return 0;

			transition = true;

            if (HasAnimation(a_idleToAim, true))
            {
                AnimationCrossFadeQueued(a_idleToAim, IgUnitAnimator.runCrossFade, aimSide);
                duration += AnimationLength(a_idleToAim, true);
            }
        }
		else if (state != IgUnitAnimator.State.IdleAim)
		{
			return 0;
		}

        //
        // rotate
        if (blend && Mathf.Abs(sinAngle) < sinMaxAngle)
            newAimSide = AimSide.Blend;

        // Maps sinAngle from [-sinMaxAngle, sinMaxAngle] onto [0, 1]. Example: 0 gives 0.5, -0.483
        // gives (-0.5 + 1) * 0.5 = 0.25, and anything beyond sin 75° is clamped to 0 or 1.
        float weight = Mathf.Clamp01((sinAngle / sinMaxAngle + 1.0f) * 0.5f);
        float changeDuration = ChangeAimDirectionQueued(newAimSide, weight);
        // A blend was queued: start the first queued entry now (idle_to_aim if one was queued,
        // otherwise the blend) and leave the rest for Update.
        if (changeDuration > 0.0f)
        {
            ProcessQueuedAnimation();
            return duration + changeDuration;
        }

        // No blend happened, so the hard side is recomputed from the sign for the side-switch
        // logic below.
        newAimSide = (sinAngle > 0.0f) ? AimSide.Right : AimSide.Left;

        //
        // transition between sides
        if (transition)
		{
			// smooth transition from different do idle (idle not mirrored)
			AnimationCrossFadeQueued( a_aim, 0.2f, aimSide );
			duration += 0.2f;
		}
		else if (aimSide != newAimSide)
		{
            string transitionAnimation = null;
			if( aimSide == AimSide.Left && newAimSide == AimSide.Right )
				transitionAnimation = "aim_left_to_aim_right";
			else if( aimSide == AimSide.Right && newAimSide == AimSide.Left )
				transitionAnimation = "aim_right_to_aim_left";

			aimSide = newAimSide;
			if( HasAnimation( transitionAnimation ) )
			{
				AnimationCrossFadeQueued( transitionAnimation, runCrossFade );
				AnimationCrossFadeQueued( a_aim, runCrossFade, aimSide );

				duration += AnimationLength( transitionAnimation ) + runCrossFade;
			}
        }

        ProcessQueuedAnimation();

        return duration;
    }

    public void ForceState( State _state, AimSide _side )
    {
        ForceState(_state, _side, false);
    }

    /// <summary>
    /// Jumps straight to a state's final pose: the clip is played and its time set to its end, so
    /// nothing is blended. For Dead, the death clip's events from the database (looked up by
    /// prefabName) are sent at once through SendMessage. With sample set, the pose is applied in
    /// this frame.
    /// </summary>
    public void ForceState( State _state, AimSide _side, bool sample )
    {
	    Log("Queue clear");
        queue.Clear();

        string aname;
        float speed = 1.0f;

        AnimationEvent[] events = null;

        switch (_state)
        {
            case State.Idle:
                aname = a_idle;
                break;

            case State.IdleSit:
                aname = a_sit_idle;
                break;

            case State.IdleAim:
				aimSide = _side;
                aimRightWeight = 0.0f;
                aname = SelectSideAnimation(a_aim, aimSide, aimRightWeight);
                break;

            case State.Run:
                aname = a_run;
                // Run uses the global run speed from the game options as the clip speed.
                speed = IgSingletonClassic<IgGameOptions>.instance.runSpeed;
                break;

            case State.Dead:
				aname = a_die;
                if (IgSingletonClassic<IgDatabase>.isInstantiated)
                    events = IgSingletonClassic<IgDatabase>.i.GetAnimationEvents(prefabName, a_die);
                break;

            default:
                return;
        }

        // The state is still set even when the component or clip is missing.
        if (animation)
        {
            if (animation[aname] != null)
            {
				AnimationPlayHook( aname, sample );
                animation[aname].speed = speed;
                animation[aname].time = animation[aname].length;

                if (events != null)
					foreach( AnimationEvent ev in events )
						SendMessage(ev.functionName, ev);
            }

			if( sample )
            	animation.Sample();
        }
        
		state = _state;
        setState = State.Invalid;
    }

    /// <summary>
    /// Starts at most one queued entry. Left/Right entries pass weight 0 because only Blend uses
    /// it; a Blend entry without both halves falls back to the single side chosen by its new
    /// weight.
    /// </summary>
    void ProcessQueuedAnimation()
    {
        // no more animations
        if (queue.Count == 0)
            return;

        var entry = queue.Dequeue();
        switch (entry.side)
        {
            case AimSide.None:
                AnimationCrossFadeHook(entry.animation, entry.fade, entry.speed);
                break;

            case AimSide.Left:
			case AimSide.Right:
                AnimationCrossFadeHook(SelectSideAnimation(entry.animation, entry.side, 0.0f), entry.fade, entry.speed);
                break;

            case AimSide.Blend:
                if (HasAnimationBlendLeftRight(entry.animation))
                    AnimationBlendLeftRight(entry.animation, entry.fade, entry.oldBlendFactor, entry.newBlendFactor);

				else
					AnimationCrossFadeHook(SelectSideAnimation(entry.animation, entry.side, entry.newBlendFactor), entry.fade, entry.speed);

                break;
        }
    }
     
    void LogAllPlayingAnimations()
	{
    }

    void LogPlayingAnimation(string animation)
    {
    }

    void LogPlayingAnimation(string animation, bool sided)
    {
        LogPlayingAnimation(animation);

        if (sided)
        {
            LogPlayingAnimation(animation + "_left");
            LogPlayingAnimation(animation + "_right");
        }
    }

    /// <summary>
    /// Per-frame driver; the order matters: drop finished event filters, apply the pending command,
    /// advance the queue, then handle special idles and culling.
    /// </summary>
    void Update()
    {
        filteredEventStates.RemoveAll((i) => !i.enabled);

        //
        // Commands
        if (setState != State.Invalid)
        {
            ChangeState(setState);
            setState = State.Invalid;
        }

        //
        // Animation queue
        while (queue.Count != 0)
        {
            var entry = queue.Peek();

            if (animation.isPlaying && IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime < animationFinishTime - entry.fade)
                break;

            ProcessQueuedAnimation();
        }

        //
        // Special idle queue
		if (IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime > nextSpecialIdleTime)
		{
			disableSpecialIdle.Cleanup();
			if( ( state == State.Idle || state == State.IdleSit ) && !disableSpecialIdle )
			{
				float duration = PlayRandomSpecialIdle();
				ScheduleSpecialIdle( duration );
            }
            else
            {
                ScheduleSpecialIdle(0);
            }
        }

		//
		// Render animation
		if( needSwitchToBasedOnRender )
		{
			if( string.IsNullOrEmpty( alwaysAnimateAnimation ) || animation.IsPlaying( alwaysAnimateAnimation ) == false)
			{
				alwaysAnimateAnimation = null;
				needSwitchToBasedOnRender = false;

				//! WorkAround. iOS crashes when disabling 'CullUpdateTransform'.
				// disable and enable the AnimationComponent
				//
				animation.cullingType = AnimationCullingType.BasedOnRenderers;
				this.animation.enabled = false;
                this.animation.enabled = true;
			}
		}

		LogAllPlayingAnimations();
    }

    /// <summary>
    /// Override idle animations.
    /// </summary>
    public float PlaySpecialIdle(int n)
    {
        // A negative index picks a random special idle. The next automatic one is scheduled after
        // this one's length plus 8 to 15 seconds.
        float duration = (n >= 0) ? PlaySpecialIdleImpl(n) : PlayRandomSpecialIdle();
        ScheduleSpecialIdle(duration);

        return duration;
    }

    /// <summary>
    /// Returns -1 if the named clip does not exist, otherwise its length.
    /// </summary>
    public float PlaySpecialIdle(string aname)
    {
        // sanity check
        var state = this.animation[aname];
        if (state == null)
            return -1;

        float duration = PlaySpecialIdleImpl(aname);
        ScheduleSpecialIdle(duration);

        return duration;
    }

    /// <summary>
    /// Game time of the next automatic special idle; see ScheduleSpecialIdle.
    /// </summary>
    float nextSpecialIdleTime = float.MaxValue;

    /// <summary>
    /// Seated units always use the seated special idle; standing units pick a random entry of
    /// _specialIdle (the int Range excludes its upper bound). Returns 0 when there is nothing to
    /// play.
    /// </summary>
    public float PlayRandomSpecialIdle()
    {
        if( state == State.IdleSit )
            return PlaySpecialIdleImpl( a_sit_specialIdle );

        if (_specialIdle.Length > 0)
			return PlaySpecialIdleImpl(UnityEngine.Random.Range(0, _specialIdle.Length));

        return 0f;
    }

    /// <summary>
    /// True when the seated special idle or any available standing one is enabled in the component.
    /// </summary>
    public bool IsPlayingSpecialIdle()
    {
        if (animation == null)
            return false;

        if (animation[a_sit_specialIdle] != null && animation[a_sit_specialIdle].enabled)
            return true;

        if (_specialIdle == null || _specialIdle.Length == 0)
            return false;

        foreach (string anim in _specialIdle)
        {
            if (animation[anim] != null && animation[anim].enabled)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Next automatic special idle = now + random 8 to 15 seconds + delay.
    /// </summary>
    void ScheduleSpecialIdle(float delay)
    {
        nextSpecialIdleTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + UnityEngine.Random.Range(8.0f, 15.0f) + delay;
    }

    /// <summary>
    /// Performs the animation for a state change and then records the new state and calls
    /// OnChangeState. A missing clip only skips the animation; the state still changes.
    /// </summary>
    void ChangeState(State newState)
    {
        if (newState == state)
            return;

        Log("ChangeState ", newState);

        switch (newState)
        {
            case State.Idle:
                if (!HasAnimation(a_idle)) break;

                Log("Queue clear");
                queue.Clear();

                // Leaving aim: an aim that is blended first blends fully back to its nearer side,
                // then aim_to_idle (if any) is queued before the idle.
                if (state == State.IdleAim)
                { 
                    // return for shade idle
                    AimSide currentSide = (aimRightWeight > 0.5f) ? AimSide.Right : AimSide.Left;

                    ChangeAimDirectionQueued(currentSide, 0.0f);

                    if (HasAnimation(a_aimToIdle, true))
                        AnimationCrossFadeQueued(a_aimToIdle, runCrossFade, aimSide);
                }

                AnimationCrossFadeQueued(a_idle, 0.2f);
                ProcessQueuedAnimation();

                break;

            case State.Run:
                if (!HasAnimation(a_run)) break;

                // Fade is shortened by the run speed, e.g. speed 1.25 gives 0.1 / 1.25 = 0.08 s.
                float speed = IgSingletonClassic<IgGameOptions>.instance.runSpeed;
                animation[a_run].speed = speed;
                AnimationCrossFade(a_run, runCrossFade / speed, speed);

                break;

            case State.Dead:

                // Set before the clip check so IsPlayingDead's 5-second window exists even without
                // a death clip.
                deathAnimationTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + 5.0f;

                if (!HasAnimation(a_die)) break;

                // Stopping first restarts the death clip from its start.
                AnimationStopHook(a_die);
				AnimationCrossFade(a_die, 0.2f, deathAnimationSpeed);
                
                break;
        }

        var oldState = state;
        state = newState;
        
        if (OnChangeState != null)
            OnChangeState(oldState);
    }

    /// <summary>
    /// Requests idle for the next Update unless already Idle or IdleAim, and restarts the special
    /// idle timer.
    /// </summary>
    public void SwitchToIdle()
    {
        if(state != State.Idle && state != State.IdleAim)
		{
			setState = State.Idle;
			ScheduleSpecialIdle( 0 );
		}
    }

    public void SwitchToRun()
    {
        setState = State.Run;
    }

    /// <summary>
    /// Requests idle for the next Update only while aiming, so the aim_to_idle transition plays.
    /// </summary>
    public void StopAiming()
    {
        if(state == State.IdleAim)
            setState = State.Idle;
    }

    /// <summary>
    /// Drops aiming at once without any animation and cancels a pending command.
    /// </summary>
    public void StopAimingNow()
    {
        if (state == State.IdleAim)
        {
            state = State.Idle;
            setState = State.Invalid;
        }
    }

    /// <summary>
    /// Plays an attack and returns its length, or 0 if it cannot play. Clip choice: the skill
    /// type's clip, then a clip named after skillId (both side-selected), then the plain "use"
    /// clip. A pending command is applied first only if it leads to an idle state; after that the
    /// unit must be Idle or IdleAim. The resting clip is queued to follow.
    /// </summary>
    public float Attack(IgSkill.Type type, string skillId)
    {
        Log("Command Attack ", type);

        bool sided = true;

        var animation = SelectSkillAnimationName(type);
        if (!HasAnimation(animation, sided))
        {
            var hasSkillAnimation = HasAnimation(skillId, sided);
            if (!string.IsNullOrEmpty(skillId) && hasSkillAnimation)
            {
                animation = skillId;
            }
            else
            {
                animation = a_use;
                sided = false;

                if (!HasAnimation(animation))
                    return 0;
            }
        }

        if (setState != State.Invalid)
        {
            if(setState != State.Idle && setState != State.IdleAim )
				return 0;

            ChangeState(setState);
            setState = State.Invalid;
        }

        if (state != State.Idle && state != State.IdleAim)
			return 0;

        // This clears the queue, so a transition queued by a pending state change is dropped in
        // favour of the attack.
        AnimationCrossFade(animation, 0.2f, 1.0f, sided);
       
        var animationLength = AnimationLength(animation, sided);

        QueueRestoreIdleAnimation(0.2f);

        ScheduleSpecialIdle(animationLength);

        return animationLength;
    }

    /// <summary>
    /// Plays the use clip at once, applying any pending command first without checking its state,
    /// and queues the resting clip after it.
    /// </summary>
    public float PlayUse()
    {
        if (HasAnimation(a_use))
        {
            if (setState != State.Invalid)
            {
                ChangeState(setState);
                setState = State.Invalid;
            }

            AnimationCrossFade(a_use, 0.2f);
            QueueRestoreIdleAnimation(0.2f);
            ScheduleSpecialIdle(AnimationLength(a_use));

            return AnimationLength(a_use);
        }

        return 0.0f;
    }

    /// <summary>
    /// Out-of-range indexes and missing clips play nothing and return 0.
    /// </summary>
    float PlaySpecialIdleImpl(int n)
    {
        float duration = 0;
		if( n >= 0 && n < _specialIdle.Length && HasAnimation( _specialIdle[ n ] ) )
		{
			AnimationCrossFade( _specialIdle[ n ], 0.2f );
			QueueRestoreIdleAnimation( 0.3f );
            duration = AnimationLength(_specialIdle[n]);
        }

        return duration;
    }

    /// <summary>
    /// Does not check that the clip exists; a missing clip plays nothing and returns length 0.
    /// </summary>
    float PlaySpecialIdleImpl(string aname)
    {
        float duration = 0;

        AnimationCrossFade(aname, 0.2f);
        QueueRestoreIdleAnimation(0.3f); 
        
        duration = AnimationLength(aname);
        return duration;
    }

    /// <summary>
    /// Fast death jumps to the final pose through ForceState; otherwise the death clip plays
    /// through ChangeState, at half speed for allies.
    /// </summary>
    public void PlayDead(bool isAlly, bool fast = false)
    {
        this.setState = State.Invalid;

        if (fast)
        {
            ForceState(State.Dead, AimSide.None, false);
        }
        else
        {
			deathAnimationSpeed = isAlly ? allyDeathAnimationSpeed : 1.0f;
			ChangeState( State.Dead );
        }

    }

    /// <summary>
    /// True only while the death clip is actually advancing (enabled, below its end, speed above
    /// 0.001) and inside the 5-second window set by ChangeState.
    /// </summary>
    public bool IsPlayingDead()
    {
        return (animation != null) &&
               (animation.IsPlaying(a_die)) &&
               (animation[a_die] != null) &&
               (animation[a_die].enabled) &&
               (animation[a_die].normalizedTime < 1.0f) &&
               (animation[a_die].speed > 0.001f) &&
               (deathAnimationTime >= IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime);
    }

    /// <summary>
    /// Plays a hit reaction and queues the resting clip. While aiming, the aim-specific hit clips
    /// are tried first: the multiple version when requested and present, otherwise the single one;
    /// if neither exists the standing hit clips are used. Dead units ignore hits.
    /// </summary>
    public void PlayHit(bool multiple)
    {
        if (state == State.Dead) return; // hackish
        string animation = null;

        if (state == State.IdleAim)
        {
            if ((this.animation[a_hitAimSingle] != null && !multiple) ||
                (multiple && this.animation[a_hitAimMultiple] == null))
                animation = a_hitAimSingle;

			if( this.animation[ a_hitAimMultiple ] != null )
			{
				if( multiple )
				{
					animation = a_hitAimMultiple;
				}
            }

            if (HasAnimation(animation))
            {
                AnimationStopHook( animation );
                AnimationCrossFade( animation, runCrossFade );
                QueueRestoreIdleAnimation(runCrossFade);
                ScheduleSpecialIdle(AnimationLength(animation));
                return;
            }
        }

        if (!multiple || this.animation[a_hitMultiple] == null)
            animation = a_hitSingle;
        else
            animation = a_hitMultiple;

        if (HasAnimation(animation))
        {
			AnimationStopHook( animation );
			AnimationCrossFade( animation, runCrossFade );
            QueueRestoreIdleAnimation(runCrossFade);
            ScheduleSpecialIdle(AnimationLength(animation));
        }
    }

    /// <summary>
    /// Animation states whose events IsFiltered reports; filled by left/right blends and emptied as
    /// those states are disabled.
    /// </summary>
    readonly List<AnimationState> filteredEventStates = new List<AnimationState>();

    /// <summary>
    /// Events with no event or no animation state count as filtered.
    /// </summary>
    public bool IsFiltered(AnimationEvent ev)
    {
        if (ev == null)
            return true;

        if (ev.animationState == null)
            return true;

        return filteredEventStates.Contains(ev.animationState);
    }

    /// <summary>
    /// Snapshot of the standing idle and any special idle playing on it, for RestoreIdleState.
    /// </summary>
    public struct StateData
    {
        public int specialIdleId;
        public float idleAnimationTime;
        public float specialIdleAnimationTime;
        public float specialIdleAnimationWeight;
    }

    /// <summary>
    /// Captures the standing idle's time and the first enabled special idle; outside Idle, or
    /// without a component, it returns defaults with specialIdleId = -1.
    /// </summary>
    public StateData StoreIdleState()
    {
        StateData output;
        output.specialIdleId = -1;
        output.idleAnimationTime = 0;
        output.specialIdleAnimationWeight = 0;
        output.specialIdleAnimationTime = 0;  

        if (state != State.Idle)
            return output;

        if (!animation)
            return output;

        // find the playing special idle
        for (int i = 0; i < _specialIdle.Length; ++i)
        {
            var aSpecialIdle = animation[_specialIdle[i]];
            if (aSpecialIdle == null) continue;
            if (!aSpecialIdle.enabled) continue;

            output.specialIdleId = i;
            output.specialIdleAnimationTime = aSpecialIdle.time;
            output.specialIdleAnimationWeight = aSpecialIdle.weight;
            break;
        }

        // store base idle data
        var aIdle = animation[a_idle];
        if (aIdle != null && aIdle.enabled)
            output.idleAnimationTime = aIdle.time;

        return output;
    }

    /// <summary>
    /// Forces idle, then puts back the saved times and weights. The base idle gets the rest of the
    /// weight, e.g. a special idle at 0.7 leaves the idle at 0.3. A saved special idle is then
    /// faded back in and the idle is queued after it.
    /// </summary>
    public void RestoreIdleState(StateData data)
    {
        ForceState(State.Idle, AimSide.None, false);

        // restore base idle data
        var aIdle = animation[a_idle];
        if (aIdle != null && aIdle.enabled)
        {
            aIdle.time = data.idleAnimationTime;
            aIdle.weight = 1.0f - data.specialIdleAnimationWeight;
        }

        // restore special idle
        if (data.specialIdleId >= 0 && data.specialIdleId < _specialIdle.Length &&
            HasAnimation(_specialIdle[data.specialIdleId]))
        {
            var aSpecialIdle = animation[_specialIdle[data.specialIdleId]];
            if (aSpecialIdle != null)
            {
                aSpecialIdle.time = data.specialIdleAnimationTime;
                aSpecialIdle.weight = data.specialIdleAnimationWeight;
            }

            AnimationCrossFadeHook(_specialIdle[data.specialIdleId], 0.2f, 1);
            QueueRestoreIdleAnimation(0.3f);
        }
    }

    /// <summary>
    /// Saved playback settings of one animation state.
    /// </summary>
    public struct StoreData
    {
        public string name;
        public float weight;
        public float time;
        public int layer;
        public WrapMode wrapMode;
    }

    /// <summary>
    /// Records every clip the component reports as playing, with weight, time, wrap mode and layer.
    /// </summary>
    public StoreData[] StoreCurrentAnimations()
    {
        StoreData[] data = new StoreData[0];
        foreach (AnimationState a in animation)
        {
            if (animation.IsPlaying(a.name))
            {
                IgUtils.ArrayAppend(ref data, new StoreData()
                    {
                        name = a.name,
                        weight = a.weight,
                        time = a.time,
                        wrapMode = a.wrapMode,
                        layer = a.layer,
                    }
                );
            }
        }

        return data;
    }

    /// <summary>
    /// Stops everything, reapplies each saved state's settings and plays it, then samples so the
    /// pose applies at once. Each name must still exist on the component.
    /// </summary>
    public void RestoreCurrentAnimations(StoreData[] data)
    {
        animation.Stop();

        foreach(var d in data)
        {
            var a = animation[d.name];
            a.weight = d.weight;
            a.time = d.time;
            a.wrapMode = d.wrapMode;
            a.layer = d.layer;
            animation.Play(a.name);
        }

        animation.Sample();
    }

    /// <summary>
    /// Method used to stop all animations that are currently playing. 
    /// </summary>
    public void StopAllAnimations()
    {
        if (animation != null)
        {
            animation.Stop();
        }
    }


	/// <summary>
	/// One-shot and other non-idle clips switch the component to AlwaysAnimate and remember the
	/// clip; Update returns to renderer-based culling after that clip stops. A non-sampled idle
	/// only sets the flag, so Update switches once no AlwaysAnimate clip is playing.
	/// </summary>
	void SetupCullingType( string _animation, bool sample )
	{
		if( _animation == a_idle || Array.IndexOf( _specialIdle, _animation ) != -1 )
		{
			if( !sample )
			{
				needSwitchToBasedOnRender = true;
			}
			else
			{
				//! WorkAround. iOS crashes when disabling 'CullUpdateTransform'.
				// disable and enable the AnimationComponent
				//
				animation.cullingType = AnimationCullingType.AlwaysAnimate;
				alwaysAnimateAnimation = _animation;
				needSwitchToBasedOnRender = false;
				this.animation.enabled = false;
				this.animation.enabled = true;
			}
		}
		else
		{
			//! WorkAround. iOS crashes when disabling 'CullUpdateTransform'.
			// disable and enable the AnimationComponent
			//
			animation.cullingType = AnimationCullingType.AlwaysAnimate;
			alwaysAnimateAnimation = _animation;
			needSwitchToBasedOnRender = false;
			this.animation.enabled = false;
			this.animation.enabled = true;
		}
	}

	/// <summary>
	/// Clip that made culling switch to AlwaysAnimate; Update clears it.
	/// </summary>
	string alwaysAnimateAnimation;
	bool needSwitchToBasedOnRender = false;

	/// <summary>
	/// Adds this component as a lock, so automatic special idles stay off.
	/// </summary>
	public void DisableSpecialIdles()
	{
		disableSpecialIdle += this;
	}

    /// <summary>
    /// Bookkeeping for one mixed clip: its clip, its layer, and the transform it is limited to
    /// (null for the whole body).
    /// </summary>
    public class Mixin
    {
        public string animation;
        public int layer;
        public string xform;
    }

    /// <summary>
    /// Plays a clip on top of the base animation on the lowest free layer from 2 up; replaying the
    /// same clip first removes its old entry. Example: with mixins on layers 2 and 3 the new one
    /// gets 4. If xform names a child transform, the clip only affects that branch; if no such
    /// child is found, the whole body is used and no transform is stored.
    /// </summary>
    public void PlayMixin(string anim, string xform, float weight, WrapMode wrap)
    {
        StopMixin(anim);

        var state = animation[anim];
        if (state == null)
            return;

        var layer = MixinsLayer;

        if (mixins != null)
            while (Array.Find(mixins, x => x.layer == layer) != null)
                layer++;

        state.weight = weight;
        state.layer = layer;
        state.wrapMode = wrap;

        if (!string.IsNullOrEmpty(xform))
        {
			Transform xformTransform = null;
			this.gameObject.FindRecursively( o =>
			{
				if( o.name == xform )
				{
					xformTransform = o.transform;
					return true;
				}
				return false;
			} );
			
			if( xformTransform != null )
            {
                state.AddMixingTransform(xformTransform);
            }
            else
            {
                xform = null;
            }
        }

        IgUtils.ArrayAppend(ref mixins, new Mixin()
        {
            animation = anim,
            layer = layer,
            xform = xform,
        });

        animation.Play(state.name, PlayMode.StopSameLayer);
    }

    /// <summary>
    /// Stops the mixin, removes its mixing transform by looking the child up by name again, and
    /// drops its entry. Unknown clips are ignored.
    /// </summary>
    public void StopMixin(string anim)
    {
        var mixin = (mixins == null) ? null : Array.Find(mixins, x => x.animation == anim);
        if (mixin != null)
        {
            animation.Stop(mixin.animation);

            var state = animation[mixin.animation];
            if (state != null && !string.IsNullOrEmpty(mixin.xform))
            {
				Transform xformTransform = null;
				this.gameObject.FindRecursively( o =>
				{
					if( o.name == mixin.xform )
					{
						xformTransform = o.transform;
						return true;
					}
					return false;
				} );
				
				if( xformTransform != null )
	            {
	                state.RemoveMixingTransform(xformTransform);
	            }
            }

            IgUtils.ArrayRemove(ref mixins, mixin);
        }
    }

    /// <summary>
    /// Restarts every mixin after a StopAll cross-fade has stopped them.
    /// </summary>
    void RefreshMixins()
    {
        if (mixins == null)
            return;

        foreach (var m in mixins)
        {
            var state = animation[m.animation];
            if (state != null)
                animation.Play(state.name, PlayMode.StopSameLayer);
        }
    }

    /// <summary>
    /// Moves to the seated idle and returns the stand-to-sit length. Immediately: jumps to the
    /// seated pose. Otherwise, from Idle the state becomes IdleSit and the transition plus seated
    /// idle are queued for Update; if already seated nothing happens. From any other state the
    /// seated idle is queued without changing the state.
    /// </summary>
    public float Sit(bool immediately)
    {
        if (!HasAnimation(a_sit_idle))
            return 0;

        if (immediately)
        {
            ForceState(State.IdleSit, AimSide.None, true);
            return 0.0f;
        }
        
        float duration = 0;

        Log("Queue clear");
        queue.Clear();

        if (state == State.Idle)
        {
            setState = State.Invalid;
            state = State.IdleSit;
            if (HasAnimation(a_standToSit))
            {
                AnimationCrossFadeQueued(a_standToSit, runCrossFade);
                duration = AnimationLength(a_standToSit);
            }
        }
        else if (state == State.IdleSit)
        {
            return 0.0f;
        }

        AnimationCrossFadeQueued(a_sit_idle, runCrossFade);
        return duration;
    }

    /// <summary>
    /// Mirror of Sit: from IdleSit the state becomes Idle and sit-to-stand plus idle are queued for
    /// Update; if already standing nothing happens, and other states only queue the idle.
    /// </summary>
    public float Stand()
    {
        float duration = 0;

        Log("Queue clear");
        queue.Clear();

        if (state == State.IdleSit)
        {
            setState = State.Invalid;
            state = State.Idle;
            if (HasAnimation(a_sitToStand))
            {
                AnimationCrossFadeQueued(a_sitToStand, runCrossFade);
                duration = AnimationLength(a_sitToStand);
            }
        }
        else if (state == State.Idle)
        {
            return 0.0f;
        }

        AnimationCrossFadeQueued(a_idle, runCrossFade);
        return duration;
    }

    /// <summary>
    /// One pending cross-fade. Blend factors are right weights and are used only by Blend entries;
    /// speed is always 1.
    /// </summary>
    private struct QueueEntry
    {
        public string animation;
        public AimSide side;
        public float oldBlendFactor;
        public float newBlendFactor;
        public float fade;
        public float speed;

        public QueueEntry(string animation, float fade)
        {
            this.animation = animation;
            this.fade = fade;
            side = AimSide.None;
            oldBlendFactor = 0;
            newBlendFactor = 0;
            speed = 1.0f;
        }

        public QueueEntry(string animation, float fade, AimSide side, float oldBlendFactor, float newBlendFactor)
        {
            this.animation = animation;
            this.fade = fade;
            this.side = side;
            this.oldBlendFactor = oldBlendFactor;
            this.newBlendFactor = newBlendFactor;
            this.speed = 1.0f;
        }
    }
    private readonly Queue<QueueEntry> queue = new Queue<QueueEntry>();

    /// <summary>
    /// Default fade for transitions, hits and run starts, in seconds.
    /// </summary>
    public const float runCrossFade = 0.1f;

    private string prefabName;
    /// <summary>
    /// Stored in lower case; ForceState uses it to look up death clip events in the database.
    /// </summary>
    public void SetPrefabName(string n)
    {
        this.prefabName = n.ToLower();
    }
}
