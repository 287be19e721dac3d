/*
 * Turns a unit toward a point, given either directly or as a yaw angle, and succeeds once the unit
 * is no longer busy. Execute issues the turn immediately. Update reports UnitKilled if the unit
 * dies before that.
 */
using System;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    [SaveGameSerialize]
    public class LookAtAction : IAiAction
    {
        public LookAtAction()
        {
        }

        public LookAtAction(IUnit unit, float targetAngle)
        {
            Unit = unit;
            // Unit has to be assigned before this call, because CalcLookAt reads its position.
            LookAt = CalcLookAt(targetAngle);
            State = AiActionState.NotStarted;
        }

        public LookAtAction(IUnit unit, Vector3 target)
        {
            Unit = unit;
            LookAt = target;
            State = AiActionState.NotStarted;
        }

        #region IAiAction Members

        public bool IsAvaliableAction
        {
            get { return true; }
        }

        /// <summary>
        /// Converts the yaw into a direction and places the look point five units away from the
        /// unit's position at construction. Later movement of the unit does not update this point.
        /// </summary>
        private Vector3 CalcLookAt(float targetAngle)
        {
            return Unit.Position + IgMath.YawToDirection(targetAngle) * 5.0f;
        }

        [Serialize]
        public AiActionState State { get; private set; }

        public bool Grouped
        {
            set { }
        }

        public bool Finished
        {
            get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        [Serialize]
        public Vector3 LookAt { get; private set; }

        public void Execute()
        {
            Unit.LookAt(LookAt);
            State = AiActionState.InProgress;
        }

        public void Update()
        {
            if (State != AiActionState.InProgress)
                return;
            if (Unit.IsDead)
            {
                State = AiActionState.UnitKilled;
                return;
            }
            if (!Unit.IsBusy())
            {
                State = AiActionState.SuccessfullyCompleted;
            }
        }

        /// <summary>
        /// This action cannot be interrupted, so calling this throws.
        /// </summary>
        public void Interrupt()
        {
            throw new NotSupportedException();
        }

        public void DrawGizmos()
        {
            UnityEngine.Gizmos.DrawLine(Unit.Position, LookAt);
        }
        #endregion
    }
}
