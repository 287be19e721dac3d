/*
 * Runs a strike-from-smoke cycle over successive SelectAction calls. While hiddenPosition is
 * invalid and the unit stands in smoke, it looks for a reachable cell from which the primary skill
 * can hit a target, saves the current cell in hiddenPosition and returns a move there. Later calls
 * shoot once, either at CurrentTarget or at the first target that can be attacked, while the unit
 * is out of smoke. The behaviour then moves the unit back to hiddenPosition and clears it.
 * hiddenPosition, wasShoot and CurrentTarget are marked for save-game serialization, so a cycle in
 * progress is kept across a save and load.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using ProtoBuf;

using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	[SaveGameSerialize]
	public class AttackFromSmoke : AbstractBehaviour, IServiceCreator 
	{
		#region Constructors (1) 

		public AttackFromSmoke()
		{
			hiddenPosition = IgCoord.invalid;
			wasShoot = false;
		}

		#endregion Constructors 

		#region Properties (1) 

		public override BehaviourType BehaviourType
		{
			get
			{
				return BehaviourType.AttackFromSmoke;
			}
		}
		[Serialize]
		public IUnit CurrentTarget
		{
			get;
			private set;
		}



		#endregion Properties 

		#region Methods (3) 
		
		// Public Methods (2) 
		
		public override void Init(IServiceLocator locator)
		{
			base.Init(locator);
			
			_pathBuilder = locator.FindService<IPathBuilder>();
		}

		public override IAiAction SelectAction()
		{
			var unit = this.UnitAi.Unit;
			
			if (!hiddenPosition.isValid)
			{
				if (!unit.IsInSmoke())
					return null;

				var skill = unit.IgUnit.parms.primary;
				if (skill == null)
					return null;

				// The unit needs enough AP to walk out and back plus one primary use. For example,
				// MoveCost 2 and a use cost of 4 require Ap of at least 8.
				if (unit.Ap < unit.MoveCost * 2 + skill.actualUseCost)
				{
					return null;
				}

				// The radius leaves room for both legs: Ap 13, use cost 4 and MoveCost 2 give
				// floor(9 / 4) = 2 cells.
				var moveRadius = Mathf.FloorToInt((unit.Ap - skill.actualUseCost) / (2f * unit.MoveCost));
				var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;

				var nodes = graph.FindReachableNodes(unit.Coord, moveRadius, nodeIndex =>
				{
					var node = graph[nodeIndex];
					// The predicate is true for any node other than the unit's own cell that is
					// locked or lies in smoke.
					return node.coord != unit.Coord && (graph.IsNodeLocked (nodeIndex) || AiUtils.IsInSmoke (graph[nodeIndex].coord));
				});

				if (nodes == null || nodes.Count == 0)
				{
					return null;
				}

				foreach (var target in FindTargets())
				{
					if (target == null)
					{
						continue;
					}
					foreach (var node in nodes)
					{
						if (node == -1)
						{
							continue;
						}
						
						var coord = graph[node].coord;
						var res = IgSingletonMonoBehaviour<IgCombat>.i.CanUseSkillFrom(skill, target.IgUnit, coord, IgCoord.invalid);
						
						if (res != IgCombat.CantUseSkill.Ok)
						{
							continue;
						}
						
						var fireAction = ActionFactory.CreateMoveAction(unit, IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(coord));
						if (fireAction == null || !fireAction.IsAvaliableAction)
						{
							continue;
						}
						
						// The smoke cell being left is saved, which also switches later calls from
						// searching to the shoot-and-return phase.
						hiddenPosition = unit.Coord;
						wasShoot = false;
						return fireAction;
					}
				}

				return null;
			}
			
			// If the unit is still in smoke, meaning the move has not landed, or it has already
			// fired, the code goes straight to the return move.
			if (!unit.IsInSmoke() && !this.wasShoot)
			{
				if (unit.CanAttackNow(CurrentTarget))
				{
					IAiAction shootAction = ActionFactory.CreateAttackTargetAction(unit, CurrentTarget, IgSkill.Type.Primary);
					if (shootAction != null && shootAction.IsAvaliableAction)
					{
						wasShoot = true;
						return shootAction;
					}
				}

				foreach (var target in FindTargets())
				{
					if (target == null)
					{
						continue;
					}

					if (!unit.CanAttackNow(target))
					{
						continue;
					}

					var shootAction = ActionFactory.CreateAttackTargetAction(unit, target, IgSkill.Type.Primary);
					if (shootAction != null && shootAction.IsAvaliableAction)
					{
						CurrentTarget = target;
						wasShoot = true;
						return shootAction;
					}
				}
			}
			
			// If the return move cannot be built, hiddenPosition stays set, so the next call
			// retries the return instead of starting a new search.
			var hideAction = ActionFactory.CreateMoveAction(unit, IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(hiddenPosition));
			if (hideAction == null || !hideAction.IsAvaliableAction)
			{
				return null;
			}
			
			// Setting the position to invalid sends the next call back to the search phase;
			// wasShoot is reset only when a new strike move is chosen.
			hiddenPosition = IgCoord.invalid;
			return hideAction;
		}

		// Private Methods (1) 
		
		private IEnumerable<IUnit> FindTargets()
		{
			// Targets come from the squad when the unit belongs to one, otherwise from its own
			// perception. CurrentTarget is then appended unless already present, and callers skip
			// any null entries.
			IUnit[] targets = null;
			if (this.UnitAi.Squad != null)
			{
				targets = this.UnitAi.Squad.GatherTargets().ToArray();
			}
			else
			{
				targets = this.UnitAi.Perception.GetKnownTargets().ToArray();
			}
			IgUtils.ArrayAppendUnique(ref targets, CurrentTarget);
			return targets;
		}

		#endregion Methods 
		#region Fields (3) 
		[DoNotSerialize]
		protected IPathBuilder _pathBuilder;
		/// <summary>
		/// Holds the cell to return to; IgCoord.invalid means no strike is in progress.
		/// </summary>
		[Serialize]
		public IgCoord hiddenPosition;
		[Serialize]
		public bool wasShoot;

		#endregion Fields 
	}
}
