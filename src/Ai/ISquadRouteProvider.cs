/*
 * Declares a lookup of a patrol route by squad name.
 */
namespace LORROTEC.FendeTia.Ai
{
	public interface ISquadRouteProvider
	{
		IgPatrolRoute FindRouteForSquad(string squadName);
	}

}
