/*
 * Links a mission door to a player switch, a remote switch and an enemy trigger. The static
 * OnGameEvent helpers find the matching entry, disable all its inputs, and run the OpenDoor
 * cutscene. That cutscene unlocks and opens the door, kills units in the door zone after two
 * seconds, waits for the door to open, locks it again and refreshes the console.
 */
using System;
using System.Collections;

[Serializable]
public class IgDoorControl {
	public IgDoor door;
	public IgSwitch playerSwitch;
	public IgSwitch remoteSwitch;
	public IgCellTrigger enemyTrigger;
	public string console;

	public void DisableSwitches() {
		DisableSwitch(playerSwitch);
		DisableSwitch(remoteSwitch);
		if (enemyTrigger != null) {
			enemyTrigger.Deactivate();
		}
	}

	void DisableSwitch(IgSwitch s) {
		if (s == null) {
			return;
		}
		s.Hide(false);
		s.trigger.Deactivate();
	}

	public IEnumerator OpenDoor(bool moveCamera, IgSwitch _switch) {
		using (new IgMissionScript.Cutscene(true)) {
			yield return IgMissionScript.OperateSwitch(_switch);
			// The camera state is captured before any move so it can be restored at the end.
			var camState = IgSingletonMonoBehaviour<IgCamera>.i.state;
			if (moveCamera) {
				yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
					new IgCameraLookAt(door.gameObject, 2) & new IgCameraZoom(0, 2));
			}
			door.Unlock();
			door.Open();
			yield return IgMissionScript.Wait(2);
			
			KillByDoor();
			
			yield return IgMissionScript.WaitDoorIsOpen(door);
			door.Lock();
			UpdateConsole();
			if (moveCamera) {
				yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
					new IgCameraChangeState(camState));
			}
		}
	}

	/// <summary>
	/// Armor is zeroed before Kill, and each living unit in the door zone is killed.
	/// </summary>
	void KillByDoor() {
		if (door.zone == null) {
			return;
		}

		foreach (var unit in IgUnit.aliveUnits) {
			if (door.zone.Check(unit.coord)) {
				unit.stateArmor = 0;
				unit.Kill(IgUnit.DieReason.Door, true);
				unit.resources.PlayDieSound();
			}
		}
	}

	public static void OnGameEvent(IgGameEvent.Trigger e, IgDoorControl[] doors, IgMissionScript script) {
		// The match also requires the unit to be on an AI team, so other units entering the
		// trigger do nothing.
		var d = Array.Find(doors, x => x.enemyTrigger == e.trigger && e.unit.team.isAITeam);
		if (d != null) {

			e.unit.InterruptFollowPath();

			d.DisableSwitches();
			script.Exec(d.OpenDoor(true, null));
		}
	}

	public static void OnGameEvent(IgGameEvent.Switch e, IgDoorControl[] doors, IgMissionScript script) {
		var d = Array.Find(doors, x => x.playerSwitch == e.swtch || x.remoteSwitch == e.swtch);
		if (d != null) {
			d.DisableSwitches();
			// The camera moves only when the remote switch was used.
			script.Exec(d.OpenDoor(d.remoteSwitch == e.swtch, e.swtch));
		}
	}

	public void UpdateConsole() {
		// The console is switched on while the door is not open.
		IgMissionScript.SwitchConsole(console, !door.isOpen);
	}

	public static void UpdateConsoles(IgDoorControl[] doors) {
		foreach (var iter in doors) {
			iter.UpdateConsole();
		}
	}
}
