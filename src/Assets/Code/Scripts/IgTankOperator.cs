/*
 * Lets a unit on this switch's cell send a rocket tank, found by reference name, on its move. The
 * switch is open until the tank has moved or cannot be found. UpdateButton sets the button,
 * indicator and trigger activation from the tank's Moved flag and the team rules, and it runs on
 * trigger enter/exit, on StartTurn and after loading. OnToggle takes the unit's action points and
 * runs FollowTank, a cutscene in which the unit works the console, the camera follows the tank's
 * move and then returns to its earlier state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(IgCellTrigger))]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public class IgTankOperator : IgSwitch
{
	[SerializeField]
	[DoNotSerialize]
	string tank = string.Empty;
	
	[DoNotSerialize]
	[SerializeField]
	string team;
	
	[SerializeField]
	[DoNotSerialize]
	AudioSource sound;
	[SerializeField, DoNotSerialize]
	IgIndicator indicator;
	
	[DoNotSerialize]
	[SerializeField]
	string stopLight;
	
	[SerializeField]
	[DoNotSerialize]
	string electricalSparks;
	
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
	/// Picks the first unit on the trigger that is still on its original team and belongs to the
	/// named team, or to the turn team if the name resolves to no team.
	/// </summary>
	IgUnit CanUseUnit()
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
	/// Unlike IgSkillSpawn there is no cooldown here. Only the team's turn is checked.
	/// </summary>
	bool CheckCanUse()
	{
		if(string.IsNullOrEmpty(team))
			return true;
		if(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam != IgSingletonMonoBehaviour<IgGame>.i.GetTeamByName(team))
			return false;
		return true;
	}
	
	void UpdateButton()
	{
		bool moved = false;
		IgRocketTank _tank = IgGameObjectReference.Find<IgRocketTank>(tank);
		// A tank that is missing and a tank that has already moved are treated alike: the switch
		// is closed.
		if(_tank == null || _tank.Moved)
			moved = true;
		
		visibleState = !moved && CheckCanUse() && CanUseUnit() != null;
		if(indicator != null)
		{
			indicator.SetVisibility(!moved);
			if(!moved)
			{
				IgTeam _team = IgSingletonMonoBehaviour<IgGame>.i.GetTeamByName(team);
				if(_team == null)
					_team = IgSingletonMonoBehaviour<IgCombat>.i.turnTeam;
				indicator.SetIndication(string.Empty, indicator.StoredIcon, false, _team != null ? _team.InterfaceColor : Color.white, 1);
			}
		}
		// Once the tank has moved, the trigger itself is deactivated, not just the button.
		if(!moved)
		{
			trigger.Activate();
		}
		else
		{
			trigger.Deactivate();
		}
	}
	
	public override void OnToggle()
	{
		if(disableSwitches || disableSwitchToggle)
			return;
		if(!CheckCanUse())
			return;
		IgUnit u = CanUseUnit();
		if(u == null)
			return;
		IgRocketTank _tank = IgGameObjectReference.Find<IgRocketTank>(tank);
		if(_tank == null)
			return;
		if(u.ap > 0)
		{
			u.ChangeActionPoints(0);
		}
		Exec(FollowTank(_tank, u));
	}
	
	IEnumerator FollowTank(IgRocketTank _tank, IgUnit u)
	{
		// The cutscene lasts as long as this block. Leaving the block, at the end or when the
		// routine stops, disposes it.
		using(new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{
			state = true;
			if(uiButton != null)
				uiButton.SwitchState(state);
			
			// The camera state is saved here so it can be restored at the end of the sequence.
			IgCamera.State camera_state = IgSingletonMonoBehaviour<IgCamera>.i.state;
			
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
				new IgCameraLookAt(u)
				& new IgCameraZoom(0.5f)
				);
			
			u.FaceTarget(locator == null ? transform.position : locator.transform.position);
			// Waits for as long as the use animation lasts, the length PlayUse returns.
			yield return new WaitForSeconds(u.animator.PlayUse());
			if(sound != null)
			{
				sound.Play();
				// Waits until the sound has finished, then pauses another half second.
				while(sound.isPlaying)
					yield return null;
				yield return new WaitForSeconds(0.5f);
			}
			if(trigger != null && trigger.ConsoleWhileAnimating)
				IgMissionScript.SwitchConsole(trigger.Console, true);
			GameObject _electricalSparks = IgGameObjectReference.Find(electricalSparks);
			// If the sparks object is missing, half a second is used as the default. The same
			// length sets the camera's look-at time, its zoom time and the wait that follows.
			float sparks_anim_len = 0.5f;
			if(_electricalSparks != null)
			{
				sparks_anim_len = _electricalSparks.animation.clip.length;
				_electricalSparks.animation.Play();
			}
			IgCameraThread thr = IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(_tank, sparks_anim_len, true) & new IgCameraZoom(0.4f, sparks_anim_len));
			yield return new WaitForSeconds(sparks_anim_len);
			GameObject _stopLight = IgGameObjectReference.Find(stopLight);
			if(_stopLight != null)
			{
				_stopLight.animation.Play();
				// The stop-light animation is given a fixed two seconds before the tank starts
				// moving.
				yield return new WaitForSeconds(2.0f);
			}
			yield return _tank.Move(true);
			// The camera thread that follows the tank is stopped only after the move has finished.
			thr.Stop();
			if(trigger != null && trigger.ConsoleWhileAnimating)
				IgMissionScript.SwitchConsole(trigger.Console, false);
			yield return new WaitForSeconds(1);
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(camera_state));
			IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraUserControl());
			
			// Refreshes the button and trigger now that the move has finished. state is cleared
			// after the refresh.
			UpdateButton();
			state = false;
		}
	}
	
	public override void OnDeserialized()
	{
		base.OnDeserialized();
		UpdateButton();
	}
	
	void Exec(IEnumerator coroutine)
	{
		RadicalRoutine routine = RadicalRoutine.Create(coroutine);
		routine.trackedObject = this;
		routine.Run();
	}
}
