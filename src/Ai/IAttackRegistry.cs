/*
 * Exposes attack records filtered by AI team and target team, plus per-team clearing, a global
 * refresh and gizmo drawing.
 */
using System.Collections;
using System.Collections.Generic;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	public interface IAttackRegistry
	{
		IEnumerable<AttackInfo> GetAttacksByTargetTeam(IgTeam aiTeam, IgTeam targetTeam);

		void Clear(IgTeam team);
		void Refresh();

		void DrawGizmos();
	}
}
