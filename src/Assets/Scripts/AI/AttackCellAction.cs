using System;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    /// <summary>
    /// Uses an attack skill of the unit on cells rather than on a unit
    /// (a burst into a zone, a shot at a cell, mines thrown onto cells).
    /// </summary>
    [SaveGameSerialize]
    public class AttackCellAction : IAiAction
    {
        private IgCameraThread cameraThread;

        public AttackCellAction()
        {
            Grouped = false;
        }

        /// <summary> Attack of one cell, checked by the combat rules as a player's attack is </summary>
        public AttackCellAction(IUnit unit, IgCoord target, IgSkill.Type skillType)
        {
            Grouped = false;
            Unit = unit;
            Target = target;
            SkillType = skillType;
            State = AiActionState.NotStarted;
        }

        /// <summary> The skill falls on all the cells at once </summary>
        public AttackCellAction(IUnit unit, IgCoord[] targets, IgSkill.Type skillType)
        {
            Grouped = false;
            Unit = unit;
            Target = IgCoord.invalid;
            Targets = targets;
            SkillType = skillType;
            State = AiActionState.NotStarted;
        }

        public bool IsAvaliableAction
        {
            get { return Unit != null && (Targets != null ? Targets.Length > 0 : Target.isValid); }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        [Serialize]
        public bool Grouped { private get; set; }

        [Serialize]
        public IgCoord Target { get; private set; }

        [Serialize]
        public IgCoord[] Targets { get; private set; }

        [Serialize]
        public AiActionState State { get; private set; }

        [Serialize]
        public IgSkill.Type SkillType { get; private set; }

        #region IAiAction Members

        public bool Finished
        {
            get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
        }

        public void Execute()
        {
            if (!IsAvaliableAction)
            {
                State = AiActionState.Interrupted;
                return;
            }

            State = AiActionState.InProgress;
            if (!Grouped)
            {
                cameraThread = IgSingletonMonoBehaviour<IgCamera>.instance.
                    StopThreads().
                    AddThread(new IgCameraLookAt(CellPosition(Targets != null ? Targets[0] : Target)));
            }
            else
            {
                Attack();
            }
        }

        public void Update()
        {
            if (State != AiActionState.InProgress)
                return;
            if (cameraThread != null)
            {
                if (cameraThread.finished)
                {
                    cameraThread = null;
                    if (!Unit.IsDead)
                        Attack();
                }
            }
            else if (!Unit.IsBusy() && Unit.IsDead)
            {
                State = AiActionState.UnitKilled;
            }
            else if (!Unit.IsBusy())
            {
                State = AiActionState.SuccessfullyCompleted;
            }
        }

        private void Attack()
        {
            bool attacked = Targets != null
                ? Unit.TryAttack(Targets, SkillType)
                : Unit.TryAttack(Target, SkillType);

            if (!attacked)
                State = AiActionState.Interrupted;
        }

        private static Vector3 CellPosition(IgCoord cell)
        {
            return IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(cell);
        }

        public void Interrupt()
        {
            throw new NotSupportedException();
        }

        public void DrawGizmos()
        {
            if (Targets != null)
            {
                foreach (IgCoord cell in Targets)
                    UnityEngine.Gizmos.DrawLine(Unit.Position, CellPosition(cell));
            }
            else
            {
                UnityEngine.Gizmos.DrawLine(Unit.Position, CellPosition(Target));
            }
        }

        #endregion
    }
}
