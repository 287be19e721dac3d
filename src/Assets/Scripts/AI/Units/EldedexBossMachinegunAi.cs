/*
 * Drives a boss unit through a three-turn attack cycle once ActivateBoss has been called. Turn 0
 * fires single shots at queued cells, and turns 1 and 2 each fire one burst into the current side
 * zone. After its burst, turn 2 queues new single-shot targets and clears the burst zone.
 * GetNextAction is called repeatedly within a turn and returns one action per call, or null when
 * it has nothing to do; OnNewTurn resets the per-turn counters. When mine throwing is on, each
 * turn first returns a bury action for the chosen cells and then one SecondaryB attack per cell.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class EldedexBossMachinegunAi : IUnitAi
    {
        [DoNotSerialize]
        private ActionFactory _actionFactory;

        [DoNotSerialize]
        private IUnitCollection _units;

        /// <summary>
        /// Counts turns since activation; only its value modulo 3 is used, to pick the phase of the
        /// cycle in GetNextAction.
        /// </summary>
        [Serialize]
        private int _turnCount;

        [Serialize]
        private bool _eldedexBossActivated;

        /// <summary>
        /// Set by ActivateThrowMines and never cleared here, so once it is set every later turn
        /// starts with the mine sequence.
        /// </summary>
        [Serialize]
        private bool _throwMines;

        [Serialize]
        private bool _leftSide;

        /// <summary>
        /// Limits ChangePrimarySide to one flip per turn, because GetNextAction can reach it on
        /// several calls in the same turn.
        /// </summary>
        [Serialize]
        private bool _sideChangedOnTurn;

        /// <summary>
        /// Bursts fired this turn; the burst phases fire only while it is 0, so there is at most
        /// one burst per turn.
        /// </summary>
        [Serialize]
        private int _shotCount;

        /// <summary>
        /// Progress of the mine sequence within a turn: 0 means cells are not yet picked, 1 means
        /// the bury action has been returned, each higher value means one more throw is done, and
        /// -1 means no cells were found.
        /// </summary>
        [Serialize]
        private int _throwStage;

        /// <summary>
        /// Queue of cells for the turn-0 single shots, consumed from the front and shown as
        /// highlighted boss attack cells.
        /// </summary>
        [Serialize]
        private List<IgCoord> _nextAttackPoints = new List<IgCoord>{};

        [Serialize]
        private IgCoord[] _throwCoord;

        private const string skill_rf = "w_eldedex_boss_machinegun_rf";

        public EldedexBossMachinegunAi()
        {
        }

        public EldedexBossMachinegunAi(IUnit unit, IServiceLocator locator)
            : this()
        {
            Unit = unit;
            Perception = locator.FindService<IPerception>();
            Perception.Unit = unit;
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;

            _actionFactory = locator.FindService<ActionFactory>();
            _units = locator.FindService<IUnitCollection>();

            if (EnabledReturnFire)
            {
                IgUnitParams.SetReturnFireSkill(skill_rf, Unit.IgUnit, IgSkill.Type.SecondaryB);
            }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        [Serialize]
        public IPerception Perception { get; private set; }

        [Serialize]
        public LORROTEC.FendeTia.Ai.Units.Roles.IUnitRole Role { get; set; }

        [Serialize]
        public LORROTEC.FendeTia.Ai.Squad.ISquad Squad { get; set; }

        [DoNotSerialize]
        public LORROTEC.FendeTia.Ai.Units.Behaviours.IBehaviour Behaviour { get { return null; } }
        public void ChangeBehaviour(LORROTEC.FendeTia.Ai.Units.Behaviours.IBehaviour beh) { }

        /// <summary>
        /// True in Steam mode and in any mode not listed, and false only in Tactics mode; the
        /// constructor reads it to decide whether to register the return-fire skill.
        /// </summary>
        [DoNotSerialize]
        public bool EnabledReturnFire
        {
            get
            {
                switch (IgGameMode.gameMode)
                {
                    case IgGameMode.Mode.Steam:
                        return true;
                    case IgGameMode.Mode.Tactics:
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Runs its body only on the first call: it picks a random side, since Range(0, 2) yields 0
        /// or 1, and copies that side's zone into the burst zone.
        /// </summary>
        public void ActivateBoss()
        {
            if (!_eldedexBossActivated)
            {
                _eldedexBossActivated = true;

                _leftSide = UnityEngine.Random.Range(0, 2) == 1;
                SelectBurstFireZone(_leftSide ? -1 : 1);
            }
        }

        public void ActivateThrowMines()
        {
            _throwMines = true;
        }

        /// <summary>
        /// Restores the links that are not saved, namely the enemy-spotted handler and the two
        /// services; the return-fire skill is not registered again here.
        /// </summary>
        public void OnDeserialized(IServiceLocator locator)
        {
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
            _actionFactory = locator.FindService<ActionFactory>();
            _units = locator.FindService<IUnitCollection>();
        }

        /// <summary>
        /// Resets the per-turn counters so that each turn can again throw mines, fire a burst and
        /// flip sides once.
        /// </summary>
        public void OnNewTurn()
        {
            _shotCount = 0;
            _throwStage = 0;
            _sideChangedOnTurn = false;

            if (_eldedexBossActivated)
                _turnCount++;
        }

        public void OnRemoveUnit(IUnit removedUnit)
        {
            if (Perception != null)
                Perception.OnRemoveUnit(removedUnit);
        }

        public void Update()
        {
        }

        public IAiAction GetNextAction()
        {
            if (!_eldedexBossActivated)
                return null;
            
            // Throw mines
            if (_throwMines)
            {
                if (_throwStage == 0)
                    _throwCoord = ThrowMineCoords();

                // Example with three cells: call 1 returns the bury action with all three cells
                // (stage 1). Calls 2 to 4 return throws at cells 0, 1 and 2 as the stage goes to
                // 2, 3 and 4. At stage 4 the check 3 < 3 fails, so the normal phase for the turn
                // runs.
                if (_throwCoord != null && _throwCoord.Length > 0)
                {
                    if (_throwStage == 0)
                    {
                        _throwStage++;
                        return _actionFactory.CreateBuryDeadsAction(Unit, _throwCoord);
                    }
                    else if (_throwStage >= 1 && _throwStage - 1 < _throwCoord.Length)
                    {
                        _throwStage++;
                        return _actionFactory.CreateAttackAction(Unit, new IgCoord[] { _throwCoord[_throwStage - 2] }, IgSkill.Type.SecondaryB);
                    }
                }
                else
                {
                    _throwStage = -1;   // Not enough to throw
                }
            }

            // Phase by turn: 0 fires single shots, 1 fires a burst, and 2 fires a burst and then
            // selects targets; each branch falls through to null when nothing is left.
            switch (_turnCount % 3)
            {
                // 0 Turn -- single shots at the selected targets
                case 0:
                    {
                        if (_nextAttackPoints.Count > 0)
                        {
                            IAiAction attack = SingleShot(_nextAttackPoints[0]);
                            _nextAttackPoints.RemoveAt(0);

                            HighlightNextAttackLocation();
                            return attack;
                        }
                        else
                        {
                            // The queue is empty, so flip the burst side once for the coming burst
                            // turns and return null.
                            ChangePrimarySide();
                        }
                        break;
                    }
                // 1 Turn -- burst fire
                case 1:
                    {
                        if (_shotCount == 0)
                        {
                            _shotCount++;
                            return BurstFire();
                        }
                        else
                        {
                            ChangePrimarySide();
                        }
                        break;
                    }
                // 2 Turn -- burst fire, then select single shot targets
                case 2:
                    {
                        if (_shotCount == 0)
                        {
                            _shotCount++;
                            return BurstFire();
                        }
                        else
                        {
                            // After the burst, queue targets for the next turn 0 and clear the
                            // burst zone, since that turn fires no burst.
                            SelectSingleShotTargets();

                            SelectBurstFireZone(0);
                        }
                        break;
                    }
            }

            return null;
        }

        /// <summary>
        /// Swaps between the left and right burst zones; the guard stops repeated calls in one turn
        /// from flipping the side back.
        /// </summary>
        private void ChangePrimarySide()
        {
            if (_sideChangedOnTurn)
                return;

            _sideChangedOnTurn = true;
            _leftSide = !_leftSide;
            SelectBurstFireZone(_leftSide ? -1 : 1);
        }

        /// <summary>
        /// True when a drop object on the cell carries a skill whose on-activate effect id is
        /// p_desperadomine; a null anywhere in that chain means the object does not count as a
        /// mine.
        /// </summary>
        private bool IsMine(IgCoord c)
        {
            var units = IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects();
            foreach (var unit in units)
            {
                if (unit.OccupyCell(c))
                {
                    if (unit.skill == null)
                        continue;
                    if (unit.skill.dropObject == null)
                        continue;
                    if (unit.skill.dropObject.onActivate == null)
                        continue;
                    if (unit.skill.dropObject.onActivate.id != "p_desperadomine")
                        continue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks up to three cells from the near zone and up to two from the far zone, leaving out
        /// cells not on the grid or already holding a mine. Returns null when AP is below the
        /// SecondaryB cost or when neither zone yields a cell.
        /// </summary>
        private IgCoord[] ThrowMineCoords()
        {
            if (Unit.Ap < Unit.SecondaryBCost)
                return null;

            IgCoord[] cell = null;

            IgZone zone = Unit.GetSkillCustomZone("secondaryb_near");
            List<IgCoord> freeCells = zone.cells.Where(c => IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(c.id) != -1 && !IsMine(c)).ToList();
            if (freeCells.Any())
            {
                var result = SelectPosToThrow(freeCells, true);
                if (result.Any(x => x.isValid))
                    cell = result;
            }

            IgZone zone2 = Unit.GetSkillCustomZone("secondaryb_far");
            List<IgCoord> freeCells2 = zone2.cells.Where(c => IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(c.id) != -1 && !IsMine(c)).ToList();
            if (freeCells2.Any())
            {
                var result = SelectPosToThrow(freeCells2, false);
                if (result.Any(x => x.isValid))
                    IgUtils.ArrayAppend(ref cell, result);
            }

            return cell;
        }

        /// <summary>
        /// Draws cells without repetition. Each cell gets weight 1, and an enemy-occupied cell gets
        /// 2 when near and 0 when far; IgMath.RandomItem picks an index using these weights. Picked
        /// entries are removed from the caller's list, which keeps freeCells and cost aligned. The
        /// result is trimmed when fewer cells exist, so two free near cells give an array of two.
        /// </summary>
        private IgCoord[] SelectPosToThrow(List<IgCoord> freeCells, bool near)
        {
            List<int> cost = new List<int>(freeCells.Count);
            foreach (var coord in freeCells)
            {
                IgUnit enemy = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(coord);

                int weight = 1;
                if (enemy != null)
                {
                    if (Unit.Team.RelationTo(enemy.team) == IgTeam.Relation.Enemy)
                    {
                        weight = near ? 2 : 0;
                    }
                }

                cost.Add(weight);
            }

            // Min Max - 2..3
            int max = near ? 3 : 2;

            IgCoord[] cells = near ? new IgCoord[] { IgCoord.invalid, IgCoord.invalid, IgCoord.invalid } : new IgCoord[] { IgCoord.invalid, IgCoord.invalid };
            int j = 0;
            while (freeCells.Count > 0 && j < max)
            {
                int index = IgMath.RandomItem(cost);
                cells[j++] = freeCells[index];
                freeCells.RemoveAt(index);
                cost.RemoveAt(index);
            }
            Array.Resize(ref cells, j);

            return cells;
        }

        /// <summary>
        /// Maps each queued coordinate to a graph node index and passes the indices to the game for
        /// highlighting; an empty queue passes null.
        /// </summary>
        private void  HighlightNextAttackLocation()
        {
            int[] cells = _nextAttackPoints.Select(c => IgSingletonMonoBehaviour<IgGame>.instance.graph.FindNodeIndexAt(c)).ToArray();
            if (cells.Any())
                IgSingletonMonoBehaviour<IgGame>.i.SetBossAttackCells(cells.ToArray());
            else
                IgSingletonMonoBehaviour<IgGame>.i.SetBossAttackCells(null);
        }

        /// <summary>
        /// Returns null when AP is below the SecondaryA cost.
        /// </summary>
        private IAiAction SingleShot(IgCoord attackCoord)
        {
            if (Unit.Ap < Unit.SecondaryACost)
                return null;

            return _actionFactory.CreateAttackAction(Unit, attackCoord, IgSkill.Type.SecondaryA);
        }

        /// <summary>
        /// Gathers alive enemies standing in either side zone, sorts them by GetTargetPriority with
        /// the highest first, and queues the top one. A second point is added only when the boss
        /// has no armor left: the runner-up, or the top target again if it is alone. Nothing is
        /// queued when no enemy is in range.
        /// </summary>
        private void SelectSingleShotTargets()
        {
            _nextAttackPoints.Clear();

            IgZone primaryLeft = Unit.GetSkillCustomZone("primary_left");
            IgZone primaryRight = Unit.GetSkillCustomZone("primary_right");

            List<KeyValuePair<IUnit, int>> target = new List<KeyValuePair<IUnit, int>>();
            // Find all target in range & calculate priority
            var goodTargets = _units.GetAliveEnemies(Unit.Team);
            foreach (var enemy in goodTargets)
            {
                if (primaryLeft.Check(enemy.Coord) || primaryRight.Check(enemy.Coord))
                {
                    target.Add(new KeyValuePair<IUnit, int>(enemy, GetTargetPriority(enemy)));
                }
            }
            if (target.Count == 0)
                return;

            // Highest priority first
            target.Sort((x, y) => y.Value - x.Value);

            _nextAttackPoints.Add(target[0].Key.Coord);

            if (Unit.Armor <= 0)
                _nextAttackPoints.Add(target[target.Count <= 1 ? 0 : 1].Key.Coord);

            HighlightNextAttackLocation();
        }

        /// <summary>
        /// The base score is 15 for Scout, 25 for Sniper, 20 for Assault and 0 for other classes,
        /// plus 10 if wounded and 10 at full armor. Example: an unhurt Sniper at full armor scores
        /// 35, and a wounded Assault with damaged armor scores 30.
        /// </summary>
        private static int GetTargetPriority(IUnit unit)
        {
            int value = 0;
            switch (unit.UnitClass)
            {
                case IgUnit.Class.Scout: value = 15; break;
                case IgUnit.Class.Sniper: value = 25; break;
                case IgUnit.Class.Assault: value = 20; break;
            }

            if (unit.Hp < unit.MaxHp)
                value += 10;

            if (unit.Armor == unit.MaxArmor)
                value += 10;

            return value;
        }

        /// <summary>
        /// Zero clears the burst zone; a negative side copies the left zone into primary, and a
        /// positive side copies the right zone.
        /// </summary>
        private void SelectBurstFireZone(int side)
        {
            if (side == 0)
            {
                Unit.SetSkillCustomZone("primary", null);
            }
            else // -1 left, +1 right
            {
                var zone = side >= 0 ? "primary_right" : "primary_left";
                IgZone origin = Unit.GetSkillCustomZone(zone);
                Unit.SetSkillCustomZone("primary", origin);
            }
        }

        /// <summary>
        /// Aims the primary attack at the cell of the current burst zone nearest its center.
        /// Returns null when AP is short or when no zone is set, as after turn 2.
        /// </summary>
        private IAiAction BurstFire()
        {
            if (Unit.Ap < Unit.PrimaryAttackCost)
                return null;

            IgZone zone = Unit.GetSkillCustomZone("primary");
            if (!zone)
                return null;

            return _actionFactory.CreatePrimaryAttackAction(Unit, zone.NearestToCenterCell());
        }

        /// <summary>
        /// Draws a red line from the boss to each queued single-shot cell, skipping invalid cells.
        /// </summary>
        public void DrawGizmos()
        {
            if (Unit.IsDead)
                return;

            Unit.DrawGizmos();

            foreach (IgCoord attack in _nextAttackPoints)
            {
                if (attack != IgCoord.invalid)
                {
                    Gizmos.color = UnityEngine.Color.red;
                    Gizmos.DrawLine(Unit.Position, IgSingletonMonoBehaviour<IgGame>.instance.grid.RemapFromUnitGrid(attack));
                }
            }
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Activated: " + _eldedexBossActivated);
            sb.Append("Throw mines: " + _throwMines);
            return sb.ToString();
        }
    }
}
