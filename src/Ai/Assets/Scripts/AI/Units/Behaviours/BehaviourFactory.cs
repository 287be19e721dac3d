/*
 * Maps a BehaviourType to a behaviour object by asking the locator saved in Init for the matching
 * class, so Init must run before CreateBehaviourByType. The object returned is whatever the
 * locator's FindService yields for that class. Several enum members are served by classes with
 * different names: FollowLeader maps to Follow, and StraightforwardAttack maps to
 * StraightForwardAttack. A type with no case here throws an AiException instead of returning null.
 */
using LORROTEC.FendeTia.Ai.Services;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	public class BehaviourFactory : IInitializableService, IBehaviourFactory
	{
		/// <summary>
		/// This field stays null until Init runs; calling CreateBehaviourByType before then fails
		/// on the first FindService.
		/// </summary>
		private IServiceLocator _locator;
		public BehaviourFactory()
		{
		}
		
		public void Init(IServiceLocator locator)
		{
			_locator = locator;
		}
		
		public IBehaviour CreateBehaviourByType(BehaviourType behaviourType)
		{
			switch (behaviourType)
			{
				case BehaviourType.StraightforwardAttack:
					return _locator.FindService<StraightForwardAttack>();
				
				case BehaviourType.ProtectPosition:
					return _locator.FindService<ProtectPosition>();
				
				case BehaviourType.Panic:
					return _locator.FindService<Panic>();
				
				case BehaviourType.Patrol:
					return _locator.FindService<Patrol>();
				
				case BehaviourType.FollowLeader:
					// FollowLeader is served by the Follow class.
					return _locator.FindService<Follow>();
				
				case BehaviourType.InvestigateSuspiciousPoint:
					return _locator.FindService<InvestigateSuspiciousPoint>();
				
				case BehaviourType.InvestigateBeacon:
					return _locator.FindService<InvestigateBeacon>();
				
				case BehaviourType.MoveToDestinationPoint:
					return _locator.FindService<MoveToDestinationPoint>();
					
				case BehaviourType.Depredator:
					return _locator.FindService<Depredator>();
				
				case BehaviourType.Hunter:
					return _locator.FindService<Hunter>();
				
				case BehaviourType.Otello:
					return _locator.FindService<Otello>();
				
				case BehaviourType.ReturnToPosition:
					return _locator.FindService<ReturnToPosition>();
				
				case BehaviourType.AttackFromSmoke:
					return _locator.FindService<AttackFromSmoke>();
					
				case BehaviourType.OpenDoor:
					return _locator.FindService<OpenDoor>();
				
				case BehaviourType.HitAndCover:
					return _locator.FindService<HitAndCover>();
				
				default:
					// Any enum value without a case here throws, including values added to
					// BehaviourType later.
					throw new AiException("Unsupported behaviour type: " + behaviourType);
			}
		}
	}
}
