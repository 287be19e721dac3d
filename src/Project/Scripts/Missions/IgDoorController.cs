/*
 * Lets any of several switches toggle one door. A matching switch event hides and deactivates
 * every switch, then runs OperateDoor as a cutscene. That cutscene unlocks the door, opens it if
 * it started closed or closes it if it started open, and locks it again. Consoles flagged
 * ConsoleWhileAnimating stay on while the door moves.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("IG/Door Controller")]
public class IgDoorController : MonoBehaviour {
	public IgDoor door;
	public IgSwitch[] switches;

	private void Start() {
		IgGameEventDispatcher.AddHandler(DispatchGameEvent);
		foreach (var s in switches) {
			if (s != null && s.trigger != null) {
				s.trigger.UpdateConsole();
			}
		}
	}
	
	private void OnDestroy() {
		IgGameEventDispatcher.RmHandler(DispatchGameEvent);
	}

	private void DispatchGameEvent(IgGameEventDispatcher.GameEvent e) {
		// На случае, когда объект уничтожен, но OnDestroy не был вызван
		if (this != null) {
			IgGameEventDispatcher.Dispatch(this, e);
		}
	}

	public void DisableSwitches() {
		if (switches == null) {
			return;
		}
		foreach (var _switch in switches) {
			DisableSwitch(_switch);
		}
	}

	void DisableSwitch(IgSwitch s) {
		if (s == null) {
			return;
		}
		s.Hide(false);
		s.trigger.Deactivate();
	}

	public IEnumerator OperateDoor(IgSwitch _switch) {
		using (new IgMissionScript.Cutscene(true)) {
			yield return IgMissionScript.OperateSwitch(_switch);
			door.Unlock();
			foreach (var s in switches) {
				if (s != null && s.trigger != null && s.trigger.ConsoleWhileAnimating) {
					IgMissionScript.SwitchConsole(s.trigger.Console, true);
				}
			}
			// The direction depends on the starting pose, not the current state, so each switch
			// use always drives the door toward the opposite of its start pose.
			if (!door.isOpenAtStart) {
				door.Open();
				yield return IgMissionScript.WaitDoorIsOpen(door);
			} else {
				door.Close();
				// Close sets CLOSED at once, so the wait watches the animation instead of the
				// state.
				while (door.IsAnimationing) {
					yield return null;
				}
			}
			foreach (var s in switches) {
				if (s != null && s.trigger != null && s.trigger.ConsoleWhileAnimating) {
					IgMissionScript.SwitchConsole(s.trigger.Console, false);
				}
			}
			door.Lock();
		}
	}

	public void OnGameEvent(IgGameEvent.Switch e) {
		var c = Array.Find(switches, x => x == e.swtch);
		if (c == null) {
			return;
		}
		DisableSwitches();
		IgSingletonMonoBehaviour<IgGame>.i.MissionScript.Exec(OperateDoor(c));
	}
}
