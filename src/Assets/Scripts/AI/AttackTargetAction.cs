/*
 * Makes a unit attack a target with a given skill type. When the action is not grouped, Execute
 * stops the running camera threads and starts one that focuses on the two units, and Update
 * triggers the attack once that thread finishes. When it is grouped, the attack fires immediately.
 * The action then waits until neither unit is busy.
 */
using System;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    [SaveGameSerialize]
    public class AttackTargetAction : IAiAction
    {
        /// <summary>
        /// Set only while waiting for the camera focus. It becomes null once that focus has
        /// finished.
        /// </summary>
        private IgCameraThread cameraThread;

        public AttackTargetAction()
        {
            Grouped = false;
        }

        public AttackTargetAction
        (IUnit unit, IUnit target, IgSkill.Type skillType)
        {
            Grouped = false;
            Unit = unit;
            Target = target;
            SkillType = skillType;
            State = AiActionState.NotStarted;
        }

        public bool IsAvaliableAction
        {
            get { return Unit != null && Target != null; }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        [Serialize]
        public bool Grouped { private get; set; }

        [Serialize]
        public IUnit Target { get; private set; }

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
            // A missing unit or target ends the action as Interrupted without any attack.
            if (!IsAvaliableAction)
            {
                State = AiActionState.Interrupted;
                return;
            }

            if (!Grouped)
            {
                cameraThread = IgSingletonMonoBehaviour<IgCamera>.instance.
                    StopThreads().
                    AddThread(new IgCameraFocusOnEnemy(Unit.IgUnit, Target.IgUnit));
            }
            else
            {
                Attack();
            }
            State = AiActionState.InProgress;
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
                    // A unit that died during the camera move skips the attack, and later Updates
                    // report UnitKilled once it is no longer busy.
                    if (!Unit.IsDead)
                        Attack();
                }
            }
            else if (!Unit.IsBusy() && Unit.IsDead)
            {
                State = AiActionState.UnitKilled;
            }
            else if (!Unit.IsBusy() && !Target.IsBusy())
            {
                State = AiActionState.SuccessfullyCompleted;
            }
        }

        private void Attack()
        {
            Unit.TryAttack(Target, SkillType);
        }

        public void Interrupt()
        {
            // This action cannot be interrupted, so calling this throws.
            throw new NotSupportedException();
        }

        public void DrawGizmos()
        {
            UnityEngine.Gizmos.DrawLine(Unit.Position, Target.Position);
        }

        #endregion
    }
}
