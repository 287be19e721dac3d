/*
 * Attacks a target from the unit's current spot and never issues a move. It prefers the
 * AttackRole's target while that target is alive, falls back to perception's priority target, and
 * does nothing when the target is out of reach.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class ProtectPosition : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.ProtectPosition; } }

        public override IAiAction SelectAction()
        {
            IUnit target = GetTarget();
            if (target == null)
            {
                return null;
            }
            IUnit unit = UnitAi.Unit;
            if (unit.CanAttackNow(target))
            {
                IAiAction action = ActionFactory.CreateAttackTargetAction(unit, target, IgSkill.Type.Primary);
                if (action == null || !action.IsAvaliableAction)
                {
                    return null;
                }
                return action;
            }
            return null;
        }

        private IUnit GetTarget()
        {
            // A unit in DummyMode gets no target, so it never attacks here.
            if (UnitAi.Unit.DummyMode)
                return null;
            
            Roles.AttackRole role = UnitAi.Role as Roles.AttackRole;
            if (role != null && role.Target != null && !role.Target.IsDead)
            {
                return role.Target;
            }
            
            // Falls back to perception when the role holds no living target.
            return UnitAi.Perception.GetPriorityKnownTarget();
        }
    }
}
