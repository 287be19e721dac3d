/*
 * Chooses which behaviour a unit AI should run by walking a fixed priority list of unit and
 * perception states, and asks the behaviour factory for a new instance only when the chosen type
 * differs from the current one. Init must run first to obtain the factory, and UnitAi must be set
 * before CheckForBehaviourUpdate.
 */
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units.Roles;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class UnitBehaviourSwitcher : IInitializableService, IServiceCreator
    {
        [DoNotSerialize]
        private IBehaviourFactory _factory;

        [Serialize]
        public IUnitAi UnitAi { get; set; }

        public void Init(IServiceLocator locator)
        {
            _factory = locator.FindService<IBehaviourFactory>();
        }

        /// <summary>
        /// Null means keep the current behaviour; otherwise the result is a new behaviour the
        /// caller has to install, since this method does not change UnitAi.
        /// </summary>
        public IBehaviour CheckForBehaviourUpdate()
        {
            BehaviourType newBehaviourType = DetermineBehaviourType();
            if (UnitAi.Behaviour != null && UnitAi.Behaviour.BehaviourType == newBehaviourType)
            {
                return null;
            }

            IBehaviour newBehaviour = _factory.CreateBehaviourByType(newBehaviourType);

            return newBehaviour;
        }

        /// <summary>
        /// Order decides priority: panic, beacon control and a closed door override every unit
        /// type, then the fixed Depredator, Otello and AttackFromSmoke types, then targets,
        /// suspicious points, destinations, patrol roles and return points, with the unit's own
        /// type as the fallback.
        /// </summary>
        private BehaviourType DetermineBehaviourType()
        {
            if (UnitAi.Unit.IsInPanic())
            {
                return BehaviourType.Panic;
            }

            var beacon = UnitAi.Perception.IsControlledByBeacon();
            if (beacon)
            {
                return BehaviourType.InvestigateBeacon;
            }

            if (UnitAi.Perception.GetDoorToOpen() != null)
            {
                if (UnitAi.Perception.GetDoorToOpen().isClosed)
                {
                    return BehaviourType.OpenDoor;
                }
                else
                {
                    // A door that is already open is forgotten here, so this check changes
                    // perception even when a later rule wins.
                    UnitAi.Perception.SetDoorToOpen(null);
                }
            }

            if (UnitAi.Unit.BehaviourType == BehaviourType.Depredator)
            {
                return BehaviourType.Depredator;
            }

            if (UnitAi.Unit.BehaviourType == BehaviourType.Otello)
            {
                return BehaviourType.Otello;
            }

            if (UnitAi.Unit.BehaviourType == BehaviourType.AttackFromSmoke)
            {
                return BehaviourType.AttackFromSmoke;
            }

            // Targets known to the squad or to this unit only matter for units not in dummy mode
            // and without destination points; a Hunter then switches to StraightforwardAttack,
            // other types keep their own.
            if ((UnitAi.Squad != null && UnitAi.Squad.HasAnyTarget()) || UnitAi.Perception.HasAnyTarget())
            {
                if (!UnitAi.Unit.DummyMode && (UnitAi.Unit.DestinationPoints == null))
                {
                    if (UnitAi.Unit.BehaviourType == BehaviourType.Hunter)
                    {
                        return BehaviourType.StraightforwardAttack;
                    }

                    if (UnitAi.Unit.BehaviourType == BehaviourType.Depredator)
                    {
                        return BehaviourType.StraightforwardAttack;
                    }

                    return UnitAi.Unit.BehaviourType;
                }
            }

            if (UnitAi.Perception.HasAnySuspiciousPoint())
            {
                return BehaviourType.InvestigateSuspiciousPoint;
            }

            if (UnitAi.Unit.BehaviourType == BehaviourType.Hunter)
            {
                return BehaviourType.Hunter;
            }

            if (UnitAi.Unit.DestinationPoints != null)
            {
                return BehaviourType.MoveToDestinationPoint;
            }

            object route = UnitAi.Unit.Route;

            // A leader role or a route alone is enough for Patrol; a member without either follows
            // its leader.
            if (UnitAi.Role is PatrolLeaderRole || route != null)
            {
                return BehaviourType.Patrol;
            }
            else if (UnitAi.Role is PatrolMemberRole)
            {
                return BehaviourType.FollowLeader;
            }


            if (UnitAi.Perception.HasReturnPoint())
            {
                return BehaviourType.ReturnToPosition;
            }

            return UnitAi.Unit.BehaviourType;
        }
    }
}
