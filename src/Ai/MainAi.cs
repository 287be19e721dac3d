using System;
using System.Collections.Generic;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;

namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// Plays the turn of one team: takes the next action of its units, executes it and follows it
	/// frame by frame until it is finished, and hands the turn on when no unit has anything left to do.
	/// On request it also plays one unit alone (a panicking or beacon-led unit of a player, a unit just spawned).
	/// </summary>
	[SaveGameSerialize]
	public class MainAi : IServiceCreator, ITeamService, IDisposable
	{
		[DoNotSerialize]
		private ILogger _logger;

		[DoNotSerialize]
		private IUnitCollection _units;

		[DoNotSerialize]
		private IUnitAiCollection _unitAis;

		[DoNotSerialize]
		private ISquadCollection _squads;

		[Serialize]
		private IgTeam _team;

		/// <summary> The AI plays the units of the team </summary>
		[Serialize]
		private bool _controlEnabled;

		/// <summary> IgCombat.tick when the AI last looked at the turn </summary>
		[Serialize]
		private int _tick = -1;

		[Serialize]
		private bool _turnInProgress;

		/// <summary> The action being executed </summary>
		[Serialize]
		private IAiAction _action;

		/// <summary> The unit that acted last; it goes on acting while it has something to do </summary>
		[Serialize]
		private IUnitAi _lastUnit;

		/// <summary> The battlefield has changed since the units last looked at it </summary>
		[DoNotSerialize]
		private bool _needRefresh = true;

		/// <summary> The fixed unit turn that has already been reported as completed </summary>
		[DoNotSerialize]
		private Action _completedFixedUnitTurn;

		/// <summary> The unit that the AI plays alone, out of the turn of its team </summary>
		[DoNotSerialize]
		public IUnitAi executeFixedUnit;

		/// <summary> Called when the fixed unit has nothing more to do </summary>
		[DoNotSerialize]
		public Action fixedUnitTurnCompleted;

		/// <summary> The fixed unit is still to be played by the AI </summary>
		[DoNotSerialize]
		public Func<bool> fixedUnitIsActive;

		/// <summary> No unit of the team has anything left to do in this turn </summary>
		[DoNotSerialize]
		public event Action AiTurnCompleted;

		public MainAi()
		{
		}

		public void Init(IServiceLocator locator, IgTeam team, bool afterDeserialize)
		{
			_logger = locator.FindService<ILogger>();
			_units = locator.FindService<IUnitCollection>();
			_unitAis = locator.FindTeamService<IUnitAiCollection>(team);
			_squads = locator.FindTeamService<ISquadCollection>(team);
			_team = team;

			// Added on every Init, including after loading. Dispose removes it.
			IgGameEventDispatcher.AddHandler(OnGameEvent);
		}

		public void OnDeserialized(IServiceLocator locator)
		{
			_unitAis.OnDeserialized(locator);
			_squads.OnDeserialized(locator);
			NeedRefresh();
		}

		public void Dispose()
		{
			IgGameEventDispatcher.RmHandler(OnGameEvent);

			// The delegates are cleared so this instance holds no references to subscribers.
			AiTurnCompleted = null;
			executeFixedUnit = null;
			fixedUnitTurnCompleted = null;
			fixedUnitIsActive = null;
			_action = null;
			_lastUnit = null;
		}

		public void EnableUnitControl(bool enable)
		{
			_controlEnabled = enable;
		}

		public bool IsAITurnInProgress()
		{
			return _turnInProgress;
		}

		public List<IgUnit> GetBeholders(IUnit otherUnit)
		{
			return _unitAis.GetBeholders(otherUnit);
		}

		/// <summary> The unit leaves the game or changes its team </summary>
		public void OnRemoveUnit(IgUnit unit)
		{
			IUnit removed = _units.GetUnitByIgUnit(unit);
			if (removed == null)
				return;

			foreach (IUnitAi unitAi in _unitAis.Agents)
			{
				unitAi.OnRemoveUnit(removed);
			}

			// The running action of the removed unit is dropped without being followed to its end.
			if (_action != null && _action.Unit == removed)
				_action = null;
			if (_lastUnit != null && _lastUnit.Unit == removed)
				_lastUnit = null;
			if (executeFixedUnit != null && executeFixedUnit.Unit == removed)
				executeFixedUnit = null;

			NeedRefresh();
		}

		public void OnChangeWorld()
		{
			NeedRefresh();
		}

		public void Update()
		{
			// Runs first so that a new tick resets the turn state before any action is followed or
			// chosen.
			UpdateTurn();

			// The units look again at the battlefield whenever it has changed: the enemy's moves and attacks
			// alert them in its turn, and in their own a unit that spots a new enemy stops walking.
			RefreshPerceptions();

			// While an action runs nothing else is chosen. Update returns here every frame until
			// the action is finished.
			if (_action != null)
			{
				_action.Update();
				if (!_action.Finished)
					return;

				OnActionFinished();
			}

			if (!_controlEnabled)
			{
				// A player plays the team. During its turn its units look around at every update:
				// in a multiplayer game a unit that panics or follows a beacon is then handed to the AI
				// (Perception.Update, IgCombat.OnUpdateAIControlledUnit).
				if (IsTurnOfTeam())
					NeedRefresh();
				return;
			}

			// A fixed unit is played whenever a completion callback is set, ahead of the team's
			// own turn.
			if (fixedUnitTurnCompleted != null)
			{
				ExecuteFixedUnit();
				return;
			}

			// the team plays once the mission script has started its turn
			if (!_turnInProgress || !IgSingletonMonoBehaviour<IgGame>.i.isTurnStarted || !IsWorldIdle())
				return;

			RefreshAgents(_lastUnit);

			// May change _lastUnit. A null action means no unit has anything left to do.
			IAiAction action = _unitAis.GetNextAction(ref _lastUnit, false, OnNextUnit);
			if (action == null)
			{
				// _turnInProgress becomes false, so AiTurnCompleted is raised once per tick.
				CompleteTurn();
				return;
			}

			StartAction(action);
		}

		private bool IsTurnOfTeam()
		{
			return IgSingletonMonoBehaviour<IgCombat>.i.turnTeam == _team;
		}

		private void UpdateTurn()
		{
			IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;
			// Any change of the tick counts as a new turn, not only an increase.
			if (combat.tick == _tick)
				return;

			_tick = combat.tick;
			// Reset on every tick, and set again only for this team and only when the AI controls
			// it.
			_turnInProgress = false;
			NeedRefresh();

			if (combat.turnTeam != _team)
				return;

			_unitAis.OnNewTurn();
			_lastUnit = null;

			if (_controlEnabled)
			{
				_turnInProgress = true;
				AiSettings.Instance.IsAiTurn = true;
				_logger.Log("Team " + _team.name + " starts turn " + combat.turn);
			}
		}

		private void CompleteTurn()
		{
			_turnInProgress = false;
			_lastUnit = null;
			AiSettings.Instance.IsAiTurn = false;
			_logger.Log("Team " + _team.name + " has completed its turn");

			if (AiTurnCompleted != null)
				AiTurnCompleted();
		}

		/// <summary> Plays the fixed unit until it has nothing more to do or is no longer to be played </summary>
		private void ExecuteFixedUnit()
		{
			// Each callback is reported once. Assigning the same delegate again does not play the
			// unit again.
			if (_completedFixedUnitTurn == fixedUnitTurnCompleted)
				return;

			if (executeFixedUnit != null && !executeFixedUnit.Unit.IsDead
				&& (fixedUnitIsActive == null || fixedUnitIsActive()))
			{
				if (!IsWorldIdle())
					return;

				// A local copy, because GetNextAction takes the unit by ref and executeFixedUnit
				// must stay as it is.
				IUnitAi unitAi = executeFixedUnit;
				RefreshAgents(unitAi);

				IAiAction action = _unitAis.GetNextAction(ref unitAi, true, null);
				if (action != null)
				{
					StartAction(action);
					return;
				}
			}

			// Also reached when the unit is gone, dead or no longer active.
			_completedFixedUnitTurn = fixedUnitTurnCompleted;
			fixedUnitTurnCompleted();
		}

		private void StartAction(IAiAction action)
		{
			_action = action;
			_logger.Log("Team " + _team.name + " executes \"" + action.GetType().Name + "\"");
			_action.Execute();
		}

		private void OnActionFinished()
		{
			_logger.Log("Action \"" + _action.GetType().Name + "\" finished: " + _action.State);
			_action = null;
			// The finished action has changed the battlefield, so perceptions are read again.
			NeedRefresh();
		}

		/// <summary> The squads give their roles to the unit that is to act now </summary>
		private void OnNextUnit(IUnitAi unitAi)
		{
			bool rolesChanged;
			// Marked dirty first so that Update recomputes the roles for this unit.
			_squads.NeedUpdate();
			_squads.Update(unitAi.Unit, out rolesChanged);
			if (rolesChanged)
				unitAi.Update();
		}

		/// <summary> Perceptions, squad roles and behaviours before the next action is chosen </summary>
		private void RefreshAgents(IUnitAi lastUnit)
		{
			// Cleared here as well, so RefreshPerceptions in the next frame does nothing unless
			// the battlefield changed again.
			_needRefresh = false;
			_unitAis.Update();

			bool rolesChanged;
			_squads.Update(lastUnit != null ? lastUnit.Unit : null, out rolesChanged);
			if (rolesChanged)
			{
				// the behaviours follow the new roles
				_unitAis.Update();
			}
		}

		private void RefreshPerceptions()
		{
			if (!_needRefresh)
				return;

			_needRefresh = false;
			_unitAis.Update();
		}

		private void NeedRefresh()
		{
			_needRefresh = true;
			_unitAis.NeedUpdatePerceptions();
			_squads.NeedUpdate();
		}

		/// <summary> Nothing is going on in the battle: no attack, interception or unit task is running </summary>
		private static bool IsWorldIdle()
		{
			if (!IgSingletonMonoBehaviour<IgCombat>.i.IsIdle())
				return false;

			// Every unit in the game is checked, not only those of this team.
			foreach (IgUnit unit in IgUnit.units)
			{
				if (unit.IsBusy())
					return false;
			}
			return true;
		}

		private void OnGameEvent(IgGameEventDispatcher.GameEvent e)
		{
			// Only these events mark perceptions and squads for refresh. Other events leave them
			// as they are.
			if (e is IgGameEvent.UnitInCell || e is IgGameEvent.Death || e is IgGameEvent.Spawn
				|| e is IgGameEvent.CloneUnit || e is IgGameEvent.SkillUse || e is IgGameEvent.SkillEffect
				|| e is IgGameEvent.DropObject || e is IgGameEvent.Door)
			{
				NeedRefresh();
			}
		}
	}
}
