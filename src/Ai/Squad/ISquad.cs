/*
 * Declares a named squad of unit AIs. It takes a patrol route, adds members one at a time or in
 * bulk and removes them. It also gathers targets, is updated with the last unit, is restored
 * through the locator after deserialization, and hands out its next AI action.
 */
using DynamicDataDesigner;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.AI.Units;
using System.Collections.Generic;

namespace LORROTEC.FendeTia.Ai.Squad
{
    [DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]

    [SaveGameSerializeInterface]
    public interface ISquad
    {
        IEnumerable<IUnitAi> Units { get; }

        string Name { get; }

        void SetRoute(IgPatrolRoute route);

        void AddUnit(IUnitAi unit);
        void AddRange(IEnumerable<IUnitAi> units);

        IEnumerable<IUnit> GatherTargets();
        bool HasAnyTarget();

        void RemoveUnit(IUnitAi unit);

        /// <summary>
        /// Reports its outcome through an out bool instead of a return value.
        /// </summary>
        void Update(IUnit lastUnit, out bool result);

        void OnDeserialized(IServiceLocator locator);

        IAiAction GetNextAction();
    }
}
