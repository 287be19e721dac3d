using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Actions
{
	/// <summary>
	/// Makes the actions that the behaviours, squads and unit AIs choose.
	/// </summary>
	public class ActionFactory : IInitializableService
	{
		private IPathBuilder _pathBuilder;

		public void Init(IServiceLocator locator)
		{
			_pathBuilder = locator.FindService<IPathBuilder>();
		}

		#region Movement

		public MoveToPointAction CreateMoveAction(IUnit unit, Vector3 position)
		{
			return CreateMoveAction(unit, position, int.MaxValue, false);
		}

		public MoveToPointAction CreateMoveAction(IUnit unit, Vector3 position, int maxDistance)
		{
			return CreateMoveAction(unit, position, maxDistance, false);
		}

		/// <param name="simple">Only a path through free cells (IPathBuilder.BuildPathSimple)</param>
		public MoveToPointAction CreateMoveAction(IUnit unit, Vector3 position, bool simple)
		{
			return CreateMoveAction(unit, position, int.MaxValue, simple);
		}

		public MoveToPointAction CreateMoveAction(IUnit unit, Vector3 position, int maxDistance, bool simple)
		{
			return new MoveToPointAction(unit, position, maxDistance, _pathBuilder, simple);
		}

		public MoveToPointAction CreateMoveAction(IUnit unit, Vector3 position, int maxDistance,
			IUnit[] allUnits, IgnoreRule irule, StopRule srule)
		{
			return new MoveToPointAction(unit, position, maxDistance, _pathBuilder, allUnits, irule, srule);
		}

		public MoveToPointAction CreateMoveAction(IUnit unit, int cell, int maxDistance,
			IUnit[] allUnits, IgnoreRule irule, StopRule srule)
		{
			return new MoveToPointAction(unit, cell, maxDistance, _pathBuilder, allUnits, irule, srule);
		}

		public ExecutePathAction CreateFollowPathAction(IUnit unit, IgCombat.PathDetails pathDetails)
		{
			return new ExecutePathAction(unit, pathDetails);
		}

		public FollowUnitAction CreateFollowUnitAction(IUnit unit, IUnit leader)
		{
			return new FollowUnitAction(unit, leader, _pathBuilder);
		}

		#endregion

		#region Attacks

		public AttackTargetAction CreateAttackTargetAction(IUnit unit, IUnit target, IgSkill.Type skillType)
		{
			return new AttackTargetAction(unit, target, skillType);
		}

		public AttackCellAction CreateAttackAction(IUnit unit, IgCoord cell, IgSkill.Type skillType)
		{
			return new AttackCellAction(unit, cell, skillType);
		}

		public AttackCellAction CreateAttackAction(IUnit unit, IgCoord[] cells, IgSkill.Type skillType)
		{
			return new AttackCellAction(unit, cells, skillType);
		}

		public AttackCellAction CreatePrimaryAttackAction(IUnit unit, IgCoord cell)
		{
			return CreateAttackAction(unit, cell, IgSkill.Type.Primary);
		}

		#endregion

		#region Other

		public LookAtAction CreateLookAtAction(IUnit unit, float angle)
		{
			return new LookAtAction(unit, angle);
		}

		public OpenDoorAction CreateOpenDoorAction(IUnit unit, IgDoor door)
		{
			return new OpenDoorAction(unit, door);
		}

		public BuryDeadsAction CreateBuryDeadsAction(IUnit unit, IgCoord[] cells)
		{
			return new BuryDeadsAction(unit, cells);
		}

		public GroupAction CreateGroupAction(IAiAction[] actions)
		{
			return new GroupAction(actions);
		}

		#endregion
	}
}
