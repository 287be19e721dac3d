/*
 * Chooses an enemy to pursue and either attacks it or moves toward a fire position. The static
 * FindNextTarget keeps the unit's stored AttackUnit if that enemy is still alive. Otherwise it
 * filters enemies and keeps those with a buildable path to a fire position. In hunter mode it
 * takes the shortest path; otherwise it makes a weighted random pick. The chosen enemy is written
 * back to unit.AttackUnit, which is shared state that later calls read first.
 */
using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class Hunter : AbstractBehaviour, IServiceCreator
    {
        /// <summary>
        /// Kept across calls and saves, and replaced only when CurrentTargetIsBad reports true.
        /// </summary>
        [Serialize]
        public IUnit CurrentTarget { get; private set; }

        [DoNotSerialize]
        protected IPathBuilder _pathBuilder;
        [DoNotSerialize]
        protected IUnitCollection _units;

        public override BehaviourType BehaviourType
        {
            get
            {
                return BehaviourType.Hunter;
            }
        }
        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _pathBuilder = locator.FindService<IPathBuilder>();
            _units = locator.FindService<IUnitCollection>();
        }
        public override IAiAction SelectAction()
        {
            var unit = UnitAi.Unit;
            if (CurrentTargetIsBad())
            {
                CurrentTarget = FindNextTarget();
            }

            if(CurrentTarget == null)
            {
                return null;
            }

            IAiAction act;
            // If the target is in reach now, the unit attacks. Otherwise it moves toward a fire
            // position against the current target set.
            if (unit.CanAttackNow(CurrentTarget))
            {
                act = ActionFactory.CreateAttackTargetAction(unit, CurrentTarget, IgSkill.Type.Primary);
                if (act == null || !act.IsAvaliableAction)
                {
                    return null;
                }
            }
            else
            {
                act = StraightForwardAttack.MoveToFirePosition(unit, CurrentTarget, FindTargets(), _pathBuilder);
                if (act == null || !act.IsAvaliableAction)
                {
                    return null;
                }
            }
            return act;
        }
        /// <summary>
        /// The third clause also returns true whenever perception knows any target. In that case
        /// the target is picked again on every call.
        /// </summary>
        protected virtual bool CurrentTargetIsBad()
        {
            return CurrentTarget == null
                   || CurrentTarget.IsDead
                   || UnitAi.Perception.HasAnyTarget();
        }

        protected virtual IUnit FindNextTarget()
        {
            return FindNextTarget(_units, UnitAi.Unit, true, _pathBuilder);
        }

        /// <summary>
        /// Returns an alive enemy and stores its IgUnit in unit.AttackUnit. If no enemy qualifies,
        /// it returns null and clears AttackUnit.
        /// </summary>
        public static IUnit FindNextTarget(IUnitCollection units, IUnit unit, bool hunterMode, IPathBuilder pb)
        {
            var aliveEnemies = units.GetAliveEnemies(unit.Team);

            if (aliveEnemies == null || aliveEnemies.Count() == 0)
            {
                unit.AttackUnit = null;
                return null;
            }

            // The enemy recorded in AttackUnit on an earlier pick wins outright, without path
            // checks or filtering.
            foreach (var e in aliveEnemies)
            {
                if (e.IgUnit == unit.AttackUnit)
                {
                    return e;
                }
            }
            {
                IUnit[] enemies = new IUnit[0];
                int[] pathLen = new int[0];
                float normalizer = 0;
                // Weights in random mode are 1/(a + b·pathLength + c·Hp). For example, length 4
                // and Hp 100 give 1/(0.1+6+1) ≈ 0.141, while length 2 and Hp 50 give 1/3.6 ≈
                // 0.278.
                float a = 0.1f;
                float b = 1.5f;
                float c = 0.01f;
                foreach (var e in aliveEnemies)
                {
                    bool any = IgDatabase.IsUnitAlly(e.IgUnit.statId);
                    // Hunter mode accepts enemies for which IsUnitAlly is true. The other mode
                    // accepts only enemies for which it is false and whose class is Console. In
                    // both modes the enemy's original team must be the player team.
                    any = (any && hunterMode == true) || (!any && !hunterMode && e.IgUnit.parms.clas == IgUnit.Class.Console);
                    if (any && e.IgUnit.originalTeam.isPlayerTeam)
                    {
                        // Enemies with no path to a fire position are dropped. enemies and pathLen
                        // stay index-aligned.
                        var path = pb.BuildPathToFirePosition(unit, e);
                        if (path != null)
                        {
                            IgUtils.ArrayAppend(ref enemies, e);
                            IgUtils.ArrayAppend(ref pathLen, path.path.Length);
                            if (!hunterMode)
                            {
                                normalizer += (1f / (a + (b * path.path.Length) + (c * e.Hp)));
                            }
                        }
                    }
                }
                if (enemies.Length == 0)
                {
                    unit.AttackUnit = null;
                    return null;
                }
                else
                {
                    int ind = 0;
                    if (hunterMode)
                    {
                        // Picks the index of the smallest path length.
                        ind = IgUtils.ArrayMinIndex(pathLen, (x, y) => x - y);
                    }
                    else
                    {
                        // This is a roulette pick. The loop rebuilds the cumulative weights and
                        // stops at the first one that reaches rand. ind starts at 0, so the first
                        // candidate is taken if rounding leaves the sum short.
                        float rand = UnityEngine.Random.Range(0, normalizer);
                        normalizer = 0;
                        for (int i = 0; i < pathLen.Length; i++)
                        {
                            normalizer += (1f / (a + (b * pathLen[i]) + (c * enemies[i].Hp)));
                            if (normalizer >= rand)
                            {
                                ind = i;
                                break;
                            }
                        }
                    }
                    unit.AttackUnit = enemies[ind].IgUnit;
                    return enemies[ind];
                }
            }
        }
        /// <summary>
        /// Collects the squad's targets, or this unit's known targets if it has no squad. It adds
        /// CurrentTarget and keeps only enemies for which IsUnitAlly is true.
        /// </summary>
        protected virtual IEnumerable<IUnit> FindTargets()
        {
            IUnit[] targets = null;
            if (UnitAi.Squad != null)
            {
                targets = UnitAi.Squad.GatherTargets().ToArray();
            }
            else
            {
                targets = UnitAi.Perception.GetKnownTargets().ToArray();
            }

            IgUtils.ArrayAppendUnique(ref targets, CurrentTarget);
            IgUtils.ArrayRemoveIf(ref targets, obj => !IgDatabase.IsUnitAlly(obj.IgUnit.statId));
            return targets;
        }
    }
}
