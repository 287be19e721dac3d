/*
 * When perception reports a beacon, returns a path-following move toward it. The path stops within
 * SuspiciousPointDistance of the beacon. The result is null if AP is below one move's cost, if the
 * unit is already that close, or if the path has no available steps.
 */
using UnityEngine;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class InvestigateBeacon : AbstractBehaviour, IServiceCreator
    {
        [DoNotSerialize]
        private IPathBuilder _pathBuilder;

        public override BehaviourType BehaviourType
        {
            get
            {
                return BehaviourType.InvestigateBeacon;
            }
        }

        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _pathBuilder = locator.FindService<IPathBuilder>();
        }

        public override IAiAction SelectAction()
        {
            if (UnitAi.Perception.HasBeacon())
            {
                var act = MoveToBeacon(UnitAi.Perception.GetBeacon());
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

        IAiAction MoveToBeacon(Vector3 pos)
        {
            var unit = UnitAi.Unit;
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            // Once inside SuspiciousPointDistance there is nothing left to do, so another
            // behaviour can act.
            if ((Vector3.Distance(unit.Position, pos) < Perception.SuspiciousPointDistance))
            {
                return null;
            }
            else
            {
                // The same distance serves as the path's stopping radius, so arrival matches the
                // check above.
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
    }
}
