/*
 * Declares path building that returns IgCombat.PathDetails. Its overloads take a world
 * destination, a cell index, a target unit or its fire position, or a distance from a point. Two
 * delegate types let callers rule on each unit during the rule-based builds.
 */
using UnityEngine;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.Ai.Units;
using DynamicDataDesigner;

namespace LORROTEC.FendeTia.Ai
{
    /// <summary>
    /// Per-unit predicate passed together with allUnits to the two rule-based BuildPath overloads.
    /// </summary>
    public delegate bool IgnoreRule(IUnit unit);
	/// <summary>
	/// Per-unit rule that returns an int rather than a bool, passed alongside IgnoreRule.
	/// </summary>
	public delegate int StopRule(IUnit unit);

	[SaveGameSerializeInterface]
    [DynamicDataSchemaDesigner(
        DECLS = DDD_DECLS.All & ~(DDD_DECLS.Equals | DDD_DECLS.GetHasCode | DDD_DECLS.ToString),
        DICTIONARY = EDynamicDataKind.ARRAY,
        VECTOR = EDynamicDataKind.ARRAY
    )]
	public interface IPathBuilder
	{
		IgCombat.PathDetails BuildPath(IUnit unit, Vector3 destination);
		IgCombat.PathDetails BuildPathSimple(IUnit unit, Vector3 destination);

		IgCombat.PathDetails BuildPath(IUnit unit, Vector3 destination, IUnit[] ignoreUnits);

		IgCombat.PathDetails BuildPath(IUnit unit, Vector3 destination, IUnit[] allUnits, IgnoreRule irule, StopRule srule);

		IgCombat.PathDetails BuildPath(IUnit unit, int cellDestination, IUnit[] allUnits, IgnoreRule irule, StopRule srule);

		IgCombat.PathDetails BuildPathAt(IUnit unit, Vector3 destination, float distance);

		IgCombat.PathDetails BuildPathToUnit(IUnit unit, IUnit target);

		IgCombat.PathDetails BuildPathToFirePosition(IUnit unit, IUnit target);

		IgCombat.PathDetails BuildRealPathToFirePosition(IUnit unit, IUnit target);

		/// <summary>
		/// The only member here that takes an IgUnit and a cell index; it fills a caller-supplied
		/// PathDetails by ref and returns a bool.
		/// </summary>
		[SaveGameSerialize]
		bool CreatePath(IgUnit unit, int cellIndex, ref IgCombat.PathDetails pathDetails);
	}
}
