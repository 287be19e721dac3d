/*
 * Runs a short opening fight. Two units spawn with valery selected, and an intro dialog and a look
 * at the enemies play unless fastMode is set. The task is shown either way and combat starts, and
 * the last enemy's death starts the victory scene with dialog2.
 */
using System.Collections;

[SaveGameCoroutineSerialize]
public class SOMA_Mission_G2 : IgMissionScript
{
	public override IEnumerator OnMissionInit()
	{
		IgMissionScript.SpawnTeamUnit(spawnSunny);
		valery = IgMissionScript.SpawnTeamUnit(spawnValery);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = valery;
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default))
		{
            // With fastMode set, only the task display remains in this cutscene.
            if (!fastMode)
            {
                yield return RandomSkipableDialog("soma_g2_dialog1");
                yield return IgMissionScript.LookAtTarget(enemiesPoint);
            }
			ShowTask(IgLocTag.TASK_SOMA1_STOP_PIRATES_02);
		}
		StartCombat();
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		if (IgGame.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
			Exec(SimpleVictoryFinal("soma_g2_dialog2", null));
	}
    
    [UnityEngine.SerializeField, DoNotSerialize]
    bool fastMode;

    [DoNotSerialize]
    public IgSpawn spawnSunny;
    [DoNotSerialize]
    public IgSpawn spawnValery;
    [DoNotSerialize]
    public UnityEngine.Transform enemiesPoint;

    [Serialize]
    IgUnit valery;
}
