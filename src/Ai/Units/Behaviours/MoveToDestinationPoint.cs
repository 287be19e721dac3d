/*
 * Drives a unit toward the nearest reachable cell of its destination-point set, and on each call
 * decides whether to keep heading for the chosen cell, pick a new cell, or turn on an enemy that
 * blocks the way. SelectAction reads and writes serialized flags (StopDestination,
 * StopDestinationCheck, SwitchPointOnStart) and a per-turn step counter, so its choice depends on
 * earlier calls this turn and survives saves. Candidate moves come from ActionFactory through two
 * ranking helpers. SetupActionInterruption charges the chosen move to the counter, and
 * OnActionInterrupted later gives the interrupted steps back. OnNewTurn clears the counter and the
 * check flag.
 */
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [SaveGameSerialize]
    public class MoveToDestinationPoint : AbstractBehaviour, IServiceCreator
    {
        public override BehaviourType BehaviourType { get { return BehaviourType.MoveToDestinationPoint; } }

        /// <summary>
        /// Set once a planned path hit a block or could not be built; while it is set, the continue
        /// branch of SelectAction is skipped and the re-plan branch decides instead.
        /// </summary>
        [Serialize]
        public bool StopDestination { get; private set; }
        
        /// <summary>
        /// When StopDestination is also set, true means the unit stops moving until OnNewTurn or an
        /// interrupted move clears it; false while StopDestination is set allows one more re-plan.
        /// </summary>
        [Serialize]
        private bool StopDestinationCheck { get; set; }
        
        /// <summary>
        /// Index into DestinationPoints.Cells of the cell last picked by GetRealMoveAction or
        /// GetPseudoMoveAction; CurrentDestinationPoint holds that cell itself.
        /// </summary>
        [Serialize]
        public int CurrentDestination { get; private set; }

        /// <summary>
        /// Init sets this so that the first SelectAction ranks every cell instead of reusing
        /// CurrentDestinationPoint; the re-plan branch clears it.
        /// </summary>
        [Serialize]
        private bool SwitchPointOnStart { get; set; }
        
        [Serialize]
        public int CurrentDestinationPoint { get; set; }
        
        /// <summary>
        /// Steps committed this turn: SetupActionInterruption adds stepsAvailable + 1 for each
        /// issued move, OnInterruptedPath subtracts the action's interruptedStep, and OnNewTurn
        /// resets it.
        /// </summary>
        [Serialize]
        private int _distanceOnThisTurn;

        [DoNotSerialize] private IPathBuilder _pathBuilder;
        [DoNotSerialize] private IUnitCollection _units;

        /// <summary>
        /// Read through the unit on each access, so clearing unit.DestinationPoints in SelectAction
        /// changes what this returns.
        /// </summary>
        public IgDestinationPoints DestinationPoints
        {
            get { return UnitAi.Unit.DestinationPoints; }
        }

        public override void Init(IServiceLocator locator)
        {
            base.Init(locator);
            _pathBuilder = locator.FindService<IPathBuilder>();
            _units = locator.FindService<IUnitCollection>();
            SwitchPointOnStart = true;
        }

        public override void OnNewTurn()
        {
            base.OnNewTurn();
            _distanceOnThisTurn = 0;
            StopDestinationCheck = false;
        }

        public override IAiAction SelectAction()
        {
            int maxDistance = GetMaxDistance();
            // The movement budget for the turn is spent, e.g. RealMaxMovementSpeed 8 with 8 steps
            // already taken.
            if (maxDistance == 0)
            {
                return null;
            }

            var unit = UnitAi.Unit;
            var allunits = _units.AllUnits.ToArray();
            
            // Standing on any cell of the set ends the task: the unit's destination points are
            // cleared and no action is returned.
            if (DestinationPoints.UnitAtPoint(unit.IgUnit))
            {
                unit.DestinationPoints = null;
                return null;
            }
            
            if (unit.Ap < unit.MoveCost)
            {
                return null;
            }

            // Drops any role left from an earlier call, such as the AttackRole set below when an
            // enemy blocks the path.
            if (UnitAi.Role != null)
                UnitAi.Role = null;

            // Blocked and already checked this turn: wait until OnNewTurn or an interrupted move
            // clears the check flag.
            if (StopDestination && StopDestinationCheck)
            {
                return null;
            }
            
            // Continue toward the cell already chosen, treating every unit as an obstacle; the
            // StopRule returns the enemy's PrimaryAttackRange + 1 for enemies (range 4 gives 5)
            // and 1 for every other unit.
            if (!StopDestination && !SwitchPointOnStart)
            {
                var prepareaction = CreateMoveAction(unit, CurrentDestinationPoint, maxDistance, allunits,
                    /* ignore no units */
                    new IgnoreRule(u => false),
                    /* stop on any interraption */
                    new StopRule(u => IsEnemy(unit, u) ? u.PrimaryAttackRange + 1 : 1)
                );
                
                // A missing path, or one that meets a unit, marks the route as stopped. With at
                // least half the maximum AP left (e.g. 5 of 10) and an enemy nearest the block,
                // the check flag is cleared so the re-plan branch can run.
                if (prepareaction == null || !prepareaction.IsAvaliableAction || (prepareaction as MoveToPointAction).firstBlock != -1)
                {
                    StopDestination = true;
                    StopDestinationCheck = true;
                    if (unit.Ap >= unit.MaxAp / 2)
                    {
                        var blockUnit = GetBlockUnit(prepareaction, allunits);
                        if (IsEnemy(unit, blockUnit))
                        {
                            StopDestinationCheck = false;
                        }
                    }
                }

                // A blocked but available path is still returned, so the unit advances up to the
                // obstruction; the stop flags set above take effect on the next call.
                if (prepareaction != null && prepareaction.IsAvaliableAction)
                {
                    SetupActionInterruption(prepareaction as MoveToPointAction);
                    return CheckMoveAction(prepareaction);
                }
            }
            
            // Re-plan branch, entered on the first call or when a stop still allows another try;
            // it first retries the current cell, then ranks every cell.
            if ((StopDestination && !StopDestinationCheck) || SwitchPointOnStart)
            {
                IAiAction action = null;
                if (!SwitchPointOnStart)
                {
                    action = CreateMoveAction(unit, CurrentDestinationPoint, maxDistance, allunits,
                    /* ignore no units */
                    new IgnoreRule(u => false),
                    /* stop on any interraption */
                    new StopRule(u => IsEnemy(unit, u) ? u.PrimaryAttackRange + 1 : 1)
                    );
                    
                    if (action != null && action.IsAvaliableAction)
                    {
                        if ((action as MoveToPointAction).firstBlock != -1)
                        {
                            // if found interruption - stop
                            StopDestination = true;
                            StopDestinationCheck = true;
                        }
                        else
                        {
                            StopDestination = false;
                        }
                
                        SetupActionInterruption(action as MoveToPointAction);
                        return CheckMoveAction(action);
                    }
                }
                // From here on, the current cell is replaced by whichever cell the ranking helpers
                // pick.
                SwitchPointOnStart = false;
                
                
                // Ranks cells by path length with other living units ignored, while enemies still
                // stop the path.
                action = GetRealMoveAction(unit, maxDistance, allunits);
                if (action != null && action.IsAvaliableAction)
                {
                    if ((action as MoveToPointAction).firstBlock != -1)
                    {
                        // if found interruption - stop
                        StopDestination = true;
                        // A block found before any step was taken this turn leaves the check flag
                        // clear, so the next call may re-plan; once the unit has moved, the block
                        // ends its movement for the turn.
                        StopDestinationCheck = _distanceOnThisTurn > 0;
                    }
                    else
                    {
                        StopDestination = false;
                    }

                    SetupActionInterruption(action as MoveToPointAction);
                    return CheckMoveAction(action);
                }

                // Fallback that treats every unit as an obstacle and picks the cell with the
                // fewest blocks, then the shortest path.
                action = GetPseudoMoveAction(unit, maxDistance, allunits);
                if (action == null || !action.IsAvaliableAction)
                {
                    return null;
                }

                // If the unit nearest the first block is an enemy, the behaviour turns to fighting
                // it: it sets an AttackRole, attacks if the enemy is in reach, and otherwise moves
                // to a firing position.
                var blockUnit2 = GetBlockUnit(action, allunits);
                if (IsEnemy(unit, blockUnit2))
                {
                    //attack enemy
                    
                    StopDestination = true;
                    StopDestinationCheck = false;
                    
                    UnitAi.Role = new Roles.AttackRole(blockUnit2, IgCoord.invalid);
                    if (unit.CanAttackNow(blockUnit2))
                    {
                        var tryAction = ActionFactory.CreateAttackTargetAction(unit, blockUnit2, IgSkill.Type.Primary);
                        if (tryAction == null || !tryAction.IsAvaliableAction)
                        {
                            return null;
                        }
                        return tryAction;
                    }
                
                    var tryAction2 = Ai.Units.Behaviours.StraightForwardAttack.MoveToFirePosition(unit, blockUnit2, null, _pathBuilder);
                    if (tryAction2 == null || !tryAction2.IsAvaliableAction)
                    {
                        return null;
                    }
                    return tryAction2;
                }
                
                // The block is not an enemy, so the pseudo path is used as a normal move with the
                // same stop flags as the other branches.
                if (action != null && action.IsAvaliableAction)
                {
                    if ((action as MoveToPointAction).firstBlock != -1)
                    {
                        // if found interruption - stop
                        StopDestination = true;
                        StopDestinationCheck = true;
                    }
                    else
                    {
                        StopDestination = false;
                    }
                            
                    SetupActionInterruption(action as MoveToPointAction);
                    return CheckMoveAction(action);
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Pairs a candidate move with the index of its target in DestinationPoints.Cells, so the
        /// winner's index can be stored.
        /// </summary>
        class ActionToPoint
        {
            public IAiAction _action;
            public int _point;
        }
        
        /// <summary>
        /// Finds the unit nearest the node at path[firstBlock]. The comparer rounds the difference
        /// in distance, so units at nearly equal distance tie: 2.3 and 2.6 differ by -0.3, which
        /// rounds to 0. Returns null for a null, unavailable or non-MoveToPointAction action, and
        /// when there is no block or no units.
        /// </summary>
        IUnit GetBlockUnit(IAiAction action, IUnit[] allunits)
        {
            if (action == null || !(action is MoveToPointAction) || !action.IsAvaliableAction)
            {
                return null;
            }

            int firstblock = (action as MoveToPointAction).firstBlock;
            int[] path = (action as MoveToPointAction).path;
            if (firstblock != -1 && allunits != null && allunits.Length > 0 && path != null)
            {
                Vector3 cornerpos = IgGame.instance.graph.GetNodePosition(path[firstblock]);
                int uind = allunits.ArrayMinIndex((x, y) => Mathf.RoundToInt(Vector3.Distance(x.Position, cornerpos) - Vector3.Distance(y.Position, cornerpos)));
                return allunits[uind];
            }

            return null;
        }

        private int GetMaxDistance()
        {
            // E.g. speed 8 with 5 steps used leaves 3; with 9 used the result is -1, which is
            // reported as 0.
            int maxDistance = DestinationPoints.RealMaxMovementSpeed - _distanceOnThisTurn;
            if (maxDistance <= 0)
            {
                return 0;
            }

            return maxDistance;
        }

        /// <summary>
        /// Builds the move from a fresh snapshot of _units.AllUnits and turns an unavailable action
        /// into null, so callers only test for null.
        /// </summary>
        private IAiAction CreateMoveAction(IUnit unit, Vector3 dest, int maxDistance, IUnit[] allUnits, IgnoreRule irule, StopRule srule)
        {
                IAiAction prepareaction = ActionFactory.CreateMoveAction(unit, dest, maxDistance, _units.AllUnits.ToArray(), irule, srule);
                if (prepareaction == null || !prepareaction.IsAvaliableAction)
                {
                    return null;
                }
                
                return prepareaction;
        }

        /// <summary>
        /// Same as the Vector3 overload, but the target is an entry of DestinationPoints.Cells.
        /// </summary>
        private IAiAction CreateMoveAction(IUnit unit, int cell, int maxDistance, IUnit[] allUnits, IgnoreRule irule, StopRule srule)
        {
                IAiAction prepareaction = ActionFactory.CreateMoveAction(unit, cell, maxDistance, _units.AllUnits.ToArray(), irule, srule);
                if (prepareaction == null || !prepareaction.IsAvaliableAction)
                {
                    return null;
                }
                
                return prepareaction;
        }
        
        private IAiAction GetRealMoveAction(IUnit unit, int maxDistance, IUnit[] allunits)
        {
            ActionToPoint[] ActionToPoints = null;
            
            int[] distArray = DestinationPoints.Cells;
            for (var pointind = 0; pointind < distArray.Length; pointind++)
            {
                IAiAction action = CreateMoveAction(unit, distArray[pointind], maxDistance, allunits,
                    // ignore other alive units
                    new IgnoreRule(
                        u => u != null && u.IsDead == false && unit != u),
                    // stop on enemies
                    new StopRule(
                        u => IsEnemy(unit, u) ? u.PrimaryAttackRange + 1 : 1)
                );
                
                if (action != null && action.IsAvaliableAction)
                {
                    var actiontopoint = new ActionToPoint();
                    actiontopoint._action = action;
                    actiontopoint._point = pointind;
                    
                    IgUtils.ArrayAppend(ref ActionToPoints, actiontopoint);
                }
            }

            if (ActionToPoints != null && ActionToPoints.Length > 0)
            {
                // The shortest path length wins, and the winner also becomes the current
                // destination, so later calls retry it.
                int minInd =  ActionToPoints.ArrayMinIndex((x, y) =>
                    (x._action as MoveToPointAction).length - (y._action as MoveToPointAction).length);
                
                CurrentDestination = ActionToPoints[minInd]._point;
                CurrentDestinationPoint = distArray[CurrentDestination];
                return ActionToPoints[minInd]._action;
            }
            return null;
        }

        private IAiAction GetPseudoMoveAction(IUnit unit, int maxDistance, IUnit[] allunits)
        {
            ActionToPoint[] ActionToPoints = null;
            
            int[] distArray = DestinationPoints.Cells;
            for (var pointind = 0; pointind < distArray.Length; pointind++)
            {
                IAiAction action = CreateMoveAction(unit, distArray[pointind], maxDistance, allunits,
                    // ignore no units
                    new IgnoreRule(u => false),
                    // stop on enemies
                    new StopRule(u => IsEnemy(unit, u) ? u.PrimaryAttackRange + 1 : 1)
                );
                
                if (action != null && action.IsAvaliableAction)
                {
                    var actiontopoint = new ActionToPoint();
                    actiontopoint._action = action;
                    actiontopoint._point = pointind;
                    
                    IgUtils.ArrayAppend(ref ActionToPoints, actiontopoint);
                }
            }

            if (ActionToPoints != null && ActionToPoints.Length > 0)
            {
                // Fewest blocking units first, then shortest length: a path with 0 blocks over 15
                // steps beats one with 1 block over 10 steps.
                int minInd =  ActionToPoints.ArrayMinIndex((x, y) =>
                {
                    int f = (x._action as MoveToPointAction).blockCount - (y._action as MoveToPointAction).blockCount;
                    if (f != 0)
                    {
                        return f;
                    }
                    return (x._action as MoveToPointAction).length - (y._action as MoveToPointAction).length;
                });
                
                CurrentDestination = ActionToPoints[minInd]._point;
                CurrentDestinationPoint = distArray[CurrentDestination];
                return ActionToPoints[minInd]._action;
            }
            return null;
        }

        /// <summary>
        /// Passes the interrupted step of a move to the per-turn counter; other action types are
        /// ignored.
        /// </summary>
        public override void OnActionInterrupted(IAiAction action)
        {
            var moveAction = action as MoveToPointAction;
            if (moveAction == null)
            {
                return;
            }

            OnInterruptedPath(moveAction.interruptedStep);
        }

        /// <summary>
        /// Charges the move's stepsAvailable + 1 against this turn's budget and records this
        /// behaviour on the action; e.g. 3 available steps cost 4.
        /// </summary>
        private void SetupActionInterruption(MoveToPointAction action)
        {
            if (action == null)
            {
                return;
            }
            
            _distanceOnThisTurn += action.stepsAvailable + 1;
            action.createdByBehavior = this;
        }

        /// <summary>
        /// Subtracts the interrupted step count, clamped at 0, and clears the check flag so the
        /// next SelectAction may plan again this turn.
        /// </summary>
        private void OnInterruptedPath(int p)
        {
            _distanceOnThisTurn -= p;
            if (_distanceOnThisTurn < 0)
                _distanceOnThisTurn = 0;
            StopDestinationCheck = false;
        }
        
        /// <summary>
        /// Drops a MoveToPointAction that is not available; any other action is returned unchanged.
        /// </summary>
        private IAiAction CheckMoveAction(IAiAction action)
        {
            if (action is MoveToPointAction && !action.IsAvaliableAction)
            {
                return null;
            }

            return action;
        }
        
        /// <summary>
        /// Returns false for a null unit, so a block with no unit found never counts as an enemy.
        /// </summary>
        private static bool IsEnemy(IUnit thisUnit, IUnit otherUnit)
        {
            return otherUnit != null && otherUnit.Team.RelationTo(thisUnit.Team) == IgTeam.Relation.Enemy;
        }
    }
}
