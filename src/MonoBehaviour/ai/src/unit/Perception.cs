/*
 * Tracks what one AI unit knows about its enemies: spotted targets, suspicious points it heard or
 * saw, the nearest usable beacon, and a return point and door. Update is called with a team to
 * prune stale targets, turn attacks from the attack registry into spotted enemies or suspicious
 * points, and pick a beacon. OnNewTurn ages targets and points and drops expired ones.
 * GetPriorityKnownTarget ranks reachable visible targets with difficulty-specific comparison
 * chains and caches the winner and fire position for later calls. The Unit must be assigned and
 * Init must be called before any of this, because both supply the owner and the registries every
 * method reads.
 */
namespace LORROTEC.FendeTia.Ai.Units
{
    using LORROTEC.FendeTia.AI.Units;
    using LORROTEC.FendeTia.Ai.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine;

    [SaveGameSerialize]
    public class Perception : IInitializableService, IServiceCreator, IPerception
    {
        /// <summary>
        /// Suspicious points only age while the owning unit stands closer than this distance to
        /// them.
        /// </summary>
        [DoNotSerialize]
        public static readonly float SuspiciousPointDistance = 5f;
        /// <summary>
        /// A beacon is adopted only when it is nearer than this distance to the unit, measured in
        /// 3D.
        /// </summary>
        [DoNotSerialize]
        public static readonly float BeaconDistance = 20f;

        /// <summary>
        /// These four services are looked up in Init and are not saved, so a loaded Perception
        /// needs Init again before use.
        /// </summary>
        [DoNotSerialize] private IUnitCollection _units;
        [DoNotSerialize] private IAttackRegistry _attackRegistry;
        [DoNotSerialize] private IDropObjectRegistry _dropObjectRegistry;
        [DoNotSerialize] private IPathBuilder _pathBuilder;

        [Serialize]
        private List<Target> _targets;

        [Serialize]
        private List<SuspiciousPoint> _suspiciousPoints;

        /// <summary>
        /// Cache for GetPriorityKnownTarget, reused when wasChanged is false; it is not saved, so
        /// after loading the first call always recomputes.
        /// </summary>
        [DoNotSerialize] private IUnit lastTarget;
        [DoNotSerialize] private IgCoord lastFirepos = IgCoord.invalid;

        [Serialize]
        private IUnit _unit;
        [Serialize]
        private Vector3? _beacon;
        [Serialize]
        private Vector3? returnPoint;
        [Serialize]
        private IgDoor doorToOpen;

        [DoNotSerialize]
        public event Action<IUnit> NewEnemySpotted;

        [DoNotSerialize]
        public IUnit Unit
        {
            // The setter only accepts a value once and throws on a second assignment, so the owner
            // cannot be swapped after construction or loading.
            set
            {
                if (this._unit != null)
                {
                    throw new AiException("Perception already initialized!");
                }

                this._unit = value;
            }
        }

        /// <summary>
        /// Lifetime of a fresh or refreshed target or point: 3 on HARD and above, otherwise 2. With
        /// 2, a target survives the next three OnNewTurn calls (2, 1, 0) and is removed when the
        /// counter reaches -1.
        /// </summary>
        private static int TurnsToForget
        {
            get
            {
                return AiSettings.Instance.Difficulty >= IgMissionDifficulty.HARD ? 3 : 2;
            }
        }

        public Perception()
        {
            this._targets = new List<Target>();
            this._suspiciousPoints = new List<SuspiciousPoint>();
        }

        //implements IInitializableService
        public void Init(IServiceLocator locator)
        {
            this._units = locator.FindService<IUnitCollection>();
            this._attackRegistry = locator.FindService<IAttackRegistry>();
            this._dropObjectRegistry = locator.FindService<IDropObjectRegistry>();
            this._pathBuilder = locator.FindService<IPathBuilder>();
            // Forces the first consumer of TargetsChanged to treat the target set as new.
            TargetsChanged = true;
        }

        public bool HasAnyTarget()
        {
            return this._targets.Any();
        }

        public IEnumerable<IUnit> GetKnownTargets()
        {
            // Reading the known targets also clears and recomputes TargetsChanged, so calling this
            // consumes any pending change flag.
            CheckTargetsChanged();
            return this._targets.Select(t => t.Unit).ToList();
        }

        [DoNotSerialize]
        public bool TargetsChanged { get; set; }

        /// <summary>
        /// Sets TargetsChanged only if some target has moved since the last check, and stores each
        /// new coordinate so that a unit standing still does not count as a change next time.
        /// </summary>
        private void CheckTargetsChanged()
        {
            TargetsChanged = false;
            foreach (var target in _targets)
            {
                if (target.LastCoord != target.Unit.Coord)
                {
                    TargetsChanged = true;
                    target.LastCoord = target.Unit.Coord;
                }
            }
        }

        /// <summary>
        /// The out coordinate is always IgCoord.invalid here; only the priority path produces a
        /// real fire position.
        /// </summary>
        public IUnit GetNearestKnownTarget(out IgCoord inval)
        {
            return GetNearestTargetFrom(out inval, GetKnownTargets());
        }

        public IUnit GetNearestTargetFrom(out IgCoord inval, IEnumerable<IUnit> targs)
        {
            inval = IgCoord.invalid;
            if (targs == null || targs.Count() == 0)
            {
                return null;
            }
            // Targets outside smoke are preferred. Only when every candidate is hidden by smoke is
            // the nearest of all candidates returned.
            IEnumerable<IUnit> visibleTargets = FindVisibleUnits(targs);
            if (visibleTargets.Count() > 0)
                return this._unit.SelectNearest(visibleTargets);
            else
                return this._unit.SelectNearest(targs);
        }

        public IEnumerable<IUnit> FindVisibleUnits(IEnumerable<IUnit> allTargets)
        {
            // Units that ignore smoke see every target. Otherwise the filtered list is
            // materialised so repeated Count/ToArray calls do not re-run the smoke test.
            if (_unit.IgnoreSmoke())
                return allTargets;
            return allTargets.Where(t => !t.IsInSmoke()).ToList();
        }

        public IUnit GetPriorityKnownTarget(out IgCoord firepos, IEnumerable<IUnit> targets)
        {
            return GetPriorityKnownTarget(out firepos, targets, true);
        }

        /// <summary>
        /// Picks the target to attack and the cell to fire from. When wasChanged is false and the
        /// cached target is still alive and in game, it is returned unchanged. Each fallback (no
        /// primary weapon, nothing visible, no attack cells, no cell hitting a known target)
        /// returns the nearest target with an invalid fire position. Every exit path updates the
        /// cache.
        /// </summary>
        public IUnit GetPriorityKnownTarget(out IgCoord firepos, IEnumerable<IUnit> targets, bool wasChanged)
        {
            if (targets == null || targets.Count() == 0)
            {
                firepos = IgCoord.invalid;
                lastFirepos = IgCoord.invalid;
                lastTarget = null;
                return null;
            }

            if (!wasChanged &&
                lastTarget != null &&
                !lastTarget.IsDead &&
                lastTarget.IgUnit.UnitInGame)
            {
                firepos = lastFirepos;
                return lastTarget;
            }


            if (_unit.IgUnit.parms.primary == null)
            {
                lastTarget = GetNearestTargetFrom(out firepos, targets);
                lastFirepos = firepos;
                return lastTarget;
            }

            IUnit[] targetsArray = FindVisibleUnits(targets).ToArray();
            if (targetsArray == null || targetsArray.Length == 0)
            {
                lastTarget = GetNearestTargetFrom(out firepos, targets);
                lastFirepos = firepos;
                return lastTarget;
            }
            // From here on only visible targets are considered, both for cell filtering and for
            // the nearest-target fallbacks.
            targets = targetsArray;

            var attackCells = IgGame.instance.BuildCanAttackTargets(_unit.IgUnit, false, _pathBuilder);
            if (attackCells == null || attackCells.Length == 0)
            {
                lastTarget = GetNearestTargetFrom(out firepos, targets);
                lastFirepos = firepos;
                return lastTarget;
            }

            //remove unit not in known
            int cellIndex = 0;
            // The index advances only when a cell is kept, because ArrayRemoveAt shifts later
            // cells down into the current slot. Cells left with no known target are dropped.
            while (cellIndex < attackCells.Length)
            {
                IgUtils.ArrayRemoveIf(ref attackCells[cellIndex].targets, obj => !targets.Any(arg => arg.IgUnit == obj));

                if (attackCells[cellIndex].targets != null && attackCells[cellIndex].targets.Length > 0)
                {
                    cellIndex += 1;
                }
                else
                {
                    IgUtils.ArrayRemoveAt(ref attackCells, cellIndex);
                }
            }

            if (attackCells == null || attackCells.Length == 0)
            {
                lastTarget = GetNearestTargetFrom(out firepos, targets);
                lastFirepos = firepos;
                return lastTarget;
            }

            // Every target of every cell becomes its own entry. A target reachable from three
            // cells yields three entries that differ in coord and steps.
            AttackPriority[] priorities = null;
            for (int i = 0; i < attackCells.Length; ++i)
            {
                IgUtils.ArrayAppend(ref priorities, CalculatePriority(attackCells[i]));
            }

            lastTarget = CheckPriority(priorities, out firepos);
            lastFirepos = firepos;
            return lastTarget;
        }

        /// <summary>
        /// Variant that evaluates attacks only from the unit's current cell, using its real attack
        /// skill. It neither reads nor updates the lastTarget/lastFirepos cache, and it returns
        /// null rather than falling back to the nearest target.
        /// </summary>
        public IUnit GetPriorityKnownTarget()
        {
            if (!HasAnyTarget())
                return null;

            IgSkill attackSkill = _unit.IgUnit.realAttackSkill;
            if (attackSkill == null)
                return null;

            IUnit[] targets = GetKnownTargets().ToArray();
            IUnit[] targetsArray = FindVisibleUnits(targets).ToArray();
            if (targetsArray == null || targetsArray.Length == 0)
            {
                return null;
            }
            targets = targetsArray;


            IgGame.AttackCell attackCell = new IgGame.AttackCell();
            attackCell.targets = IgGame.instance.CheckAttackTargetsFrom(
               _unit.IgUnit, attackSkill, _unit.Coord, IgUnit.FindEnemies(_unit.IgUnit), false);
            attackCell.cellnumber = IgGame.instance.graph.FindNodeIndexAt(_unit.Coord);


            IgUtils.ArrayRemoveIf(ref attackCell.targets, obj => !targets.Any(arg => arg.IgUnit == obj));
            if (attackCell.targets == null || attackCell.targets.Length == 0)
            {
                return null;
            }

            AttackPriority[] priorities = CalculatePriority(attackCell);
            IgCoord firepos;
            return CheckPriority(priorities, out firepos);
        }

        /// <summary>
        /// Builds one ranking entry per target of the cell. cn counts the hostile, in-game,
        /// non-hidden units the attack would damage, and hp sums their health. ap is how many
        /// primary-weapon uses the target can afford: 0 without a primary, 100 for a free weapon,
        /// otherwise integer division, e.g. 7 AP at cost 3 gives 2. The remaining fields are copied
        /// from the target and the cell.
        /// </summary>
        private AttackPriority[] CalculatePriority(IgGame.AttackCell ac)
        {
            AttackPriority[] pr = new AttackPriority[ac.targets.Length];
            for (int i = 0; i < pr.Length; ++i)
            {
                pr[i].coord = ac.endPoint;
                IgSkill attackSkill = _unit.IgUnit.realAttackSkill;
                // The damage origin is the attacker's own coordinate for self-centred skills and
                // the target's coordinate otherwise.
                IgUnit[] units = IgCombat.instance.FindDamageUnitsRecursively(attackSkill, ac.targets[i], (attackSkill.useOnSelf ? _unit.Coord : ac.targets[i].coord), pr[i].coord, true);
                IgUtils.ArrayRemoveIf(ref units, obj => obj.team.RelationTo(_unit.Team) != IgTeam.Relation.Enemy || !obj.UnitInGame || obj.IsHidden());
                pr[i].cn = units.Length;
                pr[i].target = ac.targets[i];

                int cost = -1;
                if (ac.targets[i].parms.primary != null)
                {
                    cost = ac.targets[i].parms.primary.actualUseCost;
                }
                if (cost < 0)
                {
                    pr[i].ap = 0;
                }
                else if (cost == 0)
                {
                    pr[i].ap = 100;
                }
                else
                {
                    pr[i].ap = ac.targets[i].ap / cost;
                }

                pr[i].hp = 0;
                pr[i].ar = ac.targets[i].actualArmor;
                pr[i].steps = ac.steps;
                pr[i].pr = ac.priority;

                for (int j = 0; j < units.Length; ++j)
                {
                    pr[i].hp += units[j].health;
                }
            }

            return pr;
        }

        /// <summary>
        /// Ranking record for one target/fire-cell pair, compared by the comparison chains below.
        /// </summary>
        private struct AttackPriority
        {
            public IgCoord coord;
            public IgUnit target;
            public int cn;//count
            public int ap;//ap
            public int hp;//hp
            public int ar;//armor
            public int steps;
            public int pr; //priority
        }
        /// <summary>
        /// Each Comparison returns a negative value when x should rank ahead of y. x.a - y.a
        /// therefore favours smaller values (ap, ar, hp, steps), and y.a - x.a favours larger ones
        /// (pr, cn). Easy mode prefers targets with the fewest affordable attacks, then the highest
        /// cell priority, then the fewest steps.
        /// </summary>
        private static Comparison<AttackPriority>[] easyComparison = new Comparison<AttackPriority>[]{
            (AttackPriority x, AttackPriority y) => x.ap - y.ap,
            (AttackPriority x, AttackPriority y) => (y.pr - x.pr),
            (AttackPriority x, AttackPriority y) => x.steps - y.steps,
        };
        /// <summary>
        /// Normal mode puts lowest armor ahead of the easy-mode criteria.
        /// </summary>
        private static Comparison<AttackPriority>[] normalComparison = new Comparison<AttackPriority>[]{
            (AttackPriority x, AttackPriority y) => x.ar - y.ar,
            (AttackPriority x, AttackPriority y) => x.ap - y.ap,
            (AttackPriority x, AttackPriority y) => (y.pr - x.pr),
            (AttackPriority x, AttackPriority y) => x.steps - y.steps,
        };
        /// <summary>
        /// Used on hard difficulty when the attack skill ignores armor: most enemies damaged first,
        /// then least total health, then the easy-mode criteria.
        /// </summary>
        private static Comparison<AttackPriority>[] hardAComparison = new Comparison<AttackPriority>[]{
            (AttackPriority x, AttackPriority y) => y.cn - x.cn,
            (AttackPriority x, AttackPriority y) => x.hp - y.hp,
            (AttackPriority x, AttackPriority y) => x.ap - y.ap,
            (AttackPriority x, AttackPriority y) => (y.pr - x.pr),
            (AttackPriority x, AttackPriority y) => x.steps - y.steps,
        };
        /// <summary>
        /// The first rule sorts unarmored targets first, but only when one side has zero armor. For
        /// example 0 against 5 gives -5, so the unarmored target wins, while 3 against 5 gives 0
        /// and the decision passes to the damage-count rule. Full armor ordering comes only after
        /// the count.
        /// </summary>
        private static Comparison<AttackPriority>[] hardBComparison = new Comparison<AttackPriority>[]{
            (AttackPriority x, AttackPriority y) => (x.ar == 0 || y.ar == 0) ? (x.ar - y.ar) : 0,
            (AttackPriority x, AttackPriority y) => y.cn - x.cn,
            (AttackPriority x, AttackPriority y) => x.ar - y.ar,
            (AttackPriority x, AttackPriority y) => x.hp - y.hp,
            (AttackPriority x, AttackPriority y) => x.ap - y.ap,
            (AttackPriority x, AttackPriority y) => (y.pr - x.pr),
            (AttackPriority x, AttackPriority y) => x.steps - y.steps,
        };

        /// <summary>
        /// Chooses the comparison chain by mission difficulty (EASY and below, up to NORMAL,
        /// otherwise hard, split by whether the attack ignores armor). The comparison chain is
        /// passed to ArrayMinIndexes, and one of the returned indexes is chosen uniformly at random
        /// with Random.Range, whose integer upper bound is exclusive. The chosen entry's fire
        /// coordinate is returned through firepos.
        /// </summary>
        private IUnit CheckPriority(AttackPriority[] attackPriority, out IgCoord firepos)
        {
            IgMissionDifficulty df = AiSettings.Instance.Difficulty;

            if (df <= IgMissionDifficulty.EASY)
            {
                int[] idxs = attackPriority.ArrayMinIndexes(easyComparison);
                int idx = idxs[UnityEngine.Random.Range(0, idxs.Length)];
                firepos = attackPriority[idx].coord;
                return _units.GetUnitByIgUnit(attackPriority[idx].target);
            }
            else if (df <= IgMissionDifficulty.NORMAL)
            {
                int[] idxs = attackPriority.ArrayMinIndexes(normalComparison);
                int idx = idxs[UnityEngine.Random.Range(0, idxs.Length)];
                firepos = attackPriority[idx].coord;
                return _units.GetUnitByIgUnit(attackPriority[idx].target);
            }

            bool ignore_armor = _unit.IgUnit.realAttackSkill != null && _unit.IgUnit.realAttackSkill.ignore_armor;

            int[] indexes = null;
            if (ignore_armor)
                indexes = attackPriority.ArrayMinIndexes(hardAComparison);
            else
                indexes = attackPriority.ArrayMinIndexes(hardBComparison);

            int index = indexes[UnityEngine.Random.Range(0, indexes.Length)];
            firepos = attackPriority[index].coord;
            return _units.GetUnitByIgUnit(attackPriority[index].target);
        }

        public IEnumerable<Vector3> GetSuspiciousPoints()
        {
            return _suspiciousPoints.Select(p => p.Pos);
        }

        public bool HasAnySuspiciousPoint()
        {
            return this._suspiciousPoints.Any();
        }

        /// <summary>
        /// turnToForget is the starting counter. A point is removed once its counter drops below
        /// zero.
        /// </summary>
        public void AddSuspiciousPoint(Vector3 point, int turnToForget)
        {
            this._suspiciousPoints.Add(new SuspiciousPoint { Pos = point, TurnCounter = turnToForget });
        }

        public void SetReturnPoint(Vector3 point)
        {
            this.returnPoint = point;
        }

        public void ResetReturnPoint()
        {
            this.returnPoint = null;
        }

        public bool HasReturnPoint()
        {
            return this.returnPoint.HasValue;
        }

        /// <summary>
        /// Reading Value on an unset nullable throws InvalidOperationException, so callers check
        /// HasReturnPoint first.
        /// </summary>
        public Vector3 GetReturnPoint()
        {
            return this.returnPoint.Value;
        }

        public Vector3 GetNearestSuspiciousPoint()
        {
            return this._unit.SelectNearest(_suspiciousPoints.Select(s => s.Pos));
        }

        /// <summary>
        /// Throws like GetReturnPoint when no beacon is set, so check HasBeacon first.
        /// </summary>
        public Vector3 GetBeacon()
        {
            return _beacon.Value;
        }

        public bool HasBeacon()
        {
            return _beacon.HasValue;
        }

        /// <summary>
        /// A beacon controls the unit only when it is not in smoke, the unit is not immune to
        /// beacons, and the horizontal distance is within visibility or audibility range. Squared
        /// lengths avoid a square root; e.g. visibility 10, audibility 15 and a distance of 12 give
        /// 144 &gt; 100 but 144 &lt;= 225, so the unit is controlled.
        /// </summary>
        public bool IsControlledByBeacon()
        {
            if (!HasBeacon())
                return false;

            var pos = this.GetBeacon();
            if (pos.IsInSmoke())
                return false;
            if (_unit.IgUnit.isImmune("i_beacon"))
                return false;

            Vector2 delta = (this._unit.Position - pos).To2D();
            return (delta.sqrMagnitude <= _unit.VisibilityRange * _unit.VisibilityRange
                || delta.sqrMagnitude <= _unit.AudibilityRange * _unit.AudibilityRange);
        }

        /// <summary>
        /// Every target ages by one turn regardless of distance. Suspicious points age only while
        /// the unit is near them, so a distant point stays until the unit goes to check it. The
        /// flag is set to true at the end, so a new turn always reports changed targets.
        /// </summary>
        public void OnNewTurn()
        {
            foreach (var target in this._targets)
            {
                target.TurnCounter -= 1;
            }

            RemoveOldTargets();

            foreach (var point in this._suspiciousPoints)
            {
                if (Vector3.Distance(_unit.Position, point.Pos) < SuspiciousPointDistance)
                    point.TurnCounter -= 1;
            }

            RemoveOldSuspiciousPoints();
            TargetsChanged = true;
        }

        /// <summary>
        /// Clearing the cache as well keeps GetPriorityKnownTarget from handing back a unit that
        /// has left the game.
        /// </summary>
        public void OnRemoveUnit(IUnit removedUnit)
        {
            _targets.RemoveAll(t => t.Unit == removedUnit);
            if (lastTarget == removedUnit)
            {
                lastTarget = null;
                lastFirepos = IgCoord.invalid;
            }
        }

        private void RemoveOldSuspiciousPoints()
        {
            this._suspiciousPoints.RemoveAll(p => p.TurnCounter < 0);
        }

        /// <summary>
        /// Reports a change only when some target actually expired.
        /// </summary>
        private void RemoveOldTargets()
        {
            var oldCount = this._targets.Count;
            this._targets.RemoveAll(t => t.TurnCounter < 0);
            TargetsChanged = !(oldCount == this._targets.Count);
        }

        /// <summary>
        /// Order matters: dead and non-enemy targets are pruned before new attackers are added, so
        /// the list reflects current relations. In multiplayer the combat layer is then told
        /// whether the unit is beacon-controlled or panicking.
        /// </summary>
        public void Update(IgTeam team)
        {
            this.RemoveDeadAndAllies();
            this.AddAttackers(team);
            SelectBeacon(team);

            if (IgGame.isInstantiated && IgGame.i.IsMultiPlayer)
            {
                IgCombat.i.OnUpdateAIControlledUnit(_unit.IgUnit, IsControlledByBeacon() || _unit.IsInPanic());
            }
        }

        /// <summary>
        /// Clears the beacon when the unit is immune, none exist, or all are in smoke; otherwise
        /// keeps the nearest smoke-free one only if it is within BeaconDistance.
        /// </summary>
        private void SelectBeacon(IgTeam team)
        {
            if (_unit.IgUnit.isImmune("i_beacon"))
            {
                this._beacon = null;
                return;
            }

            var beacons = this._dropObjectRegistry.GetBeacons(team).ToArray();

            if (!beacons.Any())
            {
                this._beacon = null;
                return;
            }

            var beaconsArray = Array.FindAll(beacons, obj => !obj.IsInSmoke());
            if (beaconsArray == null || beaconsArray.Length == 0)
            {
                this._beacon = null;
                return;
            }

            Vector3 beacon = this._unit.SelectNearest(beaconsArray);
            if ((beacon - this._unit.Position).sqrMagnitude < BeaconDistance * BeaconDistance)
                this._beacon = beacon;
            else
                this._beacon = null;

        }

        private void RemoveDeadAndAllies()
        {
            if (this._unit == null)
            {
                return;
            }

            // Also drops targets whose team is no longer hostile, for example after a relation
            // change.
            this._targets.RemoveAll(t => t.Unit.IsDead || !(t.Unit.Team.RelationTo(this._unit.Team) == IgTeam.Relation.Enemy));
        }

        /// <summary>
        /// True when the unit's counter still equals TurnsToForget, meaning it was added or
        /// refreshed since the last OnNewTurn.
        /// </summary>
        public bool EnemyJustAdded(IUnit enemyUnit)
        {
            return this._targets.FindIndex(t => t.Unit == enemyUnit && t.TurnCounter == TurnsToForget) != -1;
        }

        /// <summary>
        /// Goes through the attacks against the given team. Attacks flagged suspiciousForAI never
        /// reveal the attacker. They only leave a suspicious point at the victim when the victim is
        /// this unit, is visible without obstacles, or is within hearing. Other attacks escalate
        /// squadmates above EASY difficulty, skip dead attackers and those already recorded this
        /// turn, and reveal the attacker when this unit was hit or saw the hit. Above EASY, the
        /// attacker is also revealed when it hit a squadmate within this unit's hearing.
        /// </summary>
        private void AddAttackers(IgTeam team)
        {
            foreach (var attack in this._attackRegistry.GetAttacksByTargetTeam(team, this._unit.Team))
            {
                if (attack.suspiciousForAI)
                {
                    if (attack.Target == this._unit || (this._unit.CheckInVisibilityRange(attack.Target) && _unit.CheckNoAIObstacles(attack.Target)))
                    {
                        AddSuspiciousPoint(attack.Target.Position, TurnsToForget);
                        EscalateState(PerceptionState.ReadyToFight);
                        continue;
                    }

                    if (this._unit.CheckInAudibilityRange(attack.Target))
                    {
                        AddSuspiciousPoint(attack.Target.Position, TurnsToForget);
                        EscalateState(PerceptionState.ReadyToFight);
                        continue;
                    }

                    // An attack neither seen nor heard is ignored, and it never reaches the
                    // attacker-reveal checks below.
                    continue;
                }

                if (AiSettings.Instance.Difficulty > IgMissionDifficulty.EASY && this._unit.InSameSquad(attack.Target))
                {
                    EscalateState(PerceptionState.ReadyToFight);
                }

                if (attack.Attacker.IsDead)//by trap
                {
                    continue;
                }

                //changing this makes the enemy takes one turn before fires back - after moving to the indicated spot. But they need better coordination. 
                if (EnemyJustAdded(attack.Attacker))
                {
                    continue;
                }

                if (attack.Target == this._unit)
                {
                    SetVisible(attack.Attacker);
                    continue;
                }

                if (this._unit.CheckInVisibilityRange(attack.Target) && _unit.CheckNoAIObstacles(attack.Target))
                {
                    SetVisible(attack.Attacker);
                    continue;
                }

                if (AiSettings.Instance.Difficulty > IgMissionDifficulty.EASY)
                {
                    if (this._unit.InSameSquad(attack.Target) && this._unit.CheckInAudibilityRange(attack.Attacker))
                    {
                        SetVisible(attack.Attacker);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the enemy is newly added, which also raises the spotted
        /// notifications and escalates state. A known enemy just has its counter reset and returns
        /// false, as do null and non-hostile units.
        /// </summary>
        public bool SetVisible(IUnit enemyUnit)
        {
            if (enemyUnit == null
                || this._unit == null
                || enemyUnit.Team.RelationTo(this._unit.Team) != IgTeam.Relation.Enemy)
            {
                return false;
            }

            Target target = this._targets.Find(t => t.Unit == enemyUnit);
            if (target != null)
            {
                target.TurnCounter = TurnsToForget;
                return false;
            }

            this._targets.Add(new Target { Unit = enemyUnit, TurnCounter = TurnsToForget });
            this.NotifyNewEnemySpotted(enemyUnit);
            EscalateState(PerceptionState.ReadyToFight);
            return true;
        }

        /// <summary>
        /// Local subscribers are notified before the global Spotted game event is fired.
        /// </summary>
        private void NotifyNewEnemySpotted(IUnit enemyUnit)
        {
            if (this.NewEnemySpotted != null)
            {
                this.NewEnemySpotted(enemyUnit);
            }

            var spottedEvent = new IgGameEvent.Spotted { spottedId = enemyUnit.Id, spotterId = _unit.Id };
            IgGameEventDispatcher.Fire(spottedEvent);
        }

        /// <summary>
        /// Only ever raises the unit's state, relying on the enum order; a lower state passed here
        /// is ignored.
        /// </summary>
        public void EscalateState(PerceptionState state)
        {
            if (this._unit.PerceptionState < state)
            {
                this._unit.PerceptionState = state;
            }
        }

        public void SetDoorToOpen(IgDoor door)
        {
            this.doorToOpen = door;
        }

        public IgDoor GetDoorToOpen()
        {
            return this.doorToOpen;
        }

        /// <summary>
        /// Targets shown in red were spotted or refreshed this turn (counter still at
        /// TurnsToForget); older ones are blue.
        /// </summary>
        public void DrawGizmos()
        {
            IgGizmos.DrawCircle(this._unit.Position, this._unit.VisibilityRange, 20, Color.green);
            IgGizmos.DrawCircle(this._unit.Position, this._unit.AudibilityRange, 20, Color.blue);
            foreach (var target in this._targets)
            {
                IgGizmos.DrawCircle(target.Unit.Position, 1f, 10, (target.TurnCounter != TurnsToForget) ? Color.blue : Color.red);
            }

            foreach (var point in this._suspiciousPoints)
            {
                IgGizmos.DrawCircle(point.Pos, 1f, 10, Color.yellow);
            }
        }

        /// <summary>
        /// Debug summary listing each known target's id and remaining counter, followed by the
        /// beacon status.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Known enemies: " + _targets.Count());
            sb.Append("Suspicious points: " + _suspiciousPoints.Count);
            foreach (var target in _targets)
            {
                sb.Append(Environment.NewLine + target.Unit.Id + " : " + target.TurnCounter);
            }
            if (IsControlledByBeacon())
                sb.Append(Environment.NewLine + "Controlled by beacon!");
            else if (HasBeacon())
                sb.Append(Environment.NewLine + "Receving beacon signals ))");
            return sb.ToString();
        }

        [SaveGameSerialize]
        private class Target
        {
            [Serialize]
            public IUnit Unit { get; set; }
            [Serialize]
            public int TurnCounter { get; set; }
            /// <summary>
            /// Starts invalid, so the first CheckTargetsChanged reports a change for any target
            /// standing on a valid coordinate.
            /// </summary>
            [Serialize]
            public IgCoord LastCoord = IgCoord.invalid;
        }

        /// <summary>
        /// A remembered position, aged by OnNewTurn only while the owning unit is within
        /// SuspiciousPointDistance of it.
        /// </summary>
        [SaveGameSerialize]
        private class SuspiciousPoint
        {
            [Serialize]
            public Vector3 Pos { get; set; }
            [Serialize]
            public int TurnCounter { get; set; }
        }
    }
}
