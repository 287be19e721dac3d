using System;
using UnityEngine;

// The pointer over the game scene: turns the mouse or the first finger into touch, move, tap, double tap and
// scroll events. A press on the GUI seen by activeCamera does not reach the scene. Anyone may switch the input
// off for a while (Disable/Enable with itself as the key); it works again when every key is given back.
public class IgInput : IgSingletonMonoBehaviour<IgInput>
{
	// Distances in millimetres of the screen: a press turns into a move when it leaves the first point by
	// moveThreshold, and then reports a move each time it goes moveDelta further
	public static float moveThreshold = 2.0f;
	public static float moveDelta = 0.5f;
	// Seconds: a second tap within doubleTapPeriod is a double tap; a press held longTapPeriod is no tap
	public static float doubleTapPeriod = 0.3f;
	public static float longTapPeriod = 0.6f;

	const float defaultDpi = 160.0f;
	const float millimetresPerInch = 25.4f;

	public Camera activeCamera;

	public event Action<Vector2> onTouchStart;
	public event Action<Vector2> onTouchMove;
	public event Action<Vector2> onTouchIdle;
	public event Action<Vector2> onTouchEnd;
	public event Action<Vector2> onRelease;
	public event Action<Vector2> onTap;
	public event Action<Vector2> onDoubleTap;
	public event Action<float> onScroll;

	readonly IgLocker disabled = new IgLocker();

	bool touching;
	bool ignoring;
	bool moved;
	bool secondTap;
	Vector2 startPos;
	Vector2 lastPos;
	float pressTime;

	bool pendingTap;
	Vector2 tapPos;
	float tapTime;

	public bool IsEnabled
	{
		get { return !disabled.locked; }
	}

	public void Disable(object disabler)
	{
		disabled.Lock(disabler);
	}

	public void Enable(object disabler)
	{
		disabled.Unlock(disabler);
	}

	void Update()
	{
		Vector2 pos;
		bool down = ReadPointer(out pos);
		float now = Time.realtimeSinceStartup;

		if (!IsEnabled)
		{
			if (touching)
				EndTouch(lastPos, false, now);
			pendingTap = false;
			ignoring = down;
			return;
		}

		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (!Mathf.Approximately(scroll, 0f) && onScroll != null)
			onScroll(scroll);

		if (down)
		{
			if (touching)
				Drag(pos);
			else if (!ignoring)
			{
				if (HitsGUI(pos))
					ignoring = true;
				else
					BeginTouch(pos, now);
			}
		}
		else
		{
			ignoring = false;
			if (touching)
				EndTouch(pos, true, now);
		}

		// a tap is told once no second tap can follow it
		if (pendingTap && now - tapTime >= doubleTapPeriod)
		{
			pendingTap = false;
			Raise(onTap, tapPos);
		}
	}

	static bool ReadPointer(out Vector2 pos)
	{
		if (Input.touchCount > 0)
		{
			pos = Input.GetTouch(0).position;
			return true;
		}
		pos = Input.mousePosition;
		return Input.GetMouseButton(0);
	}

	bool HitsGUI(Vector2 pos)
	{
		if (activeCamera == null || !activeCamera.enabled)
			return false;
		RaycastHit hit;
		return Physics.Raycast(activeCamera.ScreenPointToRay(pos), out hit, Mathf.Infinity, activeCamera.cullingMask);
	}

	static float ToPixels(float millimetres)
	{
		float dpi = Screen.dpi > 0 ? Screen.dpi : defaultDpi;
		return millimetres * dpi / millimetresPerInch;
	}

	void BeginTouch(Vector2 pos, float now)
	{
		touching = true;
		moved = false;
		startPos = lastPos = pos;
		pressTime = now;

		// a press soon after a tap and near it may make a double tap; the first tap is not told alone then
		secondTap = pendingTap && now - tapTime < doubleTapPeriod && (pos - tapPos).magnitude <= ToPixels(moveThreshold);
		if (secondTap)
			pendingTap = false;

		Raise(onTouchStart, pos);
	}

	void Drag(Vector2 pos)
	{
		if (!moved && (pos - startPos).magnitude > ToPixels(moveThreshold))
			moved = true;

		if (moved && (pos - lastPos).magnitude >= ToPixels(moveDelta))
		{
			lastPos = pos;
			Raise(onTouchMove, pos);
		}
		else
			Raise(onTouchIdle, pos);
	}

	void EndTouch(Vector2 pos, bool released, float now)
	{
		touching = false;
		Raise(onTouchEnd, pos);
		if (!released)
			return;

		Raise(onRelease, pos);

		bool tap = !moved && now - pressTime < longTapPeriod;
		if (tap && secondTap)
			Raise(onDoubleTap, pos);
		else if (tap)
		{
			pendingTap = true;
			tapPos = pos;
			tapTime = now;
		}
		secondTap = false;
	}

	static void Raise(Action<Vector2> e, Vector2 pos)
	{
		if (e != null)
			e(pos);
	}
}
