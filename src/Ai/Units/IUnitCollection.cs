/*
 * Declares an indexed, counted collection of units, looked up, added and removed by IgUnit, with
 * filters for the alive units of a team or of its enemies.
 */
using LORROTEC.FendeTia.AI.Units;
using System.Collections.Generic;

namespace LORROTEC.FendeTia.Ai.Units
{
	public interface IUnitCollection
	{
		IEnumerable<IUnit> AllUnits { get; }

		IUnit this[int idx] { get; }
		int Count { get; }

		IEnumerable<IUnit> GetAliveUnitsByTeam(IgTeam team);
		IEnumerable<IUnit> GetAliveEnemies(IgTeam team);

		IUnit GetUnitByIgUnit(IgUnit igUnit);
		IUnit AddUnit(IgUnit igUnit);
		void RemoveUnit(IgUnit igUnit);
    }
}
