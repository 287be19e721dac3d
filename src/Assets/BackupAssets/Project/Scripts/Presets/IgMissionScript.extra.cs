/*
 * Holds tutorial and task helpers, a prisoner escape sequence and the Cutscene scope. Cutscene
 * registers itself as a lock key on input, UI panels, switches, turbo mode, mission pause and save
 * lock, and Dispose removes every key it added. Code that needs the game held during a scripted
 * sequence wraps the sequence in a using block of Cutscene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

public partial class IgMissionScript {
	/// <summary>
	/// Outside Tactics mode the tutorial is always on. In Tactics it is on only when the option is
	/// enabled and the difficulty is 0 or lower.
	/// </summary>
	public bool isTutorialEnabled {
		get {
			if(IgGameMode.gameMode == IgGameMode.Mode.Tactics) {
				if(IgGameOptions.i.tutorialEnabled) {
					return (int)IgGame.i.missionParams.difficulty <= 0;
				}
				return false;
			}
			return true;
		}
	}

	public static void SwitchConsole(string console, bool on) {
		if(string.IsNullOrEmpty(console)) {
			return;
		}
		var go = IgGameObjectReference.Find<IgTerminalConsole>(console);
		if(go == null) {
			return;
		}
		go.Switch(on);
	}

	/// <summary>
	/// On an enemy turn that starts a wave, the task shows the first, final or a new wave and flags
	/// the base task for restoring. On the next player turn the base task comes back once.
	/// </summary>
	protected void ShowSkirmishRoundTask(bool playerTurn, IgSpawnList spawnList) {
		if(!playerTurn) {
			if(spawnList.IsStartWaveTurn()) {
				needRestoreTask = true;
				if(spawnList.GetCurrentWave() == 1) {
					SetChallengesPanelTask(IgLocTag.TASK_ELDEDEX_SKIRMISSION_FIRST_WAVE);
				} else if(spawnList.IsFinalWave()) {
					SetChallengesPanelTask(IgLocTag.TASK_ELDEDEX_SKIRMISSION_FINAL_WAVE);
				} else {
					SetChallengesPanelTask(IgLocTag.TASK_ELDEDEX_SKIRMISSION_NEW_WAVE);
				}
				ShowChallengesPanel();
			}
		} else if(needRestoreTask) {
			needRestoreTask = false;
			SetChallengesPanelTask(IgLocTag.TASK_SkirMission_01_1);
			ShowChallengesPanel();
		}
	}

	protected IEnumerator PrisonersRunaway(IgUnit[] prisoners, IgZone runawayZone, IgZone prisonZone) {
		return PrisonersRunaway(prisoners, runawayZone, prisonZone, null);
	}

	protected IEnumerator PrisonersRunaway(IgUnit[] prisoners, IgZone runawayZone, IgZone prisonZone, Func<bool> skipFunc) {
		var cells = runawayZone.cells;
		var start = prisonZone.NearestToCenterCell();
		// The comparator reverses the distance order to the prison's centre cell.
		var k = IgUtils.ArrayMinIndex(cells, (x, y) => IgCoord.ManhattanDistance(y, start) - IgCoord.ManhattanDistance(x, start));
		var runawayCell = cells[k];
		var sortedPrisoners = IgUtils.ArrayClone(prisoners);
		// The clone is sorted so the prisoner nearest the runaway cell goes first and gets the
		// camera.
		Array.Sort(sortedPrisoners, (a, b) => IgCoord.ManhattanDistance(a.coord, runawayCell) - IgCoord.ManhattanDistance(b.coord, runawayCell));
		IgCameraThread tr = null;
		if(skipFunc == null || !skipFunc()) {
			tr = CameraEx(new IgCameraLookAt(sortedPrisoners[0], true));
		}
		// The wait lasts at least one second, or longer if any prisoner's stand animation is
		// longer.
		float delay = 1;
		foreach(var i in prisoners) {
			IgMath.UpdateMax(ref delay, i.animator.Stand());
		}
		if(skipFunc == null || !skipFunc()) {
			yield return new WaitForSeconds(delay);
		}
		// Prisoners walk to the same cell one after another, each waiting until idle. When
		// skipFunc turns true, the current walk is interrupted and the prisoner is placed on the
		// cell directly.
		foreach(var i in sortedPrisoners) {
			if(skipFunc != null && skipFunc()) {
				i.SetupPositionCoord(runawayCell);
			} else {
				UnitWalk(i, runawayCell);
				while(!i.isIdle) {
					if(skipFunc != null && skipFunc()) {
						i.InterruptFollowPath();
						while(!i.isIdle) {
							yield return null;
						}
						i.SetupPositionCoord(runawayCell);
						break;
					}
					yield return null;
				}
			}
		}
		if(tr != null) {
			tr.Finish();
		}
	}
	
	
	/// <summary>
	/// The parameterless constructor takes no locks and sets the flag so Dispose releases nothing.
	/// The other constructors add this instance as a key to every lock, and Dispose removes the
	/// same keys.
	/// </summary>
	public class Cutscene : IDisposable {
		bool deserialized;
		
		public Cutscene() {
			deserialized = true;
		}
		
		public Cutscene(bool dummy) {
			CutsceneImpl(CutsceneMode.Default);
		}
		
		public Cutscene(CutsceneMode mode) {
			CutsceneImpl(mode);
		}

		void CutsceneImpl(CutsceneMode mode)
		{
			deserialized = false;
			IgInput.instance.Disable(this);
			IgCombatUI.instance.HideMainPanel(this);
			// WithHUD keeps unit HUDs visible. Dispose calls ShowUnitHUD in both modes.
			if (mode != CutsceneMode.WithHUD) {
				IgCombatUI.instance.HideUnitHUD(this);
			}
			IgCombatUI.i.HideItemsPanel(this, true);
			IgCombatUI.instance.Notification.Disable(this);
			IgCombatUI.i.ShowDebugOptions(false, this);
			IgCombatUI.instance.TaskPanel.autoPullInDisabled += this;
			IgCombatUI.instance.CounterPanel.autoPullInDisabled += this;
			IgSwitch.disableSwitches += this;
			IgCombat.instance.disableTurboMode += this;
			IgGame.i.pauseByMission += this;
			IgGame.i.lockSaveMission += this;
		}
		
		public void Dispose() {
			if(!deserialized) {
				IgInput.instance.Enable(this);
				IgCombatUI.instance.ShowMainPanel(this);
				IgCombatUI.instance.ShowUnitHUD(this);
				IgCombatUI.instance.Notification.Enable(this);
				IgCombatUI.i.ShowItemsPanel(this);
				IgCombatUI.i.ShowDebugOptions(true, this);
				IgCombatUI.instance.TaskPanel.autoPullInDisabled -= this;
				IgCombatUI.instance.CounterPanel.autoPullInDisabled -= this;
				IgSwitch.disableSwitches -= this;
				IgCombat.instance.disableTurboMode -= this;
				IgGame.i.pauseByMission -= this;
				IgGame.i.lockSaveMission -= this;
			}
		}
	}

	public enum CutsceneMode { Default, WithHUD }
}
