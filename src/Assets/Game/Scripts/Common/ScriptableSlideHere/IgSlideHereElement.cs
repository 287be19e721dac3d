/*
 * Turns an empty button into a tile that reports taps and swipe directions together with its
 * index. The CurrentState setter decides whether the button takes input and whether the active and
 * arrow visuals render. InputFunction then ignores everything in DISABLED or BLOCKED, passes taps
 * to ClickCallBack and turns drags into DragCallBack calls.
 */
using UnityEngine;

public class IgSlideHereElement
    : MonoBehaviour
{
	#region Enums

	public enum State
	{
		SHOW_ACTIVE,
		HIDE_ACTIVE,
		DISABLED,
		BLOCKED
	}

	public enum Line
	{
		UP,
		DOWN,
		LEFT,
		RIGHT
	}

	#endregion

	#region Variables

	public GameObject activeElements;
	public GameObject arrowElements;
	[HideInInspector]
	public int index;

	private bool wasStarted;
	public UIButton emptyBtn;

    public DragDelegate DragCallBack;
    public ClickDelegate ClickCallBack;
    public delegate void
        DragDelegate(Line line, int index);
    public delegate void
        ClickDelegate(int index);

	private State currentState = State.DISABLED;
    public float dragDelta = 10;
	private bool isdrag;
	private Vector3 olddevpos;
	#endregion

	#region Properties

	public State CurrentState
	{
		get
		{
			return currentState;
		}
		set
		{
			// Start is a private Unity message, so setting the state before Unity starts the
			// object runs it here. Start sets wasStarted before it assigns DISABLED, which keeps
			// this from recursing.
			if (!wasStarted)
			{
				Start();
			}

			currentState = value;
			bool activeEmpty =
				(currentState != State.DISABLED)
				&& (currentState != State.BLOCKED);

			// Leaving a state that takes input drops any drag in progress.
			isdrag = isdrag ? activeEmpty : false;

			Util.SetActiveRecursivelySafe(emptyBtn.gameObject, activeEmpty);
			Util.SetActiveRecursivelySafe(
				activeElements,
				currentState == State.SHOW_ACTIVE);

			Util.SetActiveSafe(
				activeElements,
				true,
				true);
			activeElements.SetRenderableRecursively(
				currentState == State.SHOW_ACTIVE);

			arrowElements.SetRenderableRecursively(
				currentState != State.BLOCKED);
		}
	}

	#endregion

	#region Methods

	private void Start()
	{
		if (wasStarted)
		{
			return;
		}

		wasStarted = true;

		emptyBtn.AddInputDelegate(InputFunction);
		emptyBtn.gameObject.name = "empt_btn_" + gameObject.name;

		CurrentState = State.DISABLED;
		Util.SetActiveSafe(activeElements, true, true);
	}

	private void InputFunction(ref POINTER_INFO ptr)
	{
		if (!wasStarted)
		{
			Start();
		}

		if (currentState == State.DISABLED
			|| currentState == State.BLOCKED)
		{
			return;
		}

		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if (isdrag)
			{
				isdrag = false;
			}

			if (ClickCallBack != null)
			{
				ClickCallBack(index);
				return;
			}
		}

		if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF
		    || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			if (isdrag)
			{
				isdrag = false;
			}

			return;
		}

		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG
	    	&& ptr.targetObj == emptyBtn)
		{
			if (!isdrag)
			{
				isdrag = true;
				olddevpos = ptr.devicePos;
				return;
			}

			if (isdrag)
			{
				Vector3 deltapos = ptr.devicePos - olddevpos;

				// The first DRAG only records the origin. Later ones fire once either axis moves
				// dragDelta or more, use the larger axis for the direction, and then move the
				// origin. Example: dragDelta 10 and delta (12, -4) give RIGHT; equal magnitudes
				// fall to the vertical branch.
				if (Mathf.Abs(deltapos.x) >= dragDelta
					|| Mathf.Abs(deltapos.y) >= dragDelta)
				{
                    if (DragCallBack != null)
					{
						if (Mathf.Abs(deltapos.x) > Mathf.Abs(deltapos.y))
						{
                            DragCallBack(
								deltapos.x > 0 ? Line.RIGHT : Line.LEFT,
								index);
						}
						else
						{
                            DragCallBack(
								deltapos.y > 0 ? Line.UP : Line.DOWN,
								index);
						}
					}

					olddevpos = ptr.devicePos;
				}
			}
		}
	}
	#endregion
}
