using System;
using System.Collections;
using UnityEngine;

// The end turn button. While the other side plays it shows a sand clock, and after a while a button that lets
// the AI finish its turn at full speed. A tutorial may hang an action on it (balloonAction): a tap then asks
// for a confirmation in a balloon, and the balloon runs the action.
public class IgNextTurnUI : IgControlButtonBase
{
	public UIPanel sandclockPanel;
	public UIPanel skipAiPanel;
	public IgGUIInputHelper skipAiButton;
	public UIPanel confirmationPanel;
	public IgGUIInputHelper confirmationButton;
	public float skipAiButtonDelay = 3.0f;

	public Action action;
	public Action balloonAction;

	bool skipAiShown;

	protected override void Start()
	{
		if (wasStarted)
			return;
		base.Start();
		skipAiButton.Clicked += OnSkipAi;
		confirmationButton.Clicked += OnConfirmation;
		sandclockPanel.DismissImmediate();
		skipAiPanel.DismissImmediate();
		confirmationPanel.DismissImmediate();
	}

	protected override void OnTap(State current)
	{
		switch (current)
		{
			case State.Normal:
				if (balloonAction != null)
				{
					OwnState = State.Confirmation;
					confirmationPanel.BringIn();
				}
				else if (action != null)
				{
					action();
				}
				break;
			case State.Confirmation:
				HideConfirmation();
				break;
		}
	}

	public void HideConfirmation()
	{
		if (OwnState != State.Confirmation)
			return;
		OwnState = State.Normal;
		confirmationPanel.Dismiss();
	}

	void OnConfirmation()
	{
		Action a = balloonAction;
		HideConfirmation();
		if (a != null)
			a();
	}

	// The other side's turn
	public void StartSandclock()
	{
		if (!wasStarted)
			Start();
		HideConfirmation();
		OwnState = State.Waiting;
		sandclockPanel.BringIn();
		StopCoroutine("WaitSkipAiButton");
		StartCoroutine("WaitSkipAiButton");
	}

	public void StopSandclock()
	{
		if (!wasStarted)
			Start();
		StopCoroutine("WaitSkipAiButton");
		if (OwnState != State.Waiting)
			return;
		OwnState = State.Normal;
		sandclockPanel.Dismiss();
	}

	public void HideSkipAiButton()
	{
		StopCoroutine("WaitSkipAiButton");
		if (!skipAiShown)
			return;
		skipAiShown = false;
		skipAiPanel.Dismiss();
	}

	// The main panel goes away: so do the balloon and the skip button
	public void OnHide()
	{
		if (OwnState == State.Confirmation)
		{
			OwnState = State.Normal;
			confirmationPanel.DismissImmediate();
		}
		StopCoroutine("WaitSkipAiButton");
		if (skipAiShown)
		{
			skipAiShown = false;
			skipAiPanel.DismissImmediate();
		}
	}

	IEnumerator WaitSkipAiButton()
	{
		yield return new WaitForSeconds(skipAiButtonDelay);
		if (OwnState != State.Waiting || IgCombat.i.turboMode || IgCombat.i.turnTeam.isPlayerControlled)
			yield break;
		skipAiShown = true;
		skipAiPanel.BringIn();
	}

	// The AI plays the rest of its turn at full speed (IgCombat clears it at the next turn)
	void OnSkipAi()
	{
		HideSkipAiButton();
		IgCombat.i.permanentFastAI = true;
		IgSingletonClassic<IgGameOptions>.i.permanentRunSpeed = IgSingletonClassic<IgGameOptions>.i.runSpeedMax;
		IgSingletonClassic<IgPlayerProfile>.i.AddHintValue(IgPlayerProfile.TutorialHintValue.SKIP_AI_COUNT, 1);
	}
}
