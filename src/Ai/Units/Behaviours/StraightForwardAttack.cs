/*
 * Drives a unit that goes straight for one target: SelectAction picks a target through GetTarget,
 * then walks to the known fire position, attacks from it, or builds a path toward one with
 * MoveToFirePosition. Smoke handling wraps the choice: on easy difficulty a unit in non-AI smoke
 * leaves it first, and when nothing else is chosen a unit near smoke moves out through
 * MoveOutOfSmoke. MoveToFirePosition is static and takes its path builder and target list as
 * arguments; CutSmoke trims the path it builds in place. Init must run before SelectAction, since
 * _pathBuilder is only set there.
 */
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units.Roles;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class StraightForwardAttack : AbstractBehaviour, IServiceCreator
    {
        [DoNotSerialize]
        private IPathBuilder _pathBuilder;

        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);

            _pathBuilder = locator.FindService<IPathBuilder>();
        }

        public override BehaviourType BehaviourType
        {
            get { return BehaviourType.StraightforwardAttack; }
        }

        public override IAiAction SelectAction()
        {
            // Low difficulties leave non-AI smoke before anything else, so such a unit never
            // attacks from inside it unless it ignores smoke.
            if (AiSettings.Instance.Difficulty <= AiSettings.DifficultyLevel.Easy 
                && UnitAi.Unit.IsInNonAISmoke() && !UnitAi.Unit.IgnoreSmoke())
            {
                return MoveOutOfSmoke(UnitAi.Unit);
            }

            IgCoord firepos;
            IUnit target = GetTarget(out firepos);

            // With no target the unit idles, except that it still steps away from nearby smoke.
            if (target == null)
            {
                if (AiUtils.CheckNearSmokeByDifficulty(UnitAi.Unit.Coord) && !UnitAi.Unit.IgnoreSmoke())
                {
                    return MoveOutOfSmoke(UnitAi.Unit);
                }
                
                return null;
            }

            // A valid fire position means the unit walks to its cell centre when standing
            // elsewhere with AP for a move, or fires the primary skill when already there.
            if (firepos.isValid)
            {
                if (firepos != UnitAi.Unit.Coord)
                {
                    if (UnitAi.Unit.Ap >= UnitAi.Unit.MoveCost)
                    {
                        Vector3 position = IgSingletonMonoBehaviour<IgGrid>.instance.CalcCellCenter(firepos);
                        IAiAction action = ActionFactory.CreateMoveAction(UnitAi.Unit, position);
                        if (action != null && action.IsAvaliableAction)
                        {
                            return action;
                        }
                    }
                }
                else
                {
                    if (UnitAi.Unit.Ap >= UnitAi.Unit.PrimaryAttackCost)
                    {
                        IAiAction action = ActionFactory.CreateAttackTargetAction(UnitAi.Unit, target, IgSkill.Type.Primary);
                        if (action != null && action.IsAvaliableAction)
                        {
                            return action;
                        }
                    }
                }
            }
            else
            {
                // Without a fire position, the threats are the squad's gathered targets in a
                // squad, otherwise only those this unit perceives; MoveToFirePosition uses them to
                // decide how much AP to keep for shooting.
                IEnumerable<IUnit> knownTargets = null;
                if (UnitAi.Squad != null)
                {
                    knownTargets = UnitAi.Squad.GatherTargets();
                }
                else
                {
                    knownTargets = UnitAi.Perception.GetKnownTargets();
                }
                IAiAction action = MoveToFirePosition(UnitAi.Unit, target, knownTargets, _pathBuilder);
                if (action != null && action.IsAvaliableAction)
                {
                    return action;
                }
            }

            // Reached when no branch produced an available action, such as too little AP or an
            // unavailable move or attack.
            if (AiUtils.CheckNearSmokeByDifficulty(UnitAi.Unit.Coord) && !UnitAi.Unit.IgnoreSmoke())
            {
                return MoveOutOfSmoke(UnitAi.Unit);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the unit cannot pay one move, the path has no step beyond its first
        /// node, or every step is cut away.
        /// </summary>
        public static IAiAction MoveToFirePosition(IUnit unit, IUnit target,
            IEnumerable<IUnit> knownTargets, IPathBuilder pathBuilder)
        {
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            IgCombat.PathDetails path = pathBuilder.BuildPathToFirePosition(unit, target);

            if (path == null || path.path.Length < 2 || path.stepsAvailable < 1)
            {
                return null;
            }
            // Indexing by stepsAvailable gives the coord of the farthest node reachable along this
            // path.
            IgCoord targetCoord = IgSingletonMonoBehaviour<IgGame>.instance.graph[path.path[path.stepsAvailable]].coord;

            // Above easy difficulty, looks for any known target with a primary skill that could
            // hit that end coord from one of its attack nodes while its range is no longer than
            // this unit's; one match stops both loops.
            if (AiSettings.Instance.Difficulty > AiSettings.DifficultyLevel.Easy && knownTargets != null)
            {
                bool killChance = false;
                foreach (IUnit knownTarget in knownTargets)
                {
                    if (knownTarget.IgUnit.parms.primary == null)
                    {
                        continue;
                    }

                    IgIntSet possibleAttackNodes = IgSingletonMonoBehaviour<IgCombat>.i.getPossibleAttackNodes(knownTarget.IgUnit, true);
                    foreach (int node in possibleAttackNodes)
                    {
                        IgCoord kxkCoord = IgSingletonMonoBehaviour<IgGame>.instance.graph[node].coord;
                        if (IgSingletonMonoBehaviour<IgCombat>.instance.CheckSkillRange(knownTarget.IgUnit.parms.primary, kxkCoord, targetCoord) &&
                            (knownTarget.PrimaryAttackRange <= unit.PrimaryAttackRange))
                        {
                            killChance = true;
                            break;
                        }
                    }

                    if (killChance)
                    {
                        break;
                    }
                }

                // When exposed, the walk is shortened so AP stays for a primary attack. Example:
                // Ap 10, PrimaryAttackCost 4, MoveCost 2 gives accessSteps 6 and diff 3, so a 5
                // step path is cut to 3. With Ap 3 below a cost of 4 all AP goes to moving, giving
                // 1 step; Ap 5 leaves 1, below MoveCost 2, so null is returned.
                if (killChance)
                {
                    int accessSteps = 0;
                    if (unit.Ap < unit.PrimaryAttackCost)
                    {
                        accessSteps = unit.Ap;
                    }
                    else
                    {
                        accessSteps = unit.Ap - unit.PrimaryAttackCost;
                        if (accessSteps < unit.MoveCost)
                        {
                            return null;
                        }
                    }

                    int diff = accessSteps / unit.MoveCost;
                    if (diff == 0)
                    {
                        return null;
                    }

                    if (path.stepsAvailable > diff)
                    {
                        path.stepsAvailable = diff;
                    }
                }
            }

            path = CutSmoke(unit, path);
            if (path.stepsAvailable == 0)
            {
                return null;
            }

            IAiAction action = ActionFactory.CreateFollowPathAction(unit, path);
            if (action == null || !action.IsAvaliableAction)
            {
                return null;
            }

            return action;
        }

        /// <summary>
        /// Walks the end of the path back one step at a time while its last available node is near
        /// smoke, down to zero steps; units that ignore smoke get the path unchanged.
        /// </summary>
        private static IgCombat.PathDetails CutSmoke(IUnit unit, IgCombat.PathDetails pathDetails)
        {
            if (unit.IgnoreSmoke())
            {
                return pathDetails;
            }
            while (pathDetails.stepsAvailable > 0
                   && AiUtils.CheckNearSmokeByDifficulty(pathDetails.GetLastAvailableNode().coord))
            {
                pathDetails.stepsAvailable--;
            }
            return pathDetails;
        }

        /// <summary>
        /// Searches for the nearest unblocked node not near smoke; above easy difficulty, when none
        /// exists, retries only avoiding non-AI smoke. A result of -1 from either search yields
        /// null.
        /// </summary>
        private static IAiAction MoveOutOfSmoke(IUnit unit)
        {
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            int source = graph.FindNodeIndexAt(unit.Position);
            int nearestAcceptableNode = graph.FindNearestAcceptableNode(source,
                n => !AiUtils.CheckNearSmokeByDifficulty(n.coord),
                ind => !AiUtils.IsBlockedNode(ind));

            if (nearestAcceptableNode == -1 && AiSettings.Instance.Difficulty > AiSettings.DifficultyLevel.Easy)
            {
                nearestAcceptableNode = graph.FindNearestAcceptableNode(source,
                    n => !AiUtils.IsInNonAISmoke(n.coord),
                    ind => !AiUtils.IsBlockedNode(ind));
            }

            if (nearestAcceptableNode == -1)
            {
                return null;
            }

            IAiAction action = null;
            action = ActionFactory.CreateMoveAction(unit, graph[nearestAcceptableNode].position, true);
            if (action == null || !action.IsAvaliableAction)
            {
                return null;
            }

            return action;
        }

        /// <summary>
        /// A live target from an AttackRole wins and brings its own fire point; otherwise
        /// perception's priority known target sets firepos. Units in dummy mode get no target and
        /// an invalid firepos.
        /// </summary>
        private IUnit GetTarget(out IgCoord firepos)
        {
            firepos = IgCoord.invalid;

            if (UnitAi.Unit.DummyMode)
            {
                return null;
            }

            AttackRole attackRole = UnitAi.Role as AttackRole;
            if (attackRole != null)
            {
                if (attackRole.Target != null && !attackRole.Target.IsDead)
                {
                    firepos = attackRole.Firepoint;
                    return attackRole.Target;
                }
            }

            return UnitAi.Perception.GetPriorityKnownTarget(out firepos, UnitAi.Perception.GetKnownTargets());
        }
    }
}
