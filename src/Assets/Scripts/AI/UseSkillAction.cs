/*
 * Has a unit use a given skill and waits until the unit is no longer busy. Execute always enters
 * InProgress after issuing the skill, and Update then reports UnitKilled or success.
 */
using System;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    [SaveGameSerialize]
    public class UseSkillAction : IAiAction
    {
        [Serialize]
        public IgSkill Skill;

        public UseSkillAction()
        {
            Grouped = false;
        }

        public UseSkillAction(IUnit unit, IgSkill skill)
        {
            Grouped = false;
            Unit = unit;
            Skill = skill;
        }

        #region IAiAction Members

        public bool IsAvaliableAction
        {
            get { return true; }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        /// <summary>
        /// Can only be written from outside. GroupAction's constructor sets it on every member.
        /// </summary>
        [Serialize]
        public bool Grouped { private get; set; }

        [Serialize]
        public AiActionState State { get; private set; }

        public bool Finished
        {
            get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
        }

        public void Execute()
        {
            // The second argument is the negation of Grouped, so skill uses inside a group pass
            // false.
            Unit.TryUseSkill(Skill, !Grouped);
            State = AiActionState.InProgress;
        }

        public void Update()
        {
            if (State != AiActionState.InProgress)
                return;
            if (Unit.IsDead)
            {
                State = AiActionState.UnitKilled;
            }
            else if (!Unit.IsBusy())
            {
                State = AiActionState.SuccessfullyCompleted;
            }
        }

        public void Interrupt()
        {
            // This action cannot be interrupted, so calling this throws.
            throw new NotSupportedException();
        }

        public void DrawGizmos()
        {
        }
        #endregion
    }
}
