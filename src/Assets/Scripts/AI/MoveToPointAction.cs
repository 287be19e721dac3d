/*
 * Moves a unit toward a point or cell along a path from an IPathBuilder, with the path length
 * capped. Each constructor picks one builder call: plain, simple, ignoring given units, or using
 * ignore and stop rules over all units. Every result goes through the same check, where a missing
 * path or one without available steps becomes null. The path is then cut to at most maxDistance
 * steps before ExecutePathAction walks it.
 */
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    [SaveGameSerialize]
    public class MoveToPointAction : ExecutePathAction
    {
        public MoveToPointAction()
        {
        }

        public MoveToPointAction
        (IUnit unit, Vector3 targetPos, int maxDistance, IPathBuilder builder)
            : base(unit, BuildPath(builder, unit, targetPos, maxDistance))
        {
        }

        /// <summary>
        /// When simple is true, BuildPathSimple is used instead of the plain BuildPath; both go
        /// through the same cut.
        /// </summary>
        public MoveToPointAction
        (IUnit unit, Vector3 targetPos, int maxDistance, IPathBuilder builder, bool simple)
            : base(unit, (!simple ? BuildPath(builder, unit, targetPos, maxDistance) : BuildPathSimple(builder, unit, targetPos, maxDistance)))
        {
        }

        public MoveToPointAction
        (IUnit unit, Vector3 targetPos, int maxDistance, IPathBuilder builder, IUnit[] ignoreUnits)
            : base(unit, BuildPath(builder, unit, targetPos, maxDistance, ignoreUnits))
        {
        }

        /// <summary>
        /// This overload and the next assign the base fields directly instead of calling the base
        /// constructor, with the same resulting state as the other overloads.
        /// </summary>
        public MoveToPointAction
        (IUnit unit, Vector3 targetPos, int maxDistance, IPathBuilder builder
        , IUnit[] allUnits, IgnoreRule irule, StopRule srule)
        {
            _pathDetails = BuildPath(builder, unit, targetPos, maxDistance, allUnits, irule, srule);
            Unit = unit;
            State = AiActionState.NotStarted;
        }

        /// <summary>
        /// Same as the overload above, except the target is a cell index instead of a world
        /// position.
        /// </summary>
        public MoveToPointAction
        (IUnit unit, int cellPos, int maxDistance, IPathBuilder builder
        , IUnit[] allUnits, IgnoreRule irule, StopRule srule)
        {
            _pathDetails = BuildPath(builder, unit, cellPos, maxDistance, allUnits, irule, srule);
            Unit = unit;
            State = AiActionState.NotStarted;
        }
        
        private static IgCombat.PathDetails BuildPath(
            IPathBuilder builder, IUnit unit, Vector3 pos, int maxDistance)
        {
            IgCombat.PathDetails pathDetails = builder.BuildPath(unit, pos);
            // A null or stepless path makes the action unavailable, so Execute ends it as
            // Interrupted.
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }
            CutPath(pathDetails, maxDistance);
            return pathDetails;
        }

        private static IgCombat.PathDetails BuildPathSimple(
            IPathBuilder builder, IUnit unit, Vector3 pos, int maxDistance)
        {
            IgCombat.PathDetails pathDetails = builder.BuildPathSimple(unit, pos);
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }
            CutPath(pathDetails, maxDistance);
            return pathDetails;
        }

        private static IgCombat.PathDetails BuildPath(
            IPathBuilder builder, IUnit unit, Vector3 pos, int maxDistance, IUnit[] ignoreUnits)
        {
            // Only this overload rejects a non-positive maxDistance before building. The others
            // pass it to CutPath, which then lowers stepsAvailable to 0 or below, leaving the
            // action unavailable.
            if (maxDistance <= 0)
            {
                return null;
            }

            IgCombat.PathDetails pathDetails = builder.BuildPath(unit, pos, ignoreUnits);
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }
            CutPath(pathDetails, maxDistance);
            return pathDetails;
        }

        private static IgCombat.PathDetails BuildPath(
            IPathBuilder builder, IUnit unit, Vector3 pos, int maxDistance
            , IUnit[] allUnits, IgnoreRule irule, StopRule srule)
        {
            IgCombat.PathDetails pathDetails = builder.BuildPath(unit, pos, allUnits, irule, srule);
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }
            CutPath(pathDetails, maxDistance);
            return pathDetails;
        }

        private static IgCombat.PathDetails BuildPath(
            IPathBuilder builder, IUnit unit, int cellPos, int maxDistance
            , IUnit[] allUnits, IgnoreRule irule, StopRule srule)
        {
            IgCombat.PathDetails pathDetails = builder.BuildPath(unit, cellPos, allUnits, irule, srule);
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }
            CutPath(pathDetails, maxDistance);
            return pathDetails;
        }

        /// <summary>
        /// Lowers stepsAvailable to maxDistance when the path allows more, and never raises it. For
        /// example, 7 available steps with maxDistance 3 become 3, while 2 steps with maxDistance 3
        /// stay 2.
        /// </summary>
        private static void CutPath(IgCombat.PathDetails pathDetails, int maxDistance)
        {
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
                return;
            if (pathDetails.stepsAvailable > maxDistance)
            {
                pathDetails.stepsAvailable = maxDistance;
            }
        }
    }
}
