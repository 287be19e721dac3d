/*
 * Runs a one-shot boss evolution effect for a unit. Execute plays the effect for the stored
 * upgrade, adds rage particles and sound at stage 3, fires a BossChangeState event with the unit
 * and stage, then marks the action successfully completed. Update, Interrupt and DrawGizmos do
 * nothing, so all the work happens inside that single Execute call.
 */
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class SamBossEvolutionFxAction : IAiAction
    {
        #region Fields

        /// <summary>
        /// Saved with the action, so the upgrade and stage passed to the constructor survive a save
        /// and load.
        /// </summary>
        [Serialize]
        private SamBossAssaultAi.Upgrade upgrade;

        [Serialize]
        private int stage;

        #endregion

        #region Constructors

        /// <summary>
        /// Unit stays null and stage stays 0 here. Both constructors set Grouped to false.
        /// </summary>
        public SamBossEvolutionFxAction()
        {
            Grouped = false;
        }

        public SamBossEvolutionFxAction(IUnit unit, SamBossAssaultAi.Upgrade upgrade, int stage)
        {
            Grouped = false;

            Unit = unit;
            this.upgrade = upgrade;
            this.stage = stage;
        }

        #endregion

        #region Properties

        public bool IsAvaliableAction
        {
            get { return true; }
        }

        [Serialize]
        public IUnit Unit { get; private set; }

        [Serialize]
        public bool Grouped { private get; set; }
        [Serialize]
        public AiActionState State { get; private set; }

        public bool Finished
        {
            // This is false for NotStarted and InProgress and true for any other state, so it
            // becomes true once Execute sets SuccessfullyCompleted.
            get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
        }

        #endregion

        #region Methods

        public void Execute()
        {
            SamBossAssaultAi.BossEvolutionFx(Unit, upgrade);

            // Only stage 3 adds rage particles and sound on top of the evolution effect.
            if (stage == 3)
            {
                Unit.IgUnit.resources.PlayParticlesImpl("FX_Rage", 1);
                IgAudioSourceControl.PlayAudioSource(Unit.IgUnit.gameObject.transform, "Rage_sound", false);
            }

            // The event fires before State changes, so listeners run while Finished is still
            // false.
            IgGameEvent.BossChangeState state = new IgGameEvent.BossChangeState();
            state.unit = Unit.IgUnit;
            state.stage = stage;
            IgGameEventDispatcher.Fire(state);

            State = AiActionState.SuccessfullyCompleted;
        }

        public void Update()
        {
        }

        public void Interrupt()
        {
        }

        public void DrawGizmos()
        {
        }
        #endregion
    }
}
