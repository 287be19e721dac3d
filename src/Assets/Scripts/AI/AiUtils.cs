using System.Collections.Generic;
using System.Linq;
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// Questions about the battlefield that the AI asks.
	/// </summary>
	public static class AiUtils
	{
		/// <summary> The cell is in smoke: nobody sees through it </summary>
		public static bool IsInSmoke(IgCoord coord)
		{
			return IgSingletonMonoBehaviour<IgCombat>.i.IsNodeVisibilityBlocked(coord);
		}

		public static bool IsInSmoke(this Vector3 position)
		{
			return IsInSmoke(IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(position));
		}

		/// <summary> The cell is in smoke that blocks the sight of the AI too (drop objects with no_ai_visibility) </summary>
		public static bool IsInNonAISmoke(IgCoord coord)
		{
			return IgSingletonMonoBehaviour<IgCombat>.i.IsNodeAIVisibilityBlocked(coord);
		}

		/// <summary>
		/// The AI should keep out of this cell because of smoke:
		/// on easy only the smoke cells themselves, above easy also the cells next to them.
		/// </summary>
		public static bool CheckNearSmokeByDifficulty(IgCoord coord)
		{
			if (IsInNonAISmoke(coord))
				return true;

			if (AiSettings.Instance.Difficulty <= AiSettings.DifficultyLevel.Easy)
				return false;

			foreach (IgCoord neighbour in coord.GetNeigboursCross())
			{
				if (IsInNonAISmoke(neighbour))
					return true;
			}
			return false;
		}

		/// <summary> The movement node can not be entered now </summary>
		public static bool IsBlockedNode(int nodeIndex)
		{
			return IgSingletonMonoBehaviour<IgGame>.i.graph.IsNodeLocked(nodeIndex);
		}

		/// <summary> Nothing blocks the line of sight between the cells </summary>
		public static bool CheckNoObstacles(IgCoord from, IgCoord to)
		{
			return IgCombat.CheckVisibility(from, to);
		}

		/// <summary> The unit stands in the cell of the position </summary>
		public static bool UnitAt(IUnit unit, Vector3 position)
		{
			return IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(position) == unit.Coord;
		}

		public static IUnit SelectNearest(this IUnit unit, IEnumerable<IUnit> units)
		{
			Vector3 position = unit.Position;
			return units.OrderBy(u => (u.Position - position).sqrMagnitude).FirstOrDefault();
		}

		public static Vector3 SelectNearest(this IUnit unit, IEnumerable<Vector3> points)
		{
			Vector3 position = unit.Position;
			return points.OrderBy(p => (p - position).sqrMagnitude).FirstOrDefault();
		}

		/// <summary> The node where the unit stops on the path </summary>
		public static IgGraph.Node GetLastAvailableNode(this IgCombat.PathDetails pathDetails)
		{
			return IgSingletonMonoBehaviour<IgGame>.i.graph[pathDetails.stopNode];
		}
	}
}
