/*
 * A switch that lets a listed unit copy itself. The unit must be on the configured team and
 * standing in the trigger, and the copy appears on a free cell of the spawn zone, with the donor
 * giving up its action points. A cooldown of turnPeriod turns starts with each use. The client
 * list is filled at mission start, and each clone replaces its donor there. Button visibility and
 * the indicator are refreshed on trigger enter and exit, at turn start, after a spawn and after a
 * load. A cutscene plays out the call and the arrival.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


[RequireComponent(typeof(StoreInformation)), RequireComponent(typeof(IgCellTrigger))]
[SaveGameSerialize]
public class IgPhoneSpawn : IgSwitch
{
	/// <summary>
	/// Set in the inspector but left out of save games.
	/// </summary>
	[SerializeField, DoNotSerialize]
	private IgZone spawnZone;

	[SerializeField, DoNotSerialize]
	private string team;

	/// <summary>
	/// Example: used on turn 3 with the default of 2 sets waitToTurn to 5. The switch is blocked on
	/// turns 3 and 4, and the indicator shows 2 and then 1.
	/// </summary>
	[SerializeField]
	private int turnPeriod = 2;

	[DoNotSerialize, SerializeField]
	private IgDoor spawnDoor;

	/// <summary>
	/// Filled from the team at mission start; a spawned copy replaces its donor.
	/// </summary>
	[Serialize]
	private IgUnit[] clients;

	/// <summary>
	/// First turn on which the switch may be used again; zero allows use at once.
	/// </summary>
	[Serialize]
	private int waitToTurn;

	[SerializeField]
	private AudioSource sound;

	[SerializeField]
	private IgIndicator indicator;

	/// <summary>
	/// The indicator stays hidden until the first button update.
	/// </summary>
	protected override void Awake()
	{
		trigger = GetComponentInChildren<IgCellTrigger>();
		trigger.onEnter += OnEnterOrExit;
		trigger.onExit += OnEnterOrExit;

		IgGameEventDispatcher.AddHandler(OnGameEvent);

		if (indicator != null)
			indicator.SetVisibility(false);
	}

	protected override void OnDestroy()
	{
		IgGameEventDispatcher.RmHandler(OnGameEvent);
	}

	void OnGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		if (e is IgGameEvent.MissionStart)
		{
			clients = IgUnit.FindUnits(IgGame.i.GetTeamByName(team));
		}
		else if (e is IgGameEvent.StartTurn)
		{
			UpdateButton();
		}
	}

	/// <summary>
	/// Returns the first unit in the trigger that still belongs to its original team, is on the
	/// resolved team and is a client. If the team name does not resolve, the team whose turn it is
	/// counts instead.
	/// </summary>
	private IgUnit CanSpawnUnit()
	{
		if (trigger.units == null) return null;

		IgTeam team = IgGame.i.GetTeamByName(this.team);
		if (team == null) team = IgCombat.i.turnTeam;

		foreach (var u in trigger.units)
		{
			if (u.team != u.originalTeam) continue;
			if (u.team != team) continue;
			if (clients.ArrayContains(u)) return u;
		}

		return null;
	}

	/// <summary>
	/// Refreshes the movement graph, then keeps zone cells that have a graph node that is not
	/// locked. Returns null rather than an empty array.
	/// </summary>
	private IgCoord[] FindSpawnCells()
	{
		if (spawnZone == null) return null;
		IgGame.instance.UpdateMovementGraph();

		var result = spawnZone.cells.ArrayClone();
		IgUtils.ArrayRemoveIf(ref result, (x) =>
		{
			int n = IgGame.i.graph.FindNodeIndexAt(x);
			return n < 0 || IgGame.i.graph.IsNodeLocked(n);
		});

		return result.Length > 0 ? result : null;
	}

	private void OnEnterOrExit(IgUnit unit, bool stateBefore)
	{
		UpdateButton();
	}

	/// <summary>
	/// Use is allowed only once the cooldown turn is reached and only on the configured team's
	/// turn.
	/// </summary>
	bool CheckCanSpawn()
	{
		if (waitToTurn > IgCombat.i.turn) return false;
		if (IgCombat.i.turnTeam != IgGame.i.GetTeamByName(team)) return false;
		return true;
	}

	private void UpdateButton()
	{
		// FindSpawnCells updates the movement graph, so every refresh also pays for that update.
		visibleState = CheckCanSpawn() && CanSpawnUnit() != null && FindSpawnCells() != null;

		if (indicator != null)
		{
			indicator.SetVisibility(true);
			int wait = waitToTurn - IgCombat.i.turn;
			// While waiting, the indicator shows the remaining turns in grey at half strength.
			// When ready, it is blank in the team's interface colour at full strength.
			indicator.SetIndication(wait > 0 ? wait.ToString() : string.Empty, indicator.StoredIcon, false,
				wait > 0 ? Color.gray : IgGame.i.GetTeamByName(team).InterfaceColor,
				wait > 0 ? 0.5f : 1f);
		}
	}

	public override void OnToggle()
	{
		if (disableSwitches || disableSwitchToggle) return;

		// Every condition is checked again because the button may be out of date.
		if (!CheckCanSpawn()) return;

		IgUnit u = CanSpawnUnit();
		if (u == null) return;

		var cells = FindSpawnCells();
		if (cells == null) return;

		// Calling uses up the donor's turn.
		if (u.ap > 0)
			u.ChangeActionPoints(0);

		waitToTurn = IgCombat.i.turn + turnPeriod;

		// The integer form of Random.Range excludes the upper bound, so every free cell can be
		// chosen.
		IgCoord coordToSpawn = cells[UnityEngine.Random.Range(0, cells.Length)];

		IgSpawn.SpawnParameters parms = new IgSpawn.SpawnParameters();
		parms._name = "AddSpawn";
		parms._angle = spawnZone.transform.eulerAngles.y;
		parms._statId = u.statId;

		if (spawnDoor == null)
		{
			// With a door, the clone starts at the door and walks to the chosen cell during the
			// cutscene.
			parms._position = IgGrid.i.CalcCellCenterWithHeight(coordToSpawn);
		}
		else
		{
			parms._position = spawnDoor.transform.position;
		}
		IgUnit unit = IgCombat.i.SpawnUnitCopy(u, parms, u.team, false);

		if (unit != null)
		{
			var clone = new IgGameEvent.CloneUnit();
			clone.donor = u;
			clone.clone = unit;
			IgGameEventDispatcher.Fire(clone);

			// The clone takes the donor's place in the list.
			IgUtils.ArrayRemove(ref clients, u);
			IgUtils.ArrayAppend(ref clients, unit);

			Exec(SpawnUnit(u, unit, coordToSpawn));
		}
	}

	
	/// <summary>
	/// Marks the switch active, turns the camera to the donor and plays its use animation and the
	/// optional ring sound. It then shows the clone, or plays the door sequence, and finally
	/// restores the saved camera and gives control back.
	/// </summary>
	private System.Collections.IEnumerator SpawnUnit(IgUnit u, IgUnit _unit, IgCoord _targetCell)
	{
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default))
		{
			state = true;
			if (uiButton != null) uiButton.SwitchState(state);
			var cameraState = IgCamera.i.state;

			yield return IgCamera.i.AddThread(new IgCameraLookAt(u, 1f) & new IgCameraZoom(0.5f, 1f));

			u.FaceTarget(locator != null ? locator.transform.position : transform.position);
			yield return new WaitForSeconds(u.animator.PlayUse());

			if (sound != null)
			{
				sound.Play();
				while (sound.isPlaying) yield return null;
				yield return new WaitForSeconds(0.5f);
			}

			if (spawnDoor == null)
			{
				yield return IgCamera.i.AddThread(new IgCameraLookAt(_unit, 1f) & new IgCameraZoom(1f, 1f) & new IgCameraWait(2f));
			}
			else
			{
				yield return IgCamera.i.AddThread(new IgCameraLookAt(spawnDoor, 1f) & new IgCameraZoom(0.5f, 1f));

				// The door is opened only for this arrival and is closed and locked again after
				// the clone's entry animation.
				spawnDoor.Unlock();
				spawnDoor.Open(false);
				while (spawnDoor.IsAnimationing) yield return null;

				yield return IgMissionScript.DefaultSpawnAnimation2(_unit, _targetCell);

				spawnDoor.Close(false);
				spawnDoor.Lock();
			}

			yield return IgCamera.i.AddThread(new IgCameraChangeState(cameraState));
			IgCamera.i.AddThread(new IgCameraUserControl());
		
			UpdateButton();
			state = false;
		}
	}

	public override void OnDeserialized()
	{
		base.OnDeserialized();
		// Rebuilds the button from the restored cooldown and clients.
		UpdateButton();
	}

	/// <summary>
	/// Runs the coroutine with this object as the tracked owner.
	/// </summary>
	private void Exec(IEnumerator coroutine)
	{
		var r = RadicalRoutine.Create(coroutine);
		r.trackedObject = this;
		r.Run();
	}
}
