/*
 * Shows the HUD page of the help guide. StandartShow records the shown hint and brings in the
 * panels. It toggles objects by mission-pack availability and item-slot mode, links HUD buttons to
 * description entries, and links item buttons to a unit info popup. StandartHide returns to the
 * parent title after the left panel's dismiss animation, or hides the parent when the page was
 * opened from a tutorial.
 */
using UnityEngine;

public class IgGuideHud : MonoBehaviour {
	private const IgPlayerProfile.TutorialHint hint = IgPlayerProfile.TutorialHint.SHOWN_GUIDE_HUD;
	public UIPanel panel;
	public UIPanel panelLeft;
	public UIPanel panelRigth;
	
	public GameObject[] somalyObjects;
	
	public GameObject[] slotItemsObjects;
	public GameObject[] panelItemsObjects;
	
	public IgGuideDescription desc;
	public GameObject descPlace;
	public IgGuideHelpDescription[] helpClick;
	[System.Serializable]
	public class IgGuideHelpDescription {
		public IgGUIInputHelper buttonHelp;
		public IgGUIInputHelper buttonHud;
	}
	[SerializeField]
	private IgGuideItemDescription[] itemsDesc;
	[System.Serializable]
	public class IgGuideItemDescription {
		public IgGUIInputHelper button;
		public string         item;
	}
	
	public IgGuideTitle parent;
	
	[LocalizationField("TextInfoHud")]
	public SpriteText textInfo;
	public UIPanel textInfoPanel;
	
	
	
	private bool isShow;
	private bool afterTutorial;
	
	private bool showDesc = true;
	
	private void SetTextInfoHud([LocalizationTag("TextInfoHud")] IgLocalizationTag tagId) {
		textInfo.Text = IgLocalization.instance.GetString(tagId);
	}
	
	/// <summary>
	/// Reads the hint that StandartShow sets on every call.
	/// </summary>
	public bool CheckShown() {
		return IgPlayerProfile.i.GetHint(IgPlayerProfile.TutorialHint.SHOWN_GUIDE_HUD);
	}
	
	public void StandartShow(bool isTutorial) {
		IgPlayerProfile.instance.SetHint(IgPlayerProfile.TutorialHint.SHOWN_GUIDE_HUD);
		
		afterTutorial = isTutorial;
		if (isTutorial) {
			parent.ShowAfterTutorial();
		}
		
		// Wiring happens only when the page is not already shown, and only for entries whose
		// button collider is enabled.
		if (!isShow) {
			panel.BringIn();
			panelLeft.BringIn();
			panelRigth.BringIn();
			textInfoPanel.BringIn();
			
			
			
			IgGUIManager.SetEnableEZGUI(somalyObjects, IgPlayerProfile.instance.IsMissionPackAvailable(IgDatabase.MissionPack.Ident.SOMA), true);
			
			IgGUIManager.SetEnableEZGUI(slotItemsObjects, IgPlayerProfile.itemSlotsMode, true);
			IgGUIManager.SetEnableEZGUI(panelItemsObjects, !IgPlayerProfile.itemSlotsMode, true);
			
			SetTextInfoHud(IgLocTag.HELP_TITLE_HUD);
			
			
			if (helpClick != null && showDesc) {
				foreach (var i in helpClick) {
					if (i.buttonHelp.collider.enabled) {
						i.buttonHud.SetClickedControlAction(OnInput);
					}
				}
			}
			
			if (itemsDesc != null) {
				foreach (var i in itemsDesc) {
					if (i.button.collider.enabled) {
						// Copied to a local so each delegate captures its own item id.
						string itemId = i.item;
						i.button.SetClickedControlAction(delegate(IgGUIInputHelper b) { OnInputItem(b, itemId); });
					}
				}
			}
			
			if (showDesc) {
				desc.gameObject.transform.position = descPlace.transform.position;
				desc.StandartShow();
			}
		}
		isShow = true;
		
		IgGuideTitle.FlurryEvent();
	}
	
	public void StandartHide() {
		if (!isShow) return;
		
		
		// Outside a tutorial the parent title reappears after the left panel finishes dismissing;
		// otherwise the parent is hidden too.
		if (!afterTutorial) {
			panelLeft.onDismissed += parent.StandartShow;
		} else {
			parent.StandartHide(true);
		}
		if (showDesc) {
			desc.StandartHide();
		}
		panel.Dismiss();
		panelLeft.Dismiss();
		panelRigth.Dismiss();
		textInfoPanel.Dismiss();
		isShow = false;
	}
	
	public void ImmediateHide() {
		panel.DismissImmediate();
		panelLeft.DismissImmediate();
		panelRigth.DismissImmediate();
		textInfoPanel.DismissImmediate();
		isShow = false;
	}
	
	
	

	
	/// <summary>
	/// Maps a HUD button to its paired help button, or null if the pair is missing or the help
	/// collider is disabled.
	/// </summary>
	private IgGUIInputHelper GetHelp(IgGUIInputHelper hud) {
		if (helpClick == null) return null;
		foreach (var i in helpClick) {
			if (hud == i.buttonHud && i.buttonHelp.collider.enabled) {
				return i.buttonHelp;
			}
		}
		return null;
	}
	
	private void OnInput(IgGUIInputHelper button) {
		IgGUIInputHelper h = GetHelp(button);
		if (h != null) {
			desc.OnInput(h);
		}
	}
	
	private void OnInputItem(IgGUIInputHelper button, string item) {
		// Ignores items that yield no skill; the popup sits 80 units above the button and 1 unit
		// forward on z.
		var propItem = IgUnitParams.CreateItemSkill(item, null);
		if (propItem == null) return;
		
		IgSingletonMonoBehaviour<IgUnitInfoLong>.i.ShowBottomAnchored(
			button.transform.position + new Vector3(0, 80, 1), 
			propItem, 
			false
		);
	}
	
	private void Start() {
		ImmediateHide();
	}
}
