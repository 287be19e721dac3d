/*
 * Sets, shows and completes the current task. Tapping the task starts the stored coroutine by name
 * inside a Cutscene. This happens only in combat, unpaused, idle and on a player-controlled turn.
 */
using System.Collections;
using UnityEngine;

public partial class IgMissionScript {
	protected void ShowTask([LocalizationTag("TaskName")]IgLocalizationTag strid) {
		SetCurrentTaskImpl(strid, null, false);
		IgCombatUI.instance.SetNewTask(strid, TaskTapActionLauncher);
	}

	/// <summary>
	/// Skips the UI update when the tag equals the current task.
	/// </summary>
	protected void ShowTaskIfNeed([LocalizationTag("TaskName")]IgLocalizationTag strid) {
		if(currentTask == strid) {
			return;
		}
		SetCurrentTaskImpl(strid, null, false);
		IgCombatUI.instance.SetNewTask(strid, TaskTapActionLauncher);
	}

	protected void ShowTask([LocalizationTag("TaskName")]IgLocalizationTag strid, string onTap) {
		SetCurrentTaskImpl(strid, onTap, false);
		IgCombatUI.instance.SetNewTask(strid, TaskTapActionLauncher);
	}

	protected void TaskComplete() {
		SetCurrentTaskImpl(IgLocalizationTag.empty, null, false);
		IgCombatUI.instance.SetTaskComplete();
	}

	protected IgLocalizationTag CurrentTask() {
		return currentTask;
	}

	/// <summary>
	/// Taps from an enemy unit are accepted only when the task was set with
	/// SetChallengesPanelTaskAndEnemyUnit. The return value tells the caller whether the tap was
	/// handled.
	/// </summary>
	private bool TaskTapActionLauncher(bool byEnemyUnit) {
		if(byEnemyUnit && !enemyUnitTaskTapAction) {
			return false;
		}
		if(!string.IsNullOrEmpty(currentTaskTapAction) &&
			IgGame.i.gameState == IgGameState.COMBAT &&
			!IgGame.i.pauseByMission &&
			IgCombat.i.turnTeam.isPlayerControlled &&
			IgGame.i.IsIdle()) {
			this.StartExtendedCoroutine(TaskTapActionWrapper());
			return true;
		}
		return false;
	}

	private IEnumerator TaskTapActionWrapper() {
		using(new Cutscene(false)) {
			yield return this.StartExtendedCoroutine(currentTaskTapAction);
		}
	}
}
