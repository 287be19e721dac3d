/*
 * Scout mini-boss AI that only wires up perception, so the unit still reacts to newly spotted
 * enemies. It has no behaviour, ignores turn and update events, and never proposes an action.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class EldedexMiniBossScoutAi : UnitAi
    {
        public EldedexMiniBossScoutAi()
        {
        }

        public EldedexMiniBossScoutAi(IUnit unit, IServiceLocator locator)
        {
            Unit = unit;
            Perception = locator.FindService<IPerception>();
            Perception.Unit = unit;
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
        }

        [DoNotSerialize]
        public override LORROTEC.FendeTia.Ai.Units.Behaviours.IBehaviour Behaviour { get { return null; } }

        public override void ChangeBehaviour(LORROTEC.FendeTia.Ai.Units.Behaviours.IBehaviour beh) { }

        public override void OnNewTurn()
        {

        }

        public override void Update() { }

        /// <summary>
        /// Always null, so whatever drives the AI gets no action from this unit.
        /// </summary>
        public override IAiAction GetNextAction()
        {
            return null;
        }
    }
}
