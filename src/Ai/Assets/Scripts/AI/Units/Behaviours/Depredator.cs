/*
 * Pursues one target chosen by Hunter.FindNextTarget, first when a unit is bound and again
 * whenever the target is null or dead. Each call shoots if the target can be attacked now, and
 * otherwise moves toward a fire position. When no such move is available, it swaps in a
 * StraightforwardAttack behaviour for one action, takes that behaviour's choice and then rebinds
 * itself. wasDropAction, which OnNewTurn clears, limits that fallback to once per turn.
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
	public class Depredator : AbstractBehaviour, IServiceCreator
	{
		[DoNotSerialize]
		private IPathBuilder _pathBuilder;
		[DoNotSerialize]
		private IUnitCollection _units;
		[DoNotSerialize]
		private IServiceLocator _locator;

		[Serialize]
		private bool wasDropAction;

		public Depredator()
		{
		}

		public override BehaviourType BehaviourType
		{
			get
			{
				return BehaviourType.Depredator;
			}
		}

		public override void Init(IServiceLocator locator)
		{
			base.Init(locator);
			
			_pathBuilder = locator.FindService<IPathBuilder>();
			_locator = locator;
			_units = locator.FindService<IUnitCollection>();
		}

		[DoNotSerialize]
		public override UnitAi UnitAi
		{
			protected get
			{
				return base.UnitAi;
			}
			set
			{
				base.UnitAi = value;
				if (value != null)
				{
					// The target search uses _units and _pathBuilder, so Init has to run before a
					// unit is bound for the search to receive them.
					CurrentTarget = Hunter.FindNextTarget(_units, value.Unit, false, _pathBuilder);
				}
			}
		}

		[Serialize]
		public IUnit CurrentTarget
		{
			get;
			private set;
		}


		public override void OnNewTurn()
		{
			base.OnNewTurn();
			wasDropAction = false;
		}

		public override IAiAction SelectAction()
		{
			var unit = this.UnitAi.Unit;

			if (CurrentTarget == null || CurrentTarget.IsDead)
			{
				CurrentTarget = Hunter.FindNextTarget(_units, unit, false, _pathBuilder);
			}

			if (CurrentTarget == null)
			{
				return null;
			}

			if (unit.CanAttackNow(CurrentTarget))
			{
				var shootAction = ActionFactory.CreateAttackTargetAction(unit, CurrentTarget, IgSkill.Type.Primary);
				if (shootAction == null || !shootAction.IsAvaliableAction)
				{
					return null;
				}

				return shootAction;
			}
			
			if (wasDropAction)
				return null;
			
			if (unit.Ap < unit.MoveCost)
			{
				return null;
			}

			IAiAction moveAction = StraightForwardAttack.MoveToFirePosition(unit, CurrentTarget, null, _pathBuilder);
			if (moveAction == null || !moveAction.IsAvaliableAction)
			{
				// The fallback requires enough AP for a primary attack, not just for a move.
				if (unit.Ap < unit.PrimaryAttackCost)
					return null;
				
				wasDropAction = true;
				
				var behaviourFactory = _locator.FindService<IBehaviourFactory>();
				if (behaviourFactory == null)
				{
					return null;
				}
				
				var straightAttackBehaviour = behaviourFactory.CreateBehaviourByType(BehaviourType.StraightforwardAttack);
				if (straightAttackBehaviour == null)
				{
					return null;
				}
				
				// The borrowed behaviour picks one action with its own logic while it is
				// temporarily bound to this unit.
				this.UnitAi.ChangeBehaviour(straightAttackBehaviour);
				
				moveAction = this.UnitAi.Behaviour.SelectAction();
				
				var ai = this.UnitAi;

				// The binding is cleared before this behaviour is handed back, because the UnitAi
				// setter throws while a unit is still bound.
				this.ClearUnitAi();
				ai.ChangeBehaviour(this);

				if (moveAction == null || !moveAction.IsAvaliableAction)
				{
					return null;
				}
			}
			
			return moveAction;
		}

		private IEnumerable<IUnit> FindTargets()
		{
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
	}
}
