/*
 * Runs a flame turret that makes at most one primary attack attempt per turn and has no
 * behaviours. The locator-based constructor creates perception for the unit and hooks its
 * NewEnemySpotted event to the unit; OnDeserialized repeats that hookup and looks up the action
 * factory again, which is not serialized, so it has to run after a load before GetNextAction.
 */
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.Ai.Units.Roles;
using LORROTEC.FendeTia.Ai.Squad;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class KorFlameTurretAi : IUnitAi
    {
        [DoNotSerialize]
        private LORROTEC.FendeTia.Ai.Actions.ActionFactory _actionFactory;

        /// <summary>
        /// Attempts made this turn; saved so a loaded game keeps the limit, and cleared by
        /// OnNewTurn.
        /// </summary>
        [Serialize]
        private int _shotCount;

        public KorFlameTurretAi()
        {

        }

        public KorFlameTurretAi(IUnit unit, IServiceLocator locator) : this()
        {
            this.Unit = unit;
            Perception = locator.FindService<IPerception>();
            Perception.Unit = unit;
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
            _actionFactory = locator.FindService<LORROTEC.FendeTia.Ai.Actions.ActionFactory>();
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
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
            _actionFactory = locator.FindService<LORROTEC.FendeTia.Ai.Actions.ActionFactory>();
        }

        public void Update()
        {
            // no-op
        }

        public void OnNewTurn()
        {
            _shotCount = 0;
        }
        
        public void OnRemoveUnit(IUnit removedUnit)
        {
            if (Perception != null)
                Perception.OnRemoveUnit(removedUnit);
        }

        public IAiAction GetNextAction()
        {
            if(_shotCount > 0)
            {
                return null;
            }
            // Counted before the attack is built, so a failed or unavailable attempt still uses up
            // the turn's single try.
            _shotCount++;
            IAiAction action = Fire();
            if (action == null || !action.IsAvaliableAction)
            {
                return null;
            }

            return action;
        }

        private IAiAction Fire()
        {
            // Without AP for the primary attack no action is made; otherwise the attack is created
            // at the turret's own cell coordinate.
            if(Unit.Ap < Unit.PrimaryAttackCost)
            {
                return null;
            }

            return _actionFactory.CreatePrimaryAttackAction(Unit, Unit.IgUnit.coord);
        }
        
        public void DrawGizmos()
        {
            // no-op
        }
        
    }
}
