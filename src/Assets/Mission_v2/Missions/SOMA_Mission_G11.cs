/*
 * Runs a reach-the-waypoint mission. The player unit spawns, and mines owned by the first AI unit
 * are dropped on every cell of the mines zone. After the intro the waypoint is activated and
 * shown, and a player-team unit entering it stops moving and wins. The container guard's resources
 * are created at init and again after loading.
 */
using System;
using System.Collections;

[SaveGameCoroutineSerialize]
public class SOMA_Mission_G11 : IgMissionScript
{
	public override IEnumerator OnMissionInit()
	{
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = IgMissionScript.SpawnTeamUnit(spawnBucket);
		CreateGuard();
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

		var enemies = IgUnit.FindUnitsAITeam();
		// Mines are placed only when an AI unit exists, since enemies[0] becomes each mine's
		// owner.
		if (enemies.Length > 0)
		{
			foreach (IgCoord coord in mines.cells)
			{
                IgSkill skill = IgSkill.CreateSkill(IgSingletonClassic<IgDatabase>.i.FindSkill("mine"), IgSkill.Type.World, null, enemies[0], false);
				skill.CalculateParametersFull();
				// Full parameters are computed first; CalculateParameters also runs, but only when
				// the mine has an onAttack.
				if (skill.onAttack != null)
					skill.CalculateParameters();
				IgSingletonMonoBehaviour<IgCombat>.i.AddDropObject(skill, coord);
			}
		}

		using (new IgMissionScript.Cutscene(true))
		{
			yield return RandomSkipableDialog("soma_g11_dialog1");

			wayPoint.Activate();
			// The task carries the name of ShowWaypoint, the coroutine that moves the camera to
			// the waypoint.
			ShowTask(IgLocTag.TASK_SOMA11_SURVIVE_TP, "ShowWaypoint");
			yield return ShowWaypoint();
		}
		StartCombat();
	}

	System.Collections.IEnumerator ShowWaypoint()
	{
        yield return IgMissionScript.LookAtTarget((object)wayPoint);
	}

    public void OnGameEvent(IgGameEvent.Trigger e)
	{
		// Only units whose original team is the player's count, and their path is interrupted
		// before victory starts.
		if (e.enter && e.trigger == wayPoint && e.unit.originalTeam.isPlayerTeam)
		{
            e.unit.InterruptFollowPath();
            Exec(SimpleVictoryFinal("soma_g11_dialog2", null));
        }
	}

	protected override void OnDeserialized()
	{
		base.OnDeserialized();
		CreateGuard();
	}

	void CreateGuard()
	{
		IgUnitResources.Create(spawnContainerGuard.name, spawnContainerGuard.statId,
            IgSingletonClassic<IgDatabase>.instance.GetDefaultAmmunition(spawnContainerGuard.statId),
			spawnContainerGuard.gameObject, false);
	}
    
    [DoNotSerialize]
    public IgSpawn spawnBucket;
    [UnityEngine.SerializeField, DoNotSerialize]
    IgSpawn spawnContainerGuard;
    [Serialize]
    public IgWaypoint wayPoint;
    [DoNotSerialize]
    public IgZone mines;
}
