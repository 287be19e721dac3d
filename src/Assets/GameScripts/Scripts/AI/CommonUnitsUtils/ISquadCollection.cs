/*
 * Squad bookkeeping contract: an update step reporting an out result, a service-locator hookup
 * after loading, and squad lookup by name.
 */
using UnityEngine;

namespace LORROTEC.FendeTia.AI
{
	using Ai.Squad;
	using Ai.Services;
	using Ai.Units;

	public interface ISquadCollection
	{
		void Update (Units.IUnit lastUnit, out bool result);
		void OnDeserialized(IServiceLocator locator);

		ISquad GetOrCreateSquad(string squadName);
		ISquad GetSquad(string squadName);

		void NeedUpdate();

	}
}
