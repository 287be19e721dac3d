using UnityEngine;

// Exit to the menu, exit from the game and restart of the mission:
// the first tap asks for a confirmation, the second one does it.
public partial class IgGamePauseMenu {
	
	private void ExitGame() {
		if (state == StateEnum.EXIT_GAME) {
			state = StateEnum.HIDE;
			if (onExitGame != null) {
				parentPanel.onDismissed += onExitGame;
				onExitGame = null;
			}
			Hide();
			return;
		}
		
		if (!ToExitState(StateEnum.EXIT_GAME)) return;
		ActivateExitGameButton();
		SetConfirmText(IgLocTag.GUI_PAUSE_EXITGAME, IgLocTag.GUI_CONFIRM_ABORT_MISSION);
	}
	
	private void ExitApp() {
		if (state == StateEnum.EXIT_APP) {
			state = StateEnum.HIDE;
			Hide();
			ApplicationQuit();
			return;
		}
		
		if (!ToExitState(StateEnum.EXIT_APP)) return;
		ActivateExitAppButton();
		SetConfirmText(IgLocTag.GUI_ATTENTION, IgLocTag.GUI_EXIT_TEXT);
	}
	
	private void Restart() {
		if (state == StateEnum.RESTART) {
			state = StateEnum.HIDE;
			Hide();
			IgGame.i.CommitProfileChanges();
			IgGame.i.RestartMission();
			return;
		}
		
		if (!ToExitState(StateEnum.RESTART)) return;
		ActivateRestartButton();
		SetConfirmText(IgLocTag.GUI_PAUSE_RESTARTGAME, IgLocTag.GUI_CONFIRM_RESTART_MISSION);
	}
	
	// Leaves a confirmation and goes back to the pause state.
	private void RestoreFromExitState() {
		state = StateEnum.PAUSE;
		
		RestoreExitGameButton();
		RestoreExitAppButton();
		RestoreRestartButton();
		
		confirmExitPanel.Dismiss();
		pauseStatePanel.BringIn();
	}
	
	// Only the pause state or another confirmation can go to a confirmation.
	private bool ToExitState(StateEnum exitState) {
		bool confirming = state == StateEnum.EXIT_GAME || 
		                  state == StateEnum.EXIT_APP || 
		                  state == StateEnum.RESTART;
		if (!confirming && state != StateEnum.PAUSE) return false;
		
		RestoreExitGameButton();
		RestoreExitAppButton();
		RestoreRestartButton();
		
		if (!confirming) {
			pauseStatePanel.Dismiss();
			confirmExitPanel.BringIn();
		}
		state = exitState;
		return true;
	}
	
	private void SetConfirmText(IgLocalizationTag title, IgLocalizationTag desc) {
		confirmExitTitle.Text = IgLocalization.instance.GetString(title);
		confirmExitDesc.Text = IgLocalization.instance.GetString(desc);
	}
}
