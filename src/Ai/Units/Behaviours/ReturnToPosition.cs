/*
 * Brings the unit back to a return point held by its perception: it builds a path that ends within
 * half a unit of the point and follows it. The point is cleared once the unit is that close.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class ReturnToPosition : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.ReturnToPosition; } }

        [DoNotSerialize]
        private IPathBuilder _pathBuilder;

        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _pathBuilder = locator.FindService<IPathBuilder>();
        }

        public override IAiAction SelectAction()
        {
            if (UnitAi.Perception.HasReturnPoint())
            {
                IAiAction action =  MoveToReturnPoint(UnitAi.Perception.GetReturnPoint());
                if (action == null || !action.IsAvaliableAction)
                {
                    return null;
                }
                return action;
            }
            return null;
        }

        private IAiAction MoveToReturnPoint(Vector3 pos)
        {
            IUnit unit = UnitAi.Unit;
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            // The same half unit both ends the return, which resets the point, and serves as the
            // tolerance passed to the path builder.
            const float maxRange = 0.5f;
            if (Vector3.Distance(unit.Position, pos) < maxRange)
            {
                UnitAi.Perception.ResetReturnPoint();
                return null;
            }

            IgCombat.PathDetails path = _pathBuilder.BuildPathAt(unit, pos, maxRange);

            // No path, or a path with no available step, gives no action, and the return point
            // stays set for later calls.
            if (path == null || path.stepsAvailable < 1)
            {
                return null;
            }
            
            return ActionFactory.CreateFollowPathAction(unit, path);
        }
    }
}
