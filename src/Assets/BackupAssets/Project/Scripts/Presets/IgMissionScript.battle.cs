/*
 * Ends combat and missions. StopCombat clears successStopCombat, asks IgGame to stop combat, drops
 * queued cutscenes and waits for the running one and the post-combat delay. It then records
 * whether the game reached the requested state. Callers yield StopCombat and then read
 * successStopCombat to decide whether to go on to StopMission. StopMission itself waits for
 * notifications before telling IgGame to stop the mission.
 */
using System.Collections;
using UnityEngine;

public partial class IgMissionScript {
	#region Battle Utility
	protected void StartCombat() {
		combatWasStarted = true;
		IgGame.instance.StartCombat();
	}

	/// <summary>
	/// If IgGame refuses the stop, the routine ends with successStopCombat still false, so callers
	/// abort the mission end.
	/// </summary>
	protected IEnumerator StopCombat(IgGameState victoryOrDefeat) {
		successStopCombat = false;
		IgTutorialHacks.BlockAllCellsInfo(true);
		if(!IgGame.i.StopCombat(victoryOrDefeat)) {
			yield break;
		}
		StopCutScenes();
		while(runningCutScene != null) {
			yield return null;
		}
		while(IgGame.i.postCombatDelay) {
			yield return null;
		}
		// True only if the game state now equals the requested one, e.g. VICTORY was asked for but
		// the state is DEFEAT gives false.
		successStopCombat = IgGame.instance.gameState == victoryOrDefeat;
	}

	protected void StopMission() {
		Exec(_StopMission());
	}

	private IEnumerator _StopMission() {
		yield return WaitNotifications();
		IgGame.instance.StopMission();
	}

	/// <summary>
	/// Waits at least one second from the call. It keeps waiting while enabled notifications remain
	/// queued or one is still showing, then disables notifications with this script as the key.
	/// </summary>
	protected IEnumerator WaitNotifications() {
		var delay = Time.time + 1;
		while((IgCombatUI.i.Notification.isEnabled && !IgCombatUI.i.Notification.isEmpty)
			|| (IgCombatUI.i.Notification.isShows || Time.time < delay)) {
			yield return null;
		}
		IgCombatUI.instance.Notification.Disable(this);
	}

	protected static void NextMission() {
		IgGame.instance.NextMission();
	}

	protected static void StartTurn() {
		IgGame.instance.StartTurn();
	}

	public virtual void DefeatMissionEnd() {
		DefaultMissionEnd(IgGameState.DEFEAT);
	}

	public virtual void VictoryMissionEnd() {
		DefaultMissionEnd(IgGameState.VICTORY);
	}

	public virtual void DefaultMissionEnd(IgGameState state) {
		Exec(_DefaultMissionEnd(state));
	}

	private IEnumerator _DefaultMissionEnd(IgGameState state) {
		yield return StopCombat(state);
		if(!successStopCombat) {
			yield break;
		}
		StopMission();
	}

	/// <summary>
	/// Both string overloads build a random skippable dialog only when a dialog id is given. A null
	/// id runs the finale without dialog.
	/// </summary>
	protected IEnumerator SimpleVictoryFinal(string dialog) {
		return SimpleVictoryFinal(dialog, null);
	}

	protected IEnumerator SimpleVictoryFinal(string dialog, string art) {
		return SimpleVictoryFinal(dialog != null ? RandomSkipableDialogWithArt(dialog, art) : null);
	}

	/// <summary>
	/// The whole sequence runs inside a Cutscene, so input and most UI stay off. StopMission is
	/// called only after the using block has released those locks.
	/// </summary>
	protected IEnumerator SimpleVictoryFinal(IEnumerator dialog) {
		using(new Cutscene(true)) {
			yield return StopCombat(IgGameState.VICTORY);
			if(!successStopCombat) {
				yield break;
			}
			TaskComplete();
			yield return WaitForIdle();
			// Idle is awaited both before and after burying the bodies, so the burial starts and
			// finishes on a settled board.
			IgGame.i.BuryAllDeadBodies(true);
			yield return WaitForIdle();
			yield return Wait(1);
			foreach(var u in alivePlayerUnits) {
				u.StopAiming();
			}
			if(dialog != null) {
				yield return dialog;
			}
		}
		StopMission();
	}

	/// <summary>
	/// Waits until the blackout overlay actually reports the requested visibility, not just until
	/// Show or Hide is called.
	/// </summary>
	protected static IEnumerator Blackout(bool on) {
		if(on) {
			IgBlackout.i.Show();
			while(!IgBlackout.i.shown) {
				yield return null;
			}
		} else {
			IgBlackout.i.Hide();
			while(IgBlackout.i.shown) {
				yield return null;
			}
		}
	}
	#endregion
}
