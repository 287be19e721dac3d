/*
 * A modal cloud-save dialog with up to three buttons. Show formats the message with the player's
 * name and stores the callbacks. It registers the dialog with the game's pause, brings the panel
 * in and shows only the buttons whose tag is non-empty. A button press hides the dialog and passes
 * its stored action once to IgApp.InvokeAction. The UI camera is added when the panel is brought
 * in and removed 0.5 s after dismissal, when activated is cleared. isAvailable and Wait let
 * callers wait until the dialog can be shown again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IgCloudRestoreDialog : IgSingletonMonoBehaviour<IgCloudRestoreDialog> {
	#region Constants

	#endregion
	#region Variables
	// --- inspector variables ---
	public UIPanel panel;
	public Camera cameraUI;
	public SpriteText text;

	bool activated = false;

	public IgLocalized onRestoreText;
	public IgLocalized onReplaceText;
	public IgLocalized onExitText;

	public IgGUIInputHelper onRestoreButton;
	public IgGUIInputHelper onReplaceButton;
	public IgGUIInputHelper onExitButton;

	Action onRestore;
	Action onReplace;
	Action onExit;

	bool wasStarted;

	#endregion
	#region  Properties

	//------------------- interface ---------------------
	public bool IsActivated { get { return activated;} }
	/// <summary>
	/// True only when the instance and its panel and text exist, and the panel is neither
	/// transitioning nor active. The dialog must also not be activated, and no loading UI may be
	/// active.
	/// </summary>
	public static bool isAvailable { 
		get {
			if(!isInstantiated) { return false; }
			if(i.panel == null) { return false; }
			if(i.text == null) { return false; }
			if(i.panel.IsTransitioning) { return false; }
			if(Util.IsActiveSafe(i.panel.gameObject)) { return false; }
			if(i.activated) { return false; }
			if(IgLoadingUI.isInstantiated && IgLoadingUI.i.isActive) { return false; }
			return true;
		}
	}

	#endregion
	#region  Methods

	//------------------- MBehaviour -------------------
	void Start() {
		// Guards against subscribing the button handlers twice.
		if(wasStarted)
			return;
		wasStarted = true;
		onRestoreButton.Clicked += OnRestore;
		onReplaceButton.Clicked += OnReplace;
		onExitButton.Clicked += OnExit;
	}

	//------------------- IgCloudRestoreDialog -------------------
	public void Show(IgLocalizationTag tag, IgLocalizationTag restoreTag, Action onRestore, IgLocalizationTag replaceTag, Action onReplace, IgLocalizationTag exitTag, Action onExit) {
		// Set at once so that isAvailable stays false until OnDismissedImpl runs.
		activated = true;

		IgSocialGameService svc = IgSocialGameServiceHelper.getService;
		string playerName = IgSocialGameServiceHelper.defaultPlayerName;
		if(svc != null) {
			playerName = svc.playerName;
		}
		// The localized string is a format whose {0} is the player name; defaultPlayerName is used
		// when there is no service.
		text.Text = string.Format(IgSingletonClassic<IgLocalization>.i.GetString(tag), playerName);

		this.onRestore = onRestore;
		this.onReplace = onReplace;
		this.onExit = onExit;
		if(IgGame.isInstantiated) {
			IgGame.i.pause += this;
		}
		// Subscribed before BringIn so the camera setup runs when the transition completes.
		panel.onBringIn += IntOnBringIn;
		panel.BringIn();

		if(!restoreTag.IsEmpty()) {
			onRestoreText.Localize(restoreTag);
		}
		// A button is visible only when its tag is non-empty; ShowDeny and ShowError leave only
		// the first button.
		Util.SetActiveRecursivelySafe(onRestoreButton.gameObject, !restoreTag.IsEmpty());

		if(!replaceTag.IsEmpty()) {
			onReplaceText.Localize(replaceTag);
		}
		Util.SetActiveRecursivelySafe(onReplaceButton.gameObject, !replaceTag.IsEmpty());

		if(!exitTag.IsEmpty()) {
			onExitText.Localize(exitTag);
		}
		Util.SetActiveRecursivelySafe(onExitButton.gameObject, !exitTag.IsEmpty());
		if(IgGUIManager.isInstantiated) {
			IgGUIManager.instance.PlaySoundClick(IgGUIManager.CLICKS.CLICK3);
		}
	}

	public void ShowDeny(Action onOK)
	{
		Show(IgLocTag.GUI_SYNC_ICLOUD_DENY, IgLocTag.GUI_CONTINUE, onOK, IgLocalizationTag.empty, null, IgLocalizationTag.empty, null);
	}

	public void ShowError(Action onOK)
	{
		Show(IgLocTag.GUI_ERORR_GAME_DATA, IgLocTag.GUI_CONTINUE, onOK, IgLocalizationTag.empty, null, IgLocalizationTag.empty, null);
	}

	public void ShowWaitMessage()
	{
		// No buttons are shown, so only an explicit Hide closes this message.
		Show(IgLocTag.GUI_SYNC_CLOUD_WAIT, IgLocalizationTag.empty, null, IgLocalizationTag.empty, null, IgLocalizationTag.empty, null);
	}

	public void Hide()
	{
		panel.onDismissed += IntOnDismissed;
		panel.Dismiss();
	}

	void OnRestore() {
		Hide();
		if(onRestore != null) {
			IgApp.i.InvokeAction(onRestore);
			// Cleared so that a repeated press cannot run the action again.
			onRestore = null;
		}
	}
	void OnReplace() {
		Hide();
		if(onReplace != null) {
			IgApp.i.InvokeAction(onReplace);
			onReplace = null;
		}
	}
	void OnExit() {
		Hide();
		if(onExit != null) {
			IgApp.i.InvokeAction(onExit);
			onExit = null;
		}
	}
	void IntOnBringIn() {
		UIManager.instance.AddCamera(cameraUI, cameraUI.cullingMask, float.PositiveInfinity, 0);
		UIManager.instance.AddExplicitCamera(cameraUI);
	}
	void IntOnDismissed() {
		// The camera removal and the clearing of activated wait 0.5 s.
		Invoke("OnDismissedImpl", 0.5f);
	}
	void OnDismissedImpl() {
		if(IgGame.isInstantiated) {
			IgGame.i.pause -= this;
		}

		UIManager.instance.RemoveExplicitCamera(cameraUI);
		UIManager.instance.RemoveCamera(cameraUI);
		activated = false;
	}

	#endregion
	#region Localization
	[LocalizationTag]
	IEnumerator LocalizationTags() {
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_SYNC_ICLOUD_DENY,  text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_ERORR_GAME_DATA,  text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_SYNC_CLOUD_WAIT,  text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_SYNC_ICLOUD,  text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_SYNC_ICLOUD_ABORT,  text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_ERROR_RESTORE, text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_ERROR_CONTINUE, text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_ERROR_LAST, text);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_OTHER_USER, text);

		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CONTINUE,  onRestoreText);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_RESTORE_FROM_CLOUD, onRestoreText);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_REPLACE, onReplaceText);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_CLEAR, onReplaceText);
		yield return new IgLocalizationTagInfo(IgLocTag.GUI_CLOUD_EXIT, onExitText);

	}
	#endregion Localization

	/// <summary>
	/// A coroutine that finishes on the first frame isAvailable is true.
	/// </summary>
	public static IEnumerator Wait() {
		while(!isAvailable) {
			yield return null;
		}
	}
}
