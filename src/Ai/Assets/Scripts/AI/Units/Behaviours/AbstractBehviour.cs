/*
 * Base for unit behaviours. It holds the UnitAi that a behaviour is bound to, and it shares
 * ActionFactory and Logger across every behaviour as static properties, filled by the first Init
 * that finds them null. The UnitAi setter accepts a single binding, so ClearUnitAi must run before
 * the same instance can be bound again, as Depredator does when it hands its unit back to itself.
 */
using ProtoBuf;

using LORROTEC.FendeTia.Ai.Actions;
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	[SaveGameSerialize]
	public abstract class AbstractBehaviour : IInitializableService, IBehaviour
	{
		[Serialize]
		private UnitAi _unit;

		public abstract BehaviourType BehaviourType { get; }

		public abstract IAiAction SelectAction();

		protected AbstractBehaviour()
		{
		}

		/// <summary>
		/// Resets the binding so that the UnitAi setter will accept a new unit.
		/// </summary>
		public void ClearUnitAi()
		{
			_unit = null;
		}
		#region Services

		[DoNotSerialize]
		protected static ActionFactory ActionFactory { get; set; }

		[DoNotSerialize]
		protected static ILogger Logger { get; set; }

		#endregion

		#region IBehaviour Members

		[DoNotSerialize]
		public virtual UnitAi UnitAi
		{
			protected get
			{
				return _unit;
			}
			set
			{
				// Any assignment while a unit is bound throws, including assigning the same unit
				// again or assigning null.
				if (_unit != null)
				{
					throw new AiException("Behaviour already initialized!");
				}
				_unit = value;
			}
		}

		public virtual void OnNewTurn()
		{
		}

		public virtual void OnActionInterrupted(IAiAction action)
		{
		}

		#endregion

		#region IInitializable Members

		public virtual void Init(IServiceLocator locator)
		{
			// These properties are static, so the first locator to supply them wins and later Init
			// calls leave them unchanged.
			if (ActionFactory == null)
			{
				ActionFactory = locator.FindService<ActionFactory>();
			}
			if (Logger == null)
			{
				Logger = locator.FindService<ILogger>();
			}
		}

		#endregion
	}
}
