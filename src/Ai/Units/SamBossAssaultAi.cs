/*
 * Drives a boss unit's turns as a state machine that hands out one queued action per call.
 * GetNextAction drains the needActions queue first. When the queue is empty it either plans and
 * marks the next turn's route, or builds a new sequence: an evolution stage on cumulative turn
 * thresholds, a charge along weighted move points that can kill enemies in the cells it enters, a
 * run back into the "Box" zone, a gun attack, or a self-buff beside a tall fence. Game events feed
 * back into it: cell entries during a charge trigger the kills, and damage thresholds pull the
 * next evolution forward. Activate must run before any action is produced, and OnNewTurn resets
 * the per-turn state and advances the turn counter.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORROTEC.Core;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Squad;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.Ai.Units.Roles;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

#endregion

namespace LORROTEC.FendeTia.Ai.Units {
    [SaveGameSerialize]
    public class SamBossAssaultAi : IUnitAi {
        /// <summary>
        /// Limit on consecutive charge turns. While stateCount is at most this value GetNextAction
        /// charges and increments it. Once it reaches 3, the end-of-turn planning routes toward the
        /// Box zone instead.
        /// </summary>
        private const int gunturn = 2;
        [DoNotSerialize]
        public const int fxEffectStartEvolution = 3;

        /// <summary>
        /// Return-fire skill names, registered in the constructor for the SecondaryA and SecondaryB
        /// types with indexes 0 and 1.
        /// </summary>
        private const string skill_rf = "w_sam_boss_assault_rf";
        private const string skill_rf2 = "w_sam_boss_assault_rf_g";

        /// <summary>
        /// Animation names queued through PlayAnimationAction. evol is used for evolutions and for
        /// the self-buff when no wall is found; wpnsUp and wpnsDown bracket the shot in
        /// RandomGunAction.
        /// </summary>
        private const string evol = "transitional";
        private const string wpnsUp = "take and reload";
        private const string wpnsDown = "trow";

        /// <summary>
        /// Yaw the boss faces before raising and after lowering its weapons in RandomGunAction.
        /// Both constants hold the same angle.
        /// </summary>
        private const float boxAngleUp = -90.0f;
        private const float boxAngleDown = -90.0f;

        /// <summary>
        /// Per-turn phase. NONE lets GetNextAction plan a new sequence. Any other value makes the
        /// next call with an empty queue plan the following route and set DONE, after which it
        /// returns null until OnNewTurn resets the phase. PANZER_RUN is also the only phase in
        /// which cell-entry events trigger kills.
        /// </summary>
        public enum BossState {
            NONE = 0,
            PANZER_RUN = 1,
            SAINT_PETER = 2,
            RANDOM_GUN = 3,
            ANGER_HEALTH = 4,
            DONE = 5
        }

        /// <summary>
        /// One evolution stage. deltaturn is added to a running sum, so with the table below the
        /// stages fall due at turn counts 3, 8 and 13 when no damage bonus applies. skill is used
        /// by the boss on evolving, pulsationStrength goes to the shader's _Strength, and hairUp
        /// starts the hair mixin.
        /// </summary>
        [SaveGameSerialize]
        public class Upgrade {
            public int deltaturn;
            public string skill;
            public float pulsationStrength;
            public bool hairUp = false;
        }

        /// <summary>
        /// Service references are left out of saves and fetched again from the locator in
        /// OnDeserialized.
        /// </summary>
        [DoNotSerialize]
        private Actions.ActionFactory _actionFactory;

        [DoNotSerialize]
        private IUnitCollection _units;

        /// <summary>
        /// Сколько ходов стоит дудосить
        /// </summary>
        [Serialize]
        private int stateCount;

        /// <summary>
        /// Set only by Activate. Until then OnNewTurn does not count turns and GetNextAction
        /// returns null.
        /// </summary>
        [Serialize]
        private bool activated;

        /// <summary>
        /// Stages are applied strictly in order, because BossEvolutionAction only fires stage i
        /// while BossEvolution equals i. OnDeserialized indexes this array with BossEvolution - 1
        /// to restore the look.
        /// </summary>
        private static readonly Upgrade[] upgrades = new[] {
            new Upgrade {
                deltaturn = 3 + 0,
                skill = "p_sam_boss_assault_1",
                pulsationStrength = 0.333f
            },
            new Upgrade {
                deltaturn = 0 + 5,
                skill = "p_sam_boss_assault_2",
                pulsationStrength = 0.666f
            },
            new Upgrade {
                deltaturn = 0 + 5,
                skill = "p_sam_boss_assault_3",
                pulsationStrength = 1f,
                hairUp = true
            },
        };

        [DoNotSerialize]
        public bool testMode;
        /// <summary>
        /// Charge skill, created from the database in both the constructor and OnDeserialized. Only
        /// its targetRadius is read here, for SpecialMoveAction and the contour run nodes.
        /// </summary>
        [DoNotSerialize]
        private IgSkill panzer_run;
        [DoNotSerialize]
        private IgUnit boss;

        /// <summary>
        /// Pending actions, handed out one per GetNextAction call. The queue is not saved.
        /// BossEvolutionAction creates it when null, and that call comes before the enqueue in
        /// GetNextAction that has no null check.
        /// </summary>
        [DoNotSerialize]
        private Queue<IAiAction> needActions;

        /// <summary>
        /// Turns since activation, incremented in OnNewTurn and compared for equality against the
        /// evolution thresholds.
        /// </summary>
        [Serialize]
        private int _turnCount;

        /// <summary>
        /// Subtracted from every cumulative evolution threshold. A damage event sets it so that the
        /// current stage falls due on the present or next AI turn, and it keeps shifting later
        /// stages until it is overwritten.
        /// </summary>
        [Serialize]
        private int _turnEvolutionBonus;

        /// <summary>
        /// One-shot flags for the two damage triggers in OnGameEvent. Index 0 is for health lost
        /// while armor is still full; index 1 is for armor reaching zero.
        /// </summary>
        [Serialize]
        private bool[] eventsToUpgrade = new bool[2] { false, false };

        public SamBossAssaultAi() {
        }

        /// <summary>
        /// Wires the AI to its unit and services and creates the charge skill. It starts at
        /// evolution 0, with the shader strength reset to 0 through BossEvolutionFx with a null
        /// upgrade. It subscribes OnGameEvent, which OnRemoveUnit unsubscribes when the boss goes.
        /// </summary>
        public SamBossAssaultAi(IUnit unit, IServiceLocator locator) : this() {
            Unit = unit;
            Perception = locator.FindService<IPerception>();
            Perception.Unit = unit;
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
            _actionFactory = locator.FindService<Actions.ActionFactory>();
            _units = locator.FindService<IUnitCollection>();
            boss = Unit.IgUnit;

            panzer_run = IgSkill.CreateSkill(
                IgSingletonClassic<IgDatabase>.instance.FindSkill("w_sam_boss_assault_4"),
                IgSkill.Type.Other, null, boss
            );
            IgUnitParams.UpdateSkill(panzer_run, null, null);
            bossState = BossState.NONE;
            BossEvolution = 0;
            IgGameEventDispatcher.AddHandler(OnGameEvent);

            BossEvolutionFx(Unit, null);

            // These are the same SecondaryA and SecondaryB types that GetNextAction fires at
            // enemies and AddAngerHealthAction aims at the boss itself.
            IgUnitParams.SetReturnFireSkill(skill_rf, unit.IgUnit, IgSkill.Type.SecondaryA, 0);
            IgUnitParams.SetReturnFireSkill(skill_rf2, unit.IgUnit, IgSkill.Type.SecondaryB, 1);
        }

        /// <summary>
        /// Computes the first route and shows it at once, marking its graph cells and contour
        /// before the first GetNextAction call, so the path is displayed before it is run.
        /// </summary>
        public void Activate() {
            activated = true;
            MovePoints = FindMovePoints();
            SetBossVert();
            SetMoveContour();
            bossState = BossState.NONE;
        }

        /// <summary>
        /// Planned route as world positions. Every assignment leaves at least one element:
        /// FindMovePoints falls back to a single point, and an empty box route is never stored.
        /// GetNextAction reads [0] and [Length - 1] without checks.
        /// </summary>
        [Serialize]
        private Vector3[] MovePoints {
            get; set;
        }

        /// <summary>
        /// Count of stages applied, from 0 to upgrades.Length.
        /// </summary>
        [Serialize]
        public int BossEvolution {
            get; private set;
        }

        [Serialize]
        public IUnit Unit {
            get; private set;
        }

        [Serialize]
        public IPerception Perception {
            get; private set;
        }

        [Serialize]
        public IUnitRole Role {
            get; set;
        }

        [Serialize]
        public ISquad Squad {
            get; set;
        }

        /// <summary>
        /// This AI has no behaviour object, and ChangeBehaviour ignores its argument.
        /// </summary>
        [DoNotSerialize]
        public IBehaviour Behaviour {
            get {
                return null;
            }
        }

        public void ChangeBehaviour(IBehaviour beh) {
        }

        /// <summary>
        /// Rebuilds what is not saved: the enemy-spotted subscription, services, boss reference,
        /// charge skill and event handler. bossState is reset to NONE, so a turn resumed from a
        /// save plans a new sequence. The shader and hair state are reapplied from the last stage
        /// reached.
        /// </summary>
        public void OnDeserialized(IServiceLocator locator) {
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
            _actionFactory = locator.FindService<Actions.ActionFactory>();
            _units = locator.FindService<IUnitCollection>();

            boss = Unit.IgUnit;
            panzer_run = IgSkill.CreateSkill(
                IgSingletonClassic<IgDatabase>.instance.FindSkill("w_sam_boss_assault_4"),
                IgSkill.Type.Other, null, boss
            );
            IgUnitParams.UpdateSkill(panzer_run, null, null);
            bossState = BossState.NONE;

            IgGameEventDispatcher.AddHandler(OnGameEvent);
            if (BossEvolution > 0) {
                BossEvolutionFx(Unit, upgrades[BossEvolution - 1]);
            }

            // Plays the rage effect for a boss loaded at stage 3 or beyond. OnGameEvent stops the
            // same particles when the boss dies.
            if (BossEvolution >= 3) {
                boss.resources.PlayParticlesImpl("FX_Rage", 1);
                IgAudioSourceControl.PlayAudioSource(Unit.IgUnit.gameObject.transform, "Rage_sound", false);
            }
        }

        [Serialize]
        public BossState bossState {
            get; private set;
        }

        /// <summary>
        /// Clearing the phase to NONE re-enables planning for the new turn. The counter increment
        /// is what moves the boss toward the next evolution threshold.
        /// </summary>
        public void OnNewTurn() {
            if (!activated) {
                return;
            }

            bossState = BossState.NONE;
            _turnCount++;
        }

        /// <summary>
        /// Removal of any unit is forwarded to perception. Only the boss's own removal detaches the
        /// event handler and destroys the renderer's material, which the renderer.material access
        /// in BossEvolutionFx makes a per-renderer instance in Unity.
        /// </summary>
        public void OnRemoveUnit(IUnit removedUnit) {
            if (Perception != null) {
                Perception.OnRemoveUnit(removedUnit);
            }

            if (removedUnit.IgUnit != boss) return;

            IgGameEventDispatcher.RmHandler(OnGameEvent);
            var renderer = Unit.IgUnit.GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer) {
                Util.DestroyImmediateSafe(renderer.material);
            }
        }

        public void Update() {
        }

        /// <summary>
        /// Returns one action per call, or null when the turn is over. Checks run in this order:
        /// pending queue, end-of-turn route planning, evolution, a forced run to the Box zone, then
        /// charge, gun or self-buff depending on action points and stateCount.
        /// </summary>
        public IAiAction GetNextAction() {
            if (!activated) {
                return null;
            }

            // A queued sequence must finish before any new decision. This is what runs a
            // multi-point charge or an evolution's four steps in order.
            if (needActions != null && needActions.Count > 0) {
                return needActions.Dequeue();
            }

            // A charge that ended inside the Box zone cancels the phase. The same call then goes
            // on to decide a new sequence instead of ending the turn.
            if (bossState == BossState.PANZER_RUN) {
                if (boss.GetSkillCustomZone("Box").Check(boss.coord)) {
                    bossState = BossState.NONE;
                }
            }

            // A phase other than NONE with an empty queue means the sequence just finished. The
            // next turn's route is planned here and the phase becomes DONE.
            if (bossState != BossState.NONE) {
                if (bossState == BossState.DONE) return null;

                // After more than gunturn charges the route leads into the Box zone. When no such
                // route exists, the charge counter is reset and an ordinary route is used. For
                // example, stateCount 3 with the boss two hops from the box gives an intermediate
                // cell plus a box cell.
                if (stateCount > gunturn) {
                    Vector3[] moveBox = FindMovePointsToBox();
                    if (moveBox.Length > 0) {
                        MovePoints = moveBox;
                    } else {
                        stateCount = 0;
                        MovePoints = FindMovePoints();
                    }
                }
                else {
                    MovePoints = FindMovePoints();
                }
                // The route is displayed only when the boss has enough action points to run it.
                // Otherwise the marked cells and contour are cleared.
                if (Unit.Ap >= Unit.MoveCost) {
                    SetMoveContour();
                    SetBossVert();
                }
                else {
                    RemoveMoveContour();
                    RemoveBossVert();
                }

                bossState = BossState.DONE;
                return new LookAtAction(Unit, MovePoints[0]);
            }

            IAiAction evolutionAction = BossEvolutionAction();
            if (evolutionAction != null)
                return evolutionAction;

            // needBoxPos holds when the planned route ends inside the Box zone while the boss is
            // outside it. Only a FindMovePointsToBox route does this, since FindNextMovePoint
            // discards box cells.
            var boxZone = boss.GetSkillCustomZone("Box");
            bool needBoxPos = boxZone.Check(IgGrid.instance.RemapToCoord(MovePoints[MovePoints.Length - 1])) &&
                              !boxZone.Check(boss.coord);

            IUnit[] phSpTargets = null;
            phSpTargets = FindTargets(boss.parms.secondaryA);
            bool tgreload;
            // Fires SecondaryA when a target is in range. With too few action points to move it
            // always fires. When the boss can move and has no box route, it fires on a 50% roll,
            // since Random.Range(0, 2) gives 0 or 1. It never fires when it can move and must run
            // to the box.
            if ((phSpTargets != null) && (phSpTargets.Length > 0)) {
                tgreload = false;
                if ((Unit.Ap >= Unit.MoveCost) && !needBoxPos)
                    tgreload = UnityEngine.Random.Range(0, 2) == 1;
                else if (needBoxPos && (Unit.Ap < Unit.MoveCost) || !needBoxPos) {
                    tgreload = true;
                }

                // The attack is queued without returning, so a charge built below runs after it.
                // SAINT_PETER makes the end-of-turn planning run even when no charge follows.
                if (tgreload) {
                    bossState = BossState.SAINT_PETER;
                    needActions.Enqueue(_actionFactory.CreateAttackTargetAction(Unit, FindPriorityTarget(phSpTargets), IgSkill.Type.SecondaryA));
                }
            }
            // Runs the box route: one SpecialMoveAction per point, then faces the last point and
            // plays the closing animation.
            if ((Unit.Ap >= Unit.MoveCost) && needBoxPos) {
                if (needActions == null) needActions = new Queue<IAiAction>();
                for (int i = 0; i < MovePoints.Length; i++)
                    needActions.Enqueue(new SpecialMoveAction(Unit, panzer_run.targetRadius, MovePoints[i]));
                needActions.Enqueue(new LookAtAction(Unit, MovePoints[MovePoints.Length - 1]));
                needActions.Enqueue(new PlayAnimationAction(Unit, "secondary_c", 1f));
                bossState = BossState.PANZER_RUN;
                return needActions.Dequeue();
            }
            // Yaw toward a tall fence beside the boss's cell, used by the self-buff paths below.
            // direction keeps boss.angle when no fence is found.
            float direction;
            bool foundDirection = FindBestWall(boss.coord, boss.angle, out direction);
            if (Unit.Ap >= Unit.MoveCost) {
                // Charges on up to three turns in a row. stateCount goes 0, 1, 2 and then 3, and
                // testMode leaves it unchanged. After that, the end-of-turn planning switches to a
                // box route.
                if (!(stateCount > gunturn)) {
                    if (!testMode)
                        stateCount++;
                    bossState = BossState.PANZER_RUN;
                    if (needActions == null) needActions = new Queue<IAiAction>();
                    for (int i = 0; i < MovePoints.Length; i++)
                        needActions.Enqueue(new SpecialMoveAction(Unit, panzer_run.targetRadius, MovePoints[i]));
                    // One time in three (Random.Range(0, 3) yields 0, 1 or 2), the charge ends
                    // with the self-buff at its final point, facing a fence there if one exists.
                    if (UnityEngine.Random.Range(0, 3) == 0) {
                        Vector3 pos = MovePoints[MovePoints.Length - 1];
                        // With a single-point route, the previous position is the boss's current
                        // one.
                        Vector3 prevpos = MovePoints.Length == 1 ? boss.position : MovePoints[MovePoints.Length - 2];
                        foundDirection = FindBestWall(pos, 180 - Vector3.Angle(Vector3.zero, prevpos - pos), out direction);
                        AddAngerHealthAction(foundDirection, direction, pos);
                    }

                    return needActions.Dequeue();
                }

                // Charge limit reached. The route display is removed, and the boss shoots with its
                // primary skill if a target is available, otherwise it buffs itself. Both paths
                // reset the charge counter.
                RemoveMoveContour();
                RemoveBossVert();

                IAiAction randomGun = RandomGunAction();
                if (randomGun != null) {
                    stateCount = 0;
                    bossState = BossState.RANDOM_GUN;
                    return randomGun;
                }

                stateCount = 0;
                bossState = BossState.ANGER_HEALTH;
                AddAngerHealthAction(foundDirection, direction, boss.position);
                return needActions.Dequeue();
            }

            // Without action points to move, the gun is used only from inside the Box zone.
            // Everywhere else the boss falls back to the self-buff.
            stateCount = 0;
            RemoveMoveContour();
            RemoveBossVert();
            if (boss.GetSkillCustomZone("Box").Check(boss.coord)) {
                IAiAction randomGun = RandomGunAction();
                if (randomGun != null) {
                    stateCount = 0;
                    bossState = BossState.RANDOM_GUN;
                    return randomGun;
                }
            }
            bossState = BossState.ANGER_HEALTH;
            AddAngerHealthAction(foundDirection, direction, boss.position);
            return needActions.Dequeue();
        }

        public void DrawGizmos() {
            if (Unit.IsDead) {
                return;
            }
        }

        public override string ToString() {
            var sb = new StringBuilder();
            return sb.ToString();
        }
        /// <summary>
        /// Returns the destination-zone cells reachable by a straight graph line from start,
        /// excluding the start cell and directions rejected by grid corners. When none qualify, the
        /// result is the start cell alone, which callers treat as no move.
        /// </summary>
        private IgCoord[] FindAvailableMovePoints(Vector3 start) {
            IgCoord[] points = boss.destinationPoints.zone.cells;
            List<IgCoord> result = new List<IgCoord>();
            IgCoord c = new IgCoord(IgGrid.instance.RemapToCellId(start));
            IgGraph.NodeLockDelegate lockNode = IgGame.i.graph.GetNodeLockDelegate();
            var graph = IgGame.instance.graph;
            // Node locks are switched off so that locked nodes do not fail the line check. The
            // previous delegate is restored after the loop.
            graph.SetNodeLockDelegate(delegate (int x) { return false; });
            foreach (IgCoord p in points) {
                if (p == c) continue;
                if (!IgGame.instance.graph.CheckLine(c, p)) continue;
                if (IgGrid.instance.gridCorners != null && IgGrid.instance.gridCorners.CheckDirection(IgUtils.To2D(start), IgUtils.To2D(IgGrid.instance.CalcCellCenter(p)))) continue;
                result.Add(p);
            }
            IgGame.instance.graph.SetNodeLockDelegate(lockNode);
            if (result.Count == 0)
                return new IgCoord[] { c };
            return result.ToArray();
        }

        private Vector3 FindMovePoint() {
            if (boss.destinationPoints == null) return boss.position;
            return FindNextMovePoint(boss.position);
        }

        /// <summary>
        /// Chains up to 1, 2 or 4 hops for EASY, NORMAL or any other difficulty, each starting from
        /// the previous hop. With no hop at all, the boss's position is returned alone.
        /// </summary>
        private Vector3[] FindMovePoints() {
            if (boss.destinationPoints == null) return new Vector3[] { boss.position };
            int movePointCount = 0;
            int maxMovePointCount = 0;
            IgMissionDifficulty diff = AiSettings.Instance.Difficulty;
            if (diff == IgMissionDifficulty.EASY) {
                maxMovePointCount = 1;
            }
            else if (diff == IgMissionDifficulty.NORMAL) {
                maxMovePointCount = 2;
            }
            else {
                maxMovePointCount = 4;
            }
            Vector3[] movePoints = new Vector3[maxMovePointCount];

            Vector3 lastPrevMovePoint = boss.position;
            for(int i = 0; i<maxMovePointCount;i++) {
                Vector3 newPoint = FindNextMovePoint(lastPrevMovePoint);
                // A hop of under one unit means FindNextMovePoint returned its own start. The
                // chain stops there; for example, hops A and B and then B again give [A, B].
                if((lastPrevMovePoint-newPoint).sqrMagnitude<1) {
                    break;
                }
                movePoints[movePointCount] = newPoint;
                lastPrevMovePoint = newPoint;
                movePointCount++;
            }

            if (movePointCount == 0) {
                return new Vector3[] { lastPrevMovePoint };
            }
            if(movePointCount < maxMovePointCount) {
                Array.Resize(ref movePoints, movePointCount);
            }
            return movePoints;
        }

        /// <summary>
        /// Picks one destination cell by weighted random choice. Each cell's weight is its distance
        /// from start divided by the summed sideways distance of enemies ahead in that direction.
        /// Long runs whose line passes close to enemies are therefore favoured.
        /// </summary>
        private Vector3 FindNextMovePoint(Vector3 start) {
            if (boss.destinationPoints == null) return start;
            IgCoord[] movePoints = FindAvailableMovePoints(start);
            var boxZone = boss.GetSkillCustomZone("Box");
            IgUtils.ArrayRemoveIf(ref movePoints, (obj) => boxZone.Check(obj));
            // Cells within Manhattan distance 3 of the boss's own cell are dropped whenever a
            // farther cell exists. This is measured from the boss, not from start, on later hops
            // too.
            if ((Array.FindIndex(movePoints, (obj) => obj.ManhattanDistance(boss.coord) > 3)) != -1)
                IgUtils.ArrayRemoveIf(ref movePoints, (obj) => (obj.ManhattanDistance(boss.coord) <= 3));
                //if points совсем нету
            if ((movePoints == null) || (movePoints.Length == 0) || ((IgGrid.instance.CalcCellCenter(movePoints[0].id) - start).sqrMagnitude < 1)) return start;
            float[] weight = new float[movePoints.Length];
            IgUnit[] enemies = IgUnit.FindEnemies(boss);
            if ((enemies == null) || (enemies.Length == 0)) return start;
            Vector2 startpos = IgUtils.To2D(start);
            float allweights = 0;
            // Reference maxMoveCost, taken from the enemy that ArrayMinIndex selects with the
            // difference negated. Dead enemies are included in this pick.
            int mineffmove = enemies[IgUtils.ArrayMinIndex(enemies, (x, y) => -(x.parms.maxMoveCost - y.parms.maxMoveCost))].parms.maxMoveCost;
            for (int i = 0; i < movePoints.Length; i++) {
                Vector2 npos = IgUtils.To2D(IgGrid.instance.CalcCellCenter(movePoints[i])) - startpos;
                weight[i] = npos.magnitude;
                npos.Normalize();
                float? enemiesRange = null;
                for (int j = 0; j < enemies.Length; j++) {
                    if (!enemies[j].alive) continue;
                    Vector2 strike = IgUtils.To2D(enemies[j].position) - startpos;
                    float dot = Vector2.Dot(strike, npos);
                    // Enemies beside or ahead of the direction (dot above -0.05) add their
                    // perpendicular distance to the run line, divided by 100. Enemies behind are
                    // ignored.
                    if (dot > -0.05f) {
                        if (!enemiesRange.HasValue)
                            enemiesRange = 0.0f;
                        Vector2 distanceVector = strike - dot * npos;
                        float distance = distanceVector.magnitude / 100;
                        // A smaller distance raises the weight. At integer difficulty 1, snipers
                        // count half. At 1 and above, other enemies whose maxMoveCost equals the
                        // reference count a quarter.
                        int diff = (int)AiSettings.Instance.Difficulty;
                        if (diff > 0) {
                            if (diff <= 1 && enemies[j].parms.clas == IgUnit.Class.Sniper)
                                distance = distance / 2;
                            else if (enemies[j].parms.maxMoveCost == mineffmove)
                                distance = distance / 4;
                        }
                        enemiesRange += distance;
                    }
                }
                // No enemy ahead gives a range of 1000, making that cell very unlikely. A zero sum
                // becomes 0.001 to avoid division by zero.
                if (enemiesRange == null)
                    enemiesRange = 1000;
                else if (Mathf.Approximately(enemiesRange.Value, 0.0f))
                    enemiesRange = 0.001f;
                weight[i] = weight[i] / enemiesRange.Value;
                allweights += weight[i];
            }

            for (int i = 0; i < movePoints.Length; i++) {
                weight[i] /= allweights;
            }

            // Roulette selection over normalised weights, skipping those below 0.01. With weights
            // 0.6 and 0.4 and random 0.75, the running sum passes 0.6 and then reaches 1.0,
            // picking index 1. If skipped weights keep the sum below random, index 0 is used.
            float random = UnityEngine.Random.Range(0.0f, 1.0f);
            float cweight = 0;
            int res = 0;
            for (int i = 0; i < movePoints.Length; i++) {
                if (weight[i] < 0.01f)
                    continue;
                cweight += weight[i];
                if (cweight >= random) {
                    res = i;
                    break;
                }
            }

            return IgGrid.instance.CalcCellCenter(movePoints[res].id);
        }

        /// <summary>
        /// Route into the Box zone. If the boss is already inside, it gets its own position.
        /// Otherwise it gets the nearest box cell reachable in one hop, by Manhattan distance, or
        /// else a two-hop route through a cell reachable from both the boss and a box cell. An
        /// empty array means no route, and GetNextAction answers that by resetting stateCount.
        /// </summary>
        private Vector3[] FindMovePointsToBox() {
            IgZone boxZone = boss.GetSkillCustomZone("Box");
            if (boxZone.Check(boss.coord)) return new Vector3[] { boss.position };
            IgCoord[] cells = IgUtils.ArrayClone(boxZone.cells);
            IgCoord[] checkPoints = FindAvailableMovePoints(boss.position);

            for (int i = 0; i < cells.Length;) {
                if(!IgUtils.ArrayContains(checkPoints, cells[i])) {
                    IgUtils.ArrayRemoveAt(ref cells, i);
                }
                else {
                    i++;
                }
            }
            int res = IgUtils.ArrayMinIndex(cells, (x, y) => IgCoord.ManhattanDistance(x, boss.coord) - IgCoord.ManhattanDistance(y, boss.coord));
            if (res >= 0)
                return new Vector3[] { IgGrid.instance.CalcCellCenter(cells[res]) };
            cells = IgUtils.ArrayClone(boss.GetSkillCustomZone("Box").cells);
            for (int i = 0; i < cells.Length; i++) {
                var moveCheckPoints = FindAvailableMovePoints(IgGrid.instance.CalcCellCenter(cells[i]));
                // A box cell whose only result is itself has no reachable destinations and is
                // skipped.
                if ((moveCheckPoints == null)||(moveCheckPoints.Length == 0)||(moveCheckPoints[0] == cells[i]))
                    continue;
                for (int j = 0; j < moveCheckPoints.Length; j++) {
                    int index = Array.FindIndex(checkPoints, (obj)=>obj==moveCheckPoints[j]);
                    if (index < 0)
                        continue;
                    return new Vector3[] { IgGrid.instance.CalcCellCenter(checkPoints[index]), IgGrid.instance.CalcCellCenter(cells[i]) };
                }
            }

            return new Vector3[] { };
        }

        /// <summary>
        /// Publishes the graph nodes of the route points, without duplicates, as the boss attack
        /// cells. RemoveBossVert clears them with an empty array.
        /// </summary>
        private void SetBossVert() {
            int[] verts = new int[] { };
            for (int i = 0; i < MovePoints.Length; i++) {
                IgUtils.ArrayAppendUnique(ref verts, IgGame.instance.graph.FindNodeIndexAt(MovePoints[i]));
            }
            IgGame.instance.SetBossAttackCells(verts);
        }


        private void RemoveBossVert() {
            IgGame.instance.SetBossAttackCells(new int[] { });
        }

        /// <summary>
        /// Switches the primary skill to the custom zone and fills it with the cells crossed by the
        /// charge route, leg by leg from the unit's position. At integer difficulty 2 and above the
        /// zone is left empty. RemoveMoveContour empties it and returns the primary skill to a
        /// single zone.
        /// </summary>
        private void SetMoveContour() {
            IgZone zone = boss.GetSkillCustomZone("w_sam_boss_assault_1");
            zone.Clear();
            boss.parms.primary.raw.zone = IgSkill.Zone.Custom;
            if ((int)AiSettings.Instance.Difficulty >= 2)
                return;
            IgAiTaskSpecialMove.RunNode[] runNodes = IgAiTaskSpecialMove.GetRunNodes(Unit.Position, MovePoints[0], panzer_run.targetRadius);
            for (int i = 1; i < MovePoints.Length; i++) {
                IgUtils.ArrayAppendUnique(ref runNodes, IgAiTaskSpecialMove.GetRunNodes(MovePoints[i - 1], MovePoints[i], panzer_run.targetRadius));
            }
            for (int i = 0; i < runNodes.Length; i++) {
                zone.Add(new IgCoord(IgGrid.instance.RemapToCellId(IgGame.instance.graph.GetNodePosition(runNodes[i].nodeIndex))));
            }
        }


        private void RemoveMoveContour() {
            IgZone zone = boss.GetSkillCustomZone("w_sam_boss_assault_1");
            zone.Clear();
            boss.parms.primary.raw.zone = IgSkill.Zone.Single;
        }

        /// <summary>
        /// Reacts to three events for the boss only. Its death stops the rage particles, cell
        /// entries during a charge run BossInCell, and damage may bring the next evolution forward.
        /// </summary>
        public void OnGameEvent(IgGameEventDispatcher.GameEvent ev) {
            IgGameEvent.Death death = ev as IgGameEvent.Death;
            if (death != null && death.victim == boss) {
                boss.resources.StopParticlesImpl("FX_Rage", 1);
                return;
            }

            IgGameEvent.UnitInCell inCell = ev as IgGameEvent.UnitInCell;
            if (inCell != null && inCell.unit == boss && bossState == BossState.PANZER_RUN) {
                BossInCell(inCell.newCell, boss, !testMode);
                return;
            }

            IgGameEvent.Damage dmg = ev as IgGameEvent.Damage;
            if (dmg != null && dmg.target == boss && boss.alive && eventsToUpgrade != null && eventsToUpgrade.Length >= 2) {
                // Each trigger fires once per boss, at most one per event. The first fires when
                // health drops while armor is at or above maximum; the second fires when armor is
                // 0.
                if (!eventsToUpgrade[0] && boss.actualArmor >= boss.maxArmor && boss.health < boss.maxHealth) {
                    this.eventsToUpgrade[0] = true;
                    _turnEvolutionBonus = GetEvolutionNextTurnBonus();
                    return;
                }
                if (!eventsToUpgrade[1] && boss.actualArmor == 0) {
                    this.eventsToUpgrade[1] = true;
                    _turnEvolutionBonus = GetEvolutionNextTurnBonus();
                    return;
                }
            }
        }

        /// <summary>
        /// Adds up deltaturn through the next stage, then subtracts the current turn count, and one
        /// more outside the AI turn. For example, at stage 0 on turn 1 during the player's turn, 3
        /// - 1 - 1 = 1. BossEvolutionAction's threshold 3 - 1 = 2 then matches once OnNewTurn
        /// raises the count to 2.
        /// </summary>
        private int GetEvolutionNextTurnBonus() {
            int currentTurnForEvolution = 0;
            for (int i = 0; i <= BossEvolution && i < upgrades.Length; i++) {
                currentTurnForEvolution += upgrades[i].deltaturn;
            }

            int delta = currentTurnForEvolution - _turnCount;

            return delta - (AiSettings.Instance.IsAiTurn ? 0 : 1);
        }

        /// <summary>
        /// When killEnemies is set, kills the first living enemy standing in the given cell. The
        /// boss's running move task is saved before its task queue is cleared and added back
        /// afterwards, so the charge continues past the victim. Player-team victims are flagged
        /// resurrectByPhoenix before the kill.
        /// </summary>
        public static void BossInCell(IgCoord cell, IgUnit boss, bool killEnemies) {
            IgUnit[] targets = IgUnit.FindEnemies(boss);
            if (targets == null || targets.Length == 0)
                return;
            for (int i = 0; i < targets.Length; i++) {
                if (targets[i].alive && targets[i].coord == cell) {
                    if (killEnemies) {
                        IgTask task = boss.taskQueue.FindByType<IgAiTaskSpecialMove>();
                        if (task == null) task = boss.taskQueue.FindByType<IgAiTaskFollowPath>();
                        boss.taskQueue.Clear();
                        if (targets[i].originalTeam.isPlayerTeam) {
                            targets[i].resurrectByPhoenix = true;
                        }
                        targets[i].Kill(IgUnit.DieReason.PanzerRun, true);
                        IgAudioSourceControl.PlayAudioSource(boss.transform, "PanzerKill_sound", false);
                        targets[i].CreateBloodSpot(false);
                        targets[i].BuryDeadBody(boss, true, true);
                        targets[i].SetRenderableRecursively(false);
                        if (task != null) boss.taskQueue.AddTask(task);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns living enemies the skill can be used on now. Custom single-cell skills are
        /// checked against the enemy's cell; others use an invalid coordinate. testMode or a null
        /// skill gives null, which callers treat like an empty result.
        /// </summary>
        private IUnit[] FindTargets(IgSkill skill) {
            if (testMode)
                return null;
            if (skill == null)
                return null;

            IUnit[] res = new IUnit[] { };
            IUnit[] enemies = _units.GetAliveEnemies(Unit.Team).ToArray();
            for (int i = 0; i < enemies.Length; i++) {
                IgCoord pos = skill.zone == IgSkill.Zone.Custom_Single ? enemies[i].IgUnit.coord : IgCoord.invalid;
                if (IgCombat.instance.CanUseSkill(skill, enemies[i].IgUnit, pos) == IgCombat.CantUseSkill.Ok)
                    IgUtils.ArrayAppend(ref res, enemies[i]);
            }
            return res;
        }

        /// <summary>
        /// Narrows the candidates by difficulty, then picks by armor. Above integer difficulty 1,
        /// if any candidate has a close attack, the list is cut to those on 76 of 100 rolls, and
        /// the sniper rule is skipped even when the roll fails. At 1, or above 1 without close
        /// attackers, the list is cut to snipers on 67 of 100 rolls.
        /// </summary>
        private IUnit FindPriorityTarget(IUnit[] targets) {
            IUnit[] res = IgUtils.ArrayClone(targets);
            if ((res == null) || (res.Length == 0))
                return null;
            int diff = (int)AiSettings.Instance.Difficulty;
            bool flag = false;
            if (diff > 0) {
                flag = false;
                if (diff > 1) {
                    if (Array.FindIndex(res, arg => arg.IgUnit.parms.HasCloseAttack()) != -1) {
                        if (UnityEngine.Random.Range(0, 100) <= 75) {
                            IUnit[] temp = IgUtils.ArraySlice(res, arg => arg.IgUnit.parms.HasCloseAttack());
                            if (temp != null && temp.Length > 0)
                                res = temp;
                        }
                        flag = true;
                    }
                }
                if ((!flag) || (diff <= 1)) {
                    if (Array.FindIndex(res, arg => arg.IgUnit.parms.clas == IgUnit.Class.Sniper) != -1) {
                        if (UnityEngine.Random.Range(0, 100) <= 66) {
                            IUnit[] temp = IgUtils.ArraySlice(res, arg => arg.IgUnit.parms.clas == IgUnit.Class.Sniper);
                            if (temp != null && temp.Length > 0)
                                res = temp;
                        }
                    }
                }
            }
            // Lowest armor is ranked first. Ties go to armored targets farther from the boss, or
            // to unarmored ones with lower Hp. One of the tied indexes is then chosen at random.
            int[] indexes = IgUtils.ArrayMinIndexes(res, new Comparison<IUnit>[] {
                (x, y) => x.Armor - y.Armor,
                (x, y) => x.Armor != 0
                    ? y.Coord.ManhattanDistance(boss.coord) - x.Coord.ManhattanDistance(boss.coord)
                    : x.Hp - y.Hp
            });
            int randInd = UnityEngine.Random.Range(0, indexes.Length);

            return res[indexes[randInd]];
        }

        /// <summary>
        /// Queues a five-step shot with the primary skill: face boxAngleUp, raise, attack the
        /// priority target, face boxAngleDown, lower. Returns null without queuing when nothing is
        /// in range.
        /// </summary>
        private IAiAction RandomGunAction() {
            IUnit[] targets = FindTargets(boss.parms.primary);

            if (targets == null || targets.Length == 0)
                return null;

            IUnit priorityTarget = FindPriorityTarget(targets);

            if (needActions == null)
                needActions = new Queue<IAiAction>();

            needActions.Enqueue(new LookAtAction(Unit, boxAngleUp));
            needActions.Enqueue(new PlayAnimationAction(Unit, wpnsUp, 0.1f));
            needActions.Enqueue(new AttackTargetAction(Unit, priorityTarget, IgSkill.Type.Primary));
            needActions.Enqueue(new LookAtAction(Unit, boxAngleDown));
            needActions.Enqueue(new PlayAnimationAction(Unit, wpnsDown, 0.1f));

            return needActions.Dequeue();
        }

        public static bool FindBestWall(
            Vector3 pos, float bestAngle, out float bestDirection, bool useauto = true) {
            return FindBestWall(IgGrid.instance.RemapToCoord(pos), bestAngle, out bestDirection, useauto);
        }

        /// <summary>
        /// Checks the four sides of a cell for a tall fence toward a neighbour that has neither a
        /// graph link nor a visibility node. With useauto, the first such side is taken, and a
        /// later one replaces it only if its yaw is closer to bestAngle. When none is found,
        /// bestDirection keeps bestAngle and false is returned.
        /// </summary>
        public static bool FindBestWall(
            IgCoord cell, float bestAngle, out float bestDirection, bool useauto = true) {
            IgGraph.Node node = IgGame.instance.graph[IgGame.instance.graph.FindNodeIndexAt(cell)];
            Vector3 center = IgGrid.instance.CalcCellCenter(cell);
            bestDirection = bestAngle;
            bool found = false;
            for (int side = 0; side < 4; side++) {
                int neighb = node.Neighbour((IgSide)side);
                if (neighb != -1) continue;
                var nc = cell.NeighbourCoord((IgSide)side);
                int neighbNode = IgGame.instance.visibility.FindNodeIndexAt(nc);
                if (neighbNode != -1) continue;

                IgGrid.Fence fence = IgGrid.instance.FindFenceData(cell, nc);
                if (fence == null || !fence.tall) continue;

                float newDirection = IgMath.DirectionToYaw(IgGrid.instance.CalcCellCenter(nc) - center);
                if (!found && useauto != false || Mathf.Abs(IgMath.AngleDiff(bestAngle, newDirection))
                    < Mathf.Abs(IgMath.AngleDiff(bestAngle, bestDirection))) {
                    found = true;
                    bestDirection = newDirection;
                }
            }
            return found;
        }

        /// <summary>
        /// Queues the self-buff. With a wall, the boss faces a point 5 units toward it and plays
        /// one of two special idles at random; without one, it plays evol. The buff is a SecondaryB
        /// attack with the boss as its own target.
        /// </summary>
        private void AddAngerHealthAction(bool foundDirection, float bestDirection, Vector3 point) {
            if (needActions == null)
                needActions = new Queue<IAiAction>();
            string name = string.Empty;
            if (foundDirection) {
                needActions.Enqueue(new LookAtAction(Unit, point + IgMath.YawToDirection(bestDirection) * 5));
                name = UnityEngine.Random.Range(0, 2) == 0 ? "special_idle_1" : "special_idle_2";
            } else {
                name = evol;
            }
            needActions.Enqueue(new PlayAnimationAction(Unit, name, 0.1f));
            needActions.Enqueue(_actionFactory.CreateAttackTargetAction(Unit, Unit, IgSkill.Type.SecondaryB));
        }

        /// <summary>
        /// Walks the cumulative thresholds 3, 8 and 13, less the bonus. Stage i fires only when
        /// _turnCount equals its threshold and BossEvolution is i, so at most one stage advances
        /// per call. The queue plays evol, updates the look, uses the stage's skill and waits 2
        /// seconds.
        /// </summary>
        private IAiAction BossEvolutionAction() {
            IgSkill skill = null;
            if (needActions == null)
                needActions = new Queue<IAiAction>();
            int currentTurnForEvolution = 0;
            for (int i = 0; i < upgrades.Length; i++) {
                currentTurnForEvolution += upgrades[i].deltaturn;
                if (currentTurnForEvolution - _turnEvolutionBonus == _turnCount && BossEvolution == i) {
                    BossEvolution++;
                    skill = IgSkill.CreateSkill(IgSingletonClassic<IgDatabase>.instance.FindSkill(upgrades[i].skill),
                        IgSkill.Type.Other, null, boss);
                    IgUnitParams.UpdateSkill(skill, null, null);
                    IgAudioSourceControl.PlayAudioSource(Unit.IgUnit.gameObject.transform, "Upgrade_sound", false);
                    needActions.Enqueue(new PlayAnimationAction(Unit, evol, 0.2f));
                    needActions.Enqueue(new SamBossEvolutionFxAction(Unit, upgrades[i], i + 1));
                    needActions.Enqueue(new UseSkillAction(Unit, skill));
                    needActions.Enqueue(new WaitAction(Unit, 2f));
                    return needActions.Dequeue();
                }
            }


            return null;
        }

        /// <summary>
        /// Applies a stage's look. The pulsation strength goes to _Strength (0 for null), and the
        /// hair mixin starts or stops according to hairUp. A null upgrade leaves the hair
        /// unchanged.
        /// </summary>
        public static void BossEvolutionFx(IUnit unit, Upgrade upgrade) {
            var renderer = unit.IgUnit.GetComponentInChildren<SkinnedMeshRenderer>();

            if (renderer != null) {
                float pulsationStrength = upgrade == null ? 0f : upgrade.pulsationStrength;
                renderer.material.SetFloat("_Strength", pulsationStrength);
            }

            if (upgrade != null) {
                if (upgrade.hairUp) {
                    unit.IgUnit.animator.PlayMixin("plait", "Hair_M", 1f, WrapMode.ClampForever);
                } else {
                    unit.IgUnit.animator.StopMixin("plait");
                }
            }
        }

        private void CheckDestinationPoints() {
            IgCoord[] cells = boss.destinationPoints.zone.cells;
            foreach (var cell in cells) {
                float dir = 0;
                FindBestWall(cell, 0, out dir);
            }
        }
    }
}
