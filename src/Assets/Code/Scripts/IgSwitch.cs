/*
 * Base for in-world switches that a unit toggles through a floating UI button. Entering the cell
 * trigger calls Show, which sets visibleState and records the switch in a static list shared by
 * all switches. Leaving calls Hide, which undoes this after a short delay. Each frame Update
 * passes the visibility and on/off state to the button. OnToggle flips state and fires a Switch
 * game event, unless one of the locks blocks it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(IgCellTrigger))]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public class IgSwitch : MonoBehaviour
{
	[DoNotSerialize]
	public GameObject uiPrefab;
	[DoNotSerialize]
	public GameObject locator;
	[DoNotSerialize]
	public IgCellTrigger trigger;
	
	[SerializeField]
	bool makeButtonSound = true;
	
	[Serialize]
	public bool state;
	[Serialize]
	public bool disableSwitchToggle = false;
	
	[DoNotSerialize]
	public IgLocker locker = new IgLocker();
	/// <summary>
	/// A global lock shared by all switches. While it is held, no toggle goes through.
	/// </summary>
	[DoNotSerialize]
	public static IgLocker disableSwitches = new IgLocker();

	[Serialize]
	protected bool visibleState;
	
	[DoNotSerialize]
	protected IgSwitchButton uiButton;
	[DoNotSerialize]
	public Func<bool> disableFunction;

	[DoNotSerialize]
	static readonly List<IgSwitch> visibleSwitches = new List<IgSwitch>();
	
	[DoNotSerialize]
	bool temporaryVisible;
	public void TemporaryShow(bool s)
	{
		temporaryVisible = s;
	}

	/// <summary>
	/// Does nothing while this switch's own locker is held. The Contains check keeps the list free
	/// of duplicates.
	/// </summary>
	public void Show()
	{
		if(locker.locked)
			return;
		this.visibleState = true;
		if(!visibleSwitches.Contains(this))
			visibleSwitches.Add(this);
	}

	void HideImpl()
	{
		this.visibleState = false;
		if(visibleSwitches.Contains(this))
			visibleSwitches.Remove(this);
	}

	public void Hide(bool immediately = false)
	{
		if(immediately)
			HideImpl();
		else
			Invoke("HideImpl", 0.3f);
	}

	public IgUnit GetOperator()
	{
		// The first unit on the trigger counts as the operator. An empty array gives null.
		return trigger.units.Length <= 0 ? null : trigger.units[0];
	}

	protected virtual void Awake()
	{
		trigger = GetComponentInChildren<IgCellTrigger>();
		trigger.onEnter += OnEnter;
		trigger.onExit += OnExit;
	}
	
	protected virtual void OnDestroy()
	{
		if(visibleSwitches.Contains(this))
			visibleSwitches.Remove(this);
	}

	protected virtual void Start()
	{
		StoreInformation.CheckSerializationEnabled(this);
		if(uiButton == null)
			uiButton = new IgSwitchButton(uiPrefab, OnToggle, makeButtonSound);
	}

	void OnEnter(IgUnit unit, bool stateBefore)
	{
		if(!stateBefore)
			Show();
	}

	void OnExit(IgUnit unit, bool stateBefore)
	{
		if(!trigger.state)
			Hide();
	}

	protected virtual void Update()
	{
		if(uiButton != null)
			uiButton.Update(locator, visibleState, temporaryVisible, state);
	}
	
	public virtual void OnToggle()
	{
		if(disableSwitches || disableSwitchToggle)
			return;
		// An optional per-instance veto, checked after the flag locks.
		if(disableFunction != null && disableFunction())
			return;
		state = !state;
		if(uiButton != null)
			uiButton.SwitchState(state);
		IgGameEvent.Switch e = new IgGameEvent.Switch();
		e.swtch = this;
		IgGameEventDispatcher.Fire(e);
	}

	public virtual void OnDeserialized()
	{
	}
	
	public static List<IgSwitch> GetVisibleSwitches()
	{
		// Returns the live shared list, not a copy.
		return visibleSwitches;
	}
}
