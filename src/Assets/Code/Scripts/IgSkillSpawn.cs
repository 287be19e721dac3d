/*
 * Offers a once-per-cooldown action to a unit standing on this switch's cell. The action is only
 * open during the named team's turn, or any turn if no team is set. Trigger enter/exit and each
 * StartTurn event call UpdateButton, which recomputes the button's visibility and the indicator's
 * countdown. OnToggle uses up the unit's action points, starts the cooldown and runs the
 * SpawnObjects coroutine through Exec.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(IgCellTrigger))]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public partial class IgSkillSpawn : IgSwitch
{
	[SerializeField]
	IgObjectsSpawner spawner;
	
	[SerializeField]
	IgSkillActivator activator;
	
	[DoNotSerialize]
	[SerializeField]
	string team;
	
	[Serialize]
	int waitToTurn;
	
	[SerializeField, DoNotSerialize]
	int turnPeriod = 2;
	
	[SerializeField]
	AudioSource sound;
	
	[SerializeField]
	[DoNotSerialize]
	float duration = 3;
	
	[SerializeField, DoNotSerialize]
	IgIndicator indicator;

	/// <summary>
	/// Does not call base.Awake, so the base enter/exit handlers never run. UpdateButton sets
	/// visibleState directly instead of going through Show and Hide.
	/// </summary>
	protected override void Awake()
	{
		trigger = GetComponentInChildren<IgCellTrigger>();
		trigger.onEnter += OnEnterOrExit;
		trigger.onExit += OnEnterOrExit;
		IgGameEventDispatcher.AddHandler(OnGameEvent);
		if(indicator != null)
			indicator.SetVisibility(false);
	}
	
	protected override void OnDestroy()
	{
		IgGameEventDispatcher.RmHandler(OnGameEvent);
	}
	
	void OnGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		if(e is IgGameEvent.StartTurn)
		{
			UpdateButton();
		}
	}
	
	/// <summary>
	/// Returns the first unit on the trigger whose team equals both its original team and the named
	/// team. If the name resolves to no team, the current turn team is used instead.
	/// </summary>
	IgUnit CanSpawnUnit()
	{
		if(trigger.units == null)
		{
			return null;
		}
		IgTeam _team = IgSingletonMonoBehaviour<IgGame>.i.GetTeamByName(team);
		if(_team == null)
			_team = IgSingletonMonoBehaviour<IgCombat>.i.turnTeam;
		foreach (IgUnit u in trigger.units)
		{
			if(u.team != u.originalTeam)
				continue;
			if(u.team == _team)
				return u;
		}
		return null;
	}
	
	void OnEnterOrExit(IgUnit unit, bool stateBefore)
	{
		UpdateButton();
	}
	
	/// <summary>
	/// waitToTurn is the first turn on which the action is available again. An empty team allows
	/// use on any turn.
	/// </summary>
	bool CheckCanSpawn()
	{
		if(waitToTurn > IgSingletonMonoBehaviour<IgCombat>.i.turn)
			return false;
		if(string.IsNullOrEmpty(team))
			return true;
		if(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam != IgSingletonMonoBehaviour<IgGame>.i.GetTeamByName(team))
			return false;
		return true;
	}
	
	void UpdateButton()
	{
		visibleState = CheckCanSpawn() && CanSpawnUnit() != null;
		if(indicator != null)
		{
			indicator.SetVisibility(true);
			// Turns still to wait. For example, waitToTurn 7 on turn 5 shows "2" in gray at half
			// strength. Zero or less shows no text in the team's colour.
			int _ap = waitToTurn - IgSingletonMonoBehaviour<IgCombat>.i.turn;
			IgTeam _team = IgSingletonMonoBehaviour<IgGame>.i.GetTeamByName(team);
			if(_team == null)
				_team = IgSingletonMonoBehaviour<IgCombat>.i.turnTeam;
			indicator.SetIndication(_ap > 0 ? _ap.ToString() : string.Empty, indicator.StoredIcon, false, _ap > 0 ? Color.gray : (_team != null ? _team.InterfaceColor : Color.white), _ap > 0 ? 0.5f : 1);
		}
	}
	
	public override void OnToggle()
	{
		if(disableSwitches || disableSwitchToggle)
			return;
		if(!CheckCanSpawn())
			return;
		IgUnit u = CanSpawnUnit();
		if(u == null)
			return;
		if(u.ap > 0)
		{
			// Drains all action points, so using the switch costs the unit its turn.
			u.ChangeActionPoints(0);
		}
		// For example, use on turn 4 with turnPeriod 2 blocks use until turn 6.
		waitToTurn = IgSingletonMonoBehaviour<IgCombat>.i.turn + turnPeriod;
		Exec(SpawnObjects(u));
	}
	
	public override void OnDeserialized()
	{
		base.OnDeserialized();
		// waitToTurn comes back from the save, so the countdown and visibility are rebuilt from
		// it.
		UpdateButton();
	}
	
	void Exec(IEnumerator coroutine)
	{
		// The routine is tied to this component through trackedObject.
		RadicalRoutine routine = RadicalRoutine.Create(coroutine);
		routine.trackedObject = this;
		routine.Run();
	}
}
