/*
 * Declares one unit's AI, tying the unit to a behaviour, a perception, a role and a squad. It
 * receives new-turn, unit-removal and deserialization calls, is updated, and supplies its next AI
 * action.
 */
using DynamicDataDesigner;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using LORROTEC.FendeTia.Ai.Units.Roles;
using LORROTEC.FendeTia.Ai.Squad;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Units
{
    [DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]
    [SaveGameSerializeInterface]
    public interface IUnitAi
    {
        IUnit Unit { get; }

        IBehaviour Behaviour { get; }

        void ChangeBehaviour(IBehaviour beh);

        IPerception Perception { get; }

        /// <summary>
        /// Role and Squad can be set directly, while through this interface Behaviour changes only
        /// via ChangeBehaviour.
        /// </summary>
        IUnitRole Role { get; set; }

        ISquad Squad { get; set; }

        void OnNewTurn();

        [SaveGameSerializeExclude]
        void OnRemoveUnit(IUnit removedUnit);

        void OnDeserialized(IServiceLocator locator);
        void Update();

        IAiAction GetNextAction();

        [SaveGameSerializeExclude]
        void DrawGizmos();
    }
}
