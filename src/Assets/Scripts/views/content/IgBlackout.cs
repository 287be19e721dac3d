/*
 * A blackout panel whose shown flag changes only when the panel's transition finishes, not when it
 * starts. Show and Hide start the animation and attach a completion handler, which sets the flag
 * and reports the result through Complite.
 */
using UnityEngine;

public class IgBlackout : IgSingletonMonoBehaviour<IgBlackout> {
	#region Classes, Enums, Structs

	public delegate void CompliteDelegate(bool shown);

	#endregion
	#region Constants

	#endregion
	#region Variables

	// --- inspector variables ---
	[HideInInspector] public UIPanelBase panel;

	// --- public variables ---
	public CompliteDelegate Complite;

	#endregion
	#region  Properties

	//------------------- interface ---------------------
	public bool shown {get; private set;}

	#endregion
	#region  Methods

	//------------------- IgSingletonClassicMonoBehaviour -------------------
	public override bool Awake () {
		if(!base.Awake()) {
			return false;
		}

		panel = GetComponent<UIPanelBase>();

		return true;
	}

	// ------------ public -----------
	public void Show() {
		if(!shown) {
			panel.BringIn();
			// Removing before adding keeps repeated Show calls from attaching the handler more
			// than once.
			panel.onBroughtIn -= OnPanelBroughtIn;
			panel.onBroughtIn += OnPanelBroughtIn;
		}
	}
	private void OnPanelBroughtIn() {
		shown = true;
		if (Complite != null)
			Complite(true);
	}
	public void ShowImmediate() {
		if(!shown) {
			panel.BringInImmediate();
			// Sets shown at once and does not raise Complite.
			shown = true;
		}
	}
	public void Hide() {
		if(shown) {
			panel.Dismiss();
			panel.onDismissed -= OnPanelDismissed;
			panel.onDismissed += OnPanelDismissed;
		}
	}
	private void OnPanelDismissed() {
		shown = false;
		if (Complite != null)
			Complite(false);
	}
	
	#endregion
}
