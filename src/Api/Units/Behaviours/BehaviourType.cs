/*
 * Enumerates the behaviour kinds that IBehaviour reports and IBehaviourFactory takes. Values are
 * implicit, from StraightforwardAttack 0 to OpenDoor 15, so HitAndCover is 5 and Depredator 11, as
 * in SimpleBehaviourType; inserting a member shifts those numbers.
 */
using DynamicDataDesigner;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
	[DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]
	public enum BehaviourType
	{
	    StraightforwardAttack,
		ProtectPosition,
		MoveToPoint,
		Patrol,
		FollowLeader,
		HitAndCover,
		Panic,
		ReturnToPosition,
	    InvestigateSuspiciousPoint,
		InvestigateBeacon,
		MoveToDestinationPoint,
		Depredator,
		Hunter,
		Otello,
		AttackFromSmoke,
		OpenDoor
	}
}
