/*
 * Walks a unit along a patrol route one waypoint at a time, and fires a FinishBehavior event when,
 * after advancing, it still stands on the current waypoint, as at the end of an open route. A unit
 * that leads a squad waits for members who fall behind and caps its step budget at the least
 * movement any other member has left. Steps are counted per turn and given back on interruption,
 * and three failed path builds in a row skip to the next waypoint.
 */
using System.Linq;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Squad;
using LORROTEC.FendeTia.Ai.Units.Roles;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class Patrol : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.Patrol; } }
        /// <summary>
        /// Horizontal distance below which the unit counts as standing on a waypoint: just over one
        /// unit.
        /// </summary>
        const float SwitchDistance = 1.000001f;
        const int MaxTryBuildPath = 3;

        [Serialize]
        private int _distanceOnThisTurn;

        [Serialize]
        private int _tryBuildPathCount;

        public IgPatrolRoute Route
        {
            get
            {
                // Uses the unit's own route, and otherwise the route of its PatrolLeaderRole.
                return UnitAi.Unit.Route ??
                    ((PatrolLeaderRole) UnitAi.Role).Route;
            }
        }

        /// <summary>
        /// Index into Route.Points of the waypoint the unit is walking to.
        /// </summary>
        [Serialize]
        private int nextWaypoint;
        private Vector3 Destination
        {
            get { return Route.Points[nextWaypoint]; }
        }

        public override void OnNewTurn()
        {
            base.OnNewTurn();
            _distanceOnThisTurn = 0;
        }
        
        /// <summary>
        /// Counts consecutive calls that found the squad spread out; the third such call resets it
        /// and moves anyway.
        /// </summary>
        [Serialize]
        private int needOtherCounter;

        public override IAiAction SelectAction()
        {
            // E.g. spread out on three calls in a row: the counter reaches 1 and waits, reaches 2
            // and waits, then resets to 0 and the unit moves.
            if (NeedToWaitOthers())
            {
                needOtherCounter++;
                if (needOtherCounter > 2)
                {
                    needOtherCounter = 0;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                needOtherCounter = 0;
            }
            
            int maxDistance = GetMaxDistance();
            if (maxDistance == 0)
            {
                return null;
            }

            IUnit unit = UnitAi.Unit;
            // Advances first, so arriving at a waypoint retargets the next one in the same call;
            // if the unit is still on Destination afterwards, the route has nothing further to
            // walk to.
            CheckSwitchNextWaypoint();
            MoveToPointAction action;
            if (UnitAt(unit, Destination))
            {
                var finishEvent = new IgGameEvent.FinishBehavior();
                finishEvent.unit = UnitAi;
                IgGameEventDispatcher.Fire(finishEvent);
                return null;
            }else if (unit.Ap >= unit.MoveCost && !UnitAt(UnitAi.Unit, Destination))
            {
                action = ActionFactory.CreateMoveAction(unit, Destination, maxDistance);
                if (action != null && action.IsAvaliableAction)
                {
                    _distanceOnThisTurn += action.stepsAvailable;
                    // A successful build resets the count of failed attempts.
                    _tryBuildPathCount = 0;
                    action.createdByBehavior = this;
                    return action;
                }
                else
                {
                    // After MaxTryBuildPath (3) failures in a row, the waypoint is skipped.
                    _tryBuildPathCount++;
                    if(_tryBuildPathCount >= MaxTryBuildPath) {
                        SwitchNextWaypoint();
                    }
                    return null;
                }

            }
            
            return null;
        }

        /// <summary>
        /// Compares x and z only, so height differences are ignored.
        /// </summary>
        private static bool UnitAt(IUnit unit, Vector3 pos)
        {
           var unitPos = unit.Position;
           return Vector2.Distance(new Vector2(unitPos.x, unit.Position.z), new Vector2(pos.x, pos.z))
               < SwitchDistance;
        }

        void CheckSwitchNextWaypoint()
        {
            if (UnitAt(UnitAi.Unit, Destination)) 
            {
                SwitchNextWaypoint();
            }
        }

        /// <summary>
        /// On an open route the last index is kept, so the unit stays on it and SelectAction fires
        /// the finish event.
        /// </summary>
        void SwitchNextWaypoint()
        {
            if (nextWaypoint < Route.Points.Length - 1)
            {
                nextWaypoint++;
                _tryBuildPathCount = 0;
            }
            else if (Route.Closed)
            {
                nextWaypoint = 0;
                _tryBuildPathCount = 0;
            }
        }

        /// <summary>
        /// True when any other squad member is more than FollowUnitAction.AcceptableDistance + 1
        /// cells away by Manhattan distance; units in DummyMode or without a squad never wait.
        /// </summary>
        private bool NeedToWaitOthers()
        {
            if (UnitAi.Unit.DummyMode)
                return false;
            ISquad squad = GetSquad();
            if (squad == null)
                return false;

            int maxDistance = 0;
            IUnit unit = UnitAi.Unit;

            foreach (IUnitAi ai in squad.Units)
            {
                if (unit == ai)
                    continue;

                int distance = unit.Coord.ManhattanDistance(ai.Unit.Coord);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                }
            }

            return maxDistance > FollowUnitAction.AcceptableDistance + 1;
        }
        
        /// <summary>
        /// Starts from the unit's own remaining budget and lowers it to the smallest
        /// MovementDistanceAvailable among the other squad members; e.g. 6 left, with members at 4
        /// and 7, gives 4.
        /// </summary>
        private int GetMaxDistance()
        {
            int maxDistance = Route.RealMaxMovementSpeed - _distanceOnThisTurn;
            if (maxDistance <= 0)
            {
                return 0;
            }

            ISquad squad = GetSquad();
            if (squad == null)
            {
                return maxDistance;
            }

            if (UnitAi.Unit.DummyMode)
                return maxDistance;

            int squadMaxDistance = maxDistance;
            foreach (IUnitAi unitAi in squad.Units.Where(u => u != UnitAi.Unit))
            {
                if (unitAi.Unit.MovementDistanceAvailable < squadMaxDistance)
                {
                    squadMaxDistance = unitAi.Unit.MovementDistanceAvailable;
                }
            }

            return squadMaxDistance;
        }

        private ISquad GetSquad()
        {
            var leader = UnitAi.Role as PatrolLeaderRole;
            if (leader != null)
            {
                return leader.Squad;
            }
            
            return null;
        }

        public override void OnActionInterrupted(IAiAction action)
        {
            var moveAction = action as MoveToPointAction;
            if (moveAction == null)
            {
                return;
            }

            OnInterruptedPath(moveAction.interruptedStep);
        }

        /// <summary>
        /// Gives back the interrupted step count, clamped at 0.
        /// </summary>
        private void OnInterruptedPath(int p)
        {
            _distanceOnThisTurn -= p;
            if (_distanceOnThisTurn < 0)
                _distanceOnThisTurn = 0;
        }
    }
}
