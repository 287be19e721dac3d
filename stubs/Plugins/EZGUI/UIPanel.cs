// Stand-in for UIPanel (AnBSoft EZ GUI, with the game's additions): a panel with the four transitions (bring in and dismiss, forward and back, a short wait each unless set otherwise), SetDuration, subjects taken in whole, and the mode of its last transition.
using System;
using UnityEngine;

public class UIPanel : UIPanelBase
{
	public EZTransitionList transitions = DefaultTransitions();
	public bool CheckActive = true;


	// A short wait for each transition, as a panel made in code has
	static EZTransitionList DefaultTransitions()
	{
		string[] names = { "Bring In Forward", "Bring In Back", "Dismiss Forward", "Dismiss Back" };
		EZTransition[] list = new EZTransition[names.Length];
		for(int i = 0; i < names.Length; i++)
		{
			list[i] = new EZTransition(names[i]);
			list[i].AddElement(EZAnimation.ANIM_TYPE.WAIT);
		}
		return new EZTransitionList(list);
	}

	public override EZTransitionList Transitions
	{
		get { return transitions; }
	}

	// The game's additions: the mode of the last transition begun
	public UIPanelManager.SHOW_MODE prevMode
	{
		get { return prevTransitionMode; }
	}

	public UIPanelManager.SHOW_MODE PrevTranzitionType
	{
		get { return prevTransitionMode; }
	}

	// The game's addition: when off, a transition runs its time even on an inactive panel
	protected override bool EndAtOnceWhenInactive
	{
		get { return CheckActive; }
	}

	// Ends the running transition where it would end
	public void StopSafeTransition()
	{
		EndTransition();
	}

	// Gives every element of every transition the same duration
	public void SetDuration(float duration)
	{
		if(transitions == null || transitions.list == null)
			return;
		foreach(EZTransition transition in transitions.list)
		{
			if(transition == null || transition.animParams == null)
				continue;
			foreach(AnimParams parms in transition.animParams)
			{
				if(parms != null)
					parms.duration = duration;
			}
		}
	}

	// Takes in an object and all under it as subjects of this panel
	public void AddSubjects(GameObject go)
	{
		AddSubjects(this, go);
	}

	public static void AddSubjects(IUIContainer container, GameObject go)
	{
		if(container == null || go == null)
			return;
		foreach(Transform t in go.GetComponentsInChildren<Transform>(true))
			container.AddSubject(t.gameObject);
	}

	public static void RemoveSubjects(IUIContainer container, GameObject go)
	{
		if(container == null || go == null)
			return;
		foreach(Transform t in go.GetComponentsInChildren<Transform>(true))
			container.RemoveSubject(t.gameObject);
	}
}
