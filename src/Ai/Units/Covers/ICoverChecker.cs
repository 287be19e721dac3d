/*
 * Declares a test of whether a position counts as cover against the given enemies.
 */
using LORROTEC.FendeTia.AI.Units;
using System.Collections.Generic;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Units.Covers
{
	public interface ICoverChecker
	{
		bool IsCover(Vector3 pos, IEnumerable<IUnit> enemies);
	}
}
