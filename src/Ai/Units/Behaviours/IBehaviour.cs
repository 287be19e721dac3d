/*
 * Declares a unit behaviour that is bound to a UnitAi, reports its BehaviourType, selects the next
 * AI action and reacts to new turns and interrupted actions.
 */
using DynamicDataDesigner;

namespace LORROTEC.FendeTia.Ai.Units.Behaviours
{
    [DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]
    [SaveGameSerializeInterface]
    public interface IBehaviour
    {
        void ClearUnitAi();
	    /// <summary>
	    /// Typed as the concrete UnitAi rather than IUnitAi, and write-only.
	    /// </summary>
	    UnitAi UnitAi { set; }
        BehaviourType BehaviourType { get; }
        IAiAction SelectAction();
        void OnNewTurn();
        void OnActionInterrupted(IAiAction action);
    }
}
