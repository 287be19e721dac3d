/*
 * A Hunter variant that picks one target: the living enemy of the unit's priority class with the
 * shortest path to a fire position, and enemies of other classes only when none of that class
 * qualifies. The pick is also written to the unit's AttackUnit. Enemies in smoke are skipped, and
 * the current target is dropped when it enters smoke, unless the unit ignores smoke.
 */
using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	[SaveGameSerialize]
	public class Otello : Hunter 
	{
		public override BehaviourType BehaviourType { get { return BehaviourType.Otello; } }

		protected override IUnit FindNextTarget()
		{
			var targets = FindTargets();
			if (targets == null || targets.Count() == 0)
			{
			    UnitAi.Unit.AttackUnit = null;
				return null;
			}
			var unit = targets.First();
            UnitAi.Unit.AttackUnit = unit.IgUnit;
            return unit;
		}

		protected override IEnumerable<IUnit> FindTargets()
		{
			var enemies = _units.GetAliveEnemies(UnitAi.Unit.Team);

			if (enemies == null) return null;

			// Priority-class enemies win even when farther away; other classes are tried only when
			// no priority-class enemy has a path.
			var nearestEnemy = FindNearestUnit(enemies, true) ??
			                   FindNearestUnit(enemies, false);

			return nearestEnemy != null ? new IUnit[] {nearestEnemy} : null;
		}

		IUnit FindNearestUnit(IEnumerable<IUnit> team, bool sameClass)
		{
			try
			{
				// Path lengths here are built with step cost ignored; the finally block resets
				// this static flag even if a path build throws.
				IgCombat.pathBuildIgnoreStepCost = true;
				IUnit targetUnit = null;
				int targetLenght = int.MaxValue;

				foreach (var unit in team)
				{
					if (unit.Hp <= 0) continue;
					if ((unit.UnitClass == UnitAi.Unit.PriorityAttackClass) != sameClass) continue;
					if (!UnitAi.Unit.IgnoreSmoke())
					{
						if (unit.IsInSmoke()) continue;
					}

					var path = _pathBuilder.BuildPathToFirePosition(UnitAi.Unit, unit);
					if (path == null) continue;
					// The strict comparison keeps the first unit seen when path lengths are equal.
					if (path.stepsAvailable >= targetLenght) continue;
					targetUnit = unit;
					targetLenght = path.stepsAvailable;
				}

				return targetUnit;
			}
			finally
			{
				IgCombat.pathBuildIgnoreStepCost = false;
			}
		}

		/// <summary>
		/// The target must be picked again when it is gone, dead, or in smoke while smoke matters
		/// to this unit.
		/// </summary>
		protected override bool CurrentTargetIsBad()
		{
            if (CurrentTarget == null || CurrentTarget.IsDead) return true;
			if (!UnitAi.Unit.IgnoreSmoke())
			{
				if (CurrentTarget.IsInSmoke())
					return true;
			}
			return false;
		}
	}
}
