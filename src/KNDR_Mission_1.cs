/*
 * Scripts one mission's opening and ending. At start it hides the counter, plays the intro dialog
 * in a cutscene, shows the task and starts combat. When the last enemy dies, a final coroutine
 * stops combat with victory and plays the closing dialog before stopping the mission. Each dialog
 * is either a random set picked by key or a fixed five-phrase sequence, depending on
 * CheckRandomDialogRegim.
 */
using System.Collections;

[SaveGameCoroutineSerialize]
public class KNDR_Mission_1 : IgMissionScript {
	
	public override IEnumerator OnMissionStart() {
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		
		using (new Cutscene(false)) {
			yield return Wait(1f);

			if (CheckRandomDialogRegim()) yield return RandomSkipableDialog("kndr1_dialog1");
			else yield return SkipableDialog(
				new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_1_A_CACTUS),
				new Phrase(roseDlg, IgLocTag.DLG_KNDR_MISSION_1_A_ROSE),
				new Phrase(bucketDlg, IgLocTag.DLG_KNDR_MISSION_1_A_BUCKET),
				new Phrase(sunnyDlg, IgLocTag.DLG_KNDR_MISSION_1_A_SUNNY), 
				new Phrase(teddyDlg, IgLocTag.DLG_KNDR_MISSION_1_A_TEDDY)
			);
		
			yield return Wait(1f);
			ShowTask(IgLocTag.TASK_KNDR_MISSION_1_01, "ShowEnemies");
		}
		
		StartCombat();
	}
	
	public override void OnGameEvent(IgGameEvent.Death e) {
		// Base handling runs before the last-enemy check.
		base.OnGameEvent(e);
		
		// Final is launched with Exec, so the death handler returns without waiting for the
		// ending.
		if (IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())) Exec(Final());
	}

	private IEnumerator Final() {
		using (new Cutscene(true)) {
			yield return StopCombat(IgGameState.VICTORY);
			
			// If combat could not be stopped, the coroutine leaves without completing the task or
			// stopping the mission.
			if (!successStopCombat) yield break;
			
			TaskComplete();
			yield return WaitForIdle();
			yield return Wait(1f);
			
			foreach (var u in alivePlayerUnits) u.StopAiming();
			
			if (CheckRandomDialogRegim()) yield return RandomSkipableDialog("kndr1_dialog2");
			else yield return SkipableDialog(
				new Phrase(bucketDlg, IgLocTag.DLG_KNDR_MISSION_1_B_BUCKET), 
				new Phrase(sunnyDlg, IgLocTag.DLG_KNDR_MISSION_1_B_SUNNY),
				new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_1_B_CACTUS),
				new Phrase(roseDlg, IgLocTag.DLG_KNDR_MISSION_1_B_ROSE),
				new Phrase(teddyDlg, IgLocTag.DLG_KNDR_MISSION_1_B_TEDDY)
			);
		}
		// StopMission runs only after the cutscene scope has been disposed.
		StopMission();
	}
}
