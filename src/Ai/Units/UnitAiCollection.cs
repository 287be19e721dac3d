/*
 * Keeps an AI agent for each living unit of one team and drives those agents every frame and every
 * turn. Init binds the shared services. On a fresh game it also creates agents for the team's
 * alive units; after loading, the saved agent list is kept and OnDeserialized rebinds each agent.
 * Update drops dead agents, recomputes perceptions only once NeedUpdatePerceptions has flagged it,
 * and then updates every agent. GetNextAction walks the agents in squad and priority order, asking
 * the squad before the unit, and reports the acting agent back through its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class UnitAiCollection : IServiceCreator, ITeamService, IUnitAiCollection
    {
        /// <summary>
        /// Only the agent list and the team are saved with the game; the service references below
        /// are resolved again in Init.
        /// </summary>
        [Serialize]
        private readonly List<IUnitAi> _agents = new List<IUnitAi>();

        [DoNotSerialize]
        private ILogger _logger;

        [DoNotSerialize]
        private IServiceLocator _locator;

        [DoNotSerialize]
        private TurnPriorityCalculator _calculator;

        [DoNotSerialize]
        private IUnitCollection _units;

        [DoNotSerialize]
        private IAttackRegistry _attacks;

        [Serialize]
        private IgTeam _team;

        /// <summary>
        /// Starts true so the first Update computes perceptions. UpdatePerceptions clears the flag
        /// and NeedUpdatePerceptions sets it again.
        /// </summary>
        [DoNotSerialize]
        private bool _needUpdatePerceptions = true;

        public UnitAiCollection() {}

        public IEnumerable<IUnitAi> Agents
        {
            get { return _agents; }
        }

        public void Init(IServiceLocator locator, IgTeam t, bool _afterDeserialize)
        {
            _locator = locator;
            _logger = locator.FindService<ILogger>();
            _calculator = locator.FindService<TurnPriorityCalculator>();
            _units = locator.FindService<IUnitCollection>();
            _attacks = locator.FindService<IAttackRegistry>();
            
            _team = t;

            // After loading, the agent list comes from the save, so only the service references
            // and the team are rebound here.
            if (_afterDeserialize) return;

            foreach (var unit in _units.GetAliveUnitsByTeam(_team))
            {
                AddUnit(unit);
            }
            
            _logger.Log("Found " + _agents.Count + " units in " + _team.name);
        }
        
        

		/// <summary>
		/// Throws AiException if the unit already has an agent, so this path never gives one unit
		/// two agents.
		/// </summary>
		public IUnitAi AddUnit(IUnit unit)
        {
			var existing = _agents.FirstOrDefault(a => a.Unit == unit);
			if (existing != null)
				throw new AiException("Unit #" + unit.Id + " already added");
			
            var agent = CreateUnitAi(unit);
            _agents.Add(agent);
            return agent;
        }

	    /// <summary>
	    /// Picks a specialised AI class only on an exact StatId match; any other id gets the
	    /// generic UnitAi.
	    /// </summary>
	    private IUnitAi CreateUnitAi(IUnit unit)
	    {
		    if (unit.StatId == "ELDEDEX_BOSS_Machinegun")
				return new EldedexBossMachinegunAi(unit, _locator);
		    if (unit.StatId == "KOR_BOSS_Grenade")
			    return new KorBossGrenadeAi(unit, _locator);
			if (unit.StatId == "KOR_FlameTurret")
				return new KorFlameTurretAi(unit, _locator);
		    if (unit.StatId == "SAM_BOSS_Assault")
				return new SamBossAssaultAi(unit, _locator);
		    return new UnitAi(unit, _locator);
	    }

	    /// <summary>
	    /// Throws AiException for a unit that has no agent. The remaining agents are told through
	    /// OnRemoveUnit only after the removal, so the removed agent itself is not notified.
	    /// </summary>
	    public void RemoveUnit(IUnit unit)
        {
			var existing = _agents.FirstOrDefault(a => a.Unit == unit);
			if (existing == null)
				throw new AiException("Unit #" + unit.Id + " is not under AI control");
			
            _agents.Remove(existing);

            foreach (var a in _agents)
            {
                a.OnRemoveUnit(unit);
            }
        }

	    /// <summary>
	    /// Returns null, rather than throwing, when the unit has no agent.
	    /// </summary>
	    public IUnitAi GetUnitAi(IUnit unit)
	    {
		    return _agents.FirstOrDefault(a => a.Unit == unit);
	    }

	    public void OnNewTurn()
        {
            foreach (var a in _agents)
            {
                a.OnNewTurn();
            }
        }

        public void OnDeserialized(IServiceLocator locator)
        {
            foreach (var a in _agents)
            {
                a.OnDeserialized(locator);
            }
            _logger.Log("Deserialized " + _agents.Count + " units in team " + _team.name);
        }

        public void Update()
        {
            // Dead agents are removed first, so the perception pass and the per-agent updates only
            // see agents that were alive at this point.
            RemoveDeadUnits();
            if (_needUpdatePerceptions)
            {
                UpdatePerceptions();
                // Whenever perceptions are recomputed, this team's entries in the attack registry
                // are cleared as well.
                _attacks.Clear(_team);
            }
            for (int i = 0; i < _agents.Count; ++i)
            {
                _agents[i].Update();
            }
        }

        /// <summary>
        /// The previous unit is asked first. With fixedUnit set, only that unit may act, so a
        /// failure there returns null without trying any other agent. OnNextUnit runs for each
        /// agent in the ordered pass before its action is requested. The agent that acts is written
        /// back to _lastUnit, and _lastUnit is reset to null when no agent has an available action.
        /// </summary>
        public IAiAction GetNextAction(ref IUnitAi _lastUnit, bool fixedUnit, Action<IUnitAi> OnNextUnit)
        {
            IAiAction result = null;
            if (_lastUnit != null)
            {
                result = GetNextActionFor(_lastUnit, fixedUnit);
                if (result != null && result.IsAvaliableAction)
                {
                    return result;
                }
                if (fixedUnit)
                {
                    return null;
                }
            }
            // Priorities are formatted as eight zero-padded digits so that string order matches
            // numeric order for 0 to 99999999. For example, 7 becomes 00000007 and sorts before 12
            // as 00000012, whereas plain ToString would put "12" before "7".
            var orderedUnits = _agents
                .OrderBy(ai => ai.Unit.Squad)
                .ThenBy(ai => _calculator.GetPriority(ai.Unit).ToString("D8"));

            foreach (var unit in orderedUnits)
            {
                // The previous unit was already asked above, so it is not asked twice.
                if (unit == _lastUnit)
                {
                    continue;
                }
                if (OnNextUnit != null)
                {
                    OnNextUnit(unit);
                }
                
                result = GetNextActionFor(unit, fixedUnit);
                if (result != null && result.IsAvaliableAction)
                {
                    _lastUnit = unit;
                    return result;
                }
            }

            _lastUnit = null;

            return null;
        }

        /// <summary>
        /// Returns null for a missing, detached or dead unit. Unless fixedUnit is set, the squad is
        /// asked first and an available squad action wins; otherwise the unit's own action is used
        /// and its acting unit is activated. Any exception is logged as a warning and turned into
        /// null, so one failing agent does not stop the search in GetNextAction.
        /// </summary>
        private IAiAction GetNextActionFor(IUnitAi unitAi, bool fixedUnit)
        {
            if (unitAi == null || unitAi.Unit == null || unitAi.Unit.IgUnit == null || unitAi.Unit.IsDead)
            {
                return null;
            }

            try
            {
                IAiAction action = null;

                if (unitAi.Squad != null && !fixedUnit)
                {
                    action = unitAi.Squad.GetNextAction();

                    if (action != null && action.IsAvaliableAction)
                    {
                        _logger.Log("Squad #" + unitAi.Squad.Name + " created action \"" + action.GetType().Name + "\"");

                        return action;
                    }
                }
                action = unitAi.GetNextAction();

                if (action != null && action.IsAvaliableAction)
                {
                    _logger.Log("Unit #" + unitAi.Unit.Id + " created action \"" + action.GetType().Name + "\"");

                    if (action.Unit != null)
                    {
                        action.Unit.Activate();
                    }

                    return action;
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Handled exception in MainAi.GetNextAction(): " + e);
            }

            return null;
        }

        public void DrawGizmos()
        {
            foreach (var agent in _agents)
            {
                agent.DrawGizmos();
            }
        }

        private void RemoveDeadUnits()
        {
            _agents.RemoveAll(u => u.Unit.IsDead);
        }

        /// <summary>
        /// Each living agent with a Perception gets two passes. In the teammate pass, the inner
        /// loop starts at i1 + 1, so each pair is visited once and both directions are checked in
        /// that single visit. The enemy pass marks enemies that are in range and unobstructed as
        /// visible.
        /// </summary>
        private void UpdatePerceptions()
        {
            var enemies = _units.GetAliveEnemies(_team);

            for (int i1 = 0; i1 < _agents.Count; ++i1)
            {
                var ai = _agents[i1];
                var unit = ai.Unit;

                if (unit.IsDead) continue;
                if (ai.Perception == null) continue;

                ai.Perception.Update(_team);

                for (int i2 = i1 + 1; i2 < _agents.Count; ++i2)
                {
                    var otherAi = _agents[i2];
                    var otherUnit = otherAi.Unit;

                    if (otherUnit.IsDead) continue;
                    if (otherAi.Perception == null) continue;

                    IgUtils.Assert(unit.Team == otherUnit.Team);

                    // A unit that is not yet ReadyToFight is hurried when it sees a teammate that
                    // is panicking or burning; hurryUp2 is the same test with the roles swapped.
                    // For example, if unit is not ready and otherUnit burns within its range, only
                    // ai escalates, and only when the obstacle check below passes.
                    var hurryUp1 = false;
                    if (unit.PerceptionState != PerceptionState.ReadyToFight && unit.CheckInVisibilityRange(otherUnit))
                    {
                        if (otherUnit.IsInPanic() || otherUnit.IsBurning())
                        {
                            hurryUp1 = true;
                        }
                    }
                    var hurryUp2 = false;
                    if (otherUnit.PerceptionState != PerceptionState.ReadyToFight && otherUnit.CheckInVisibilityRange(unit))
                    {
                        if (unit.IsInPanic() || unit.IsBurning())
                        {
                            hurryUp2 = true;
                        }
                    }
                    if (hurryUp1 || hurryUp2)
                    {
                        // only visible units can hurry
                        if (unit.CheckNoAIObstacles(otherUnit))
                        {
                            if (hurryUp1) ai.Perception.EscalateState(PerceptionState.ReadyToFight);
                            if (hurryUp2) otherAi.Perception.EscalateState(PerceptionState.ReadyToFight);
                        }
                    }
                }

                // enemies is a deferred Where query, so it is filtered again against the current
                // IsDead each time this loop runs.
                foreach (var enemy in enemies)
                {
                    if (ai.Perception.EnemyJustAdded(enemy))  continue; //если видим его только что, пусть это буит сделвно при update - в PerceptionState.Partial
                    // тут не стоит переводить юнита в режим статус ready to fight
                    if (unit.CheckInVisibilityRange(enemy) && unit.CheckNoAIObstacles(enemy))
                    {
                        ai.Perception.SetVisible(enemy);
                    }
                }
            }
            // Cleared only after every agent has been processed.
            _needUpdatePerceptions = false;
        }

        public void NeedUpdatePerceptions()
        {
            _needUpdatePerceptions = true;
        }

        /// <summary>
        /// Collects the IgUnits of living agents that either share a squad with otherUnit or have
        /// it within visibility range with no obstacles in between. Squadmates count even when they
        /// cannot see it.
        /// </summary>
        public List<IgUnit> GetBeholders(IUnit otherUnit)
        {
            var beholders = new List<IgUnit>();
            for (int i1 = 0; i1 < _agents.Count; ++i1)
            {
                var unit = _agents[i1].Unit;

                if (unit.IsDead) continue;
                if ((!unit.InSameSquad(otherUnit)) && (!unit.CheckInVisibilityRange(otherUnit) || !unit.CheckNoAIObstacles(otherUnit))) continue;

                beholders.Add(unit.IgUnit);
            }
            return beholders;
        }
    }

}
