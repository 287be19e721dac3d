/*
 * Lists operations to add units to and remove them from the AI team and squads, assign a patrol
 * route by squad name, and find a unit's AI or the enemies that see a unit.
 */
using UnityEngine;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.Ai.Units;

namespace LORROTEC.FendeTia.Ai
{
	public interface IAiApi
	{
		void AddUnitToAiTeam(IgUnit unit);
		void RemoveUnitFromAiTeam(IgUnit unit);
		bool UnitInAiTeam(IgUnit unit);


		void AddUnitToSquad(IgUnit unit);
		void RemoveUnitFromSquad(IgUnit unit);

		void AssignRouteToSquad(string squad, IgPatrolRoute route);

		IUnitAi GetUnitAIByIgUnit(IgUnit unit);


		IgUnit[] GetEnemiesThatSeeUnit(IgUnit target);
	}
}
