/*
 * Shows a defeat panel that hides or disables the combat UI parts, keyed by this object, and opens
 * the items panel advising the phoenix item. Hide restores those parts. The panel button hides the
 * box and ends the mission after the panel has finished dismissing. LockPanel and UnlockPanel hide
 * and reshow the panel while IsShow stays unchanged.
 */
using System;
using UnityEngine;

public class IgDefeatBox : IgSingletonMonoBehaviour<IgDefeatBox>
{
	[SerializeField] private UIPanel panel;
	[SerializeField] private IgGUIInputHelper button;

	public bool IsShow { get; private set; }

	public Action onDefeat;

	bool wasStarted = false;
	
	private IgLocker panelLocker = new IgLocker();

	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		
		IsShow = false;
		panel.DismissImmediate();
	}

	public void Show()
	{
		if (!wasStarted)
			Start();

		if (IsShow)
			return;
		IsShow = true;
		
		button.Clicked = OnDefeat;
		panel.BringIn();
		
		IgCombatUI.i.HideUnitActions(this);
		IgCombatUI.i.HideTaskPanel(this);
		IgCombatUI.i.HideCounterPanel(this);
		IgCombatUI.i.NextTurnButton.Disable(this);
		IgCombatUI.i.DisableSceneActions(this);

		IgItemGamePlay items = IgCombatUI.i.ItemsPanel;
		// Without an items panel, Show ends here, after the button and the combat UI changes are
		// already set.
		if (items == null)
			return;

		items.StandartShowHide(IgItemGamePlay.PanelState.OPENED, false, false);
		StartCoroutine(items.ShowAdviceItem(IgDatabase.ShopItem.i_phoenix, true, true));
	}

	public void Hide()
	{
		if (!IsShow)
			return;

		IgCombatUI.i.CheckHideItemsPanel();
		
		IsShow = false;
		panel.Dismiss();
		
		IgCombatUI.i.ShowUnitActions(this);
		IgCombatUI.i.ShowTaskPanel(this);
		IgCombatUI.i.ShowCounterPanel(this);
		IgCombatUI.i.NextTurnButton.Enable(this);
		IgCombatUI.i.EnableSceneActions(this);

		// Stops the item advice coroutine that Show started.
		StopAllCoroutines();
		
		if (IgCombatUI.i.ItemsPanel != null)
			IgCombatUI.i.ItemsPanel.HideItemArrow();
	}
	
	public void LockPanel(object disabler)
	{
		bool result = panelLocker.Lock(disabler);
		if (!result)
			return;

		// The panel is only dismissed when the locker reports a change, so IsShow still means the
		// box is logically shown.
		if (IsShow)
			panel.Dismiss();
	}

	public void UnlockPanel(object disabler)
	{
		bool result = panelLocker.Unlock(disabler);
		if (!result)
			return;

		if (IsShow)
			panel.BringIn();
	}
	
	private void OnDefeat()
	{
		panel.onDismissed += () => IgGame.i.DefeatMission();
		Hide();
	}
}
