/*
 * Runs a scripted tutorial fight. Two units spawn and valery is selected. The start plays an intro
 * and begins combat. A HUD cutscene then shows the enemies, can point an arrow at the SecondaryB
 * skill button and open its info, and makes valery use that skill before showing the task. Mission
 * saving is blocked during this scripted start, and the mission is won when the last enemy dies.
 */
using System;
using System.Collections;

[SaveGameCoroutineSerialize]
public class SOMA_Mission_G1 : IgTutorialScript
{
	public override IEnumerator OnMissionInit()
	{
        IgMissionScript.SpawnTeamUnit(spawnBucket);
		valery = IgMissionScript.SpawnTeamUnit(spawnValery);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = valery;
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
        // Saving stays blocked until the forced skill use and the task are done; it is reset at
        // the end of this coroutine.
        IgTutorialHacks.blockMissionSave = true;
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default))
		{
            // fastMode skips the dialogs, the camera move and the tutorial hints, but not the
            // forced skill use.
            if (!fastMode)
            {
                yield return RandomSkipableDialog("soma_g1_dialog1");
            }
		}
		StartCombat();

		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
        {
            if (!fastMode)
            {
                yield return IgMissionScript.LookAtTarget(enemiesPoint);
                yield return RandomSkipableDialog("soma_g1_dialog2");

                if (isTutorialEnabled)
                {
                    // The arrow is placed at the SecondaryB button and destroyed once the skill
                    // info returns.
                    var pref = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", new UnityEngine.Vector3?(MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB, UnityEngine.Vector3.zero)), new float?(), new UnityEngine.Vector3?(), new UnityEngine.Vector3?());

                    yield return ShowSkillInfo(true, IgSkill.Type.SecondaryB, 0f);

                    DestroyTutorialPrefab(pref);
                }
            }
            // Fires valery's SecondaryB skill for the player, then waits for valery to finish plus
            // one second.
            IgSingletonMonoBehaviour<IgCombat>.i.TryUseSkill(valery.parms.secondaryB, valery);
            yield return IgMissionScript.WaitUnitBusy(valery);
			yield return IgMissionScript.Wait(1f);
			ShowTask(IgLocTag.TASK_SOMA1_STOP_PIRATES_01);
		}
        IgTutorialHacks.blockMissionSave = false;
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		if (IgGame.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
			Exec(SimpleVictoryFinal("soma_g1_dialog3", null));
	}
    
    [UnityEngine.SerializeField, DoNotSerialize]
    bool fastMode;

    [DoNotSerialize]
    public IgSpawn spawnBucket;
    [DoNotSerialize]
    public IgSpawn spawnValery;
    [DoNotSerialize]
    public UnityEngine.Transform enemiesPoint;

    [Serialize]
    IgUnit valery;
}
