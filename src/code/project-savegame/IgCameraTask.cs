/*
 * Implements the camera tasks that a camera runner drives through OnStart, OnExecute(dt), pan and
 * zoom callbacks, and Finish. The user-control task turns drags into a target that the camera
 * chases at a capped speed. It records each frame's step while dragging and, on release, averages
 * recent steps into a velocity that then decays. Zoom input builds up a pending delta that is
 * eased out each frame. The wait tasks finish after a time, when a predicate returns true, on a
 * tap or back press, or on zoom or pan input. The other tasks change yaw or zoom, either through
 * the shared state-change base or along an animation curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IgCameraUserControl : IgCameraTask
{
	//----------------------------------------------------------------------------
	private enum Key
	{
		/// <summary>
		/// Values are powers of two, so several held buttons combine into one bitmask.
		/// </summary>
		LEFT			= 1,
		RIGHT			= 2,
		FORWARD			= 4,
		BACKWARD		= 8,
	}

	//----------------------------------------------------------------------------
	private struct MoveStep
	{
		/// <summary>
		/// World displacement applied to the camera target in one frame while dragging; OnPanEnd
		/// divides it by time to get a velocity.
		/// </summary>
		public Vector3	step;
		public float	time;
	}

	//----------------------------------------------------------------------------
	private Vector3						panAnchor;
	/// <summary>
	/// Set between OnPanStart and OnPanEnd; while set, OnExecute chases panTarget instead of
	/// coasting on speedMove.
	/// </summary>
	private bool						hasPanAnchor;
	private Vector3						panTarget;
	/// <summary>
	/// Zoom still to be applied; OnZoom adds to it and OnExecute drains it at zoomSpeed per second.
	/// </summary>
	private float						zoomDelta;
	private readonly List<MoveStep>		moveSteps	= new List<MoveStep>();
	/// <summary>
	/// World velocity per second used for inertia after a drag and for key or screen-edge movement.
	/// </summary>
	private Vector3						speedMove	= Vector3.zero;
	/// <summary>
	/// Last mouse position seen by mouse rotation; it is only updated on frames where x changed.
	/// </summary>
	private Vector3						mousePosition;
	/// <summary>
	/// Average three-touch screen position from the previous frame, or null when fewer or more than
	/// three touches are down.
	/// </summary>
	[DoNotSerialize]
	private Vector2?					storedRotation;

	//----------------------------------------------------------------------------
	public override bool IsIdle()
	{
		return	true;
	}

	//----------------------------------------------------------------------------
	public override void OnStart()
	{
	}

	static private bool IsMovingEnabled()
	{
		if( IgTutorialHacks.blockCameraMove ) return false;

		if( IgSingletonMonoBehaviour< IgCombatUI >.isInstantiated &&
			!IgSingletonMonoBehaviour< IgCombatUI >.i.IsCameraMoveEnabled() )
			return	false;

		return	true;
	}
	
	//----------------------------------------------------------------------------
	private bool IsRotationEnabled()
	{
		// Rotation needs user rotation enabled on the camera, camera movement allowed by the
		// combat UI, and the game not paused.
		if( !camera.userRotation ) return	false;

		if( IgSingletonMonoBehaviour< IgCombatUI >.isInstantiated &&
			!IgSingletonMonoBehaviour< IgCombatUI >.i.IsCameraMoveEnabled() )
		{
			return	false;
		}

		if( IgSingletonMonoBehaviour< IgGame >.isInstantiated && IgSingletonMonoBehaviour< IgGame >.i.isPaused )
			return	false;

		return	true;
	}

	//----------------------------------------------------------------------------
	public override void OnExecute( float dt )
	{
		// Clears leftover inertia every frame that movement is blocked, so the camera does not
		// coast.
		if( !IsMovingEnabled() ) speedMove = Vector3.zero;

		if( hasPanAnchor ) camera.dragMode = true;

		bool	hasMoveEvent = false;

		ProcessRotationKeys(dt);

		// With zero dt no step is applied or recorded, so OnPanEnd never sees a step with zero
		// time.
		if( dt > 0.0f )
		{
			if( hasPanAnchor || speedMove.magnitude > 0.0f )
			{
				// While dragging the step is the remaining distance to panTarget; otherwise it is
				// velocity times dt.
				Vector3 s = !hasPanAnchor ? speedMove * dt : panTarget - camera.state.target;
				// Steps under 0.01 count as no movement, but are still recorded while dragging, so
				// a held finger pulls the release velocity toward zero.
				if( s.magnitude > 0.01f )
				{
					// Caps the step while keeping its direction: with moveSpeed 10, factor 2 and
					// dt 0.02, maxMove is 0.4, so a step of 1.0 is scaled to 0.4 and the target is
					// reached over several frames.
					var	maxMove = camera.userControl.moveSpeed * camera.userControl.panMaxSpeedFactor * dt;
					if( s.magnitude > maxMove )
					{
						s *= maxMove / s.magnitude;
					}

					camera.state.target += s;
				}
				else
				{
					s = Vector3.zero;
				}

				if( hasPanAnchor || hasMoveEvent )
				{
					moveSteps.Add( new MoveStep() { step = s, time = dt } );
				}
				else
				{
					// Linear deceleration, ten times stronger outside bounds: with decelerate 5
					// and dt 0.1, speed is 0.5, so a velocity of 2 is scaled by 0.75 to 1.5, while
					// a velocity of 0.4 drops to zero.
					float speed = dt * camera.userControl.speedMoveDecelerate * ( !camera.outsideBounds ? 1.0f : 10.0f );
					if( speed >= speedMove.magnitude )
					{
						speedMove = Vector3.zero;
					}
					else
					{
						speedMove *= 1.0f - speed / speedMove.magnitude;
					}
				}
			}
		}

		if( Mathf.Abs( zoomDelta ) > 1e-3f )
		{
			// Moves at most zoomSpeed*dt toward the pending delta without overshooting: zoomDelta
			// -0.3, zoomSpeed 1 and dt 0.1 give s = -0.1, leaving -0.2.
			var	s = Mathf.Clamp( camera.userControl.zoomSpeed * dt, 0.0f, Mathf.Abs( zoomDelta ) ) * Mathf.Sign( zoomDelta );
			zoomDelta -= s;

			camera.state.zoom		= Mathf.Clamp( camera.state.zoom + s, 0.0f, camera.state.zoomLimit );
			camera.common.userZoom	= camera.state.zoom;
		}
	}

	//----------------------------------------------------------------------------
	public override void OnZoom( float amount )
	{
		if( IgTutorialHacks.blockCameraZoom )
		{
			return;
		}

		zoomDelta			+= amount;
		// Keeps zoom plus the pending delta within 0..1: at zoom 0.8, adding 0.5 clamps the delta
		// to 0.2.
		zoomDelta			=  Mathf.Clamp( zoomDelta, -camera.state.zoom, 1.0f - camera.state.zoom );
	}

	//----------------------------------------------------------------------------
	public override void OnPanStart( Vector2 pt )
	{
		if( !IsMovingEnabled() )
			return;

		var	state = camera.state;
		// Sets up the Unity camera with zoomLimit 1 before projecting the touch point onto the
		// plane.
		state.zoomLimit = 1.0f;
		IgCameraUtils.SetupCamera( camera.camera, camera.common, state );
		// World point under the finger when the drag starts.
		panAnchor		= IgCameraUtils.ProjectScreenPointOnPlane( camera.camera, pt );
		panTarget		= camera.state.target;
		hasPanAnchor	= true;
		// Starting a drag cancels any inertia.
		speedMove		= Vector3.zero;

		camera.UpdateCamera();
	}

	//----------------------------------------------------------------------------
	public override void OnPanMove( Vector2 pt )
	{
		if( !hasPanAnchor )
		{
			// A move with no active drag starts one here instead.
			OnPanStart( pt );
		}
		else
		{
			var	state = camera.state;
			state.zoomLimit = 1.0f;
			IgCameraUtils.SetupCamera( camera.camera, camera.common, state );
			Vector3 midPoint = IgCameraUtils.ProjectScreenPointOnPlane( camera.camera, IgUtils.GetScreenCenter() );
			Vector3 newReal = IgCameraUtils.ProjectScreenPointOnPlane( camera.camera, pt );
			// Chooses the target so the grabbed world point follows the finger: the finger's
			// offset on the plane from the screen-centre projection is subtracted from the anchor.
			panTarget		= panAnchor - ( newReal - midPoint );
			camera.UpdateCamera();
		}
	}

	//----------------------------------------------------------------------------
	public override void OnPanEnd( Vector2 pt )
	{
		if( hasPanAnchor )
		{
			float		totalTime		= 0.0f;
			float		totalWeight		= 0.0f;

			speedMove					=  Vector3.zero;

			// Walks recorded steps newest first until speedMovePeriod is covered, with linearly
			// falling weights: with period 0.1 and steps of 0.05 s, the weights are 1 and 0.5, so
			// speedMove = (v1 + 0.5*v2) / 1.5.
			for( int i = moveSteps.Count - 1; i >= 0 && totalTime < camera.userControl.speedMovePeriod; --i )
			{
				var	weight			=  1.0f - totalTime / camera.userControl.speedMovePeriod;
				speedMove			+= moveSteps[i].step / moveSteps[i].time * weight;
				totalWeight			+= weight;
				totalTime			+= moveSteps[i].time;
			}

			speedMove				*= 1.0f / totalWeight;
			// Clears the history so the next drag starts from empty.
			moveSteps.Clear();
		}

		hasPanAnchor = false;
	}

	//----------------------------------------------------------------------------
	static public bool IsMoveCameraKeyPressed()
	{
		return	GetMoveCameraKeysPressed() != 0;
	}

	//----------------------------------------------------------------------------
	static private Key GetMoveCameraKeysPressed()
	{
		// Ors each held camera button's flag; the result is 0 when none is held.
		return	(
				( IgSingletonClassic< IgInputManager >.i.GetButton( "Camera Left"		) ? Key.LEFT		: 0 ) |
				( IgSingletonClassic< IgInputManager >.i.GetButton( "Camera Right"		) ? Key.RIGHT		: 0 ) |
				( IgSingletonClassic< IgInputManager >.i.GetButton( "Camera Forward"	) ? Key.FORWARD		: 0 ) |
				( IgSingletonClassic< IgInputManager >.i.GetButton( "Camera Backward"	) ? Key.BACKWARD	: 0 )
				);
	}

	//----------------------------------------------------------------------------
	private bool ProcessMoveKeys()
	{
		if( !IsMovingEnabled() ) return false;

		if( IgTutorialHacks.blockMoveCameraByButtons ) return false;

		var	mov = GetMoveCameraKeysPressed();

		if( mov != 0 )
		{
			Vector3	d;
			Vector3	side;
			MakeMoveDirections( out d, out side );

			var	newMoveSpeed		= Vector3.zero;
			if( ( mov & Key.LEFT	   ) != 0 ) newMoveSpeed += side;
			if( ( mov & Key.RIGHT	   ) != 0 ) newMoveSpeed -= side;
			if( ( mov & Key.FORWARD	   ) != 0 ) newMoveSpeed += d;
			if( ( mov & Key.BACKWARD   ) != 0 ) newMoveSpeed -= d;
			// Opposite keys cancel and diagonals are normalized, so every direction moves at
			// keyMoveSpeed; left plus right yields zero speed but still returns true.
			newMoveSpeed.Normalize();
			speedMove = newMoveSpeed * camera.userControl.keyMoveSpeed;
			return	true;
		}

		return	false;
	}	

	//----------------------------------------------------------------------------
	void MakeMoveDirections( out Vector3 fwd, out Vector3 side )
	{
		fwd			= camera.transform.forward;
		// Flattens forward onto the ground plane; Cross(forward, up) in Unity's left-handed axes
		// points to the camera's left.
		fwd.y		= 0.0f;
		fwd.Normalize();
		side		= Vector3.Cross( fwd, Vector3.up );
	}

	//----------------------------------------------------------------------------
	private bool ProcessMouseAtBorder()
	{
		if( !IsMovingEnabled() ) return false;

		if( IgTutorialHacks.blockMoveCameraByButtons ) return false;

		var	brd = camera.userControl.screenBorder;
		// A non-positive border width or speed turns edge scrolling off.
		if( brd <= 0.0f ) return false;

		var spd = camera.userControl.screenBorderSpeed;
		if( spd <= 0.0f ) return false;

		Vector3	newMoveSpeed	= Vector3.zero;

		Vector3	d;
		Vector3	side;
		MakeMoveDirections( out d, out side );

		var	x = Input.mousePosition.x;
		var	y = Input.mousePosition.y;
		var	w = Screen.width;
		var	h = Screen.height;

		// The mouse within brd pixels of the left edge moves left, and near the right edge moves
		// right. Screen y starts at the bottom, so the bottom edge moves back and the top moves
		// forward. With brd 10 and w 1920, x = 5 moves left and x = 1915 moves right.
		if( x <= brd && x >= 0.0f )
		{
			newMoveSpeed += side;
		}
		else
		if( x >= w - brd && x <= w )
		{
			newMoveSpeed -= side;
		}

		if( y <= brd && y >= 0.0f )
		{
			newMoveSpeed -= d;
		}
		else
		if( y >= h - brd && y <= h )
		{
			newMoveSpeed += d;
		}
		
		// In a corner both directions add, giving a speed about 1.41 times spd.
		if( newMoveSpeed != Vector3.zero )
		{
			speedMove = newMoveSpeed * spd;
			return	true;
		}

		return	false;
	}
	
	//----------------------------------------------------------------------------
	private bool ProcessRotationKeys( float dt )
	{
		if( dt <= 0.0f ) return false;

		if( !IsRotationEnabled() ) return false;

		var	add = 0.0f;
		// add collects a yaw rate per second; each rotate button contributes plus or minus
		// keyRotateSpeed.
		var	sp	= camera.userControl.keyRotateSpeed;

		if( IgSingletonClassic< IgInputManager >.i.GetButton( "Camera Rotate Left"  ) ) add += -sp;
		if( IgSingletonClassic< IgInputManager >.i.GetButton( "Camera Rotate Right" ) ) add +=  sp;
        if (IgSingletonClassic<IgInputManager>.i.GetButton("Camera Rotate Mouse"))
        {

            var curr = Input.mousePosition;
            // Only the sign of the horizontal mouse movement counts, so any drag speed rotates at
            // sp.
            var diff = curr.x - mousePosition.x;
            if (!Mathf.Approximately(0.0f, diff))
            {
                mousePosition = Input.mousePosition;
                add += sp * Mathf.Sign(diff);
            }
        }

        // For a three-finger swipe, the horizontal movement of the touch centroid since the last
        // frame, times 15, is added to the rate. The first frame only stores the centroid.
        if (Input.touchCount == 3)
        {
            Vector2 pos = Vector2.zero;
            for (int i = 0; i < Input.touchCount; ++i)
            {
                pos += Input.GetTouch(i).position;
            }

            pos /= Input.touchCount;

            if (storedRotation.HasValue)
            {
               Vector2 diff = pos - storedRotation.Value;
               add += diff.x * 15.0f;
               storedRotation = pos;
            }
            else
            {
                storedRotation = pos;
            }
        }
        else
        {
            storedRotation = null;
        }

		if( Mathf.Abs( add ) < float.Epsilon )
			return	false;

		// Applies the rate over the frame: sp 90, right held and dt 0.02 add 1.8 to yaw.
		camera.common.yaw += add * dt;
		return	true;
	}
}

public class IgCameraWait : IgCameraTask
{
	//
	//		c-tor
	//

	public IgCameraWait( float time )
	{
		this.time = time;
	}

	//
	//		IgCameraTask implementation
	//

	public override void OnExecute( float dt )
	{
		// Counts down by frame time; a zero or negative time finishes on the first execute.
		time		   -= dt;
		if( time <= 0.0f )
			Finish();
	}


	private float   time;
}

public class IgCameraWaitEvent : IgCameraTask
{
	//
	//		c-tor
	//

	public IgCameraWaitEvent( IgCameraWaitFn fn )
	{
		this.fn = fn;
	}

	//
	//		IgCameraTask implementation
	//

	public override void OnExecute( float dt )
	{
		// Polls the predicate on every execute and finishes on the first true.
		if( fn() )
			Finish();
	}


	private IgCameraWaitFn		fn;
}

public class IgCameraWaitTapScreen : IgCameraTask
{
	//
	//		c-tor
	//
	
	public IgCameraWaitTapScreen() {}
	
	public IgCameraWaitTapScreen( Action _onTap )
	{
		onTap		= _onTap;
	}
	
	//
	//		IgCameraTask implementation
	//
	
	public override void OnStart()
	{
		// Both clicks that miss the UI and back presses set tap; OnFinish and OnCancel remove both
		// subscriptions.
		UIManager.instance.onMissUIHit				+= OnTap;
		IgSingletonMonoBehaviour< IgGUIManager >.i.AddPressBackDelegate( OnTapDelegate );
	}
	
	public override void OnExecute( float dt )
	{
		if( tap )
		{
			// Finishes before invoking the callback.
			Finish();

			if( onTap != null )
				onTap();
		}
	}


	public override void OnFinish()
	{
		UIManager.instance.onMissUIHit				-= OnTap;
		IgSingletonMonoBehaviour< IgGUIManager >.i.DelPressBackDelegate( OnTapDelegate );
	}

	public override void OnCancel()
	{
		UIManager.instance.onMissUIHit				-= OnTap;
		IgSingletonMonoBehaviour< IgGUIManager >.i.DelPressBackDelegate( OnTapDelegate );
	}


	private void OnTap( POINTER_INFO ptr )
	{
		// Release, tap and drag events all count as a tap; other events are ignored.
		switch( ptr.evt )
		{
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				OnTap();
				break;
		}
	}

	private bool OnTapDelegate()
	{
		tap		= true;
		return	true;
	}

	private void OnTap()
	{
		tap		= true;
	}


	//
	//		Data
	//

	private bool			tap;
	private Action			onTap;
};

public class IgCameraWaitUserControl : IgCameraTask
{
	//----------------------------------------------------------------------------
	public enum When
	{
		ON_ZOOM				= 1 << 0,
		ON_PAN				= 1 << 1,

		/// <summary>
		/// Combined flags finish the task on either zoom or pan input.
		/// </summary>
		ON_ALL				= ON_ZOOM | ON_PAN
	}

	//----------------------------------------------------------------------------
	private When			when;
	
	//----------------------------------------------------------------------------
	public IgCameraWaitUserControl()
	{
		when				= When.ON_ALL;
	}

	//----------------------------------------------------------------------------
	public IgCameraWaitUserControl( When when )
	{
		this.when			= when;
	}

	//----------------------------------------------------------------------------
	public override void OnZoom( float amount )
	{
		if( ( when & When.ON_ZOOM ) != 0 )
		{
			Finish();
		}
	}

	//----------------------------------------------------------------------------
	public override void OnPanStart( Vector2 pt )
	{
	}

	//----------------------------------------------------------------------------
	public override void OnPanMove( Vector2 pt )
	{
		// Only pan movement finishes the task; pan start is overridden to do nothing.
		if( ( when & When.ON_PAN ) != 0 )
		{
			Finish();
		}
	}
}

public class IgCameraYaw : IgCameraChangeState
{
	//
	//		c-tor
	//
	public IgCameraYaw( float yaw )
	{
		endState.yaw	= yaw;
		// Only yaw is marked as affected; without a duration the base class default is used.
		affected		= Param.YAW;
	}

	public IgCameraYaw( float yaw, float duration )
	{
		endState.yaw	= yaw;
		affected		= Param.YAW;

		this.duration	= duration;
	}
}

public class IgCameraZoom : IgCameraChangeState
{
	//
	//		c-tor
	//
	public IgCameraZoom( float zoom )
	{
		endState.zoom	= zoom;
		// Only zoom is marked as affected; other state parameters are left to the base class.
		affected		= Param.ZOOM;
	}

	public IgCameraZoom( float zoom, float duration )
	{
		endState.zoom	= zoom;
		affected		= Param.ZOOM;

		this.duration	= duration;
	}
}

public class IgCameraZoomFn : IgCameraTask
{
	//
	//		c-tor
	//
	public IgCameraZoomFn( AnimationCurve zoomFn )
	{
		this.zoomFn		= zoomFn;
		// Duration defaults to the last key's time; an empty curve gives zero duration and
		// finishes on the first execute.
		duration		= zoomFn.length == 0 ? 0.0f : zoomFn.keys[ zoomFn.keys.Length - 1 ].time;
	}

	public IgCameraZoomFn( AnimationCurve zoomFn, float duration )
	{
		this.zoomFn		= zoomFn;
		this.duration	= duration;
		if( this.duration > 0.0f )
		{
			var	d		= zoomFn.length == 0 ? 0.0f : zoomFn.keys[ zoomFn.keys.Length - 1 ].time;
			// Maps task time to curve time: a curve ending at 2 with duration 4 gives a factor of
			// 0.5, so the curve plays at half speed. A non-positive duration keeps the factor at
			// 1.
			timeFactor	= d / duration;
		}
	}

	public IgCameraZoomFn( float[] vals, float duration )
	{
		IgUtils.Assert( vals.Length > 0 );

		this.duration	= duration;

		// Spreads the values evenly after an extra key at time 0: vals [0.2, 0.6] with duration 1
		// give keys at 0, 0.5 and 1.
		Keyframe[] keyframes = new Keyframe[ vals.Length + 1 ];	// first frame of curve is current zoom
		var d = this.duration / vals.Length;
		keyframes[0].time	= 0.0f;
		for( int i = 0, ksi = 1; i < vals.Length; ++i, ++ksi )
		{
			keyframes[ ksi ].time  = d * ksi;
			keyframes[ ksi ].value = vals[ i ];
		}

		zoomFn = new AnimationCurve( keyframes );
		// Smooths every key's tangents so zoom eases between the given values.
		for( var i = 0; i < zoomFn.length; ++i ) zoomFn.SmoothTangents( i, 0.5f );

		timeFactor = 1.0f;
	}

	//
	//		IgCameraTask implementation
	//

	public override void OnStart()
	{
        // Replaces the first key's value with the current zoom, so the animation starts from where
        // the camera is.
        if( zoomFn.keys.Length > 0 )
		    zoomFn.MoveKey( 0, new Keyframe() { time	= zoomFn[ 0 ].time,
                                                value	= camera.state.zoom } );
	}

	public override void OnExecute( float dt )
	{
		// Time is clamped to the duration, so the last frame evaluates exactly the curve end
		// before finishing.
		time				= Mathf.Clamp( time + dt, 0.0f, duration );
		camera.state.zoom	= zoomFn.Evaluate( time * timeFactor );

		if( time >= duration )
			Finish();
	}

	AnimationCurve			zoomFn;
	float					duration;
	float					time;
	float					timeFactor	= 1.0f;
}
