/*
 * Finds the patrol route for a squad by scanning every IgPatrolRoute in the scene and returning
 * the first whose SquadName matches, or null.
 */
using System.Linq;
using UnityEngine;
using LORROTEC.FendeTia.Ai.Squad;

namespace LORROTEC.FendeTia.Ai
{
    public class SquadRouteProvider : ISquadRouteProvider
    {
        public IgPatrolRoute FindRouteForSquad(string squadName)
        {
            var routes = Object.FindObjectsOfType(typeof (IgPatrolRoute)).Cast<IgPatrolRoute>();

            return routes.FirstOrDefault(r => r.SquadName == squadName);
        }
    }
}
