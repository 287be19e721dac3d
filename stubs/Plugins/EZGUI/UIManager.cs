// Stand-in for UIManager (AnBSoft EZ GUI, with the game's additions): the singleton that holds the UI cameras, counts input locks, applies the input filter and hands pointer events to controls; it casts no rays itself, a test or the host sends events through Tap/Send.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : MonoBehaviour
{
	public delegate bool InputFilter(POINTER_INFO ptr);

	public delegate void PointerInfoDelegate(POINTER_INFO ptr);

	static UIManager s_Instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];
	public Camera rayCamera;
	public float dragThreshold = 8f;
	public bool rightMousePressed;

	[NonSerialized] bool blocked;
	[NonSerialized] List<object> inputLockers = new List<object>();
	[NonSerialized] List<Camera> explicitCameras = new List<Camera>();
	[NonSerialized] InputFilter inputFilter;
	[NonSerialized] IUIObject pressed;

	public event PointerInfoDelegate onMissUIHit;
	public event Action<bool> keyBoardActivity;

	public static UIManager instance
	{
		get
		{
			if(s_Instance == null)
			{
				s_Instance = FindObjectOfType<UIManager>();
				if(s_Instance == null)
				{
					GameObject go = new GameObject("UIManager");
					s_Instance = go.AddComponent<UIManager>();
				}
			}
			return s_Instance;
		}
	}

	public static bool IsInstantiated
	{
		get { return s_Instance != null; }
	}

	protected virtual void Awake()
	{
		if(s_Instance == null)
			s_Instance = this;
	}

	protected virtual void OnDestroy()
	{
		if(ReferenceEquals(s_Instance, this))
			s_Instance = null;
	}

	// Input is blocked while any locker holds it (each locker once) or while blockInput is set
	public bool blockInput
	{
		get { return blocked || inputLockers.Count > 0; }
		set { blocked = value; }
	}

	public void LockInput(object locker)
	{
		if(locker == null)
			throw new ArgumentNullException("locker");
		foreach(object held in inputLockers)
		{
			if(ReferenceEquals(held, locker))
				return;
		}
		inputLockers.Add(locker);
		// the pressed control lets go, unless it asked to be kept (the game's NotDetargetOnLockInputImpl)
		AutoSpriteControlBase kept = pressed as AutoSpriteControlBase;
		if(kept == null || !kept.NotDetargetOnLockInput)
			DetargetAll();
	}

	public void UnlockInput(object locker)
	{
		inputLockers.RemoveAll(held => ReferenceEquals(held, locker));
	}

	public void SetInputFilter(InputFilter filter)
	{
		inputFilter = filter;
	}

	public InputFilter GetInputFilter()
	{
		return inputFilter;
	}

	public void RemoveInputFilter()
	{
		inputFilter = null;
	}

	public void AddCamera(Camera cam, LayerMask mask, float depth, int index)
	{
		EZCameraSettings settings = new EZCameraSettings();
		settings.camera = cam;
		settings.mask = mask;
		settings.rayDepth = depth;
		List<EZCameraSettings> list = new List<EZCameraSettings>(uiCameras ?? new EZCameraSettings[0]);
		list.Insert(Mathf.Clamp(index, 0, list.Count), settings);
		uiCameras = list.ToArray();
	}

	public void RemoveCamera(Camera cam)
	{
		if(uiCameras == null)
			return;
		List<EZCameraSettings> list = new List<EZCameraSettings>(uiCameras);
		list.RemoveAll(s => s != null && s.camera == cam);
		uiCameras = list.ToArray();
	}

	public EZCameraSettings FindCameraSettings(Camera cam)
	{
		if(uiCameras == null)
			return null;
		foreach(EZCameraSettings settings in uiCameras)
		{
			if(settings != null && settings.camera == cam)
				return settings;
		}
		return null;
	}

	// Cameras that take input even while others would cover them (the game's modal dialogs)
	public void AddExplicitCamera(Camera cam)
	{
		if(!explicitCameras.Contains(cam))
			explicitCameras.Add(cam);
	}

	public void RemoveExplicitCamera(Camera cam)
	{
		explicitCameras.Remove(cam);
	}

	// The UI camera whose culling mask holds the object's layer, else the given one
	public static Camera FindCamera(GameObject go, Camera defaultCamera)
	{
		if(go == null || !IsInstantiated || instance.uiCameras == null)
			return defaultCamera;
		foreach(EZCameraSettings settings in instance.uiCameras)
		{
			if(settings != null && settings.camera != null && (settings.camera.cullingMask & (1 << go.layer)) != 0)
				return settings.camera;
		}
		return defaultCamera;
	}

	public bool IsAnyPointerActive()
	{
		return pressed != null;
	}

	public void Detarget(IUIObject obj)
	{
		if(obj != null && ReferenceEquals(pressed, obj))
			pressed = null;
	}

	public void Detarget(GameObject go)
	{
		if(go == null || pressed == null)
			return;
		Component component = pressed as Component;
		if(component != null && component.gameObject == go)
			pressed = null;
	}

	public void DetargetAll()
	{
		pressed = null;
	}

	public void OnKeyboardActivity(bool shown)
	{
		if(keyBoardActivity != null)
			keyBoardActivity(shown);
	}

	// Debug overlay of the pointers; nothing is drawn
	public void DrawGUI()
	{
	}

	// Hands one pointer event to a control (or, with none, to onMissUIHit on a tap) as EZ GUI does after its raycast: nothing passes while input is locked or the filter refuses it, nor to a control the player could not hit. Returns whether it was delivered.
	public bool Send(IUIObject target, POINTER_INFO.INPUT_EVENT evt)
	{
		POINTER_INFO ptr = MakePointer(target, evt);
		return Send(ref ptr);
	}

	public bool Send(ref POINTER_INFO ptr)
	{
		if(blockInput)
			return false;
		if(inputFilter != null && !inputFilter(ptr))
			return false;
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			pressed = ptr.targetObj;
		else if(ptr.evt != POINTER_INFO.INPUT_EVENT.DRAG && ptr.evt != POINTER_INFO.INPUT_EVENT.PRESS_HOLD && ptr.evt != POINTER_INFO.INPUT_EVENT.MOVE)
			pressed = null;
		if(ptr.targetObj == null)
		{
			if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && onMissUIHit != null)
				onMissUIHit(ptr);
			return true;
		}
		Component component = ptr.targetObj as Component;
		if(!ReferenceEquals(component, null) && !CanBeHit(component))
			return false;
		ptr.targetObj.OnInput(ptr);
		return true;
	}

	// The player hits only a control he could: its object active, the control enabled and its collider, if it has one, enabled (IgGUIManager.SetEnableEZGUI hides a control by switching both off)
	static bool CanBeHit(Component control)
	{
		if(control == null || !control.gameObject.activeInHierarchy)
			return false;
		Behaviour behaviour = control as Behaviour;
		Collider hit = control.GetComponent<Collider>();
		return (behaviour == null || behaviour.enabled) && (hit == null || hit.enabled);
	}

	// A press and release over the same control (PRESS then TAP), the way a click reaches a button
	public bool Tap(IUIObject target)
	{
		if(!Send(target, POINTER_INFO.INPUT_EVENT.PRESS))
			return false;
		return Send(target, POINTER_INFO.INPUT_EVENT.TAP);
	}

	POINTER_INFO MakePointer(IUIObject target, POINTER_INFO.INPUT_EVENT evt)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.type = POINTER_INFO.POINTER_TYPE.MOUSE;
		ptr.evt = evt;
		ptr.active = evt == POINTER_INFO.INPUT_EVENT.PRESS || evt == POINTER_INFO.INPUT_EVENT.DRAG || evt == POINTER_INFO.INPUT_EVENT.PRESS_HOLD;
		ptr.targetObj = target;
		ptr.pressObject = evt == POINTER_INFO.INPUT_EVENT.PRESS ? target : pressed ?? target;
		ptr.camera = rayCamera;
		ptr.rayDepth = float.PositiveInfinity;
		ptr.layerMask = -1;
		ptr.isTap = evt == POINTER_INFO.INPUT_EVENT.TAP;
		Vector3 at = Vector3.zero;
		Component component = target as Component;
		if(component != null && component.gameObject != null)
			at = component.transform.position;
		ptr.ray = new Ray(at + Vector3.back * 1000f, Vector3.forward);
		ptr.prevRay = ptr.ray;
		if(rayCamera != null)
			ptr.devicePos = rayCamera.WorldToScreenPoint(at);
		ptr.origPos = ptr.devicePos;
		return ptr;
	}
}
