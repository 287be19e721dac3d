/*
 * Holds a unit in place for a fixed time. Execute starts the wait, and each Update subtracts the
 * frame's delta time from the remaining time until it drops below zero.
 */
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;


namespace LORROTEC.FendeTia.Ai.Actions
{
    [SaveGameSerialize]
    public class WaitAction : IAiAction
    {
        /// <summary>
        /// Counts down in place, so it always holds the remaining time, and that is what a saved
        /// game stores.
        /// </summary>
        [Serialize]
        private float time;

        public WaitAction()
        {
        }

        public WaitAction(IUnit _unit, float _time)
        {
            Unit = _unit;
            time = _time;
        }

        [Serialize]
        public AiActionState State { get; protected set; }

        public bool Finished
        {
            get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        public bool Grouped
        {
            set { }
        }

        public bool IsAvaliableAction
        {
            get { return true; }
        }

        public void Execute()
        {
            State = AiActionState.InProgress;
        }

        public void Update()
        {
            if (State == AiActionState.InProgress)
            {
                // A time of zero ends the wait on the first Update that has a positive frame
                // delta.
                time -= Time.deltaTime;
                // A dead unit takes priority over elapsed time.
                if (Unit.IsDead)
                {
                    State = AiActionState.UnitKilled;
                }
                else if (time < 0)
                {
                    State = AiActionState.SuccessfullyCompleted;
                }
            }
        }

        public void Interrupt()
        {
        }

        public void DrawGizmos()
        {
        }
    }
}
