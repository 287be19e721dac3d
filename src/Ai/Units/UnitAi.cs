/*
 * Drives one unit's AI by pairing it with a perception service and a behaviour switcher taken from
 * the service locator. The constructor links perception to the unit and subscribes the unit's
 * OnNewEnemySpotted to NewEnemySpotted; OnDeserialized adds that subscription again after a load.
 * Each turn, perception is refreshed before the current behaviour. Update asks the switcher for a
 * new behaviour, and GetNextAction asks the current behaviour for the next action. Whenever a
 * behaviour is assigned, it is pointed back at this object.
 */
using System.Text;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Squad;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.Ai.Units.Roles;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Units
{
    [SaveGameSerialize]
    public class UnitAi : IUnitAi
    {
        #region Fields

        [Serialize]
        private IPerception _perception;

        [Serialize]
        private UnitBehaviourSwitcher _switcher;

        [Serialize]
        private IBehaviour _behaviour;

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing is set here, so Update, OnNewTurn or GetNextAction would throw on null until the
        /// fields are assigned.
        /// </summary>
        public UnitAi()
        {
        }

        /// <summary> ctor </summary>
        public UnitAi(IUnit unit, IServiceLocator locator)
        {
            Unit = unit;

            Perception = locator.FindService<IPerception>();
            // Unit must already be set, because the event handler below is bound from Unit.
            Perception.Unit = unit;
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;

            _switcher = locator.FindService<UnitBehaviourSwitcher>();
            // The switcher gets its back-reference before the first CheckForBehaviourUpdate call.
            _switcher.UnitAi = this;
            // Unlike in Update, the result is assigned without a null check, and the setter
            // dereferences it, so this first check must return a behaviour.
            Behaviour = _switcher.CheckForBehaviourUpdate();
        }

        #endregion

        public void OnDeserialized(IServiceLocator locator)
        {
            // Restores the perception-to-unit event link, which the constructor would normally
            // create.
            Perception.NewEnemySpotted += Unit.OnNewEnemySpotted;
        }

        #region Properties

        [Serialize]
        public IUnit Unit { get; protected set; }

        /// <summary> The squad this unit belongs to </summary>
        [Serialize]
        public ISquad Squad { get; set; }

        /// <summary> Определяет текущее поведение юнита (телодвижения) </summary>
        [DoNotSerialize]
        public virtual IBehaviour Behaviour
        {
            get { return _behaviour; }
            private set
            {
                _behaviour = value;
                // Every assignment rebinds the new behaviour to this AI, whether it comes from the
                // switcher or from ChangeBehaviour.
                _behaviour.UnitAi = this;
            }
        }

        public virtual void ChangeBehaviour(IBehaviour beh)
        {
            Behaviour = beh;
        }

        /// <summary> Подсистема взаимодействия с внешним миром (зрение/слух/ИК/коннект) </summary>
        [Serialize]
        public IPerception Perception { get; protected set; }

        /// <summary> Определяет роль юнита во время коммуникации (диалогов) </summary>
        [Serialize]
        public IUnitRole Role { get; set; }

        #endregion

        #region Methods

        public virtual void OnNewTurn()
        {
            // Perception is updated before the behaviour handles the new turn.
            Perception.OnNewTurn();
            Behaviour.OnNewTurn();
        }

        /// <summary> Обработчик удаления юнита </summary>
        public void OnRemoveUnit(IUnit removedUnit)
        {
            // Guarded because Perception can be null.
            if (Perception != null)
            {
                Perception.OnRemoveUnit(removedUnit);
            }
        }

        /// <summary> Определить свое поведение </summary>
        public virtual void Update()
        {
            var r = _switcher.CheckForBehaviourUpdate();
            // A null result means no change, so the current behaviour is kept.
            if (r != null)
            {
                Behaviour = r;
            }
        }

        public virtual IAiAction GetNextAction()
        {
            return Behaviour.SelectAction();
        }

        /// <summary> Отладочная визуализация </summary>
        public void DrawGizmos()
        {
            // Dead units draw no gizmos at all.
            if (Unit.IsDead) return;

            Unit.DrawGizmos();

            // Perception gizmos are drawn only when the global setting enables them.
            if (AiSettings.Instance.DrawPerception)
            {
                Perception.DrawGizmos();
            }
        }

        /// <summary> Информативность - страдает </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine(Unit.ToString());
            sb.AppendLine("Behaviour: " + (Behaviour == null ? "None" : Behaviour.BehaviourType.ToString()));
            sb.AppendLine("Role: " + (Role == null ? "None" : Role.ToString()));

            sb.Append(Perception.ToString());

            sb.AppendLine(string.Empty);

            if (Unit != null && Unit.DummyMode)
                sb.AppendLine("Dummy Mode Regim");

            // Target lines appear only when AttackUnit is set and alive. Hunter and Otello show
            // the target's statId, while Depredator shows its name.
            if (Unit != null && Unit.BehaviourType == BehaviourType.Hunter && Unit.AttackUnit != null && Unit.AttackUnit.alive)
                sb.AppendLine("Hunter for: " + Unit.AttackUnit.statId);

            if (Unit != null && Unit.BehaviourType == BehaviourType.Otello && Unit.AttackUnit != null && Unit.AttackUnit.alive)
                sb.AppendLine("My Desdemona: " + Unit.AttackUnit.statId);
            
            if (Unit != null && Unit.BehaviourType == BehaviourType.Depredator && Unit.AttackUnit != null && Unit.AttackUnit.alive)
                sb.AppendLine("Wreck target: " + Unit.AttackUnit.name);

            if (Unit != null && Unit.IgUnit != null && !string.IsNullOrEmpty(Unit.IgUnit.uuid))
                sb.AppendLine("UUID : '" + Unit.IgUnit.uuid + "'");

            return sb.ToString();
        }
        #endregion
    }
}
