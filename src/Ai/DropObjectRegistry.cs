using System.Collections.Generic;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// The drop objects on the battlefield that matter to the AI.
	/// </summary>
	public class DropObjectRegistry : IDropObjectRegistry
	{
		// Skill of the beacon: its drop object draws the enemies of the team that set it
		// (units immune to this skill ignore it, see Perception).
		private const string BeaconSkill = "i_beacon";

		public IEnumerable<Vector3> GetBeacons(IgTeam team)
		{
			var beacons = new List<Vector3>();
			var dropObjects = IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects();
			// Never null: no drop objects gives an empty list.
			if (dropObjects == null)
				return beacons;

			foreach (IgCombat.DropObject dropObject in dropObjects)
			{
				if (!dropObject.activated || dropObject.skill == null || dropObject.skill.id != BeaconSkill)
					continue;

				// A beacon with no setting team draws every team. Otherwise it draws only the
				// enemies of the team that set it.
				if (dropObject.setByTeam != null && dropObject.setByTeam.RelationTo(team) != IgTeam.Relation.Enemy)
					continue;

				beacons.Add(dropObject.position);
			}
			return beacons;
		}
	}
}
