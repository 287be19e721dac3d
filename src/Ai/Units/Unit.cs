using System.Collections.Generic;
using System.Text;
using LORROTEC.FendeTia.Ai;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using UnityEngine;

namespace LORROTEC.FendeTia.AI.Units
{
    [SaveGameSerialize]
    public class Unit : IUnit
    {
        #region Fields

        /// <summary>
        /// This is set only by the IgUnit constructor. After the parameterless constructor it stays
        /// null until restored, and every property that reads it would fail.
        /// </summary>
        [Serialize] private readonly IgUnit _unit;

        /// <summary>
        /// The counter is static and shared by all units, so ids grow across every unit created.
        /// Units from the parameterless constructor get -1 instead.
        /// </summary>
        [Serialize] private static int _counter = 0;

        /// <summary>
        /// Indexed by (int)PerceptionState, so only states with values 0 and 1 are valid here. For
        /// example, a range of 10 in state 0 becomes 5.
        /// </summary>
        [DoNotSerialize] private static readonly float[] _visibilityKoeff = new[] { 0.5f, 1f };

        [DoNotSerialize] private static readonly float[] _audibilityKoeff = new[] { 0.5f, 1f };

        #endregion

        #region Constructors

        public Unit()
        {
            Id = -1;
        }

        /// <summary> ctor </summary>
        public Unit(IgUnit unit)
        {
            Id = _counter++;
            _unit = unit;
        }

        #endregion

        #region Properties

        [Serialize]
        public int Id { get; private set; }

        /// <summary>Inner IgUnit object for compability purposes</summary>
        public IgUnit IgUnit
        {
            get { return _unit; }
        }

        /// <summary> Позиция модельки юнита в юнити пространстве </summary>
        public Vector3 Position
        {
            get { return _unit.position; }
        }

        /// <summary> Логическая позиция юнита на карте </summary>
        public IgCoord Coord
        {
            get { return _unit.coord; }
        }

        public float Angle
        {
            get { return _unit.angle; }
        }

        /// <summary> Очки действий </summary>
        public int Ap
        {
            get { return _unit.ap; }
        }

        /// <summary> Максимальное кол-во очков действий </summary>
        public int MaxAp
        {
            get { return _unit.maxAp; }
        }

        /// <summary> Сколько еще может пройти </summary>
        public int MovementDistanceAvailable
        {
            get
            {
                // A zero MoveCost returns 0 rather than dividing by zero. Integer division drops
                // the remainder: Ap 7 with MoveCost 2 gives 3 cells.
                if (MoveCost == 0) return 0;
                return Ap / MoveCost;
            }
        }

        /// <summary> Максимальная дистанция на которую может пройти </summary>
        public int MaxMovementDistance
        {
            get
            {
                if (MoveCost == 0) return 0;
                return MaxAp / MoveCost;
            }
        }

        /// <summary> Кол-во Hp </summary>
        public int Hp
        {
            get { return _unit.health; }
        }

        /// <summary> Кол-во MaxHp </summary>
        public int MaxHp
        {
            get { return _unit.maxHealth; }
        }

        /// <summary> Кол-во брони </summary>
        public int Armor
        {
            get { return _unit.actualArmor; }
        }

        /// <summary> Кол-во MaxArmor </summary>
        public int MaxArmor
        {
            get { return _unit.maxArmor; }
        }

        /// <summary> Мертв ли юнит </summary>
        public bool IsDead
        {
            get { return _unit.dead; }
        }

        /// <summary> Команда юнита </summary>
        public IgTeam Team
        {
            get { return _unit.team; }
        }

        /// <summary> Основная атака </summary>
        public string PrimaryAttackName
        {
            // Returns an empty string, not null, when the unit has no primary skill.
            get { return _unit.parms.primary != null ? _unit.parms.primary.id : string.Empty; }
        }

        /// <summary> Класс юнита </summary>
        public IgUnit.Class UnitClass
        {
            get { return _unit.parms.clas; }
        }

        /// <summary> Приоритет действий (нападать на юнита или нет) </summary>
        public int ActionPriority
        {
            get { return _unit.actionPriority; }
        }

        /// <summary> Id юнита, используемый для поиска в базе статов </summary>
        public string StatId
        {
            get { return _unit.statId; }
        }

        /// <summary> Стоимость перемещения </summary>
        public int MoveCost
        {
            get { return _unit.moveCost; }
        }

        /// <summary> Стоимость основной атаки </summary>
        public int PrimaryAttackCost
        {
            get { return _unit.parms.primary != null ? _unit.parms.primary.actualUseCost : 0; }
        }

        /// <summary> Стоимость дополнительного навыка A </summary>
        public int SecondaryACost
        {
            get { return _unit.parms.secondaryA != null ? _unit.parms.secondaryA.actualUseCost : 0; }
        }

        /// <summary> Стоимость дополнительного навыка B </summary>
        public int SecondaryBCost
        {
            get { return _unit.parms.secondaryB != null ? _unit.parms.secondaryB.actualUseCost : 0; }
        }

        /// <summary> Дальность основного навыка </summary>
        public int PrimaryAttackRange
        {
            // Range comes from realAttackSkill, while the costs above come from parms; the two may
            // be different skill objects.
            get { return _unit.realAttackSkill != null ? _unit.realAttackSkill.range : 0; }
        }

        /// <summary> За один народный ход, сколько клеток он сможет пройти, атакуя </summary>
        public int TurnAttackRange
        {
            get
            {
                // AP left after one primary attack is clamped at 0 when the attack costs more than
                // maxAp. Example: maxAp 10, attack cost 4, MoveCost 2 gives 3 cells, plus range 5,
                // for 8.
                var moveAp = Mathf.Max(0, _unit.maxAp - PrimaryAttackCost);
                var moveCells = MoveCost != 0 ? moveAp / MoveCost : 0;
                return moveCells + PrimaryAttackRange;
            }
        }

        public static float CalculateVisibilityRange(IgUnit unit)
        {
            // A negative product is clamped to 0, so callers never see a negative range.
            float raw = unit.visibilityRange * _visibilityKoeff[(int)unit.perceptionState];
            return raw >= 0f ? raw : 0f;
        }

        public static float CalculateVisibilityRange(IgDatabase.Stat unitStat, IgMissionDifficulty md, PerceptionState ps)
        {
            // Difficulty picks the stat column through IgMissionDifficultyIndex, and perception
            // state picks the multiplier.
            float raw = unitStat.visibility_range[(int)(IgMissionDifficultyIndex)md] * _visibilityKoeff[(int)ps];
            return raw >= 0f ? raw : 0f;
        }

        /// <summary> Дальность прямой видимости юнита </summary>
        public float VisibilityRange
        {
            get { return CalculateVisibilityRange(_unit); }
        }

        /// <summary> Дальность слышимости юнита </summary>
        public float AudibilityRange
        {
            get
            {
                var raw = _unit.audibilityRange*_audibilityKoeff[(int) PerceptionState];
                return raw >= 0f ? raw : 0f;
            }
        }

        /// <summary> Тип поведения юнита </summary>
        public BehaviourType BehaviourType
        {
            get { return _unit.behaviourType; }
        }

        /// <summary> Режим отладки </summary>
        public bool DummyMode
        {
            get { return _unit.dummyMode; }
        }

        /// <summary> Атакуемый юнит </summary>
        [Serialize]
        public IgUnit AttackUnit { get; set; }

        /// <summary> Класс юнита, котрый он должен атаковать в первую очередь </summary>
        /// <remarks> Нужно для танков и воительниц, т.к. ИИ реализован по принципу наименьшего расстояния </remarks>
        [Serialize]
        public IgUnit.Class PriorityAttackClass
        {
            get { return _unit.PriorityAttackClass; }
        }

        /// <summary> Отряд, к которму приписан юнит. Имя взято из линии timerName-scriptId в сценарии</summary>
        public string Squad
        {
            get { return _unit.squad; }
        }

        /// <summary> Состояние юнита </summary>
        [DoNotSerialize]
        public PerceptionState PerceptionState
        {
            get { return _unit.perceptionState; }
            set { _unit.perceptionState = value; }
        }

        /// <summary> Маршрут патрулирования юнита </summary>
        [DoNotSerialize]
        public IgPatrolRoute Route
        {
            get { return _unit.personalRoute; }
            set { _unit.personalRoute = value; }
        }

        /// <summary> Точк(а/и), которые должен охранять юнит(Используется только при ип Defensive) </summary>
        [DoNotSerialize]
        public IgDestinationPoints DestinationPoints
        {
            get { return _unit.destinationPoints; }
            set { _unit.destinationPoints = value; }
        }

        #endregion

        #region Methods


        public bool IsBurning()
        {
            // Each link of the effect chain is null-checked, so partly built effects count as not
            // burning instead of throwing.
            return IgCombat.i.CheckSkillEffect(_unit, x => { return x != null && x.skill != null && x.skill.raw != null && x.skill.raw.is_fire; });
        }

        public bool IsInPanic()
        {
            return IgCombat.i.CheckSkillEffect(_unit, x => { return x != null && x.skill != null && x.skill.isPanic; });
        }

        public bool IsInSmoke()
        {
            return AiUtils.IsInSmoke(Coord);
        }

        public bool IsInNonAISmoke()
        {
            return AiUtils.IsInNonAISmoke(Coord);
        }

        public bool IgnoreSmoke()
        {
            return (IgUnit.parms.primary != null) ? IgUnit.parms.primary.targetIgnoreSmoke : false;
        }

        public IEnumerable<IgCombat.SkillEffect> GetSkillEffects()
        {
            return IgCombat.instance.GetSkillEffects(_unit);
        }

        /// <summary> Выделяет юнита на сцене </summary>
        public void Activate()
        {
            // When the AI camera is blocked for this unit, SelectAllyImpl is used instead of
            // SelectAlly with true.
            if (!IgGame.i.IsBlockedAICamera(_unit))
            {
                IgGame.instance.SelectAlly(_unit, true);
            }
            else
            {
                IgGame.instance.SelectAllyImpl(_unit);
            }
        }

        /// <summary> Попытаться начать Follow путь. </summary>
        /// <returns> Успешно ли. </returns>
        public bool TryToFollowPath(IgCombat.PathDetails pathDetails)
        {
            if (IgCombat.instance.TryFollowPath(_unit, pathDetails))
            {
                // The camera follows the path only outside turbo mode and when the AI camera is
                // not blocked. The return value depends only on TryFollowPath.
                if (!IgCombat.i.turboMode && !IgGame.i.IsBlockedAICamera(_unit))
                {
                    IgSingletonMonoBehaviour<IgGame>.instance.TrackUnitWhileFollowPath(_unit);
                }

                return true;
            }

            return false;
        }

        /// <summary> Прервать Follow путь </summary>
        public void InterruptFollowPath()
        {
            _unit.InterruptFollowPath();
        }

        /// <summary> Обработчик обнаружения нового врага. </summary>
        public void OnNewEnemySpotted(IUnit u)
        {
            // Only units on AI-controlled teams stop moving when an enemy is spotted. A null team
            // never interrupts.
            if (Team != null && Team.isAiControlled)
            {
                InterruptFollowPath();
            }
        }

        /// <summary> Посмотреть в сторону напрвления объекта </summary>
        public void LookAt(Vector3 pos)
        {
            _unit.FaceTarget(pos);
        }

        /// <summary> Нет ли между юнитами препятствий </summary>
        public bool CheckNoObstacles(IUnit otherUnit)
        {
            return IgCombat.CheckVisibility(_unit, otherUnit.IgUnit);
        }

        /// <summary> Нет ли между юнитами препятствий для ИИ </summary>
        public bool CheckNoAIObstacles(IUnit otherUnit)
        {
            return IgCombat.CheckAIVisibility(_unit, otherUnit.IgUnit);
        }

        /// <summary> Входят ли юниты в область видимости </summary>
        public bool CheckInVisibilityRange(IUnit otherUnit)
        {
            var grid = IgGame.instance.grid;

            var range = VisibilityRange;
            // The cell box is a cheap early reject before the exact distance test. The +1 keeps it
            // from rejecting anything the circle test would accept: range 7 with cellSize 2 gives
            // 4 cells.
            var cells = (int)(range / grid.cellSize) + 1;

            if (Mathf.Abs(_unit.coord.row - otherUnit.Coord.row) > cells) return false;
            if (Mathf.Abs(_unit.coord.col - otherUnit.Coord.col) > cells) return false;

            var myPos = grid.CalcCellCenter(Coord);
            var hisPos = grid.CalcCellCenter(otherUnit.Coord);

            // To2D drops height, so the test is done in the map plane.
            var delta = (myPos - hisPos).To2D();

            // Squared lengths are compared so no square root is needed.
            return delta.sqrMagnitude <= range * range;
        }

        /// <summary> Входят ли юниты в область слышимости </summary>
        public bool CheckInAudibilityRange(IUnit otherUnit)
        {
            var grid = IgGame.instance.grid;

            var range = AudibilityRange;
            // This uses the same box-then-circle test as visibility, with the audibility range.
            var cells = (int)(range / grid.cellSize) + 1;

            if (Mathf.Abs(_unit.coord.row - otherUnit.Coord.row) > cells) return false;
            if (Mathf.Abs(_unit.coord.col - otherUnit.Coord.col) > cells) return false;

            var myPos = grid.CalcCellCenter(Coord);
            var hisPos = grid.CalcCellCenter(otherUnit.Coord);

            var delta = (myPos - hisPos).To2D();

            return delta.sqrMagnitude <= range * range;
        }

        /// <summary> Входит ли цель в зону атаки </summary>
        public bool CheckInAttackRange(IUnit target)
        {
            var skill = _unit.realAttackSkill;
            if (skill == null) return false;

            return IgCombat.instance.CheckSkillRange(skill, _unit.coord, target.IgUnit);
        }

        /// <summary> Проверить, можно ли атаковать сейчас </summary>
        public bool CanAttackNow(IUnit target)
        {
            // Checks run from cheapest to most specific. The target is checked with
            // IgCoord.invalid, and then the target's cell is tested against realAttackSkill's
            // zone.
            if (target == null) return false;
            if (_unit.parms.primary == null) return false;
            if (IgCombat.instance.CanUseSkill(_unit.parms.primary, target.IgUnit, IgCoord.invalid) !=
                IgCombat.CantUseSkill.Ok) return false;
            if (!_unit.CheckSkillZone(_unit.realAttackSkill, target.Coord)) return false;

            return true;
        }

        /// <summary> Можно ли атаковать цель с учетом дистанции атаки и отсутствия препятствий </summary>
        public bool CanAttackFromHere(IUnit target)
        {
            return CheckInAttackRange(target) && CheckNoObstacles(target);
        }

        /// <summary> Атака юнита </summary>
        public bool TryAttack(IUnit target, IgSkill.Type skillType)
        {
            // Any type other than SecondaryA or SecondaryB falls through to the primary skill. A
            // missing skill returns false without calling TryUseSkill.
            switch (skillType)
            {
                case IgSkill.Type.SecondaryA:
                    return _unit.parms.secondaryA != null && IgCombat.instance.TryUseSkill(_unit.parms.secondaryA, target.IgUnit);
                case IgSkill.Type.SecondaryB:
                    return _unit.parms.secondaryB != null && IgCombat.instance.TryUseSkill(_unit.parms.secondaryB, target.IgUnit);
                default:
                    return _unit.parms.primary != null && IgCombat.instance.TryUseSkill(_unit.parms.primary, target.IgUnit);
            }
        }

        public bool TryAttack(IgCoord pos, IgSkill.Type skillType)
        {
            switch (skillType)
            {
                case IgSkill.Type.Primary:
                    {
                        DebugLog("Unit #" + Id + " using primary skill at " + pos);

                        return _unit.parms.primary != null && IgCombat.instance.TryUseSkill(_unit.parms.primary, pos);
                    }
                case IgSkill.Type.SecondaryA:
                    {
                        DebugLog("Unit #" + Id + " using secondaryA skill at " + pos);

                        return IgCombat.instance.TryUseSkill(_unit.parms.secondaryA, pos);
                    }
                case IgSkill.Type.SecondaryB:
                    {
                        DebugLog("Unit #" + Id + " using secondaryB skill at " + pos);

                        return IgCombat.instance.TryUseSkill(_unit.parms.secondaryB, pos);
                    }
                default:
                    return false;
            }
        }

        public bool TryAttack(IgCoord[] positions, IgSkill.Type skillType)
        {
            switch (skillType)
            {
                case IgSkill.Type.Primary:
                    {
                        DebugLog("Unit #" + Id + " attacking " + positions.Length + " cells with primary skill");

                        return _unit.parms.primary != null && IgCombat.instance.UseSkill(_unit.parms.primary, positions);
                    }
                case IgSkill.Type.SecondaryA:
                    {
                        DebugLog("Unit #" + Id + " attacking " + positions.Length + " cells with secondaryA skill");

                        return IgCombat.instance.UseSkill(_unit.parms.secondaryA, positions);
                    }
                case IgSkill.Type.SecondaryB:
                    {
                        DebugLog("Unit #" + Id + " attacking " + positions.Length + " cells with secondaryB skill");

                        return IgCombat.instance.UseSkill(_unit.parms.secondaryB, positions);
                    }
                default:
                    return false;
            }
        }

        private void DebugLog(string s)
        {
        }

        public bool TryUseSkill(IgSkill skill, bool setupCamera)
        {
            if (setupCamera)
            {
                var cs = IgCamera.i.state;
                Vector3 targetPos = IgGame.instance.grid.RemapFromUnitGrid(_unit.coord);
                // At zoom below 0.5 the camera only pans; otherwise it pans and zooms to 0.5 in
                // parallel. StopThreads drops any camera motion already running.
                if (cs.zoom < 0.5f)
                {
                    IgCamera.instance.StopThreads().AddThread(
                        new IgCameraLookAt(targetPos, 4f));
                }
                else
                {
                    IgCamera.instance.StopThreads().AddThread(
                        new IgCameraLookAt(targetPos, 4f) & new IgCameraZoom(0.5f, 4f));
                }
            }

            // The skill is used whether or not the camera was set up, and its result is returned.
            return IgCombat.instance.UseSkill(skill, _unit, false);
        }

        /// <summary> Тригер занятости юнита (разговоры, анимации и тд) </summary>
        public bool IsBusy()
        {
            return _unit.IsBusy();
        }
        public IgZone GetSkillCustomZone(string skillId)
        {
            return _unit.GetSkillCustomZone(skillId);
        }
        public void SetSkillCustomZone(string skillId, IgZone zone)
        {
            _unit.SetSkillCustomZone(skillId, zone);
        }

        public void DrawGizmos()
        {
        }

        /// <summary> Информативность - страдает </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Id: " + Id);
            sb.AppendLine("AP: " + Ap);
            sb.AppendLine("HP: " + Hp);
            // A null or empty squad prints as None.
            sb.AppendLine("Squad: " + (string.IsNullOrEmpty(Squad) ? "None" : Squad.ToString()));
            sb.Append("State: " + PerceptionState);

            return sb.ToString();
        }

        /// <summary> В одном ли юниты отряде или возможности в ком-нибудь is null </summary>
        public bool InSameSquad(IUnit other)
        {
            // Units with no squad never match, even when both lack one.
            if (string.IsNullOrEmpty(Squad) || string.IsNullOrEmpty(other.Squad)) return false;
            return Squad == other.Squad;
        }

        #endregion
    }
}
