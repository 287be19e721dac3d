/*
 * Wraps the IUIObject found on the same GameObject and adds click callbacks with sounds, tap/state
 * toggling, size access, lock and block flags, back-button handling and selection info. Setup is
 * lazy: most members call Start first, and Start only completes once IgGUIManager.i exists. A
 * click from the manager runs Click, which plays a sound and then calls Clicked and
 * ClickedControl. A back press runs OnPressBack, which raycasts from each orthographic UI camera
 * and clicks only if this control is the visible, topmost hit.
 */
using System;
using UnityEngine;

[AddComponentMenu("EZ GUI/Controls/Input Helper")]
public class IgGUIInputHelper : MonoBehaviour
{
	public string tagIdButton;
	[SerializeField] private bool backButton;
	[SerializeField] private bool useBackCheckCenter = true;
	private IUIObject control;
	/// <summary>
	/// Calls Start first, so this works even before Unity has run Start; it stays null until
	/// IgGUIManager.i exists.
	/// </summary>
	public IUIObject Control
	{
		get
		{
			if (!wasStarted)
			{
				Start();
			}
			return control;
		}
	}

	private bool _lock;
	public bool alwaysChangeTap = true;
	public bool alwaysChangeState = true;
	public IgGUIManager.CLICKS standartClick = IgGUIManager.CLICKS.CLICK1;
	public IgGUIManager.CLICKS lockClick;

	public bool Lock
	{
		get { return _lock; }
		set
		{
			_lock = value;
		}
	}

	private bool _blockSelection;
	public bool BlockSelection
	{
		get { return _blockSelection; }
		set
		{
			_blockSelection = value;
		}
	}

	public IgGUIInputHelper overrideSelectionControl;


	private bool blocked;
	public bool block
	{
		get { return blocked; }
		// If the control is not yet known, only the flag is stored. Otherwise the control's
		// enabled flag is set to the opposite, inside a TemporaryActivate scope on this
		// GameObject.
		set
		{
			if (!wasStarted)
			{
				Start();
			}
			blocked = value;
			if (control != null)
			{
				using (new TemporaryActivate(this.gameObject))
				{
					control.controlIsEnabled = !blocked;
				}
			}
		}
	}
	/// <summary>
	/// When alwaysChangeTap is false, setting the current value does nothing. Setting true with
	/// ActiveTranzactionsOnPress off calls onActiveTransition and brings in ActiveTransitions. For
	/// a UIStateToggleBtn, the state becomes "tap" or "untap", which also overwrites _state.
	/// </summary>
	public bool Tap { get { return _tap; } set { if (!wasStarted) { Start(); } if (!alwaysChangeTap && _tap == value) { return; } _tap = value; if (_tap && !ActiveTranzactionsOnPress && ActiveTransitions != null) { if (onActiveTransition != null) { onActiveTransition(); } ActiveTransitions.BringIn(); } if (control != null && control is UIStateToggleBtn) { using (new TemporaryActivate(control.gameObject)) { _state = !_tap ? "untap" : "tap"; (control as UIStateToggleBtn).SetToggleState(_state); } } } }
	private bool _tap;
	/// <summary>
	/// When alwaysChangeState is false, setting the current name does nothing. Only a
	/// UIStateToggleBtn receives the state, and it is resized through the manager when
	/// changeSizeOnChangeState is set.
	/// </summary>
	public string State { get { return _state; } set { if (!wasStarted) { Start(); } if (!alwaysChangeState && _state == value) { return; } _state = value; if (control != null && control is UIStateToggleBtn) { using (new TemporaryActivate(control.gameObject)) { (control as UIStateToggleBtn).SetToggleState(_state); if (changeSizeOnChangeState && IgGUIManager.isInstantiated) { IgGUIManager.instance.SetProporcionalSize(control as UIStateToggleBtn); } } } } }
	private string _state;
	/// <summary>
	/// Does not call Start, so it returns false until the control is known.
	/// </summary>
	public bool HasState(string _stateName)
	{
		return control != null && control is UIStateToggleBtn && Array.Find((control as UIStateToggleBtn).States, (x) => { return x.name == _stateName; }) != null;
	}
	public int NState
	{
		get
		{
			if (!wasStarted)
			{
				Start();
			}
			// The index comes from the cached _state name, not from the button, so it reflects the
			// last value set through this helper or Tap.
			if (control is UIStateToggleBtn)
			{
				return (control as UIStateToggleBtn).GetStateIndex(_state);
			}
			else
			{
				return -1;
			}
		}
		set
		{
			if (!wasStarted)
			{
				Start();
			}
			if (control != null && control is UIStateToggleBtn)
			{
				using (new TemporaryActivate(control.gameObject))
				{
					(control as UIStateToggleBtn).SetToggleState(value);
					// The name is read back from the index, keeping _state in step with NState.
					// Without a toggle button, _state becomes empty.
					_state = (control as UIStateToggleBtn).GetStateLabel(value);
				}
			}
			else
			{
				_state = string.Empty;
			}
		}
	}
	/// <summary>
	/// Returns NORMAL, and ignores set, when the control is missing or is not a UIButton. Unlike
	/// most members here, it does not call Start.
	/// </summary>
	public UIButton.CONTROL_STATE BState
	{
		get
		{
			if (control == null)
			{
				return UIButton.CONTROL_STATE.NORMAL;
			}
			var cb = control as UIButton;
			if (cb == null)
			{
				return UIButton.CONTROL_STATE.NORMAL;
			}
			else
			{
				return cb.controlState;
			}
		}
		set
		{
			var cb = control as UIButton;
			if (cb == null)
			{
				return;
			}
			cb.SetControlState(value);
		}
	}

	public bool changeSizeOnChangeState;

	public System.Action Clicked;
	public System.Action<IgGUIInputHelper> ClickedControl;
	/// <summary>
	/// Assignment replaces any earlier callback instead of adding one.
	/// </summary>
	public void SetClickedAction(System.Action cl)
	{
		if (!wasStarted)
		{
			Start();
		}
		Clicked = cl;
	}
	public void SetClickedControlAction(System.Action<IgGUIInputHelper> cl)
	{
		if (!wasStarted)
		{
			Start();
		}
		ClickedControl = cl;
	}

	public IgGUISelection.SelectionType selectionType;
	public IgGUISelection.SelectionInversion selectionInverse;
	public bool useNonControlSelection;

	private bool wasStarted;
	/// <summary>
	/// Returns without setting wasStarted while the manager is missing, so each later lazy call
	/// retries. After it succeeds, it never runs its body again.
	/// </summary>
	protected virtual void Start()
	{
		if (wasStarted)
		{
			return;
		}
		var ggm = IgGUIManager.i;
		if (ggm == null)
		{
			return;
		}
		wasStarted = true;
		using (new TemporaryActivate(this.gameObject))
		{
			control = this.GetComponentIfExist<IUIObject>();
			if (control != null)
			{
				IgGUIManager.instance.AddInput(control, () => { Click(); });
				// bma is hooked only if ActiveTransitions is set when Start runs. Assigning the
				// panel later leaves press-triggered transitions off.
				if (ActiveTransitions != null)
				{
					control.AddInputDelegate(bma);
				}
				var uistc = control as UIStateToggleBtn;
				if (uistc != null)
				{
					// The tap flag starts from the toggle's current state name, so a button
					// authored in "tap" begins tapped.
					if (uistc.StateName == "tap")
					{
						_tap = true;
					}
					else
					{
						_tap = false;
					}
				}
			}
			if (backButton)
			{
				IgGUIManager.i.AddPressBackDelegate(OnPressBack);
			}
		}
	}
	/// <summary>
	/// Unregisters the back handler and hides any selection drawn for this control.
	/// </summary>
	void OnDestroy()
	{
		if (IgGUIManager.isInstantiated && backButton)
		{
			IgGUIManager.i.DelPressBackDelegate(OnPressBack);
		}
		if (IgGUISelection.isAvailable)
		{
			IgGUISelection.i.HideSelectionImpl(GetSelectionInfo());
		}
	}
	void OnDisable()
	{
		if (IgGUISelection.isAvailable)
		{
			IgGUISelection.i.HideSelectionImpl(GetSelectionInfo());
		}
	}
	public void SetBackButton(bool v)
	{
		// Does nothing if the value is unchanged, so repeated calls do not register twice. A
		// change adds or removes the handler immediately when the manager exists.
		if (v == backButton)
		{
			return;
		}
		backButton = v;
		if (!backButton)
		{
			if (IgGUIManager.isInstantiated)
			{
				IgGUIManager.i.DelPressBackDelegate(OnPressBack);
			}
		}
		else
		{
			if (IgGUIManager.isInstantiated)
			{
				IgGUIManager.i.AddPressBackDelegate(OnPressBack);
			}
		}
	}
	public void SetSize(float w, float h)
	{
		if (!wasStarted)
		{
			Start();
		}
		if (control == null)
		{
			return;
		}
		// Only SpriteRoot controls have a size here. Others are ignored by SetSize and report
		// Vector2.zero.
		var sr = control as SpriteRoot;
		if (sr != null)
		{
			sr.SetSize(w, h);
		}
	}
	public void SetSize(Vector2 size)
	{
		SetSize(size.x, size.y);
	}
	public Vector2 GetSize()
	{
		if (!wasStarted)
		{
			Start();
		}
		if (control == null)
		{
			return Vector2.zero;
		}
		var sr = control as SpriteRoot;
		if (sr != null)
		{
			return new Vector2(sr.width, sr.height);
		}
		return Vector2.zero;
	}
	[HideInInspector]
	public bool enableClick = true;
	public void Click()
	{
		// With enableClick off, neither the sound nor any callback runs.
		if (!enableClick)
		{
			return;
		}
		SoundToClick();
		if (Clicked != null)
		{
			Clicked();
		}
		if (ClickedControl != null)
		{
			ClickedControl(this);
		}
	}
	public void SoundToClick()
	{
		// A locked control plays lockClick, otherwise standartClick. NONE, or no manager, means
		// silence.
		if (_lock)
		{
			if (lockClick != IgGUIManager.CLICKS.NONE && IgGUIManager.isInstantiated)
			{
				IgGUIManager.instance.PlaySoundClick(lockClick);
			}
		}
		else
		{
			if (standartClick != IgGUIManager.CLICKS.NONE && IgGUIManager.isInstantiated)
			{
				IgGUIManager.instance.PlaySoundClick(standartClick);
			}
		}
	}
	public void EmulateInput(ref POINTER_INFO ptr)
	{
		if (!wasStarted)
		{
			Start();
		}
		if (control == null || control.gameObject == null || control.gameObject.collider == null)
		{
			return;
		}
		// The caller's pointer is copied into a new POINTER_INFO before hitInfo, pressObject and
		// targetObj are changed.
		POINTER_INFO rp = new POINTER_INFO();
		rp.Copy(ptr);
		RaycastHit hitInfo;
		// The hit is tested only against this control's collider. On a miss, an empty RaycastHit
		// is used and the input is still delivered.
		if (control.gameObject.collider.Raycast(rp.ray, out hitInfo, float.PositiveInfinity))
		{
			rp.hitInfo = hitInfo;
		}
		else
		{
			rp.hitInfo = new RaycastHit();
		}
		rp.pressObject = control;
		// Both the press and target objects are forced to this control, so it handles the event as
		// aimed at itself.
		rp.targetObj = control;
		control.OnInput(rp);
	}
	private bool OnPressBack()
	{
		// Returns true only when it clicked. It returns false when the object is inactive, locked,
		// blocked, its control is disabled, or UIManager is absent.
		if (this.gameObject == null)
		{
			return false;
		}
		if (!Util.IsActiveSafe(this.gameObject))
		{
			return false;
		}
		if (Lock)
		{
			return false;
		}
		if (blocked)
		{
			return false;
		}
		if (control != null)
		{
			if (!control.controlIsEnabled)
			{
				return false;
			}
		}
		if (!UIManager.IsInstantiated)
		{
			return false;
		}
		// Version del raycast de la cámara
		var bc = this.collider as BoxCollider;
		foreach (EZCameraSettings ui in UIManager.instance.uiCameras)
		{
			if (ui.camera == null)
			{
				continue;
			}
			if (!ui.camera.orthographic)
			{
				continue;
			}
			var camPos = ui.camera.transform.position;
			var camDir = ui.camera.transform.forward;

			Vector3 controlPos = this.transform.position;
			if (bc != null)
			{
				var minpos = Vector3.zero;
				var maxpos = Vector3.zero;
				// Each i from 0 to 7 picks one box corner: bit 1 selects max x, bit 2 max y, bit 4
				// max z. For example, i=5 gives max x, min y, max z. Each corner is projected to
				// the viewport and added to the min/max range.
				for (int i = 0; i < 8; ++i)
				{
					Vector3 anypos = ui.camera.WorldToViewportPoint(new Vector3((i & 1) != 0 ? bc.bounds.max.x : bc.bounds.min.x, (i & 2) != 0 ? bc.bounds.max.y : bc.bounds.min.y, (i & 4) != 0 ? bc.bounds.max.z : bc.bounds.min.z));
					if (i == 0)
					{
						minpos = maxpos = anypos;
					}
					else
					{
						IgMath.UpdateMin(ref minpos, anypos);
						IgMath.UpdateMax(ref maxpos, anypos);
					}
				}
				// Clamps the range to the visible viewport (x and y between 0 and 1). For example,
				// x from -0.4 to 0.6 becomes 0 to 0.6. A range that is empty after clamping means
				// the box is off-screen for this camera.
				IgMath.UpdateMin(ref maxpos, new Vector3(1, 1, 1e20f));
				IgMath.UpdateMax(ref minpos, new Vector3(0, 0, 0));

				if (minpos.x > maxpos.x)
				{
					continue;
				}
				if (minpos.y > maxpos.y)
				{
					continue;
				}

				// The centre of the visible part is used, so x of 0 to 0.6 gives 0.3, rather than
				// the transform position.
				var wp = (minpos + maxpos) * 0.5f;
				controlPos = ui.camera.ViewportToWorldPoint(wp);
			}
			// proyectar la position sobre el plano normal a la cámara que pase por el sprite
			var intPos = controlPos - camDir * Vector3.Dot(camDir, controlPos - camPos);
			var ray = new Ray(intPos, camDir);
			RaycastHit hit;
			if (!Physics.Raycast(ray, out hit, ui.rayDepth, ui.mask))
			{
				continue;
			}
			// If anything else is hit first, this camera is skipped, so a covered control does not
			// react to back.
			if (hit.collider != this.collider)
			{
				continue;
			}
			if (useBackCheckCenter)
			{
				// comprobar si el punto está dentro de la cámara
				Vector3 vpPos = ui.camera.WorldToViewportPoint(controlPos);
				// A negative z means the point is behind the camera.
				if (vpPos.x < 0 || vpPos.x > 1 || vpPos.y < 0 || vpPos.y > 1 || vpPos.z < 0)
				{
					continue;
				}
			}
			// The first camera that passes every check clicks, and no other camera is tried.
			Click();
			return true;
		}
		return false;
	}
	public bool ActiveTranzactionsOnPress = true;
	/// <summary>
	/// Input delegate added in Start. On a PRESS of this control it brings in ActiveTransitions,
	/// unless the control is locked or blocked.
	/// </summary>
	void bma(ref POINTER_INFO ptr)
	{
		if (Lock || block)
		{
			return;
		}
		if (ActiveTranzactionsOnPress)
		{
			if (ptr.pressObject == control && ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			{
				if (onActiveTransition != null)
				{
					onActiveTransition();
				}
				ActiveTransitions.BringIn();
			}
		}
	}

	public UIPanel ActiveTransitions;

	private bool needStopTransitions;
	public System.Action onLateUpdate;
	public System.Action onActiveTransition;
	void LateUpdate()
	{
		if (onLateUpdate != null)
		{
			onLateUpdate();
		}
		// The flag is cleared only once Start has found a control, so the snap waits until then.
		// It finishes ActiveTransitions at once and stops a toggle button's animation.
		if (needStopTransitions && control != null && wasStarted)
		{
			needStopTransitions = false;
			if (ActiveTransitions != null)
			{
				ActiveTransitions.BringInImmediate();
			}
			UIStateToggleBtn uistb = control as UIStateToggleBtn;
			if (uistb == null)
			{
				return;
			}
			uistb.StopToggleAnimation();
		}
	}
	void OnEnable()
	{
		// Each time the object is enabled, the next LateUpdate snaps its transitions to the end.
		NeedStopTransitions();
	}
	public void NeedStopTransitions()
	{
		needStopTransitions = true;
	}
	public void ControlToSprite()
	{
		if (!wasStarted)
		{
			Start();
		}
		// Turns off clicks and the button's delegates, so the control stays visible but inert.
		enableClick = false;
		if (control == null)
		{
			return;
		}
		UIButton button = control as UIButton;
		if (button != null)
		{
			button.SetInputDelegate(null);
			button.SetDragDropDelegate(null);
			button.SetDragDropInternalDelegate(null);
			UVAnimation[] anims = button.animations;
			if (anims != null)
			{
				if (anims.Length > 0)
				{
					if (anims[0] != null)
					{
						if (anims[anims.Length - 1] != null)
						{
							// The last animation is replaced with a clone of the first, but only
							// when both are non-null.
							anims[anims.Length - 1] = anims[0].Clone();
						}
					}
				}
			}
		}
		// Set last so the block setter also disables the control.
		block = true;
	}
	void SetWindowsSelection(ref POINTER_INFO ptr)
	{
		if (block)
		{
			return;
		}
		if (_lock)
		{
			return;
		}
		if (_blockSelection)
		{
			return;
		}
		// Unity's object test treats a destroyed override as absent. When an override is present,
		// its selection info, type and inversion are used instead of this helper's own.
		if (overrideSelectionControl)
		{
			IgGUISelectionHelper.SetWindowsSelectionImpl(overrideSelectionControl.GetSelectionInfo(), overrideSelectionControl.selectionType, overrideSelectionControl.selectionInverse, ref ptr);
		}
		else
		{
			IgGUISelectionHelper.SetWindowsSelectionImpl(GetSelectionInfo(), selectionType, selectionInverse, ref ptr);
		}
	}
	public IgGUISelection.SelectionerInfo GetSelectionInfo()
	{
		// The default path needs a SpriteRoot control. The other path uses this object's mesh
		// together with the first UI camera that is enabled, active and on the same layer. Either
		// path returns null when its parts are missing.
		if (!useNonControlSelection)
		{
			var isr = control as SpriteRoot;
			if (isr == null)
			{
				return null;
			}
			return new IgGUISelection.SelectionerInfo(control as SpriteRoot);
		}
		else
		{
			var mf = gameObject.GetComponent<MeshFilter>();
			if (mf == null || mf.sharedMesh == null)
			{
				return null;
			}
			if (!UIManager.IsInstantiated || UIManager.instance.uiCameras == null)
			{
				return null;
			}
			int camIndex = Array.FindIndex(UIManager.instance.uiCameras, (obj) =>
			{
				return obj != null && obj.camera != null && obj.camera.enabled && Util.IsActiveSafe(obj.camera.gameObject) && obj.camera.gameObject.layer == this.gameObject.layer;
			});
			if (camIndex == -1)
			{
				return null;
			}
			return new IgGUISelection.SelectionerInfo(mf, UIManager.instance.uiCameras[camIndex].camera);
		}
	}
	/// <summary>
	/// Gives the wrapped control when it is a UIButton, otherwise null.
	/// </summary>
	public static explicit operator UIButton(IgGUIInputHelper igih)
	{
		if (igih != null && igih.control != null && igih.control is UIButton)
		{
			return igih.control as UIButton;
		}
		else
		{
			return null;
		}
	}
	public static implicit operator IgGUIInputHelper(UIButton uio)
	{
		// Looks up the helper on the button's GameObject. The result is null when there is no
		// helper there.
		if (uio != null && uio.gameObject != null)
		{
			return uio.gameObject.GetComponent<IgGUIInputHelper>();
		}
		else
		{
			return null;
		}
	}

	public static explicit operator IgInvisibleControl(IgGUIInputHelper igih)
	{
		if (igih != null && igih.control != null && igih.control is IgInvisibleControl)
		{
			return igih.control as IgInvisibleControl;
		}
		else
		{
			return null;
		}
	}
	public static implicit operator IgGUIInputHelper(IgInvisibleControl ic)
	{
		if (ic != null && ic.gameObject != null)
		{
			return ic.gameObject.GetComponent<IgGUIInputHelper>();
		}
		else
		{
			return null;
		}
	}
}
