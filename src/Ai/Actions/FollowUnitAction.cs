/*
 * Moves a unit along a path toward a leader and stops it near the leader. The builder's path is
 * dropped when it is missing or has no steps, then trimmed by CutPath, and ExecutePathAction walks
 * what is left.
 */
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Actions
{
    [SaveGameSerialize]
    public class FollowUnitAction : ExecutePathAction
    {
        [DoNotSerialize]
        public static readonly int AcceptableDistance = 2;

        public FollowUnitAction()
        {
        }

        public FollowUnitAction(AI.Units.IUnit unit, AI.Units.IUnit leader, IPathBuilder builder)
             : base(unit, BuildPath(builder, unit, leader))
        {
        }

        private static IgCombat.PathDetails BuildPath(
                    IPathBuilder pathBuilder, AI.Units.IUnit unit, AI.Units.IUnit leader)
        {
            IgCombat.PathDetails pathDetails = pathBuilder.BuildPathToUnit(unit, leader);
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }
            CutPath(pathDetails, leader);
            return pathDetails;
        }
        private static void CutPath(IgCombat.PathDetails pathDetails, AI.Units.IUnit leader)
        {
            IgCoord leaderCoord = leader.Coord;
            // Scans the reachable cells in order and stops at the first one within Manhattan
            // distance two of the leader.
            for (int i = 0; i < pathDetails.stepsAvailable; ++i)
            {
                IgCoord cellCoord = IgSingletonMonoBehaviour<IgGame>.instance.graph[pathDetails.path[i]].coord;
                if (leaderCoord.ManhattanDistance(cellCoord) <= AcceptableDistance)
                {
                    // Stopping at index i leaves i steps, so if the very first cell is already
                    // close enough, stepsAvailable becomes 0 and the base action reports itself
                    // unavailable.
                    pathDetails.stepsAvailable = i;
                    return;
                }
            }
            // If no cell is close enough and the whole path is usable, one step is removed so the
            // unit stops before the path's last node.
            if (pathDetails.stepsAvailable == pathDetails.path.Length - 1)
            {
                pathDetails.stepsAvailable -= 1;
            }
        }
    }
}
