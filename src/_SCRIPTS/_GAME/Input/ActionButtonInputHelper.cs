/*
 * Turns raw pointer events into tap, double-tap, long-tap and swipe callbacks for one button. Its
 * InputHandler must receive the button's events, and its Update must be called every frame,
 * because some callbacks fire on elapsed time rather than on an event. With isDoubleNotLongTap
 * set, a tap fires only after the double-tap period passes without a second press. Otherwise, a
 * hold past the long-tap period switches longTapAction on until release. Blocked UI input resets
 * all timers.
 */
using System;

using UnityEngine;

public class IgActionButtonInputHelper
{
	public bool isDoubleNotLongTap = true;
	public bool useMinimalTapPeriod = false;
	public float minimumTapPeriod;
	
	public Action tapAction;
	public Action<bool> longTapAction;
	public Action doubleTapAction;
	public Func<Vector3, bool> swipeAction;
	
	public void Reset()
	{
		pressTime = 0; tapTime = 0; startLong = 0;
	}

	public bool useOwnTimeToLongTap = false;
	public float ownTimeToLongTap = 0.8f;
	
	float timeBeginLong;
	/// <summary>
	/// startLong holds 0 when idle, 1 when a press has begun and 2 once the press has lasted past
	/// the long-tap time.
	/// </summary>
	int startLong;
	
	float pressTime;
	float tapTime;
	
	bool swiped;
	Vector3 swipePos;
	
	bool rightPressed;
	
	bool longMode;
	
	public void InputHandler(ref POINTER_INFO _ptr)
	{
		if (UIManager.IsInstantiated && UIManager.instance.blockInput)
		{
			Reset();
			return;
		}
		
		if (isDoubleNotLongTap)
		{
			switch (_ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				pressTime = Time.realtimeSinceStartup;
				
				// A second press within IgInput.doubleTapPeriod of the first counts as a double
				// tap, and it cancels the pending single tap by clearing tapTime.
				if (tapTime > 0 && pressTime - tapTime < IgInput.doubleTapPeriod)
				{
					tapTime = 0;
					if (doubleTapAction != null)
					{
						doubleTapAction();
						pressTime = 0;
					}
				}
				else
				{
					tapTime = pressTime;
					swiped = false;
					swipePos = _ptr.devicePos;
				}
				Sound();
				break;
				
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				pressTime = 0;
				break;
				
			case POINTER_INFO.INPUT_EVENT.DRAG:
				
				// A swipe is offered once per press, with the offset since the first press; if
				// swipeAction accepts it, the pending tap is cancelled.
				if (pressTime != 0
				    && swipeAction != null
				    && !swiped
				    && swipeAction(_ptr.devicePos - swipePos))
				{
					swiped = true;
					tapTime = 0;
				}
				break;
				
			case POINTER_INFO.INPUT_EVENT.TAP_RIGHT:
				
				UIManager.instance.rightMousePressed = false;
				
				if (doubleTapAction != null)
				{
					doubleTapAction();
					pressTime = 0;
				}
				break;
			}
		}
		else
		{
			switch (_ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.TAP_RIGHT:		
				UIManager.instance.rightMousePressed = false;
				rightPressed = true;
				break;
				
			case POINTER_INFO.INPUT_EVENT.RIGHT_RELEASE:
			case POINTER_INFO.INPUT_EVENT.RIGHT_CANCEL:
				rightPressed = false;
				break;
			}
			
			if (_ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS && startLong == 0)
			{
				startLong = 1;
				timeBeginLong = Time.realtimeSinceStartup;
			}
			
			if (startLong == 1) 
			{
				if (_ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE 
				    || _ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) 
				{
					startLong = 0;
					
					// A short tap fires tapAction only if it lasted at least minimumTapPeriod when
					// that option is on, and never while the right button is held.
					if ((useMinimalTapPeriod && (Time.realtimeSinceStartup - timeBeginLong >= minimumTapPeriod))
					    || !useMinimalTapPeriod)
					{
						if (tapAction != null && !rightPressed)
						{
							tapAction();
						}
					}
				}
			}
			
			if (startLong == 1 && _ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
			{
				startLong = 0;
			}
			
			if (startLong == 2)
			{
				if (_ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE
				    || _ptr.evt == POINTER_INFO.INPUT_EVENT.TAP
				    || _ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
				{
					startLong = 0;
				}
			}
		}
	}
	
	public void Update()
	{
		if (UIManager.IsInstantiated && UIManager.instance.blockInput)
		{
			Reset();
			return;
		}
		
		if (isDoubleNotLongTap)
		{
			// The deferred single tap fires only when the button has been released and the
			// double-tap window has run out; for example, with a 0.3 s period, a release at t =
			// 1.0 fires at the first Update at or after t = 1.3.
			if (tapTime > 0 
			    && pressTime == 0
			    && Time.realtimeSinceStartup - tapTime >= IgInput.doubleTapPeriod)
			{
				tapTime = 0;
				if (tapAction != null && !rightPressed)
				{
					tapAction();
				}
			}
		}
		else
		{
			float ft = IgInput.longTapPeriod;
			
			if (useOwnTimeToLongTap)
			{
				ft = ownTimeToLongTap;
			}
			
			if (startLong == 1
			    && Time.realtimeSinceStartup - timeBeginLong >= ft)
			{
				startLong = 2;
			}
			
			if (longTapAction != null)
			{
				// longTapAction is called only when the long state changes, with true on entering
				// and false on leaving; a right press also counts as long.
				bool tm = startLong == 2 || rightPressed;
				if (tm != longMode)
				{
					longMode = tm;
					longTapAction(tm);
				}
			}
		}
	}

	void Sound()
	{
		if (IgGUIManager.isInstantiated)
		{
			IgGUIManager.i.PlaySoundClick(IgGUIManager.CLICKS.CLICK2, true);
		}
	}
}
