/*
 * Defines the states an AI action can be in and the members every AI action exposes to its
 * callers. Through these members callers run, advance, interrupt and query an action. State is
 * read-only, while Grouped can only be written.
 */
using LORROTEC.FendeTia.AI.Units;
using DynamicDataDesigner;
using static DynamicDataDesigner.DynamicDataSchemaDesigner;

namespace LORROTEC.FendeTia.Ai
{
    /// <summary>
    /// The DECLS mask keeps every flag of All except Equals, GetHasCode and ToString.
    /// </summary>
    [DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]
    public enum AiActionState
    {
        NotStarted,
        InProgress,
        SuccessfullyCompleted,
        NoMoreAp,
        UnitKilled,
        Interrupted
    }

    [SaveGameSerializeInterface]
    public interface IAiAction
    {
        AiActionState State { get; }

        [NotState]
        bool Grouped { set; }

        [NotState]
        bool Finished { get; }

        [NotState]
        IUnit Unit { get; }

        void Execute();
        void Update();

        void Interrupt();

        [NotState]
        [SaveGameSerializeExclude]
        void DrawGizmos();

        [NotState]
        bool  IsAvaliableAction { get; }
    }
}
