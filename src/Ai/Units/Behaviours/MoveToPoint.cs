/*
 * Moves the unit toward a fixed, serialized Destination, capped at MaxDistance steps per action,
 * unless Paused is set.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class MoveToPoint : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.MoveToPoint; } }

        [Serialize]
        public Vector3 Destination
        {
            get;
            set;
        }

        [Serialize]
        public bool Paused
        {
            get;
            set;
        }

        [Serialize]
        public int MaxDistance
        {
            get;
            set;
        }

        public override IAiAction SelectAction()
        {
            // A MaxDistance of 0 disables movement just as Paused does.
            if (Paused || MaxDistance == 0)
            {
                return null;
            }

            var unit = UnitAi.Unit;
            // Needs enough AP for at least one step and stops once AiUtils.UnitAt reports the unit
            // at Destination; an unavailable action is returned as null.
            if (unit.Ap >= unit.MoveCost && !AiUtils.UnitAt(UnitAi.Unit, Destination))
            {
                MoveToPointAction action = ActionFactory.CreateMoveAction(unit, Destination, MaxDistance);
                if (action == null || !action.IsAvaliableAction)
                {
                    return null;
                }
                return action;
            }
            return null;
        }
    }
}
