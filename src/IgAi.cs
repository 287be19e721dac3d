/*
 * Runs the game's AI as a scene singleton by building one service locator of shared, per-team and
 * per-type AI services, then keeping a MainAi and IAiApi pair for each team it drives. OnStart
 * must run before units are registered or updates do anything: it fills the team list, hooks each
 * MainAi's turn-completed event to advance the game turn, and links combat skill events to the
 * attack registry. Update ticks every team's MainAi each frame. The other public methods route
 * unit lifecycle, team changes, perception queries and behaviour switches to the matching team's
 * services.
 */
using System;
using System.Collections.Generic;
using LORROTEC.FendeTia.Ai;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

[SaveGameSerialize]
public class IgAi: IgSingletonMonoBehaviour<IgAi> 
{
	[Serialize] 
	public bool enableAi = false;

	/// <summary>
	/// Saved with the game, so a loaded locator already exists when OnStart runs and
	/// SetUpServiceLocator leaves it as is.
	/// </summary>
	[Serialize] 
	private ServiceLocator _locator;

	[DoNotSerialize] 
	private int _frameCounter;
	
	[DoNotSerialize] 
	private IUnitCollection _units;

	[DoNotSerialize] 
	private bool showGUI = false;
	
	[DoNotSerialize] 
	public bool drawPerception = true;
	
	[DoNotSerialize] 
	public bool showDebugInfo = true;

	[DoNotSerialize] 
	public float dumbPathCriteria = 2.0f;

	/// <summary>
	/// Per-team services fetched once in OnStart, so later calls need no locator lookups.
	/// </summary>
	class Team
	{
		public IgTeam     team;
		public IAiApi     api;
		public MainAi     mainAi;
	}

	[DoNotSerialize] 
	private readonly List<Team> teams = new List<Team>();

	void Start()
	{
		// Only while loading a save: the locator is published through the static
		// DeserializeCreator until OnStart clears it again.
		if (LevelSerializer.IsDeserializing == false)
			return;

		SetUpServiceLocator();
		ServiceLocator.DeserializeCreator.locator = _locator;
	}
	
	public void OnStart (bool afterDeserialize)
	{
		// Settings are pushed both before and after AfterStart, so difficulty and path settings
		// are in place around locator setup.
		UpdateAiSettings();
		SetUpServiceLocator();
		AfterStart ();
		UpdateAiSettings();

		if (afterDeserialize)
		{
			ServiceLocator.DeserializeCreator.locator = null;
			_locator.InitTeamServicesAfterDeserialize();			
		}
		
		_units = _locator.FindService<IUnitCollection> ();

		foreach (var team in IgGame.i.teamsList)
		{
			// In single player, human teams get no AI; in multiplayer every team is tracked.
			if (team.isAITeam == false &&
				IgGame.isInstantiated && IgGame.i.IsMultiPlayer == false)
			{
				continue;
			}

			// A loaded locator keeps its teams, so teams are added only on a fresh start.
			if (afterDeserialize == false)
			{
				_locator.AddTeam(team);
			}
			
			var t = new Team
			{
				team = team,
				mainAi = _locator.FindTeamService<MainAi>(team),
				api = _locator.FindTeamService<IAiApi>(team),
			};
			teams.Add(t);

			if (afterDeserialize)
			{
				t.mainAi.OnDeserialized(_locator);
			}
			else
			{
				// Unit control is turned on only for AI teams; tracked human teams in multiplayer
				// start with it off.
				t.mainAi.EnableUnitControl(team.isAITeam);
			}
			
			t.mainAi.AiTurnCompleted += OnAiTurnCompleted;
		}
		
		// The cast only works because SetUpServiceLocator registers an AttackRegistry instance as
		// IAttackRegistry.
		IgCombat.i.SkillUsedEvent += ((AttackRegistry)_locator.FindService<IAttackRegistry>()).SkillUsedHandler;
	}

	void AfterStart()
	{
		AiSettings.Instance.Difficulty = IgGame.instance.missionParams.difficulty;
		AiSettings.Instance.DumbPathCriteria = dumbPathCriteria;
	}

	void SetUpServiceLocator()
	{
		// Keeps an existing locator, whether it was built in Start or restored from a save.
		if (_locator != null)
			return;

		_locator = new ServiceLocator();

		_locator.AddSingleton<ILogger>(new UnityLogger());
        
		_locator.AddSingleton<IUnitCollection>(new UnitCollection());
		_locator.AddTeamService<IUnitAiCollection, UnitAiCollection>();
		
		_locator.AddTeamService<ISquadCollection, SquadAiCollection>();
		_locator.AddSingleton<IPathBuilder>(new PathBuilder());
		_locator.AddSingleton(new ActionFactory());
		
		// team services
		_locator.AddTeamService<MainAi, MainAi>();
		_locator.AddSingleton<IBehaviourFactory>(new BehaviourFactory());
		
		_locator.AddTeamService<UnitInfoPresenter, UnitInfoPresenter>();
		
		// ai services
		_locator.AddType<ISquadRouteProvider, SquadRouteProvider>();

		_locator.AddSingleton<IAttackRegistry>(new AttackRegistry());
		_locator.AddSingleton<IDropObjectRegistry>(new DropObjectRegistry());
		
		_locator.AddType<IPerception, Perception>();
		
		_locator.AddType<StraightForwardAttack		>();
		_locator.AddType<ProtectPosition			>();
		_locator.AddType<Follow						>();
		_locator.AddType<Patrol						>();
		_locator.AddType<MoveToPoint				>();
		_locator.AddType<Panic						>();
		_locator.AddType<InvestigateSuspiciousPoint	>();
		_locator.AddType<InvestigateBeacon			>();
		_locator.AddType<UnitBehaviourSwitcher		>();
		
		_locator.AddType<TurnPriorityCalculator>();
		
		_locator.AddTeamService<IAiApi, AiApi>();
		
		// squad AIs
		_locator.AddType<MoveToDestinationPoint		>();
		_locator.AddType<Depredator					>();
		_locator.AddType<Hunter						>();
		_locator.AddType<Otello						>();
		_locator.AddType<ReturnToPosition			>();
		_locator.AddType<AttackFromSmoke			>();
		_locator.AddType<OpenDoor					>();
		_locator.AddType<HitAndCover				>();
		
		// Called after every registration above, so services added later would miss this step.
		_locator.StoreReferences();
	}

	void OnAiTurnCompleted()
	{
		// Any team's MainAi finishing its turn moves the whole game to the next turn.
		IgGame.instance.OnNextTurn();
	}

	public override void OnDestroy ()
	{
		if (_locator != null)
		{
			// Disposes every team the locator knows, not only the ones in the teams list.
			foreach (var team in _locator.GetTeams ())
			{
				_locator.FindTeamService<MainAi>	(team).Dispose ();
			}
		}
		
		if (IgOnGUI.isInstantiated)
			IgOnGUI.i.Del (DrawGUI);
		
		base.OnDestroy ();
	}

	public void Update ()
	{
		if (LevelSerializer.IsDeserializing)
			return;

		if (IgGame.i.isPaused == true)
			return;

		if (teams.Count == 0)
			return;

		// With AI disabled, updates stop only in single player; multiplayer keeps ticking.
		if (enableAi == false && IgGame.isInstantiated && IgGame.i.IsMultiPlayer == false)
			return;

		// Counts only frames that pass the guards above, so paused frames do not count.
		_frameCounter++;

		// Every 200 counted frames, about 3.3 seconds at 60 fps, settings and the attack registry
		// are refreshed.
		if (_frameCounter % 200 == 0)
		{
			UpdateAiSettings();
			_locator.FindService<IAttackRegistry>().Refresh();
		}

		foreach (var team in teams)
		{
			team.mainAi.Update ();
		}
	}
	
	public bool IsAITurnInProgress()
	{
		// Reports false whenever enableAi is off, even in multiplayer, where Update still runs.
		if (enableAi == false)
			return false;

		foreach (var team in teams)
		{
			if (team.team.isAITeam == true && team.mainAi != null && team.mainAi.IsAITurnInProgress())
			{
				return true;
			}
		}

		return false;
	}

	void UpdateAiSettings()
	{
		AiSettings.Instance.DrawPerception  = drawPerception;
		AiSettings.Instance.ShowDebugInfo   = showDebugInfo;

		// The debug GUI is shown only when both flags are on; Switch is called only when this
		// differs from showGUI, which it receives by ref.
		bool showAIGUI = showDebugInfo && enableAi;
		if (showGUI != showAIGUI)
			IgOnGUI.i.Switch (ref showGUI, DrawGUI);
	}

	void DrawGUI ()
	{
	}

	public void RegisterUnit (IgUnit unit)
	{
		if (_locator == null)
			return;

		var u = _units.GetUnitByIgUnit (unit);
		// Adds the unit to the shared collection only once, then to the AI team matching its
		// current team, if that team is tracked.
		if (u == null)
			_units.AddUnit (unit);
		
		AddToTeam (unit, unit.team);
	}

	public void RemoveUnit (IgUnit unit)
	{
		if (_locator == null)
			return;

		// Team removal comes first, while the shared collection still holds the unit.
		RemoveFromTeam (unit, unit.team);
		_locator.FindService<IUnitCollection> ().RemoveUnit (unit);
	}

	private Team FindTeam (IgTeam t)
	{
		return teams.Find (i => i.team == t);
	}

	void AddToTeam (IgUnit unit, IgTeam newTeam)
	{
		Team team = FindTeam (newTeam);
		if (team != null)
			team.api.AddUnitToAiTeam (unit);
	}

	void RemoveFromTeam (IgUnit unit, IgTeam oldTeam)
	{
		// Every team's MainAi is told about the removal, and whichever team API holds the unit
		// drops it.
		foreach (var t in teams)
		{
			t.mainAi.OnRemoveUnit(unit);

			var inTeam = t.api.UnitInAiTeam (unit);
			if (inTeam == true)
				t.api.RemoveUnitFromAiTeam (unit);
		}
	}
	
	public void OnUnitChangeTeam (IgUnit unit, IgTeam newTeam)
	{
		if (unit.team == newTeam)
			return;

		// unit.team still names the old team here, so the unit leaves its old team before joining
		// newTeam.
		RemoveFromTeam (unit, unit.team);
		AddToTeam (unit, newTeam);

		foreach (var t in teams)
		{
			if (t == null || t.mainAi == null)
				continue;
			t.mainAi.OnChangeWorld();
		}
	}

	public IUnit GetUnitByIgUnit (IgUnit unit)
	{
		if (_locator == null)
			return null;

		return _units.GetUnitByIgUnit (unit);
	}

	public IUnitAi GetUnitAIByIgUnit (IgUnit unit)
	{
		if (_locator == null)
			return null;

		if (unit == null)
			return null;

		Team team = FindTeam (unit.team);
		if (team == null)
			return null;

		return team.api.GetUnitAIByIgUnit (unit);
	}
	
	public IgUnit[] GetEnemiesThatSeeUnit (IgUnit target)
	{
		if (_locator == null)
			return null;

		// Stays null if no team is tracked; each team's results are appended in team order.
		IgUnit[] result = null;
		foreach (Team team in teams)
		{
			IgUtils.ArrayAppend (ref result, team.api.GetEnemiesThatSeeUnit (target));
		}
		return result;
	}

	public void SwitchUnitBehavior (IgUnit unit, BehaviourType behaviourType)
	{
		// Each missing piece along the way, such as the locator, unit AI, factory or behaviour,
		// ends the call silently.
		if (_locator == null)
			return;

		IUnitAi ai = GetUnitAIByIgUnit (unit);
		if (ai == null)
			return;

		IBehaviourFactory factory = _locator.FindService<IBehaviourFactory>();
		if (factory == null)
			return;

		var behaviour = factory.CreateBehaviourByType (behaviourType);
		if (behaviour == null)
			return;

		ai.ChangeBehaviour (behaviour);
	}

	public IPathBuilder GetPathBuilder ()
	{
		if (_locator == null)
			return null;

		return _locator.FindService<IPathBuilder>();
	}

	public bool SetFixedExecuteUnit (IgUnit unit, Action onCompleted, Func<bool> isActive)
	{
		if (_locator == null)
			return false;

		if (unit == null)
			return false;

		Team team = FindTeam (unit.team);
		if (team == null)
			return false;

		// unitAI may be null if the team API does not know the unit, and it is stored as it is.
		IUnitAi unitAI = team.api.GetUnitAIByIgUnit (unit);

		team.mainAi.executeFixedUnit = unitAI;
		team.mainAi.fixedUnitTurnCompleted = onCompleted;
		team.mainAi.fixedUnitIsActive = isActive;

		return true;
	}

	public void FinishFixedExecuteUnit ()
	{
		// Clears the fixed unit and its callback on every team, whichever team set them.
		foreach (Team team in teams)
		{
			team.mainAi.executeFixedUnit       = null;
			team.mainAi.fixedUnitTurnCompleted = null;
		}
	}

	public List<IgUnit> GetBeholders (IgUnit otherUnit) 
	{
		// Returns null, not an empty list, when no team is tracked or the unit is unknown.
		if (teams.Count == 0)
			return null;
		IUnit other = GetUnitByIgUnit (otherUnit);
		if (other == null)
			return null;
		var allBeholders = new List<IgUnit>();
		foreach (Team team in teams) 
		{
			allBeholders.AddRange(team.mainAi.GetBeholders(other));
		}
		return allBeholders;
	}

	public void EnableUnitControl (IgTeam _team, bool _enable) 
	{
		// Teams that are not tracked, such as human teams in single player, are ignored.
		Team team = FindTeam (_team);
		if (team == null)
			return;
		team.mainAi.EnableUnitControl(_enable);
	}
}
