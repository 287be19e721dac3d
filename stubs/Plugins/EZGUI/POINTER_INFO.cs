// Stand-in for POINTER_INFO (AnBSoft EZ GUI): the pointer event that UIManager hands to a control's OnInput, with the game's extra events and pressObject.
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		MOVE_OFF,
		RELEASE_OFF,
		DRAG,
		PRESS_HOLD,
		TAP_RIGHT,
		RIGHT_RELEASE,
		RIGHT_CANCEL,
		PRESS_UP,
		TRIGGER_RELEASE,
		// flags the game's build adds to an event that no input or no control produced
		NO_INPUT = 0x100,
		NO_CONTROL = 0x200
	}

	public enum POINTER_TYPE
	{
		MOUSE = 1,
		TOUCHPAD = 2,
		RAY = 4
	}

	public POINTER_TYPE type;
	public int id;
	public INPUT_EVENT evt;
	public bool active;
	public IUIObject targetObj;
	public IUIObject pressObject;
	public bool callerIsControl;
	public Camera camera;
	public Vector3 devicePos;
	public Vector3 origPos;
	public Vector3 inputDelta;
	public Ray ray;
	public Ray prevRay;
	public float rayDepth;
	public RaycastHit hitInfo;
	public int layerMask;
	public bool isTap;

	public void Copy(POINTER_INFO ptr)
	{
		this = ptr;
	}
}
