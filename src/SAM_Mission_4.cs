/*
 * Runs a kill-all-enemies mission built around a falling container: a switch starts a cutscene in
 * which the container drops and every living AI unit is alerted to the switch position. Victory
 * comes when the last enemy dies, and the container state is restored on load.
 */
using UnityEngine;
using System.Collections;

using LORROTEC.FendeTia.Ai.Units;

[SaveGameCoroutineSerialize]
public class SAM_Mission_4 : IgMissionScript
{
  /// <summary>
  /// Scene setup for the container, edited in the inspector; containerData holds its saved runtime
  /// state.
  /// </summary>
  [DoNotSerialize]
  [SerializeField]
  IgFallingContainerInfo container = new IgFallingContainerInfo();
  [Serialize]
  IgFallingContainer containerData = new IgFallingContainer();

  public override void OnGameEvent(IgGameEvent.Death e)
  {
    base.OnGameEvent(e);

    if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
      Exec(SimpleVictoryFinal("soma4_dialog3"));
  }
  /// <summary>
  /// Points the camera at the switch when a unit enters its trigger.
  /// </summary>
  public void OnGameEvent(IgGameEvent.Trigger e)
  {
    if(e.enter && e.trigger == container.containerSwitch.trigger)
      IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(container.containerSwitch));
  }
  /// <summary>
  /// The trigger is deactivated so the scene cannot replay.
  /// </summary>
  public void OnGameEvent(IgGameEvent.Switch e)
  {
    if (e.swtch == container.containerSwitch)
    {
      container.containerSwitch.Hide(false);
      container.containerSwitch.trigger.Deactivate();
      Exec(FallingContainerScene());
    }
  }
  IEnumerator FallingContainerScene()
  {
    using (new Cutscene())
    {
      var initState = IgSingletonMonoBehaviour<IgCamera>.i.state;
      yield return containerData.Show(container);
      yield return containerData.FallingContainerScene(container, SetHunterMode);
      yield return RandomSkipableDialog("soma4_dialog2");
      yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(initState));
    }
  }
  /// <summary>
  /// Callback from the falling scene: each living AI unit with perception becomes ready to fight,
  /// gets the switch as a suspicious point, and keeps its current position as its return point.
  /// </summary>
  void SetHunterMode()
  {
    foreach(var unit in IgUnit.units)
    {
      if (!unit.alive || !unit.team.isAITeam)
        continue;
      IUnitAi ai = IgSingletonMonoBehaviour<IgAi>.i.GetUnitAIByIgUnit(unit);
      if (ai == null || ai.Perception == null)
        continue;
      ai.Perception.EscalateState(PerceptionState.ReadyToFight);
      ai.Perception.AddSuspiciousPoint(container.containerSwitch.transform.position, 3);
      ai.Perception.SetReturnPoint(unit.position);
    }
  }
  /// <summary>
  /// The shadow zone is created before the intro shows the container, and afterwards the camera
  /// returns to its saved state.
  /// </summary>
  public override IEnumerator OnMissionStart()
  {
    IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
    containerData.CreateShadowZone(container);
    
    using (new Cutscene())
    {

      yield return RandomSkipableDialog("soma4_dialog1");

      var initState = IgSingletonMonoBehaviour<IgCamera>.i.state;
      yield return containerData.Show(container);
      yield return Wait(2f);
      yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(initState));
    }
    ShowTask(IgLocTag.TASK_SOMA4_KILL_ENEMIES);
    StartCombat();
  }
  /// <summary>
  /// Keeps the counter panel hidden after loading and lets the container restore its state.
  /// </summary>
  protected override void OnDeserialized()
  {
    base.OnDeserialized();
    IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
    containerData.OnDeserialized(container);
  }
}
