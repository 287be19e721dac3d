/*
 * Declares one query that yields beacon world positions for a given team.
 */
using System.Collections;
using System.Collections.Generic;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	public interface IDropObjectRegistry
	{
		IEnumerable<Vector3> GetBeacons(IgTeam team);
	}
}
