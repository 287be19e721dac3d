/*
 * Treats a position as covered unless some enemy has it within primary attack range and a clear
 * line on the visibility graph; an empty enemy list counts as cover.
 */
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;
using System.Collections.Generic;

namespace LORROTEC.FendeTia.Ai.Units.Covers
{
    [SaveGameSerialize]
    public class VisibilityLineCoverChecker : ICoverChecker
    {
        public bool IsCover(Vector3 pos, IEnumerable<IUnit> enemies)
        {
            IgGraph visibilityGraph = IgSingletonMonoBehaviour<IgGame>.instance.visibility;
            IgCoord coord = IgSingletonMonoBehaviour<IgGrid>.instance.RemapToCoord(pos);
            
            foreach (var enemy in enemies)
            {
                // The range test comes first, so only cells in reach are line-checked.
                if (enemy.Coord.IsCoordInRange(coord, enemy.PrimaryAttackRange))
                {
                    if (visibilityGraph.CheckLine(enemy.Coord, coord))
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }
    }
}
