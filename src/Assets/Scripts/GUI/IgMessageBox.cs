/*
 * Shows a singleton modal message box and passes the button result back to callbacks the caller
 * supplies. Awake tells the box to call OnYes, OnNo and OnOption on this object by method name.
 * Show stores the callbacks, brings the panel in and enables only the buttons whose callback is
 * non-null. Yes and No dismiss the panel before calling their callback with true or false. The
 * option callback leaves the panel open.
 */
using System;
using UnityEngine;

public class IgMessageBox : IgSingletonMonoBehaviour<IgMessageBox>
{
	public static readonly int YES = 1;
	public static readonly int NO = 2;

	public IgMainMenu_Logic_SmallOkno mbox;
	public UIPanel panel;
	
	private Action<bool> onYes;
	private Action<bool> onNo;
	private Action<bool> onOption;

	public bool isActive
	{
		get { return mbox.isActive; }
	}

	public void ShowMessageBoxYes(
		[LocalizationTag("MessageBoxText")] IgLocalizationTag text,
		[LocalizationTag("MessageBoxHead")] IgLocalizationTag title,
		Action<bool> onYes)
	{
		// No option text or callback is passed, and onNo is null, so only the Yes button is
		// enabled.
		this.Show(text, title, IgLocalizationTag.empty, onYes, null, null, false);
	}

	public void ShowMessageBoxYesNo(
		[LocalizationTag("MessageBoxText")] IgLocalizationTag text,
		[LocalizationTag("MessageBoxHead")] IgLocalizationTag title,
		Action<bool> onYes, Action<bool> onNo)
	{
		this.Show(text, title, IgLocalizationTag.empty, onYes, onNo, null, false);
	}

	void Show(
		IgLocalizationTag text, IgLocalizationTag title, IgLocalizationTag option,
		Action<bool> onYes, Action<bool> onNo, Action<bool> onOption, bool optionValue)
	{
		// Each Show overwrites the stored callbacks, so a second call before the box closes
		// replaces the first caller's handlers.
		this.onYes = onYes;
		this.onNo = onNo;
		this.onOption = onOption;

		this.panel.BringIn();
		this.mbox.StandartShow(onYes != null, onNo != null, onOption != null, title, text, option, optionValue);
	}

	public override bool Awake()
	{
		if (!base.Awake())
			return false;

		// The box looks up these handlers by name, so the strings must match the method names
		// below.
		this.mbox.scriptWithMethodToInvoke = this;
		this.mbox.methodYes = "OnYes";
		this.mbox.methodNo = "OnNo";
		this.mbox.methodOption = "OnOption";
		return true;
	}

	void OnYes()
	{
		this.panel.Dismiss();
		if (this.onYes != null)
			this.onYes(true);
	}

	void OnNo()
	{
		this.panel.Dismiss();
		if (this.onNo != null)
			this.onNo(false);
	}

	/// <summary>
	/// Unlike Yes and No, the option toggle does not dismiss the panel.
	/// </summary>
	void OnOption(bool value)
	{
		if (this.onOption != null)
			this.onOption(value);
	}

	public void OnBringIn()
	{
		// OnNo is passed as the background's handler, so the background is wired to the same
		// result as No.
		if (IgBackground.isInstantiated)
			IgBackground.i.Show(this, OnNo, false);
	}

	public void OnDismiss()
	{
		if (IgBackground.isInstantiated)
			IgBackground.i.Hide(this);
	}
}
