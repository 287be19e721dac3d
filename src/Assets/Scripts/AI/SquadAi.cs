/*
 * Groups unit AIs into a named squad and, on each Update, first drops dead members and then gives
 * every member a role. Members get attack roles when any of them knows of targets. Without targets
 * they get patrol leader and member roles along a route, and without a route they get no role at
 * all. Init must run before AddRange or Update, because it fetches the logger, the action factory
 * and the route. After a save is loaded, OnDeserialized fetches only the logger and factory again,
 * while the route and leader come from the save. Update's out flag reports whether dead units were
 * removed or roles changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Roles;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Squad
{
    [SaveGameSerialize]
    public class SquadAi : ISquad
    {
        [DoNotSerialize]
        private ILogger _logger;

        [Serialize]
        private readonly List<IUnitAi> _units = new List<IUnitAi>();

        /// <summary>
        /// Members whose perception reported changed targets during the last GatherTargets call.
        /// The list is cleared and refilled there, and AssignTargetsByPriority reads it to pick the
        /// last argument of GetPriorityKnownTarget.
        /// </summary>
        [DoNotSerialize]
        private readonly List<IUnit> updateTargets = new List<IUnit>();

        [DoNotSerialize]
        private ActionFactory _actionFactory;


        /// <summary>
        /// Public table of squad names; its last entry is the exact name that GetNextAction checks
        /// for.
        /// </summary>
        [DoNotSerialize]
        public static readonly string[] SquadNames = {
            @"Alpha",        @"Bravo",   @"Charlie",
            @"Delta",        @"Echo",    @"Foxtrot",
            @"Golf",         @"Hotel",   @"India",  
            @"Juliet",       @"Kilo",    @"Lima",   
            @"Mike",         @"November", @"Oscar",  
            @"Papa",         @"Quebec",  @"Romeo",  
            @"Sierra",       @"Tango",   @"Uniform",
            @"Victor",       @"Whiskey", @"X-ray",  
            @"Yankee",       @"Zulu",    @"Turretes",
            @"OneTimeActionSquad",
        };

        [Serialize]
        private IgPatrolRoute _route;

        /// <summary>
        /// Member whose patrol leader role the others follow. Null means a leader must be chosen
        /// again on the next patrol step; SetRoute and RemoveUnit reset it.
        /// </summary>
        [Serialize]
        private IUnitAi _leader;

        [Serialize]
        public string Name { get; private set; }

        public SquadAi()
        {
        }

        public SquadAi(string name)
        {
            Name = name;
        }

        public IEnumerable<IUnitAi> Units
        {
            get { return _units; }
        }

        public void Init(IServiceLocator locator)
        {
            _logger = locator.FindService<ILogger>();
            _actionFactory = locator.FindService<ActionFactory>();
            // The route is looked up by Name, so Name must be set before Init. If the provider
            // finds no route, _route stays null and Update clears roles instead of patrolling when
            // there are no targets.
            SetRoute(locator.FindService<ISquadRouteProvider>().FindRouteForSquad(Name));
        }

        /// <summary>
        /// Unlike Init, this does not look up the route again, so the route and leader loaded from
        /// the save are kept.
        /// </summary>
        public void OnDeserialized(IServiceLocator locator)
        {
            _logger = locator.FindService<ILogger>();
            _actionFactory = locator.FindService<ActionFactory>();
        }     


        public void SetRoute(IgPatrolRoute route)
        {
            _route = route;
            // Clearing the leader makes the next patrol update choose a leader and hand out roles
            // for the new route.
            _leader = null;
        }

        public void AddUnit(IUnitAi unitAi)
        {
            // A duplicate throws, so in AddRange the units before the duplicate stay added and the
            // ones after it are never reached.
            if (_units.Contains(unitAi))
                throw new AiException(string.Concat(@"Unit #", unitAi.Unit.Id, @" already added to squad ", Name));

            _units.Add(unitAi);
            unitAi.Squad = this;
            // A unit joining a squad that has a leader follows it at once; otherwise its role is
            // left as it was until the next Update.
            if (_leader != null)
            {
                unitAi.Role = new PatrolMemberRole(_leader.Unit);
            }
        }

        public void RemoveUnit(IUnitAi unitAi)
        {
            _units.Remove(unitAi);
            unitAi.Squad = null;
            // Losing the leader makes the next patrol step choose a new one.
            if (_leader == unitAi)
            {
                _leader = null;
            }
        }

        public void AddRange(IEnumerable<IUnitAi> units)
        {
            foreach (var unitAi in units)
                AddUnit(unitAi);

            // The sequence is enumerated a second time here to count it, and _logger must already
            // be set by Init or OnDeserialized.
            _logger.Log(units.Count().ToString() + @" units added to squad " + Name);
        }

        public void Update(IUnit lastUnit, out bool result)
        {
            result = false;
            // The flag starts as whether dead units were removed, and each branch below ORs in its
            // own change, so a removal is still reported.
            result = RemoveDead();

            // A squad that is empty, including one just emptied by removing the dead, does nothing
            // more.
            if (!_units.Any())
                return;

            var targets = GatherTargets().ToList();

            if (targets.Any())
            {
                // A dead leader that was not in dummy mode takes this first branch and is only
                // cleared. AssignPatrolRolesForDummies runs only for a dead leader that is still
                // in dummy mode.
                if (_leader != null && _leader.Unit.DummyMode == false)
                {
                    // Если в отряде появился "не манекен", то назначим ему роль
                    // Если роль установится, то на следующий апдейт он перепройдет сам
                    _leader = null;
                }
                else if (_leader != null && _leader.Unit.IsDead)
                {
                    // Если лидер умер, то назначим другого лидера
                    result = AssignPatrolRolesForDummies() || result;
                }
                // Attack roles are handed out on every update that has targets, after any leader
                // change above.
                result = AssignTargetsByPriority(targets, lastUnit) || result;
            }
            else if (_route != null)
            {
                // Patrolling happens only when no member knows of any target and a route exists.
                result = DoPatrol() || result;
            }
            else
            {
                result = RemoveRoles() || result;
            }
        }

        /// <summary>
        /// Reports a change only if at least one member had a role, so a squad with no roles
        /// returns false.
        /// </summary>
        private bool RemoveRoles()
        {
            bool needUpdate = false;
            foreach (var unitAi in Units)
            {
                needUpdate = unitAi.Role != null || needUpdate;
                unitAi.Role = null;
            }
            return needUpdate;
        }

        private bool DoPatrol()
        {
            // A dummy-mode leader also passes this check, so a squad led by a dummy reassigns
            // patrol roles on every update. A live, calm, non-dummy leader keeps the existing
            // roles and false is returned.
            return (_leader == null || _leader.Unit.IsDead || _leader.Unit.IsInPanic() || _leader.Unit.DummyMode) && AssignPatrolRoles();
        }

        private bool AssignPatrolRoles()
        {

            var needUpdate = false;

            // Выбор лидера
            var prevLeader = _leader;
            // A dummy-mode member is always preferred as leader, the first one in list order.
            _leader = Units.FirstOrDefault(u => u.Unit.DummyMode);
            needUpdate = prevLeader != _leader;

            if (_leader == null)
            {
                foreach (var unitAi in Units)
                {
                    if (unitAi.Unit.IsInPanic()) continue;
                    if (_leader == null)
                    {
                        _leader = unitAi;
                    }
                    else
                    {
                        // An ActionPriority below zero counts as none, and when either side has
                        // one, the lowest non-negative value wins. For example, a leader at 3 and
                        // a candidate at 1 switches to the candidate, while a leader at -1 and a
                        // candidate at 2 keeps the leader. Only when neither has a priority does
                        // the smaller MaxMovementDistance win.
                        if (_leader.Unit.ActionPriority >= 0 || unitAi.Unit.ActionPriority >= 0)
                        {
                            // у кого то еще есть приоритет
                            if (unitAi.Unit.ActionPriority >= 0 && unitAi.Unit.ActionPriority < _leader.Unit.ActionPriority)
                            {
                                // у текущего меньше приоритет, делаем лидером его
                                _leader = unitAi;
                            }
                        }
                        else
                        {
                            // выбирать по скорости
                            if (unitAi.Unit.MaxMovementDistance < _leader.Unit.MaxMovementDistance)
                            {
                                _leader = unitAi;
                            }

                        }
                    }
                }

                // If every member is panicking there is no leader, no roles are set, and the next
                // patrol update tries again.
                if (_leader == null)
                {
                    return false;
                }

                // A newly chosen leader always counts as a change.
                needUpdate = true;
            }

            if (_leader.Role == null || _leader.Role is PatrolLeaderRole == false)
            {
                needUpdate = true;
            }

            // Roles are replaced with new objects even when their type is the same; needUpdate
            // tracks only changes of role type.
            _leader.Role = new PatrolLeaderRole(this, _route);

            foreach (var unitAi in Units)
            {
                if (unitAi == _leader) continue;
                if (unitAi.Role == null || unitAi.Role is PatrolMemberRole == false)
                {
                    needUpdate = true;
                }
                // Every other member follows the leader, including members in panic.
                unitAi.Role = new PatrolMemberRole(_leader.Unit);
            }

            return needUpdate;
        }

        private bool AssignPatrolRolesForDummies()
        {          
            var prevLeader = _leader;
            var needUpdate = false;

            // The first dummy is chosen, or if there is none, the first member not in panic.
            _leader = Units.FirstOrDefault(u => u.Unit.DummyMode);

            // если не выбовался лидер, то это не манекен, выбираем на роль лидера не манекена
            if (_leader == null)
                _leader = Units.FirstOrDefault(u => !u.Unit.IsInPanic());

            needUpdate = prevLeader != _leader;

            // если лидер не манекен, выходим - всем раздадут роли по пробитию директ оффера
            if (_leader == null || !_leader.Unit.DummyMode) return needUpdate;


            if (_leader.Role == null || _leader.Role is PatrolLeaderRole == false)
            {
                needUpdate = true;
            }

            _leader.Role = new PatrolLeaderRole(this, _route);

            // Only dummy-mode members are made to follow; members not in dummy mode keep whatever
            // role they have.
            foreach (var unitAi in Units)
            {
                if (unitAi == _leader || !unitAi.Unit.DummyMode) continue;
                if (unitAi.Role == null || unitAi.Role is PatrolMemberRole == false)
                {
                    needUpdate = true;
                }
                unitAi.Role = new PatrolMemberRole(_leader.Unit);
            }

            return needUpdate;
        }

        private bool AssignTargetsByPriority(IEnumerable<IUnit> targets, IUnit lastUnit)
        {
            bool needUpdate = false;

            foreach (var unitAi in Units)
            {
                // With lastUnit set, only that unit is considered, and every other member loses
                // its role, so attack roles go out one unit at a time.
                if (lastUnit != null && unitAi.Unit != lastUnit)
                {
                    if (unitAi.Role != null)
                    {
                        unitAi.Role = null;
                    }
                    continue;
                }

                // Dummies, the three listed behaviour types and units already moving to
                // destination points keep their current role.
                if (unitAi.Unit.DummyMode) continue;

                if (unitAi.Unit.BehaviourType == BehaviourType.Otello) continue;
                if (unitAi.Unit.BehaviourType == BehaviourType.AttackFromSmoke) continue;
                if (unitAi.Unit.BehaviourType == BehaviourType.OpenDoor) continue;

                if (unitAi.Unit.DestinationPoints != null) continue;

                IUnit target;
                IgCoord firepoint;
                if (lastUnit == null)
                {
                    // The last argument is true only for members that GatherTargets recorded in
                    // updateTargets during this update. In the lastUnit case below it is always
                    // true.
                    target = unitAi.Perception.GetPriorityKnownTarget(out firepoint, targets, unitAi.Unit == lastUnit || updateTargets.Find(obj => obj == unitAi.Unit) != null);
                }
                else
                {
                    target = unitAi.Perception.GetPriorityKnownTarget(out firepoint, targets, true);
                }
                var attackRole = unitAi.Role as AttackRole;

                // An unchanged target and firepoint keep the existing role object and add no
                // change.
                if (attackRole != null && attackRole.Target == target && firepoint == attackRole.Firepoint) continue;
                // Only a unit that had no attack role sets the flag; retargeting an existing
                // attack role replaces it without reporting a change by itself.
                needUpdate = needUpdate || attackRole == null;
                unitAi.Role = new AttackRole(target, firepoint);
            }

            return needUpdate;
        }

        public IEnumerable<IUnit> GatherTargets()
        {
            // The list is cleared on every call, so it reflects only the current gathering.
            updateTargets.Clear();
            var list = new List<IUnit>();

            // запоминаем цел всего отряда
            foreach (var unitAi in Units)
            {
                bool added = false;

                if (unitAi.Perception.TargetsChanged)
                {
                    updateTargets.Add(unitAi.Unit);
                    added = true;
                }

                foreach (var t in unitAi.Perception.GetKnownTargets())
                {
                    // Targets are de-duplicated by membership and kept in the order members first
                    // report them.
                    if (!list.Contains(t))
                        list.Add(t);
                }

                if (!added && unitAi.Perception.TargetsChanged)
                {
                    updateTargets.Add(unitAi.Unit);
                }

            }

            // сохраняем, исключаем бойцов,сидящих в дыму
            var tmp = list.Where(t => !t.IsInSmoke()).ToList();
            // Targets in smoke are dropped only if at least one target is outside smoke. For
            // example, A in smoke and B gives [B], while only A gives [A].
            if (tmp.Count > 0)
                list = tmp;

            return list;
        }

        public bool HasAnyTarget()
        {
            if (Units == null)
                return false;

            foreach (var unitAi in Units)
            {
                // Null and dead members are skipped; the first living member whose perception has
                // a target ends the search.
                if (unitAi != null && !unitAi.Unit.IsDead
                    && unitAi.Perception.HasAnyTarget())
                    return true;
            }

            return false;
        }

        private bool RemoveDead()
        {
            // Dead members are detached from the squad before they are removed, so they no longer
            // point back at it.
            foreach (var u in _units)
            {
                if (u.Unit.IsDead)
                    u.Squad = null;
            }

            var count = _units.RemoveAll(u => u.Unit.IsDead);

            if (count > 0)
            {
                _logger.Log(count + @" dead units removed from squad " + Name);
                return true;
            }

            return false;
        }

        // для тестирование будем гененрить отдельное поведение для любой группы юнитов с именем равным нему
        // например "OneTimeActionSquad"
        public IAiAction GetNextAction()
        {
            // Every squad without this exact name returns null here.
            if (Name != "OneTimeActionSquad")
                return null;

            IAiAction[] actions = null;
            foreach (IUnitAi ua in Units)
            {
                var act = ua.GetNextAction();

                // Members without an action are skipped, so actions stays null when no member has
                // one.
                if (act == null) continue;
                IgUtils.ArrayAppend(ref actions, act);
            }
            
            if (actions == null)
                return null;
            
            // A single action activates its own unit and is returned as is, with no group action.
            if (actions.Length == 1)
            {
                actions[0].Unit.Activate();
                return actions[0];
            }

            // For several actions, no ally is kept active and the camera looks at the mean
            // position of the acting units; for example, units at x=0 and x=4 give x=2.
            IgCombat.i.activeAlly = null;
            Vector3 position = Vector3.zero;
            foreach (var iAiAction in actions)
            {
                position += iAiAction.Unit.Position;
            }

            position *= 1f / actions.Length;

            // In turbo mode the camera is left where it is.
            if (!IgCombat.i.turboMode)
            {
                IgCamera.instance.StopThreads().AddThread(new IgCameraLookAt(position), new IgCameraUserControl());
            }
            return _actionFactory.CreateGroupAction(actions);
        }

    }
}
