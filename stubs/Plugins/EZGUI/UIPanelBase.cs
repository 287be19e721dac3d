// Stand-in for UIPanelBase (AnBSoft EZ GUI, with the game's additions): a container of controls brought in and dismissed through its transitions over game time; bringing in activates its GameObject, dismissing deactivates it when done, IsTransitioning holds meanwhile; its object hears OnBringIn or OnDismiss as a transition starts; at the end the temporary completion delegates and the game's one-shot events (onBringIn at the start, onBroughtIn, onDismissed) are called and cleared.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIPanelBase : MonoBehaviour, IUIContainer
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public int index;
	public bool deactivateAllOnDismiss = true;
	[SerializeField] protected bool m_controlIsEnabled = true;

	[NonSerialized] protected List<GameObject> subjects = new List<GameObject>();
	[NonSerialized] protected EZTransition prevTransition;
	[NonSerialized] protected UIPanelManager.SHOW_MODE prevTransitionMode = UIPanelManager.SHOW_MODE.DismissForward;
	[NonSerialized] protected TransitionCompleteDelegate tempTransCompleteDelegate;
	[NonSerialized] protected EZInputDelegate inputDelegate;
	[NonSerialized] protected IUIContainer container;
	[NonSerialized] protected bool m_started;
	[NonSerialized] bool transitioning;

	public event Action onBringIn;
	public event Action onBroughtIn;
	public event Action onDismiss;
	public event Action onDismissed;

	public abstract EZTransitionList Transitions { get; }

	// The game's additions: whether no one waits for the dismissal, and dropping all the one-shot events
	public bool OnDismissedNull
	{
		get { return onDismissed == null; }
	}

	public void AllActionsToNull()
	{
		onBringIn = null;
		onBroughtIn = null;
		onDismiss = null;
		onDismissed = null;
	}

	protected virtual void Awake()
	{
	}

	public virtual void Start()
	{
		if(m_started)
			return;
		m_started = true;
		ScanChildren(false);
	}

	public bool IsTransitioning
	{
		get { return transitioning; }
	}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		return GetTransition((int)mode);
	}

	public EZTransition GetTransition(int index)
	{
		EZTransitionList list = Transitions;
		if(list == null || list.list == null || index < 0 || index >= list.list.Length)
			return null;
		return list.list[index];
	}

	public EZTransition GetTransition(string name)
	{
		EZTransitionList list = Transitions;
		return list == null ? null : list.Find(name);
	}

	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		tempTransCompleteDelegate += del;
	}

	// Runs one of the panel's four transitions; bringing in shows the panel first
	public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		bool bringIn = mode == UIPanelManager.SHOW_MODE.BringInForward || mode == UIPanelManager.SHOW_MODE.BringInBack;
		if(!m_started)
			Start();
		// a transition still running ends where it would, with its completion
		if(transitioning)
			EndTransition();
		prevTransitionMode = mode;
		if(bringIn)
		{
			if(deactivateAllOnDismiss)
				gameObject.SetActiveRecursively(true);
			else
				gameObject.SetActive(true);
		}
		EZTransition transition = GetTransition(mode);
		transitioning = true;
		OnTransitionStarted(mode);
		prevTransition = transition;
		if(transition == null || (!bringIn && EndAtOnceWhenInactive && !gameObject.activeInHierarchy))
		{
			TransitionEnded(transition, mode);
			return;
		}
		transition.mainSubject = gameObject;
		transition.ClearSubSubjects();
		foreach(GameObject go in subjects)
		{
			if(go != null && go != gameObject)
				transition.AddSubSubject(go);
		}
		transition.onceEnded = t => TransitionEnded(t, mode);
		transition.Start();
	}

	void TransitionEnded(EZTransition transition, UIPanelManager.SHOW_MODE mode)
	{
		if(!ReferenceEquals(prevTransition, transition) || prevTransitionMode != mode)
			return;
		transitioning = false;
		bool dismissed = mode == UIPanelManager.SHOW_MODE.DismissForward || mode == UIPanelManager.SHOW_MODE.DismissBack;
		if(dismissed && deactivateAllOnDismiss && this != null)
			gameObject.SetActiveRecursively(false);
		TransitionCompleteDelegate temp = tempTransCompleteDelegate;
		tempTransCompleteDelegate = null;
		if(temp != null)
			temp(this, transition);
		OnTransitionEnded(mode);
	}

	// Whether a dismissal of a panel that is not active ends at once (there being nothing to take away)
	protected virtual bool EndAtOnceWhenInactive
	{
		get { return true; }
	}

	// A transition has begun: the panel's object hears OnBringIn (or OnDismiss), then the one-shot onBringIn (or onDismiss) is called and cleared
	protected virtual void OnTransitionStarted(UIPanelManager.SHOW_MODE mode)
	{
		bool bringIn = mode == UIPanelManager.SHOW_MODE.BringInForward || mode == UIPanelManager.SHOW_MODE.BringInBack;
		Action started = bringIn ? onBringIn : onDismiss;
		if(bringIn)
			onBringIn = null;
		else
			onDismiss = null;
		SendMessage(bringIn ? "OnBringIn" : "OnDismiss", SendMessageOptions.DontRequireReceiver);
		if(started != null)
			started();
	}

	// A transition has ended: the one-shot onBroughtIn (or onDismissed) is called and cleared
	protected virtual void OnTransitionEnded(UIPanelManager.SHOW_MODE mode)
	{
		bool bringIn = mode == UIPanelManager.SHOW_MODE.BringInForward || mode == UIPanelManager.SHOW_MODE.BringInBack;
		Action ended = bringIn ? onBroughtIn : onDismissed;
		if(bringIn)
			onBroughtIn = null;
		else
			onDismissed = null;
		if(ended != null)
			ended();
	}

	public virtual void BringIn()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public virtual void BringInImmediate()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		EndTransition();
	}

	public virtual void Dismiss()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	public virtual void DismissImmediate()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		EndTransition();
	}

	// Ends the running transition at once, as if its time were over
	public void EndTransition()
	{
		if(!transitioning)
			return;
		if(prevTransition != null && prevTransition.IsRunning())
			prevTransition.End();
		else
			TransitionEnded(prevTransition, prevTransitionMode);
	}

	// Children and subjects: what the transitions act on and whose input reaches the panel
	public virtual void AddChild(GameObject go)
	{
		if(go == null)
			return;
		AddSubject(go);
		EZGUIUtil.HoldControls(this, go, true);
	}

	public virtual void RemoveChild(GameObject go)
	{
		RemoveSubject(go);
		if(go != null)
			EZGUIUtil.HoldControls(this, go, false);
	}

	public void AddSubject(GameObject go)
	{
		if(go != null && !subjects.Contains(go))
			subjects.Add(go);
	}

	public void RemoveSubject(GameObject go)
	{
		subjects.Remove(go);
	}

	// Takes in the objects under the panel (controls, sprites, texts), leaving those of panels nested in it
	public void ScanChildren(bool resetSubjects)
	{
		if(resetSubjects)
			subjects.Clear();
		subjects.RemoveAll(go => go == null);
		Scan(transform);
	}

	void Scan(Transform t)
	{
		foreach(Transform child in t)
		{
			if(child.GetComponent<UIPanelBase>() != null)
				continue;
			if(child.GetComponent<IUIObject>() != null)
				AddChild(child.gameObject);
			else if(child.GetComponent<SpriteRoot>() != null || child.GetComponent<SpriteText>() != null)
				AddSubject(child.gameObject);
			Scan(child);
		}
	}

	public GameObject[] Subjects
	{
		get { return subjects.ToArray(); }
	}

	// IUIObject: a panel hears the input of its controls through its input delegates
	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual IUIContainer Container
	{
		get
		{
			if(container == null)
				container = EZGUIUtil.FindContainer(transform);
			return container;
		}
		set { container = value; }
	}

	public bool IsDraggable
	{
		get { return false; }
		set { }
	}

	public float DragOffset
	{
		get { return 0f; }
		set { }
	}

	public bool DropHandled
	{
		get { return false; }
		set { }
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
		if(!m_controlIsEnabled)
			return;
		if(inputDelegate != null)
			inputDelegate(ref ptr);
		IUIContainer c = Container;
		if(EZGUIUtil.IsAlive(c))
			c.OnInput(ptr);
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}
}
