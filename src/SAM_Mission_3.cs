/*
 * Runs a console-defence mission: the player first fights a starting enemy squad while the
 * consoles stay hidden, and once that squad is wiped out the consoles are revealed, their doors
 * opened, and enemy reinforcements arrive through door-linked autospawns on each AI turn. Death
 * events drive the flow: they refresh whether all spawns are finished, recount living consoles,
 * detect the end of the first squad and test for victory. A falling console count updates the
 * counter panel, plays warnings at the two-thirds and one-third marks, and ends in defeat below a
 * difficulty-based limit. Reinforcements blocked by a player unit next to their door attack from
 * the doorway and may be deferred to a later AI turn.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System;
using System.Collections.Generic;

[SaveGameCoroutineSerialize]
public class SAM_Mission_3 : IgMissionScript
{
  /// <summary>
  /// Last AI turn seen before the first squad died; PrepareSpawnParameters receives thisturn -
  /// enemyTurnToSpawn + 1, e.g. 7 - 5 + 1 = 3.
  /// </summary>
  [Serialize]
  int enemyTurnToSpawn = -1;
  /// <summary>
  /// Turn number of the latest OnTurnStart, for either team.
  /// </summary>
  [Serialize]
  int thisturn = -1;

  /// <summary>
  /// Minimum living consoles per difficulty, chosen by consolesLimit; dropping below it ends the
  /// mission in defeat.
  /// </summary>
  [DoNotSerialize]
  public int consolesLimitEasy = 3;
  [DoNotSerialize]
  public int consolesLimitNormal = 4;
  [DoNotSerialize]
  public int consolesLimitHard = 5;

  [DoNotSerialize]
  public float lookAtConsoleZoom = 0.8f;

  /// <summary>
  /// Squad name that CheckFirstSquad looks for among living units whose original team is AI.
  /// </summary>
  public string firstSquad = "Zulu";
  /// <summary>
  /// Living-console count last shown on the counter panel; it starts at consoles.Length and is
  /// compared with each recount to detect losses.
  /// </summary>
  [Serialize]
  int shownConsolesNumber = -1;
  /// <summary>
  /// Pairs each autospawn with its door; SpawnAnimation uses it to choose between the door sequence
  /// and the default spawn.
  /// </summary>
  [DoNotSerialize]
  public SpawnElement[] autospawns;
  [Serialize]
  public Console[] consoles;

  /// <summary>
  /// Set when the first squad is wiped out; it switches turn handling from recording
  /// enemyTurnToSpawn to spawning reinforcements.
  /// </summary>
  [Serialize]
  bool firstSquadDie = false;
  [Serialize]
  bool shownCounterPanel = false;
  /// <summary>
  /// Result slot for SpecialCombatAction, because a coroutine cannot return a value; it becomes
  /// true only after the spawned unit has attacked the blocker.
  /// </summary>
  [Serialize]
  bool successSpawnParameter;
  /// <summary>
  /// End points of deferred spawners, kept out of new spawn choices; null when none are pending.
  /// </summary>
  IgCoord[] GetExcludeCoords()
  {
    if (addSpawners == null || addSpawners.Length == 0)
      return null;
    return IgUtils.ArraySlice(addSpawners, obj => true, obj2 => obj2.endPoint);
  }
  /// <summary>
  /// Below NORMAL difficulty the easy value is used, above NORMAL the hard one.
  /// </summary>
  int consolesLimit
  {
    get
    {
      if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty < IgMissionDifficulty.NORMAL)
        return consolesLimitEasy;
      else if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty > IgMissionDifficulty.NORMAL)
        return consolesLimitHard;
      else
        return consolesLimitNormal;
    }
  }
  /// <summary>
  /// Order matters: spawnFinished must be refreshed before the victory test below, and the console
  /// recount runs on every death so console losses reach the counter too.
  /// </summary>
  public override void OnGameEvent(IgGameEvent.Death e)
  {
    base.OnGameEvent(e);
    UpdateSpawnFinished();
    CheckWorkConsoles(e.victim);
		// CheckFirstSquad returns false once no living unit of that squad remains; the flag keeps
		// the cutscene from starting twice.
		if(!this.firstSquadDie && !CheckFirstSquad())
			this.Exec(this.OnFirstSquadDie());

    // если все спавны закончились и нет смысла дальше ждать
    if(this.spawnFinished && IgSingletonMonoBehaviour<IgGame>.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
      Exec(SimpleVictoryFinal("soma3_dialog5"));
  }
  IEnumerator OnFirstSquadDie()
  {
    using (var cs = new Cutscene())
    {
      firstSquadDie = true;
      TaskComplete();
      yield return RandomSkipableDialog("soma3_dialog2");
      // Prepares reinforcements for the coming AI turn, avoiding cells reserved by deferred
      // spawners, and marks them on the map.
      psps = IgAutoSpawn.PrepareSpawnParameters(thisturn - enemyTurnToSpawn + 1, GetExcludeCoords());
      IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
      OpenAllConsoles();
      // Consoles have been hidden since mission start; they become visible here for the defence
      // phase.
      HideConsoles(false);
      IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowUnitStates(cs);
      yield return ShowAliveConsoles();
      if (!shownCounterPanel)
      {
        shownCounterPanel = true;
        ShowCounterPanel();
      }
      IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PullOut();
      ShowTask(IgLocTag.TASK_SOMA3_SAVE_CONSOLES);
    }
  }
  /// <summary>
  /// Zooms to the destroyed console when one is given, plays the warning dialog, pans over the
  /// survivors, updates the panel, then returns the camera to its saved state.
  /// </summary>
  IEnumerator OnConsolesDestroyed(string dialog, IgUnit console)
  {
    using (new Cutscene())
    {
      var initState = IgSingletonMonoBehaviour<IgCamera>.i.state;
      if (console != null)
        yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
          new IgCameraZoom(lookAtConsoleZoom, 2f) & new IgCameraLookAt(console, 2f));
      yield return RandomSkipableDialog(dialog);
      yield return ShowAliveConsoles();
      yield return ChangeShowCounterPanelImpl();
      if (console != null)
        yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(initState));
    }
  }
  /// <summary>
  /// Skips the camera pan when no console is alive.
  /// </summary>
  IEnumerator ShowAliveConsoles()
  {
    var points = consoles.Where(x => x.unit.alive).Select(x => x.unit.position).ToArray();
    if (points.Length == 0)
      yield break;
    yield return IgCameraUtils.ShowGroupPoints(points, 3f, 1f, lookAtConsoleZoom);
  }
  public override IEnumerator OnMissionInit()
  {
    // Consoles are spawned before the mission starts so their units exist when OnMissionStart
    // counts and hides them.
    SpawnConsoles(consoles);
    yield break;
  }
  public override IEnumerator OnMissionStart()
  {
    shownConsolesNumber = consoles.Length;
    HideConsoles(true);
    using (new Cutscene(false))
      yield return RandomSkipableDialog("soma3_dialog1");
    ShowTask(IgLocTag.TASK_SOMA3_KILL_ENEMIES);
    StartCombat();
  }
  /// <summary>
  /// On an AI turn before the first squad dies, only the turn is recorded; afterwards deferred
  /// spawners go first, then the prepared reinforcements, all while the mission pauses the game. On
  /// a player turn after that point, the spawn set for the next AI turn is rebuilt and shown.
  /// </summary>
  public override IEnumerator OnTurnStart(int turn, IgTeam team)
  {
    using (new Cutscene())
    {
      thisturn = turn;
      if (team.isAITeam)
      {
        if (firstSquadDie)
        {
          IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += this;
          if (addSpawners != null && addSpawners.Length > 0)
          {
            // addSpawners is cleared before the replay so that SpawnAnimation can append newly
            // deferred units for a later turn without this loop replaying them.
            var asps = addSpawners;
            addSpawners = null;
            for(int i = 0; i < asps.Length ; ++i)
            {
              yield return SpawnAnimation(asps[i].spawn, asps[i].unit, asps[i].endPoint);
            }
          }
          yield return IgAutoSpawn.SpawnCoroutine(psps, SpawnAnimation);
          IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= this;
          if (!shownCounterPanel)
          {
            shownCounterPanel = true;
            ShowCounterPanel();
          }
        }
        else
          enemyTurnToSpawn = turn;
      }
      else
      {
        if(firstSquadDie)
        {
          psps = IgAutoSpawn.PrepareSpawnParameters(thisturn - enemyTurnToSpawn + 1, GetExcludeCoords());
          IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
        }
      }
    }
    StartTurn();
  }
  /// <summary>
  /// Runs only on the player's turn while reinforcements are pending: a unit entering a cell
  /// removes that cell from the planned spawns, and if it lands on a deferred spawner's end point,
  /// that point moves to the nearest free node.
  /// </summary>
  protected override void OnBlockSpawnCell(IgGameEventDispatcher.GameEvent evt)
  {
    if (psps == null || psps.Length == 0)
      return;
    if (!IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
      return;
    var uic = evt as IgGameEvent.UnitInCell;
    if (uic == null)
      return;
    var excl = GetExcludeCoords();
    // The new cell goes only into the copy, so excl still lists just the deferred end points for
    // the index search below.
    var excl2 = IgUtils.ArrayClone(excl);
    IgUtils.ArrayAppend(ref excl2, uic.newCell);
    if (IgAutoSpawn.UpdateSpawnParameters(ref psps, excl2))
      IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
    if (excl != null && excl.Length > 0)
    {
      // excl is built from addSpawners with an always-true filter, so idx also indexes
      // addSpawners.
      int idx = Array.FindIndex(excl, obj => obj == uic.newCell);
      // если клетка совпадает
      if (idx != -1)
      {
        // новая точка ищется как ближайшая к точке события
        var graph = IgSingletonMonoBehaviour<IgGame>.i.graph;
        // ищем свободную точку
        {
          // убирает из списка для проверки старую точку
          IgUtils.ArrayRemoveAt(ref excl, idx);
          // удаляем точки спавнов с текущего хода, чтобы они тоже не попали в выбор как свои
          var c = IgUtils.ArraySlice(psps, (obj) => true, obj => obj.endPoint);
          IgUtils.ArrayAppend(ref excl, c);
          // Accepts the nearest node that is neither excluded nor holding a unit.
          int nidx = graph.FindNearestAcceptableNode(graph.FindNodeIndexAt(uic.newCell), (obj) =>
          {
            var pos = obj.coord;
            // если есть в списке того что надо исключить
            if (Array.FindIndex(excl, obj2 => obj2 == pos) != -1)
              return false;
            if (IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(pos) != null)
              return false;
            return true;
          }, obj => true);
          addSpawners[idx].endPoint = graph[nidx].coord;
        }
      }
    }
  }
  /// <summary>
  /// Called once per spawned unit. Without a linked door the default animation is used; otherwise a
  /// player unit next to the door zone triggers SpecialCombatAction first, and the unit walks out
  /// only if there was no blocker, the attack could not happen, or the blocker died.
  /// </summary>
  IEnumerator SpawnAnimation(IgAutoSpawn aspawn, IgUnit unit, IgCoord endPoind)
  {
    int idx = Array.FindIndex(autospawns, obj => obj.autospawn == aspawn);
    // нет дверей, просто спавн
    if (idx == -1)
    {
      yield return DefaultSpawnAnimation(unit, endPoind);
      yield break;
    }

    var door = autospawns[idx].door;
    if (door == null)
    {
      yield return DefaultSpawnAnimation(unit, endPoind);
      yield break;
    }

    // проверка стоят ли на выходе из запертых дверей
    IgUnit spUnit = CheckSpecialCombat(door);
    // если да то вокруг двери
    if (spUnit != null)
    {
      successSpawnParameter = false;
      yield return SpecialCombatAction(unit, spUnit, door);
      if (successSpawnParameter)
      {
        if (spUnit == null || spUnit.dead)
        {
          door.Unlock();
          door.SetFencesState(false);
          door.Open();
          while (door.IsAnimationing)
            yield return null;
        }
        else
        {
          // если сам спавнящийся мертв пропускаем его
          if (unit == null || unit.dead)
            yield break;

          // The blocker survived, so this spawn is stopped and queued in addSpawners to be
          // replayed to the same end point at the start of a later AI turn.
          IgAutoSpawn.StopSpawnCoroutine(psps, aspawn);
          var asp = new AdditionalSpawner();
          asp.unit = unit;
          asp.spawn = aspawn;
          asp.endPoint = endPoind;
          IgUtils.ArrayAppend(ref addSpawners, asp);
          // ставим спавн дополнительным спавном на текущий ход
          yield break;
        }
      }
      else
      {
        door.Unlock();
        door.SetFencesState(false);
      }
    }
    else
    {
      // дверь открываем
      door.Unlock();
      door.SetFencesState(false);
    }

    // стоянка
    IgCoord point;
    if (door == null)
      point = endPoind;
    else
      point = door.zone.NearestToCenterCell();

    UnitWalkSeriously(unit, endPoind);
    yield return CameraEx(
      new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(point), 1f) &
      new IgCameraZoom(0.5f, 1f));
    yield return null;
    yield return WaitUnitIdle(unit);
    IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads();

    // The door is relocked only after its animation ends, which seals the room again for the next
    // spawn.
    while (door.IsAnimationing)
      yield return null;
    door.SetFencesState(true);
    door.Lock();
  }
  /// <summary>
  /// Returns the first player-team unit found in a cross neighbour of any door-zone cell, or null.
  /// </summary>
  IgUnit CheckSpecialCombat(IgDoor door)
  {
    if (door == null || door.zone == null)
      return null;
    var cells = door.zone.cells;
    if (cells == null || cells.Length == 0)
      return null;
    for (int i = 0; i < cells.Length; ++i)
    {
      var nei = cells[i].GetNeigboursCross();
      for (int j = 0; j < nei.Length; ++j)
      {
        if (!nei[j].isValid)
          continue;
        var u = IgSingletonMonoBehaviour<IgGame>.instance.FindUnitInCell(nei[j]);
        if (u == null || !u.team.isPlayerTeam)
          continue;
        return u;
      }
    }
    return null;
  }
  /// <summary>
  /// Node locks are disabled while the path is planned, so the path can reach the blocker's own
  /// cell; the original delegate is restored on both outcomes. The spawned unit then stops at the
  /// first path cell inside the door zone from which its primary skill reaches the target and,
  /// unless visibility is ignored, can see it, and there it opens the door and attacks.
  /// </summary>
  IEnumerator SpecialCombatAction(IgUnit unit, IgUnit target, IgDoor door)
  {
    successSpawnParameter = false;
    door.Unlock();
    door.SetFencesState(false);
    yield return null;
    var pd = new IgCombat.PathDetails();
    var nd = IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodeLockDelegate();
    IgSingletonMonoBehaviour<IgGame>.instance.graph.SetNodeLockDelegate(nodeIndex => false);
    if (!IgSingletonMonoBehaviour<IgCombat>.instance.BuildPath(unit, target.coord, pd) || pd.path.Length == 0 ||
      IgSingletonMonoBehaviour<IgGame>.instance.graph[pd.goalNode].coord != target.coord)
    {
      IgSingletonMonoBehaviour<IgGame>.instance.graph.SetNodeLockDelegate(nd);
      door.SetFencesState(true);
      door.Lock();
      yield break;
    }
    IgSingletonMonoBehaviour<IgGame>.instance.graph.SetNodeLockDelegate(nd);

    var cells = door.zone.cells;

    int stopCellIdx = -1;
    for (int i = 0; i < pd.path.Length; ++i)
    {
      var node = IgSingletonMonoBehaviour<IgGame>.instance.graph[pd.path[i]];
      var coord = node.coord;
      if (Array.FindIndex(cells, obj => obj == coord) == -1)
        continue;
      if (!IgSingletonMonoBehaviour<IgCombat>.instance.CheckSkillRange(unit.parms.primary, coord, target))
        continue;
      if (!unit.parms.primary.ignoreVisibility && !IgCombat.CheckVisibility(coord, target))
        continue;
      stopCellIdx = i;
      break;
    }
    // No such cell was found: success stays false and the door remains unlocked with fences off.
    if (stopCellIdx == -1)
      yield break;

    var firePos = IgSingletonMonoBehaviour<IgGame>.instance.graph[pd.path[stopCellIdx]].coord;
    UnitWalk(unit, firePos);
    yield return CameraEx(
      new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(firePos), 1f) &
      new IgCameraZoom(0.5f, 1f));
    yield return null;
    yield return WaitUnitIdle(unit);
    door.Open();
    while (door.IsAnimationing)
      yield return null;

    bool firstresult = true;
    // Keeps using the primary skill until TryUseSkill refuses, waiting for both units to settle
    // after each attempt.
    while (firstresult)
    {
      firstresult = IgSingletonMonoBehaviour<IgCombat>.instance.TryUseSkill(unit.parms.primary, target);
      yield return WaitUnitIdle(unit);
      yield return WaitUnitIdle(target);
    }
    successSpawnParameter = true;
    door.Close();
    while (door.IsAnimationing)
      yield return null;
    door.SetFencesState(true);
    door.Lock();
    yield return null;
    IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads();
  }
  /// <summary>
  /// unit is filled at runtime and saved only by the save system; spawn is needed only to create
  /// the unit.
  /// </summary>
  [Serializable]
  public class Console
  {
    [NonSerialized, HideInInspector, Serialize]
    public IgUnit unit;
    [DoNotSerialize]
    public IgSpawn spawn;
    [Serialize]
    public IgDoor door;
  }
  [Serializable]
  public class SpawnElement
  {
    public IgAutoSpawn autospawn;
    public IgDoor door;
  }
  /// <summary>
  /// A unit held back by a blocked door, replayed through SpawnAnimation by OnTurnStart.
  /// </summary>
  [SaveGameSerialize]
  class AdditionalSpawner
  {
    [Serialize]
    public IgUnit unit;
    [Serialize]
    public IgAutoSpawn spawn;
    [Serialize]
    public IgCoord endPoint;
  }
  [Serialize]
  AdditionalSpawner[] addSpawners;
  [Serialize]
  bool spawnFinished;
  /// <summary>
  /// True only when every door-linked autospawn reports that it has finished.
  /// </summary>
  void UpdateSpawnFinished()
  {

    spawnFinished =
      autospawns.
      All(x => x.autospawn.isFinishedSpawn);
  }
  bool CheckFirstSquad()
  {
    for(int i = 0; i < IgUnit.units.Length; ++i)
    {
      if (IgUnit.units[i].alive && IgUnit.units[i].originalTeam.isAITeam && IgUnit.units[i].squad == firstSquad)
        return true;
    }
    return false;
  }
  /// <summary>
  /// Counts living consoles and closes and locks the door of each dead one. When the count has
  /// changed and the panel is shown, the game is paused under a string key until
  /// ChangeShowCounterPanel removes it.
  /// </summary>
  void CheckWorkConsoles(IgUnit console)
  {
    int aliveConsoles = 0;
    for (int i = 0; i < consoles.Length; ++i)
    {
      if (consoles[i].unit.alive)
        ++aliveConsoles;
      else if (consoles[i].door.isOpen)
      {
        consoles[i].door.Close();
        consoles[i].door.Lock();
      }
    }
    if(shownConsolesNumber != aliveConsoles)
    {
      var prev = shownConsolesNumber;
      shownConsolesNumber = aliveConsoles;
      if (shownCounterPanel)
      {
        var po = "pauseCounter";
        IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += po;
        RadicalRoutine.Create(ChangeShowCounterPanel(prev, po, console)).Run();
      }
    }
  }
  /// <summary>
  /// Thresholds use integer division; with 9 consoles, ConsolesLimit1 holds at 6 or fewer and
  /// ConsolesLimit2 at 3 or fewer.
  /// </summary>
  bool ConsolesLimit1(int c) { return c <= (consoles.Length * 2 / 3); }
  bool ConsolesLimit2(int c) { return c <= (consoles.Length / 3); }
  /// <summary>
  /// Defeat is checked first; otherwise a dialog plays only when this loss crosses a threshold. For
  /// example, with 9 consoles a drop from 7 to 6 plays soma3_dialog3, and on easy a drop from 4 to
  /// 3 plays soma3_dialog4, while on normal that same drop falls below the limit of 4 and ends in
  /// defeat.
  /// </summary>
  IEnumerator ChangeShowCounterPanel(int prevCounter, object pauseObject, IgUnit console)
  {
    if (shownConsolesNumber < consolesLimit)
    {
      yield return ChangeShowCounterPanelImpl();
      IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= pauseObject;
      DefeatMissionEnd();
      yield break;
    }
    if (ConsolesLimit2(shownConsolesNumber) && !ConsolesLimit2(prevCounter))
      yield return Exec(OnConsolesDestroyed("soma3_dialog4", console));
    else if (ConsolesLimit1(shownConsolesNumber) && !ConsolesLimit1(prevCounter))
      yield return Exec(OnConsolesDestroyed("soma3_dialog3", console));
    else
      yield return ChangeShowCounterPanelImpl();
    IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= pauseObject;
  }
  /// <summary>
  /// Waits up to two seconds for the panel to slide out, then blocks auto pull-in while the counter
  /// text pulses; the last PulseText argument is true while the count is above the limit.
  /// </summary>
  IEnumerator ChangeShowCounterPanelImpl()
  {
    IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PullOut();
    float endTime = Time.time + 2f;
    while (!IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.isPulledOut && Time.time < endTime)
      yield return null;
    IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled += this;
    yield return Wait(0.5f);
    IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PulseText(1f, 1.5f, SetCounterText, shownConsolesNumber > consolesLimit);
    yield return Wait(0.5f);
    IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled -= this;
  }
  void OpenAllConsoles()
  {
    for (int i = 0; i < consoles.Length; ++i)
    {
      consoles[i].door.Unlock();
      consoles[i].door.Open();
    }
  }
  void CloseConsole(Console con)
  {
    con.door.Lock();
    con.door.Close();
  }
  void SetCounterText()
  {
    IgSingletonMonoBehaviour<IgCombatUI>.instance.SetNewCounterText(shownConsolesNumber.ToString());
  }
  void ShowCounterPanel()
  {
    IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowCounterPanel(this);
    SetCounterText();
    IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.icons.SetupIcon("COUNTER_CONSOLES");
  }
  bool IsAllConsolesAlive()
  {
    foreach (var c in consoles)
    {
      if (!c.unit.alive)
        return false;
    }
    return true;
  }
  /// <summary>
  /// Both reward checks require every console to survive.
  /// </summary>
  public override bool IsMissionPerfect()
  {
    return IsAllConsolesAlive();
  }
  public override bool IsMaxReward()
  {
    return IsAllConsolesAlive();
  }
  public override bool HasSpecialConditions()
  {
    return true;
  }
  /// <summary>
  /// Registers the spawn-cell handler; OnDestroy removes it.
  /// </summary>
  void OnEnable()
  {
    IgGameEventDispatcher.AddHandler(OnBlockSpawnCell);
  }
  protected override void OnDestroy()
  {
    base.OnDestroy();
    IgGameEventDispatcher.RmHandler(OnBlockSpawnCell);
  }
  /// <summary>
  /// Reapplies UI and hidden state from the loaded flags: it hides the task panel, shows the
  /// counter again if it was up, and hides the consoles again while the first squad lives.
  /// </summary>
  protected override void OnDeserialized()
  {
    base.OnDeserialized();
    IgSingletonMonoBehaviour<IgCombatUI>.instance.HideTaskPanel(this);
    if (shownCounterPanel)
      ShowCounterPanel();
    if (!firstSquadDie)
      HideConsoles(true);
  }
  /// <summary>
  /// Adds consoles to or removes them from IgUnit.hidedUnits; appending is unique, so hiding twice
  /// does not duplicate entries.
  /// </summary>
  void HideConsoles(bool _hide)
  {
    foreach (var console in consoles)
    {
      if (_hide)
        IgUtils.ArrayAppendUnique(ref IgUnit.hidedUnits, console.unit);
      else
        IgUtils.ArrayRemove(ref IgUnit.hidedUnits, console.unit);
    }
  }
  /// <summary>
  /// Spawns each console as a player unit, binds it to its door zone and keeps it out of the
  /// command list.
  /// </summary>
  public static void SpawnConsoles(Console[] _consoles)
  {
    foreach (var console in _consoles)
    {
      console.spawn.player = true;
      console.unit = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(console.spawn);
      console.unit.unitZone = console.door.zone;
      console.unit.showInCommand = false;
    }
  }
}
