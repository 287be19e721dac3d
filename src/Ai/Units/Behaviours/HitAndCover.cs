/*
 * Chooses a unit's move for one turn: attack a priority target from a fire position, or else step
 * onto a cell that no living enemy can hit next. SelectAction asks the perception service for a
 * target and a fire position. It then uses MoveAction both to check that cover can be reached from
 * the fire position and to pick the fallback move. MoveAction takes the cells the unit can reach,
 * then removes every cell that some enemy could hit from a cell it can reach, so only unthreatened
 * cells remain. The serialized wasHit flag limits this behaviour to one attack per turn.
 */
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class HitAndCover : AbstractBehaviour, IServiceCreator
    {
        /// <summary>
        /// Set only when this behaviour returns an attack. OnNewTurn clears it, so a second call in
        /// the same turn takes the move-to-cover branch instead.
        /// </summary>
        [Serialize]
        bool wasHit;
        [DoNotSerialize]
        IUnitCollection _units;

        public override BehaviourType BehaviourType
        {
            get
            {
                return BehaviourType.HitAndCover;
            }
        }
        public override void OnNewTurn()
        {
            wasHit = false;
        }
        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _units = locator.FindService<IUnitCollection>();
        }

        public override IAiAction  SelectAction()
        {
            int availSteps =UnitAi.Unit.IgUnit.availableSteps;

            var a = UnitAi.Unit;
            // The attack branch needs enough AP for both a primary attack and a move. Otherwise
            // the unit only looks for cover.
            if (!wasHit && a.Ap >= a.PrimaryAttackCost && a.Ap >= a.MoveCost)
            {
                IgCoord firepos;
                var target = GetTarget(out firepos);
                if (target == null)
                    return null;
                if (firepos.isValid)
                {
                    // A null act means the unit already stands on the fire position, and the next
                    // condition accepts that case.
                    var act = (firepos != a.Coord) ? ActionFactory.CreateMoveAction(a, IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(firepos)) as MoveToPointAction : null;
                    if ((act != null && act.IsAvaliableAction) || firepos == a.Coord)
                    {
                        // This passes the AP left after paying MoveCost for each step of the
                        // approach. For example, Ap 10, MoveCost 2 and 3 steps give
                        // MaxAvailableStepsForAttack(4). With a null target, fta is non-null only
                        // if the fire position is threatened and an unthreatened cell can be
                        // reached from it.
                        var fta = MoveAction(firepos, a.IgUnit.MaxAvailableStepsForAttack(a.Ap - (a.MoveCost * ((act != null && act.IsAvaliableAction) ? act.stepsAvailable : 0))), null);
                        if (fta != null && fta.IsAvaliableAction)
                        {
                            if (firepos == a.Coord)
                            {
                                var aa = ActionFactory.CreateAttackTargetAction(a, target, IgSkill.Type.Primary);
                                if (aa != null && aa.IsAvaliableAction)
                                {
                                    wasHit = true;
                                    return aa;
                                }
                            }
                            else
                            {
                                return act;
                            }
                        }
                    }
                }
                // This is reached when the target cannot be attacked with cover available. It
                // moves to an unthreatened cell that is strictly closer to the target than the
                // current cell.
                return MoveAction(a.Coord, availSteps, target);
            }
            else
            {
                // With no target, this returns null if the current cell is already unthreatened.
                return MoveAction(a.Coord, availSteps, null);
            }
        }
        IUnit GetTarget(out IgCoord firepos)
        {
            firepos = IgCoord.invalid;

            var lst = _units.GetAliveEnemies(UnitAi.Unit.Team);
            return UnitAi.Perception.GetPriorityKnownTarget(out firepos, lst);
        }
        /// <summary>
        /// Returns a move to an unthreatened cell within maxsteps of start. It returns null when
        /// there are no enemies, no such cell, or no target while start is already unthreatened.
        /// </summary>
        IAiAction MoveAction(IgCoord start, int maxsteps, IUnit target)
        {
            var aliveEnemies = _units.GetAliveEnemies(UnitAi.Unit.Team);
            if (aliveEnemies == null || aliveEnemies.Count() == 0)
            {
                return null;
            }

            var graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
            var startIndex = graph.FindNodeIndexAt(start);
            // The predicate leaves the start node out of the lock test so the unit's own cell does
            // not block the search. The start node is then added so that staying put remains a
            // candidate.
            var map = graph.FindReachableNodes(start, maxsteps, id => (id != startIndex && graph.GetNodeLockDelegate()(id)));
            map.Add(startIndex);
            foreach (var e in aliveEnemies)
            {
                // Enemies without an attack range or an attack skill are skipped, so they never
                // make a cell threatened.
                if (e.PrimaryAttackRange == 0 || e.IgUnit.realAttackSkill == null) continue;
                var _startIndex = graph.FindNodeIndexAt(e.Coord);
                // These are the cells this enemy could attack from.
                var attackMap = graph.FindReachableNodes(e.Coord, e.IgUnit.maxAvailableStepsForAttack, id => (id != _startIndex && graph.GetNodeLockDelegate()(id)));
                var nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
                // For skills with targetIgnoreSmoke, visibility treats every node as unlocked. The
                // disposable restores the previous delegate when the block ends.
                using (new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, id => !e.IgUnit.realAttackSkill.targetIgnoreSmoke && nld(id)))
                {
                    foreach (var p in attackMap)
                    {
                        // Drops every candidate that the enemy's skill could reach from p and that
                        // is visible from p.
                        map.RemoveWhere(ind =>
                        {
                            return (IgSingletonMonoBehaviour<IgCombat>.i.CheckSkillRange(e.IgUnit.realAttackSkill, graph[p].coord, graph[ind].coord)
                                    && IgCombat.CheckVisibility(graph[p].coord, graph[ind].coord));
                        });
                    }
                }
            }
            if (map.Count == 0)
            {
                return null;
            }
            if (target == null && map.Contains(startIndex))
            {
                return null;
            }

            // The number 900 stands in for no limit when there is no target. Distances are then
            // measured from start, so the nearest unthreatened cell wins.
            int mindist = (target != null ? graph[startIndex].coord.ManhattanDistance(target.Coord) : 900);
            MoveToPointAction res = null;
            foreach (int ind in map)
            {
                var n = graph[ind];
                var dist = n.coord.ManhattanDistance(target != null ? target.Coord : start);
                // Cells at exactly the starting distance are ignored until a strictly closer cell
                // has been chosen. After that, cells tied with the best distance are compared.
                if (dist == mindist && res == null) continue;
                if (dist > mindist) continue;
                var ma = ActionFactory.CreateMoveAction(UnitAi.Unit, graph[ind].position, int.MaxValue, true) as MoveToPointAction;
                if (ma == null || !ma.IsAvaliableAction) continue;
                // A strictly closer available cell discards the previous choice.
                if (dist < mindist)
                {
                    res = null;
                    mindist = dist;
                }
                // Among cells at equal distance, the move with the smaller stepsAvailable is kept.
                if (res == null || res.stepsAvailable > ma.stepsAvailable)
                {
                    res = ma;
                }
            }
            if (res != null && res.IsAvaliableAction)
            {
                return res;
            }
            return null;
        }
    }
}
