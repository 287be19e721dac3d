using UnityEngine;

using System;

// Keeps the list of the living units that stand in its zone. While active it calls onEnter/onExit
// (with the state it had before) and fires IgGameEvent.Trigger when a unit comes in or goes out.
[SaveGameSerialize]
public class IgCellTrigger : MonoBehaviour
{
	[DoNotSerialize]
	public IgZone zone;

	public IgUnit[] units = new IgUnit[0];

	public event Action<IgUnit, bool> onEnter;
	public event Action<IgUnit, bool> onExit;

	// the terminal console that shows whether the trigger is active (IgMissionScript.SwitchConsole)
	[DoNotSerialize]
	[SerializeField]
	string console;

	[DoNotSerialize]
	[SerializeField]
	bool consoleWhileAnimating;

	[Serialize]
	protected bool _active = true;

	public string Console { get { return console; } }

	public bool ConsoleWhileAnimating { get { return consoleWhileAnimating; } }

	// some unit stands in the trigger
	public bool state { get { return units != null && units.Length > 0; } }

	protected virtual void Awake()
	{
		if(zone == null)
			zone = GetComponentInChildren<IgZone>();
		IgGameEventDispatcher.AddHandler(OnDispatchGameEvent);
	}

	void OnDestroy()
	{
		IgGameEventDispatcher.RmHandler(OnDispatchGameEvent);
	}

	public void Activate()
	{
		_active = true;
		OnActivate();
		UpdateConsole();
	}

	public void Deactivate()
	{
		_active = false;
		OnDeactivate();
		UpdateConsole();
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivate()
	{
	}

	public void UpdateConsole()
	{
		IgMissionScript.SwitchConsole(console, _active);
	}

	public bool CheckUnit(IgUnit unit)
	{
		return unit != null && zone != null && zone.Check(unit.coord);
	}

	void OnDispatchGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		if(e is IgGameEvent.UnitInCell || e is IgGameEvent.Death)
			CheckUnits();
	}

	// Compares the units standing in the zone with the list: those gone leave, the new ones enter.
	void CheckUnits()
	{
		if(units == null)
			units = new IgUnit[0];

		IgUnit[] inside = Array.FindAll(IgUnit.aliveUnits, CheckUnit);

		foreach(IgUnit unit in units)
		{
			if(Array.IndexOf(inside, unit) == -1)
				Exit(unit);
		}
		foreach(IgUnit unit in inside)
			Enter(unit);
	}

	void Enter(IgUnit unit)
	{
		if(Array.IndexOf(units, unit) != -1)
			return;
		bool stateBefore = state;
		Array.Resize(ref units, units.Length + 1);
		units[units.Length - 1] = unit;

		if(!_active)
			return;
		if(onEnter != null)
			onEnter(unit, stateBefore);
		Fire(unit, true);
	}

	void Exit(IgUnit unit)
	{
		int index = Array.IndexOf(units, unit);
		if(index == -1)
			return;
		bool stateBefore = state;
		IgUnit[] rest = new IgUnit[units.Length - 1];
		Array.Copy(units, 0, rest, 0, index);
		Array.Copy(units, index + 1, rest, index, units.Length - index - 1);
		units = rest;

		if(!_active)
			return;
		if(onExit != null)
			onExit(unit, stateBefore);
		Fire(unit, false);
	}

	void Fire(IgUnit unit, bool enter)
	{
		IgGameEvent.Trigger e = new IgGameEvent.Trigger();
		e.enter = enter;
		e.unit = unit;
		e.trigger = this;
		IgGameEventDispatcher.Fire(e);
	}
}
