// Stand-in for EZDragDropParams (AnBSoft EZ GUI): what a drag-and-drop delegate receives, with the event kinds the game's build uses.
using UnityEngine;

public enum EZDragDropEvent
{
	START,
	DRAG,
	END_DRAG,
	CANCELLED
}

public delegate void EZDragDropDelegate(EZDragDropParams parms);

public struct EZDragDropParams
{
	public EZDragDropEvent evt;
	public IUIObject dragObj;
	public POINTER_INFO ptr;

	public EZDragDropParams(EZDragDropEvent evt, IUIObject dragObj, POINTER_INFO ptr)
	{
		this.evt = evt;
		this.dragObj = dragObj;
		this.ptr = ptr;
	}
}
