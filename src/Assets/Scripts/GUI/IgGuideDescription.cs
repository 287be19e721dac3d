/*
 * Shows the description pane of the help guide. Child objects named "bg" under the configured
 * buttons are wired to OnInput. A click marks that button Active, resets the previous one, and
 * swaps the title and description: panelText is dismissed and refilled in its onDismissed handler
 * before it is brought back in. A single-space label marks the "no selection" state that
 * StandartShow restores.
 */
using UnityEngine;
using System.Collections;

public class IgGuideDescription  : MonoBehaviour {
	public UIPanel panelText;
	public UIPanel panelPlashka;
	public SpriteText label;
	public IgListText descriptionListText;
	public GameObject[] buttons;
	
	IgGUIInputHelper activ;
	
	private bool isShow;
	private bool wasAddDelegate;
	
	public void StandartShow() {
		AddDelegateOnInput();
		
		if (!isShow) {
			panelPlashka.BringIn();
			panelText.BringIn();
			descriptionListText.SetTag(IgLocTag.GUI_HELP_NODESC);
			// A single space marks "nothing selected"; the next branch tests for it.
			label.Text = " ";
		} else if (label.Text != " "){
			panelText.onDismissed += delegate {
				descriptionListText.SetTag(IgLocTag.GUI_HELP_NODESC);
				label.Text = " ";
				panelText.BringIn();
			};
			panelText.Dismiss();
		}
		if (activ != null) {
			activ.State = "Unnamed";
		}
		activ = null;
		isShow = true;
	}
	
	public void StandartHide() {
		if (!isShow) return;
		
		panelPlashka.Dismiss();
		panelText.Dismiss();
		isShow = false;
		
		if (activ != null) {
			activ.State = "Unnamed";
		}
		activ = null;
	}
	
	public void ImmediateHide() {
		panelPlashka.DismissImmediate();
		panelText.DismissImmediate();
		isShow = false;
		activ = null;
	}
	
	private void Start() {
		ImmediateHide();
	}
	
	/// <summary>
	/// Runs once. Toggle buttons stop changing state themselves because OnInput sets State
	/// directly.
	/// </summary>
	private void AddDelegateOnInput() {
		if (wasAddDelegate) return;
		
		if (buttons != null) {
			for (int i = 0; i < buttons.Length; i++) {
				if (buttons[i] != null) {
					IgGUIInputHelper[] bt = buttons[i].GetComponentsInChildren<IgGUIInputHelper>(true);
					if (bt != null) {
						for(int j = 0; j < bt.Length; j++) {
							if (bt[j].name == "bg") {
								var utsb = bt[j].Control as UIStateToggleBtn;
								if (utsb != null) {
									utsb.changeStateOnInvoke = false;
								}
								bt[j].SetClickedControlAction(OnInput);
							}
						}
					}
				}
			}
		}
		wasAddDelegate = true;
	}
	
	public void OnInput(IgGUIInputHelper button) {
		// A repeated click on the active button does nothing.
		if (activ == button || button == null) {
			return;
		}
		if (activ != null) {
			activ.State = "Unnamed";
		}
		button.State = "Active";
		activ = button;
		
		// text
		IgLocalized[] loc = button.gameObject.GetComponentsInChildren<IgLocalized>(true);
		if (loc != null && loc.Length > 0) {
			// Animates only when the title changes. The description tag is the button tag plus
			// "_DESC", except HELP_LOOT_CHEST_GOLD, which becomes HELP_LOOT_CHEST_GOLD_DESC_C.
			if (label.Text != IgLocalization.i.GetString(new IgLocalizationTag(loc[0].tag))) {
				panelText.onDismissed += delegate {
					string end = "_DESC";
					label.Text = IgLocalization.i.GetString(new IgLocalizationTag(loc[0].tag));
					if (loc[0].tag == "HELP_LOOT_CHEST_GOLD") {
						end = "_DESC_C";
					}
					descriptionListText.SetTag(new IgLocalizationTag(loc[0].tag + end));
					panelText.BringIn();
				};
				panelText.Dismiss();
			}
		}
	}
	
	[LocalizationTag]
	private IEnumerator AddLocalizationTags() {
		if (buttons == null) yield break;
		foreach (var i in buttons) {
			if (i == null) continue;
			
			var bts = i.GetComponentsInChildren<IgGUIInputHelper>(true);
			if (bts == null) continue;
			foreach (var j in bts) {
				if (j.name == "bg") {
					var locs = j.gameObject.GetComponentsInChildren<IgLocalized>(true);
					if (locs == null) continue;
					
					foreach (var loc in locs) {
						if (loc != null && !string.IsNullOrEmpty(loc.tag)) {
							yield return loc.tag + "_DESC";
						}
					}
				}
			}
		}
		yield return "HELP_LOOT_CHEST_GOLD_DESC_C";
	}
}
