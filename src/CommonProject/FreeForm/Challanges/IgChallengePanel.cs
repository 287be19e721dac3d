using System;
using UnityEngine;

// The challenges button of the menus and the list of challenges it opens and closes. The screen under it hears
// of each change through ChangeStateCallBack, with the list's new state, to make room for the list or take it back.
public class IgChallengePanel : IgSingletonMonoBehaviour<IgChallengePanel>
{
	public enum StateOther
	{
		HIDE,
		SHOW
	}

	public IgGUIInputHelper challengeButton;
	public UIPanel buttonPanel;
	public IgChallengeList challengeList;

	public Action<StateOther> ChangeStateCallBack;

	StateOther currentState = StateOther.HIDE;
	bool buttonShown;
	bool wasStarted;

	public StateOther CurrentState
	{
		get { return currentState; }
	}

	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		challengeButton.Clicked += OnChallengeButton;
		buttonPanel.DismissImmediate();
	}

	public void ShowChallengeButton()
	{
		if (!wasStarted)
			Start();
		if (buttonShown)
			return;
		buttonShown = true;
		buttonPanel.BringIn();
	}

	public void HideChallengeButton()
	{
		if (!wasStarted)
			Start();
		if (!buttonShown)
			return;
		buttonShown = false;
		buttonPanel.Dismiss();
	}

	public void HideChallengePanel(bool immediate)
	{
		if (currentState == StateOther.HIDE)
			return;
		ChangeState(StateOther.HIDE, immediate);
	}

	void OnChallengeButton()
	{
		ChangeState(currentState == StateOther.HIDE ? StateOther.SHOW : StateOther.HIDE, false);
	}

	void ChangeState(StateOther state, bool immediate)
	{
		currentState = state;
		challengeButton.Tap = state == StateOther.SHOW;
		if (state == StateOther.SHOW)
		{
			challengeList.ShowChallengeList();
		}
		else
		{
			challengeList.HideChellengeList();
			if (immediate)
			{
				foreach (UIPanel p in challengeList.panels)
					p.DismissImmediate();
			}
		}
		if (ChangeStateCallBack != null)
			ChangeStateCallBack(state);
	}
}
