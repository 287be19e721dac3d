/*
 * Moves a unit along the builder's path to a firing position against a target, using
 * ExecutePathAction. A missing path, or one with no available steps, becomes null, so the base
 * action reports itself unavailable and Execute ends it as Interrupted.
 */
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Actions
{
    [SaveGameSerialize]
    public class MoveToFirePositionAction : ExecutePathAction
    {
        public MoveToFirePositionAction()
        {
        }

        public MoveToFirePositionAction(IUnit unit, IUnit target, IPathBuilder builder)
            : base(unit, BuildPath(builder, unit, target))
        {
        }

        private static IgCombat.PathDetails BuildPath(
                            IPathBuilder builder, IUnit unit, IUnit target)
        {
            IgCombat.PathDetails pathDetails = builder.BuildPathToFirePosition(unit, target);
            if (pathDetails == null || pathDetails.stepsAvailable < 1)
            {
                return null;
            }

            return pathDetails;
        }
    }
}
