/*
 * Shows the action points left after the active ally moves along the active path, as a label
 * placed near the last reachable path node. IgModTag values detect changes to the unit or path,
 * and only then are the text and anchor point recomputed. The screen position follows the camera
 * every frame, and UpdateRequired resets both tags so the next LateUpdate recomputes.
 */
using UnityEngine;

public class IgUnitMoveCostUI : MonoBehaviour {
	public GameObject sign;
	public SpriteText value;
	public Vector3 worldOffset;

	private IgModTag unitTag;
	private IgModTag pathTag;
	private Vector3 point;

	public void Show(bool show)
	{
		if (!show) {
			gameObject.SetActiveRecursivelySafe(false);
		} else {
			gameObject.SetActiveSafe(true, true);
			UpdateRequired();
		}
	}

	void LateUpdate()
	{
		if (IgCamera.getCamera == null)
			return;

		var combat = IgCombat.instance;
		var combatUI = IgCombatUI.instance;
		var unit = combat.activeAlly;
		var path = combatUI.activePath;

		bool changed = unitTag.Update(unit);
		changed |= pathTag.Update(path);

		if (unit != null && unit.alive && unit.team.isPlayerTeam && !unit.IsBusy() && 
		    path.path != null && path.path.Length > 1 && path.stepsAvailable > 0) {

			if (changed) {
				var pp = path.path[path.stepsAvailable];
				// E.g. moveCost 2 with 3 steps available and 10 AP shows 4.
				int cost = unit.moveCost*path.stepsAvailable;

				value.Text = (unit.ap - cost).ToString();
				point = IgGame.instance.graph.GetNodePosition(pp) + Vector3.up*worldOffset.y;
				sign.gameObject.SetActiveRecursivelySafe(true);
			}

			var rt = IgCamera.getCamera.transform.right;
			// Horizontal direction perpendicular to the camera's right, used to place the label
			// along worldOffset.z.
			var up = Vector3.Cross(rt, Vector3.up);
			transform.localPosition = combatUI.WorldToUISpace(
				point + rt*worldOffset.x + up*worldOffset.z, transform.localPosition.z);

		} else if (changed) {
			sign.gameObject.SetActiveRecursivelySafe(false);
		}
	}

	public void UpdateRequired()
	{
	    unitTag = IgModTag.zero;
        pathTag = IgModTag.zero;
	}
}
