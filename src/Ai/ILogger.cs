/*
 * Declares a three-level logging contract that takes any object as the message; the schema
 * attribute's DECLS mask drops Equals, GetHasCode and ToString from All.
 */
using DynamicDataDesigner;
using LORROTEC.FendeTia.AI;

namespace LORROTEC.FendeTia.Ai
{
	[SaveGameSerializeInterface]
    [DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]
    public interface ILogger
	{
		void Log(object message);
		void Warn(object message);
		void Error(object message);
	}
}
