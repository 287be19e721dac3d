/*
 * A shared backdrop is kept behind a stack of shown objects, and taps on it run the top object's
 * action. Show pushes an entry with a weak reference, an action and a dark flag. On the first show
 * it brings the panel in, then picks the material and moves the backdrop behind the object in z.
 * Hide removes the matching entry. If the stack becomes empty, the panel is dismissed 0.05 s later
 * unless another Show cancels that. Otherwise the material and z follow the new top entry.
 */
using UnityEngine;
using System;

public class IgBackground : IgSingletonMonoBehaviour<IgBackground> {
	#region Classes, Enums, Structs

	class Iface {
		/// <summary>
		/// Weak, so the stack does not keep the object alive; a collected target makes SetupZ
		/// return early and fails to match in Hide.
		/// </summary>
		public WeakReference iface;
		public Action action;
		public bool dark;
	}

	#endregion
	#region Constants

	#endregion
	#region Variables

	// --- inspector variables ---
	public float offzetZ = 0.5f;
	public bool permanent = true;

	public Material material;
	public Material material_dark;
	public bool preferDark = false;

	// --- public variables ---
	[NonSerialized] private UIPanelBase panel;
	ControlBase control;
	/// <summary>
	/// Stack of shown objects; the last element is the top, whose action and dark flag apply.
	/// </summary>
	Iface[] ifaces = new Iface[0];

	bool shown = false;

	#endregion
	#region  Properties

	//------------------- interface ---------------------
	public bool isShown { get { return shown; } }

	#endregion
	#region  Methods

	//------------------- IgSingletonClassicMonoBehaviour -------------------
	public override bool Awake () {
		if(!base.Awake()) {
			return false;
		}

		panel = GetComponent<UIPanelBase>();
		control = GetComponent<ControlBase>();
		control.AddInputDelegate(InputDelegate);
		if(permanent) {
			Util.DontDestroyOnLoad(gameObject);
		}
		return true;
	}

	// ------------ public -----------
	public void Show(UnityEngine.Object _iface, Action _action, bool _dark = false) {
		// Cancelling a pending delayed hide lets a Hide followed quickly by Show keep the panel up
		// instead of dismissing it.
		CancelInvoke("DealyedHide");
		ChangeMaterial(_dark || preferDark);

		if(!shown) {
			panel.BringIn();
		}
		shown = true;
		IgUtils.ArrayAppend<Iface>(ref ifaces, new Iface(){ iface = new WeakReference(_iface), action = _action, dark = _dark});
		SetupZ(_iface);
	}
	public void ChangeMaterial(bool dark) {
		Material mat = dark ? material_dark : material;
		// Assigns only when a renderer and a current material exist and the material differs.
		if(gameObject.renderer != null && gameObject.renderer.sharedMaterial != null && gameObject.renderer.sharedMaterial != mat) {
			gameObject.renderer.sharedMaterial = mat;
		}
	}
	public void Hide(UnityEngine.Object iface) {
		for(int i = 0; i < ifaces.Length; ++i) {
			// Matches by reference to the weak target, and only the first match is removed.
			if((UnityEngine.Object)ifaces[i].iface.Target == iface) {
				IgUtils.ArrayRemoveAt(ref ifaces, i);
				break;
			}
		}
		if(ifaces.Length == 0) {
			if(shown) {
				Invoke("DealyedHide", 0.05f);
			}
		} else {
			ChangeMaterial(ifaces[ifaces.Length - 1].dark || preferDark);
			SetupZ((UnityEngine.Object)ifaces[ifaces.Length - 1].iface.Target);
		}
	}

	void DealyedHide() {
		panel.Dismiss();
		shown = false;
	}
	void SetupZ(UnityEngine.Object iface) {
		if(iface == null) { return; }
		Vector3 pos = transform.position;	
		if(iface is Component) {
			Vector3 p = (iface as Component).transform.position;
			pos.z = p.z;
		}
		else if(iface is GameObject) {
			pos.z = (iface as GameObject).transform.position.z;
		}
		else {
			return;
		}
		// Example: an object at z = 2 with offzetZ 0.5 puts the backdrop at z = 2.5.
		pos.z += offzetZ;
		transform.position = pos;
	}

	//------------------- delegates -------------------
	void InputDelegate(ref POINTER_INFO ptr) {
		POINTER_INFO.INPUT_EVENT evt = ptr.evt;
		switch(evt) {
			case POINTER_INFO.INPUT_EVENT.TAP:
				if(ifaces.Length > 0 && ifaces[ifaces.Length - 1].action != null) {
					ifaces[ifaces.Length - 1].action();
				}
			break;

		}
	}
	#endregion
}
