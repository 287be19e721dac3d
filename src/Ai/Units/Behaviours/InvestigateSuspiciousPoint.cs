/*
 * Walks the unit toward the nearest suspicious point that perception reports, stopping within
 * SuspiciousPointDistance. On reaching it, the unit turns once per turn by 90 or 180 degrees. The
 * serialized _alreadyRotated flag is reset in OnNewTurn, so each turn allows one look-around.
 * Later calls in that turn return null while the unit stays near the point. The result is also
 * null when AP is below one move's cost or when no path step is available.
 */
using UnityEngine;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class InvestigateSuspiciousPoint : AbstractBehaviour, IServiceCreator
    {
        [DoNotSerialize]
        private IPathBuilder _pathBuilder;
        /// <summary>
        /// Serialized so that a save made mid-turn does not grant a second rotation.
        /// </summary>
        [Serialize]
        private bool _alreadyRotated;

        public override BehaviourType BehaviourType
        {
            get
            {
                return BehaviourType.InvestigateSuspiciousPoint;
            }
        }

        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _pathBuilder = locator.FindService<IPathBuilder>();
        }

        public override void OnNewTurn()
        {
            base.OnNewTurn();
            _alreadyRotated = false;
        }

        public override IAiAction SelectAction()
        {
            if (UnitAi.Perception.HasAnySuspiciousPoint())
            {
                var act = MoveToSuspiciousPoint(UnitAi.Perception.GetNearestSuspiciousPoint());
                if (act == null || !act.IsAvaliableAction)
                {
                    return null;
                }
                return act;
            }
            else
            {
                return null;
            }
        }

        IAiAction MoveToSuspiciousPoint(Vector3 pos)
        {
            var unit = UnitAi.Unit;
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            // Inside the radius, the first call of the turn rotates the unit and later calls
            // return null.
            if ((Vector3.Distance(unit.Position, pos) < Perception.SuspiciousPointDistance))
            {
                if (!_alreadyRotated)
                {
                    _alreadyRotated = true;
                    return LookAround();
                }

                return null;
            }
            else
            {
                // The path only needs to end within SuspiciousPointDistance of the point, matching
                // the arrival check.
                var path = _pathBuilder.BuildPathAt(unit, pos, Perception.SuspiciousPointDistance);
                if (path == null || path.stepsAvailable < 1)
                {
                    return null;
                }
                else
                {
                    return ActionFactory.CreateFollowPathAction(unit, path);
                }
            }
        }

        IAiAction LookAround()
        {
            // The integer Random.Range excludes its upper bound, so the multiplier is 1 or 2,
            // giving a 90 or 180 degree turn from the current angle.
            float angle = UnityEngine.Random.Range(1, 3) * 90;
            return ActionFactory.CreateLookAtAction(UnitAi.Unit, UnitAi.Unit.Angle + angle);
        }
    }
}
