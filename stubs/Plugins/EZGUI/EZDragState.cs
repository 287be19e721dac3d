// Part of the EZ GUI stand-in: the drag-and-drop state a control keeps; a drag starts on the first DRAG event, follows the pointer, and ends on release, going back to where it began unless the drop was handled.
using UnityEngine;

internal class EZDragState
{
	public bool dragging;
	public bool dropHandled;
	public bool moved;
	public Vector3 startPos;
	public EZDragDropDelegate dragDropDelegate;
	public EZDragDropDelegate dragDropInternalDelegate;

	void Fire(IUIObject owner, EZDragDropEvent evt, POINTER_INFO ptr)
	{
		EZDragDropParams parms = new EZDragDropParams(evt, owner, ptr);
		if(dragDropInternalDelegate != null)
			dragDropInternalDelegate(parms);
		if(dragDropDelegate != null)
			dragDropDelegate(parms);
	}

	public void Process(IUIObject owner, bool draggable, float dragOffset, ref POINTER_INFO ptr)
	{
		if(!draggable)
			return;
		Transform t = owner.transform;
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.DRAG:
			if(!dragging)
			{
				dragging = true;
				dropHandled = false;
				moved = true;
				startPos = t.localPosition;
				t.localPosition = startPos + new Vector3(0f, 0f, -dragOffset);
				Fire(owner, EZDragDropEvent.START, ptr);
			}
			t.position += new Vector3(ptr.inputDelta.x, ptr.inputDelta.y, 0f);
			Fire(owner, EZDragDropEvent.DRAG, ptr);
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
		case POINTER_INFO.INPUT_EVENT.TRIGGER_RELEASE:
			if(!dragging)
				return;
			Fire(owner, EZDragDropEvent.END_DRAG, ptr);
			dragging = false;
			if(!dropHandled)
				Cancel(owner);
			moved = false;
			break;
		}
	}

	// Puts the control back where the drag began; nothing happens when it was not dragged
	public void Cancel(IUIObject owner)
	{
		dragging = false;
		if(!moved)
			return;
		moved = false;
		owner.transform.localPosition = startPos;
		Fire(owner, EZDragDropEvent.CANCELLED, new POINTER_INFO());
	}
}
