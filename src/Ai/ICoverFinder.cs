/*
 * Declares a single query that yields candidate cover positions for a unit, given the enemies it
 * knows about.
 */
using System.Collections;
using System.Collections.Generic;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	public interface ICoverFinder
	{
		IEnumerable<Vector3> FindCoverages(IUnit unitFor, IEnumerable<IUnit> knownEnemies);
	}
}
