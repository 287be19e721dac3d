/*
 * Walks a unit along a precomputed path and tracks the outcome; subclasses only supply the path.
 * The path is usable up to node index stepsAvailable, which Execute turns into a world Destination
 * before handing the path to the unit. Update waits while the unit is busy and then sorts out the
 * result: arrival, too little AP, or the follow-path task vanishing from the unit's queue. That
 * last case is also reported to the behaviour that created the action.
 */
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;


namespace LORROTEC.FendeTia.Ai.Actions
{
    [SaveGameSerialize]
    public class ExecutePathAction : IAiAction
    {
        /// <summary>
        /// May be null when the builder found nothing. The path properties at the end return
        /// defaults in that case.
        /// </summary>
        [Serialize]
        protected IgCombat.PathDetails _pathDetails;

        /// <summary>
        /// Optional. When set, it is told about interruptions in Update.
        /// </summary>
        [Serialize]
        public IBehaviour createdByBehavior = null;

        public ExecutePathAction()
        {
        }

        public ExecutePathAction(IUnit unit, IgCombat.PathDetails pathDetails)
        {
            _pathDetails = pathDetails;
            Unit = unit;
            State = AiActionState.NotStarted;
        }

        #region IAiAction Members
        public bool IsAvaliableAction
        {
            get
            {
                // A path needs at least two nodes and at least one available step.
                return Unit != null
                && _pathDetails != null
                && _pathDetails.path.Length > 1
                && _pathDetails.stepsAvailable > 0;
            }
        }


        [Serialize]
        public AiActionState State { get; protected set; }

        public bool Finished
        {
            get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
        }

        [Serialize]
        public IUnit Unit { get; protected set; }

        public bool Grouped
        {
            set { }
        }

        [Serialize]
        public Vector3 Destination { get; private set; }

        public void Execute()
        {
            if (!IsAvaliableAction)
            {
                State = AiActionState.Interrupted;
                return;
            }

            // The last reachable node is path[stepsAvailable]. With a five-node path and
            // stepsAvailable 2, the unit stops at path[2].
            Destination = IgSingletonMonoBehaviour<IgGame>.instance.graph.
                GetNodePosition(_pathDetails.path[_pathDetails.stepsAvailable]);

            if (Unit.TryToFollowPath(_pathDetails))
            {
                State = AiActionState.InProgress;
            }
            else
            {
                State = AiActionState.Interrupted;
            }
        }

        public void Update()
        {
            if (State == AiActionState.InProgress)
            {
                if (Unit.IsDead)
                {
                    State = AiActionState.UnitKilled;
                    return;
                }
                if (Unit.IsBusy())
                    return;
                // Arrival is checked before AP, so a unit that reaches its destination with no AP
                // left still succeeds.
                if (UnitArrived())
                {
                    State = AiActionState.SuccessfullyCompleted;
                    return;
                }
                if (Unit.Ap < Unit.MoveCost)
                {
                    State = AiActionState.NoMoreAp;
                    return;
                }
                if (WasInterrupted())
                {
                    State = AiActionState.Interrupted;
                    if (createdByBehavior != null
                        && Unit != null && _pathDetails != null
                        && IgSingletonMonoBehaviour<IgGame>.isInstantiated)
                    { createdByBehavior.OnActionInterrupted(this); }
                }
            }
        }

        /// <summary>
        /// Counts how many of the available steps were left unwalked: it finds the unit's current
        /// node in the path and subtracts that index from stepsAvailable. With stepsAvailable 4 and
        /// the unit on path[1], the result is 3. A node at or past the limit gives 0.
        /// </summary>
        public int interruptedStep
        {
            get
            {
                if (Unit != null
                    && _pathDetails != null
                    && IgSingletonMonoBehaviour<IgGame>.isInstantiated)
                {
                    int stepAvailible = _pathDetails.stepsAvailable;
                    int pathNodeIndex = IgSingletonMonoBehaviour<IgGame>.instance.graph.FindNodeIndexAt(Unit.Position);
                    int pathTotalNodes = IgUtils.ArrayGetIndexOf(_pathDetails.path, pathNodeIndex);
                    if (stepAvailible > pathTotalNodes)
                    {
                        return stepAvailible - pathTotalNodes;
                    }
                    else return 0;
                }
                else return 0;
            }
        }
        
        private bool WasInterrupted()
        {
            return Unit.IgUnit.taskQueue.FindByType<IgAiTaskFollowPath>() == null;
        }

        /// <summary>
        /// Compares only the x and z coordinates, so a height difference does not block arrival.
        /// The tolerance amounts to an exact match.
        /// </summary>
        private bool UnitArrived()
        {
            return Vector2.Distance(new Vector2(Unit.Position.x, Unit.Position.z),
                                    new Vector2(Destination.x, Destination.z)) < 0.00001f;
        }

        public void Interrupt()
        {
            if (State == AiActionState.InProgress)
            {
                Unit.InterruptFollowPath();
            }
        }

        public void DrawGizmos()
        {
            IgGizmos.DrawLine(Unit.Position, Destination, Color.red);
            IgGizmos.DrawPath(_pathDetails);
        }

        #endregion

        /// <summary>
        /// These return 0 when there is no path, except firstBlock, which returns -1, and path,
        /// which returns null.
        /// </summary>
        public int stepsAvailable
        {
            get { return _pathDetails != null ? _pathDetails.stepsAvailable : 0; }
        }

        public int length
        {
            get { return _pathDetails != null ? _pathDetails.path.Length : 0; }
        }

        public int blockCount
        {
            get { return _pathDetails != null ? _pathDetails.blockCount : 0; }
        }

        public int firstBlock
        {
            get { return _pathDetails != null ? _pathDetails.firstBlock : -1; }
        }

        public int[] path
        {
            get { return _pathDetails != null ? _pathDetails.path : null; }
        }
    }
}
