/*
 * Provides a unit AI that never acts: it returns no action and no behaviour, ignores behaviour
 * changes and turn events, and only forwards unit removal to perception and draws gizmos for
 * living units.
 */
using LORROTEC.FendeTia.AI.Units;

using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.Ai.Units.Roles;
using LORROTEC.FendeTia.Ai.Squad;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class KorBossGrenadeAi : IUnitAi
    {
        #region IUnitAi
        
        public KorBossGrenadeAi()
        {
            
        }

        /// <summary>
        /// The locator is unused and Perception is not assigned by this class, which is why
        /// OnRemoveUnit checks it for null.
        /// </summary>
        public KorBossGrenadeAi(IUnit unit, IServiceLocator locator) : this()
        {
            this.Unit = unit;
        }
        
        [Serialize]
        public IUnit Unit { get; private set; }

        [Serialize]
        public ISquad Squad { get; set; }

        [Serialize]
        public IPerception Perception { get; private set; }

        [Serialize]
        public IUnitRole Role { get; set; }

        [DoNotSerialize]
        public IBehaviour Behaviour { get { return null; } }

        public void ChangeBehaviour(IBehaviour beh)
        {
            // no-op
        }

        public void OnDeserialized(IServiceLocator locator)
        {
            // no-op
        }

        public void OnNewTurn()
        {
            // no-op
        }

        public void OnRemoveUnit(IUnit removedUnit)
        {
            if (Perception != null)
                Perception.OnRemoveUnit(removedUnit);
        }

        public void Update()
        {
            // no-op
        }

        /// <summary>
        /// Always null, so a caller asking this AI for work gets nothing on any turn.
        /// </summary>
        public IAiAction GetNextAction()
        {
            return null;
        }
        #endregion

        public void DrawGizmos()
        {
            // Dead units draw nothing.
            if (Unit.IsDead)
            {
                return;
            }
            Unit.DrawGizmos();
        }

        public override string ToString()
        {
            return "<brainless>";
        }

    }
}
