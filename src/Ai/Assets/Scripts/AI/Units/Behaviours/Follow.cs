/*
 * Keeps a patrol member near its leader. When the unit has AP for at least one step and is farther
 * than FollowUnitAction.AcceptableDistance from the leader in Manhattan distance, it returns a
 * follow action; otherwise it returns null. The leader comes from the unit's PatrolMemberRole.
 */
using ProtoBuf;

using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Units.Roles;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	[SaveGameSerialize]
	public class Follow : AbstractBehaviour, IServiceCreator
	{
		public Follow()
		{
		}

		public override BehaviourType BehaviourType
		{
			get
			{
				return BehaviourType.FollowLeader;
			}
		}

		public IUnit Leader
		{
			get
			{
				// If the role is not a PatrolMemberRole, the cast gives null and reading Leader
				// throws a NullReferenceException.
				return (UnitAi.Role as PatrolMemberRole).Leader;
			}
		}

		public override IAiAction SelectAction()
		{
			var unit = this.UnitAi.Unit;
			if (unit.Ap >= unit.MoveCost && !NearFrom(Leader))
			{
				IAiAction goToAction = ActionFactory.CreateFollowUnitAction(unit, Leader);
				if (goToAction == null || !goToAction.IsAvaliableAction)
				{
					return null;
				}
				return goToAction;
			}
			return null;
		}

		private bool NearFrom(IUnit leader)
		{
			var leaderCoord = leader.Coord;
			var myCoord = this.UnitAi.Unit.Coord;

			// For example, a leader at (3,4) and a unit at (1,1) are |3-1| + |4-1| = 5 cells
			// apart.
			return leaderCoord.ManhattanDistance(myCoord) <= FollowUnitAction.AcceptableDistance;
		}
	}
}
