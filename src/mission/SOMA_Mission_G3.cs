/*
 * Runs a defence mission in which AI units arrive in waves from auto spawns, and each AI unit that
 * reaches a destination trigger counts as a loss. Each turn start hands off between the two sides:
 * the player's turn prepares the next wave's parameters and indications, and the AI turn spawns
 * that wave. Losses go through LoseUnit, which removes the unit and updates the counter panel, and
 * the mission is lost once lostUnits reaches the difficulty limit. The mission is won when every
 * spawn is finished and no enemy of the player team is left. The final lostUnits is saved as the
 * mission result and decides the perfect and max-reward checks.
 */
using System.Linq;
using System;
using System.Collections;
using UnityEngine;


[SaveGameCoroutineSerialize]
public class SOMA_Mission_G3 : IgTutorialScript
{
	[DoNotSerialize]
	[SerializeField]
	private bool fastMode = false;
	[DoNotSerialize]
	public IgSpawn spawnKaktus;
	[DoNotSerialize]
	public IgSpawn spawnValery;
	[DoNotSerialize]
	public IgSpawn spawnRose;

	[Serialize]
	public IgAutoSpawn[] spawns;
	[Serialize]
	public IgDestinationPoints[] destinationPoints;
	[Serialize]
	public IgDestinationPoints removeUnitPoints;

	[DoNotSerialize]
	public GameObject spawnAnimation;

	[Serialize]
	private IgUnit[] unitsToDestroy;
	[Serialize]
	private int lostUnits = 0;

	[Serialize]
	private bool firstKamikadze = false;

	[DoNotSerialize]
	public int maxLoseCountEasy = 15;
	[DoNotSerialize]
	public int maxLoseCountNormal = 12;
	[DoNotSerialize]
	public int maxLoseCountHard = 10;

	/// <summary>
	/// Picks the loss limit by difficulty; with the field defaults that is 15 on easy, 10 on hard
	/// and 12 on any other difficulty.
	/// </summary>
	private int maxLoseCount
	{
		get
		{
			if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty == IgMissionDifficulty.EASY) {
				return maxLoseCountEasy;
			}
			if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty == IgMissionDifficulty.HARD) {
				return maxLoseCountHard;
			}
			return maxLoseCountNormal;
		}
	}


	public override IEnumerator OnMissionInit()
	{
		IgMissionScript.SpawnTeamUnit(spawnKaktus);
		IgMissionScript.SpawnTeamUnit(spawnRose);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = IgMissionScript.SpawnTeamUnit(spawnValery);

		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

		// Saving stays blocked from here through the intro dialogs and the camera sequence, until
		// the task is shown.
		IgTutorialHacks.blockMissionSave = true;
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default)) {
			if (fastMode == false) {
				yield return RandomSkipableDialog("soma_g3_dialog1");
			}
		}
		StartCombat();
		yield return null;
		yield return null;

		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD)) {
			if (fastMode == false) {
				yield return ShowEnemies();
				yield return RandomSkipableDialog("soma_g3_dialog2");
				if (isTutorialEnabled) {
					yield return ShowSkillInfo(false, IgSkill.Type.SecondaryA, 0f);
				}
			}
			ShowCounterPanel();
			ShowTask(IgLocTag.TASK_SOMA1_STOP_PIRATES_03);
			
		}
		IgTutorialHacks.blockMissionSave = false;
	}
	/// <summary>
	/// Victory is checked on each death but only once every auto spawn has finished, so an empty
	/// map between waves does not end the mission.
	/// </summary>
	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		if (IsSpawnFinished() && IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			Exec(MissionVictory());
		}
	}

	/// <summary>
	/// The mission pause is held while leftover units are destroyed and spawning runs, and it is
	/// released before StartTurn.
	/// </summary>
	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		CheckUnitsToDestroy();
		IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += this;


		// psps is filled on the player's turn for turn + 1 and spent on the following AI turn, so
		// the spawn indications the player sees match what actually spawns.
		if (team.isAITeam) {
			yield return IgAutoSpawn.SpawnCoroutine(psps, SpawnAnimation, true, null);
		} else {
			psps = IgAutoSpawn.PrepareSpawnParameters(turn + 1);
			IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
		}

		if (IsSpawnFinished() && IgMissionScript.AllEnemiesIsDead(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())) {
			Exec(MissionVictory());
		}

		IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= this;

		IgMissionScript.StartTurn();

		// Control only returns from this coroutine after any pending mission save has finished and
		// the game reports idle.
		while (IgSingletonMonoBehaviour<IgGame>.i.needSaveMission) {
			yield return null;
		}

		while (!IgSingletonMonoBehaviour<IgGame>.i.IsIdle(true, false)) {
			yield return null;
		}

		// firstKamikadze is serialized, so the kamikadze camera scene plays at most once, even
		// across save and load.
		if (!firstKamikadze && team.isAITeam && isTutorialEnabled) {
			var kam = IgGuideDialog.FindKamikadze();
			if (kam != null) {
				firstKamikadze = true;
				using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default)) {
					if (fastMode == false) {
						var lastState = IgSingletonMonoBehaviour<IgCamera>.i.state;
						bool skipped = false;
						// If the player taps, the callback restores the saved camera state and
						// sets skipped, so the restore after the dialog runs only when no tap
						// happened.
						yield return IgMissionScript.CameraEx((new IgCameraLookAt(kam, 2f) & new IgCameraZoom(1f, 2f)) | new IgCameraWaitTapScreen(() => {
							skipped = true;
							IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(new IgCameraChangeState(lastState));
						}));
						yield return RandomSkipableDialog("soma_g3_dialog5");
						if (!skipped) {
							yield return IgMissionScript.CameraEx(new IgCameraChangeState(lastState));
						}
					}
				}
			}
		}

		yield break;

	}

	/// <summary>
	/// Holds only when every entry of spawns reports it has finished spawning; LINQ All returns
	/// true for an empty array.
	/// </summary>
	private bool IsSpawnFinished()
	{
		return spawns.All(x => x.isFinishedSpawn);
	}


	public void OnGameEvent(IgGameEvent.Trigger t)
	{
		if (t.trigger == destinationPoints.Contains(t.trigger as IgDestinationPoints) && t.enter && t.unit.team.isAITeam)
		{
			// Game flow stays paused by this mission until LoseUnit releases it after the loss
			// animation and any dialog have finished.
			IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += this;
			RadicalRoutine.Create(LoseUnit(t.unit)).Run();
		}
	}

	/// <summary>
	/// Stops the unit, focuses the camera on it, takes it out of the game and walks it to the
	/// nearest removal cell, then pulses the counter and raises lostUnits.
	/// </summary>
	private IEnumerator LoseUnit(IgUnit unit)
	{
		unit.InterruptFollowPath();
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PullOut(false);
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled += this;
		yield return IgMissionScript.CameraEx(new IgCameraLookAt(unit, 1f) & new IgCameraZoom(0.8f));

		unit.RemoveFromGame();
		IgSingletonMonoBehaviour<IgGrid>.instance.RemapToUnitGrid(unit.position, out int col, out int row);
		IgCoord co = new IgCoord(col, row);

		IgMissionScript.UnitWalk(unit, removeUnitPoints.zone.NearestManhattan(co));
		RadicalRoutine dia = null;
		if (lostUnits == 0) {
			dia = Exec(RandomSkipableDialog("soma_g3_dialog3"));
		}
		// The warning dialog plays one loss before defeat; for example, with a limit of 12 it
		// plays when lostUnits is 10, and the next loss makes it 12.
		if (maxLoseCount == lostUnits + 2)
		{
			dia = Exec(RandomSkipableDialog("soma_g3_dialog4"));
		}

		yield return IgMissionScript.Wait(0.5f);
		// The last argument is true only while at least two losses remain before the limit, so it
		// is false on the same loss that plays the warning dialog.
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PulseText(1, 1.5f, SetCounterText, maxLoseCount > lostUnits + 1 + 1);
		yield return IgMissionScript.Wait(0.25f);
		lostUnits++;
		yield return IgMissionScript.Wait(0.5f);


		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled -= this;

		// The unit's object is not destroyed here but at the next turn start, and the serialized
		// list keeps it queued across saves.
		IgUtils.ArrayAppendUnique(ref unitsToDestroy, unit);

		if (dia != null)
		{
			yield return dia;
		}
		IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= this;

		// Defeat is checked only after the pause is released and lostUnits has been raised.
		if (maxLoseCount <= lostUnits)
		{
			DefeatMissionEnd();
			yield break;
		}
	}

	/// <summary>
	/// Destroys every queued lost unit, then clears the array so the next loss starts a new list.
	/// </summary>
	void CheckUnitsToDestroy()
	{
		if (unitsToDestroy == null || unitsToDestroy.Length == 0)
		{
			return;
		}
		for (int i = 0; i < unitsToDestroy.Length; i++)
		{
			Util.DestroyImmediateSafe(unitsToDestroy[i].gameObject);
		}
		unitsToDestroy = null;
	}

	IEnumerator MissionVictory()
	{
		yield return SimpleVictoryFinal("soma3_dialog6");
	}

	IEnumerator SpawnAnimation(IgAutoSpawn autospawn, IgUnit unit, IgCoord endPoind)
	{
		yield return IgMissionScript.DefaultSpawnAnimation1(spawnAnimation, unit, endPoind);

	}

	/// <summary>
	/// Shows the limit minus lostUnits minus one, floored at zero; for example, a limit of 12 with
	/// 3 losses shows 8.
	/// </summary>
	void SetCounterText()
	{

		int count = maxLoseCount - lostUnits - 1;
		if (count < 0) count = 0;
		IgSingletonMonoBehaviour<IgCombatUI>.instance.SetNewCounterText(count.ToString());
	}

	void ShowCounterPanel()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowCounterPanel(this);
		SetCounterText();
		IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.icons.SetupIcon("COUNTER_UNITS");
	}

	/// <summary>
	/// The counter panel is not restored with the saved data, so it is rebuilt from the loaded
	/// lostUnits.
	/// </summary>
	protected override void OnDeserialized()
	{
		base.OnDeserialized();
		ShowCounterPanel();
	}
	/// <summary>
	/// SOMA_Mission_G4 reads this lostUnits value back to size its back-spawn waves.
	/// </summary>
	public override object GetMissionResults()
	{
		return new IgPlayerProfile.MissionResultsSoma1 { lostUnits = this.lostUnits };
	}
	public override bool IsMissionPerfect()
	{
		return lostUnits == 0;
	}
	public override bool IsMaxReward()
	{
		return lostUnits == 0;
	}

	public override bool HasSpecialConditions()
	{
		return true;
	}
}
