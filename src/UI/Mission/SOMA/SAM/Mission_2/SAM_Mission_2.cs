/*
 * Runs a prison-break mission in two phases. While any living AI unit of copSquad remains, each AI
 * turn only records its turn in enemyTurnToSpawn. The death that leaves none starts PrisonBreak,
 * which frees the hostages, sets wasBreak and prepares the first wave. After that, player turns
 * prepare spawn parameters counted from the recorded turn, and AI turns spawn them through
 * blockerDoor, with a counter panel showing the turns to the next wave. A dead hostage at the end
 * of the escape means defeat, and killing the last enemy once all three spawners have finished
 * means victory.
 */
using System.Collections;
using System.Linq;

[SaveGameCoroutineSerialize]
public class SAM_Mission_2 : IgMissionScript
{
    public string copSquad = "Whiskey";

    /// <summary>
    /// Not serialized; OnMissionInit and OnDeserialized each rebuild it from the three spawners.
    /// </summary>
    IgAutoSpawn[] spawns;
    public IgAutoSpawn spawnBack;
    public IgAutoSpawn spawnLeft;
    public IgAutoSpawn spawnRight;

    [DoNotSerialize]
    public IgDoor blockerDoor;

    [Serialize]
    IgUnit[] prisoners;
    public IgDoor prison;
    public IgZone runawayZone;
    public IgDoor runawayDoor;
    public IgZone runawayBlockZone;
    
    /// <summary>
    /// Last AI turn before the break; wave steps and the counter panel are counted as offsets from
    /// it.
    /// </summary>
    [Serialize]
    int enemyTurnToSpawn = -1;

    [Serialize]
    int thisturn = -1;

    [Serialize]
    bool wasBreak;
    [Serialize]
    bool needDeletePrisoners;
    [Serialize]
    bool spawnFinished;
    [Serialize]
    bool shownCounterPanel;
    [Serialize]
    bool blockedRunawayZone;
    [DoNotSerialize]
    public UnityEngine.GameObject spawnLeftAnimation;

    [Serialize] bool firstShowPanel = true;

    public override IEnumerator OnMissionInit()
    {
        spawns = new []{spawnBack, spawnLeft, spawnRight};

        return base.OnMissionInit();
    }

    public override void OnGameEvent(IgGameEvent.Death e)
    {
        base.OnGameEvent(e);

        // Hostage deaths neither trigger the break nor count toward victory.
        if(e.victim.parms.clas == IgUnit.Class.Hostage) return; // не наш кадр.

        if(!wasBreak && !CheckCops()){
            RadicalRoutine.Create(PrisonBreak()).Run();
        }

        UpdateSpawnFinished();
        if(!spawnFinished) return;

        if(IgSingletonMonoBehaviour<IgGame>.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())){
            Exec(SimpleVictoryFinal("soma2_dialog5"));
        }
    }
    public void OnGameEvent(IgGameEvent.Trigger t)
    {
        if(wasBreak && t.enter && t.unit.UnitInGame && t.unit.team.isAITeam){
        }
    }

    public void OnGameEvent(IgGameEvent.MissionStart e)
    {
        // Hostages are made to sit with 5 health and are taken out of the game at mission start.
        FindPrisoners();
        foreach(var p in prisoners){
            p.RemoveFromGame();
        }
    }

    public override IEnumerator OnMissionStart()
    {
        IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

        SetNumberSpawnUnits();

        BlockRunawayZone(true);

        // The intro camera centres on the prison cell nearest the zone centre.
        UnityEngine.Vector3 point = IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(prison.zone.NearestToCenterCell());

        yield return CameraEx(
            new IgCameraLookAt(point, 1.0f) &
            new IgCameraZoom(1.0f, 1.0f)
        );

        yield return RandomSkipableDialog("soma2_dialog1");
        ShowTask(IgLocTag.TASK_SOMA2_KILL_GUARDS);
        StartCombat();
    }

    /// <summary>
    /// Изменение количества спавнящихся юнитов в зависимости от потерь миссии 1. 
    /// Вызывается после создания экземпляра миссии и до запуска.
    /// </summary>
    void SetNumberSpawnUnits()
    {
        // Only a back spawner with exactly three entries is resized.
        if(spawnBack == null)
            return;
        if(spawnBack.spawns == null)
            return;
        if(spawnBack.spawns.Length != 3)
            return;

        int lost_units = 0;

        IgPlayerProfile.MissionResultsSoma1 soma1Result = IgSingletonClassic<IgPlayerProfile>.i.GetMissionResults<IgPlayerProfile.MissionResultsSoma1>("soma1");
        if(soma1Result != null){
            lost_units = soma1Result.lostUnits;
        }
        
        // This local array shadows the spawns field. Cumulative percentages split soma1's losses
        // with no rounding loss: with 10 lost, the sums 30, 60 and 100 give 3, 6 and 10, so the
        // counts are 3, 3 and 4. With no soma1 result all counts are 0.
        int[] spawns = {30, 30, 40}; // процент отпавнения юнитов в первом спавне
        int summ = 0;
        int count_units_prev = 0;
        for(int i = 0; i < spawns.Length; ++i){
            summ += spawns[i];
            int count_units = (summ*lost_units)/100;
            spawnBack.spawns[i].spawnCount = count_units - count_units_prev;
            spawnBack.spawns[i].spawnParameters._ignoreSpawnLimit = true;
            count_units_prev = count_units;
        }
    }

    public override IEnumerator OnTurnStart(int turn, IgTeam team)
    {
        thisturn = turn;

        if(needDeletePrisoners){
            DeletePrisoners();
        }

        if(team.isAITeam){
            if(wasBreak){
                if(psps != null && psps.Length > 0){
                    // Once a wave has been prepared, the counter panel stays shown, including
                    // after a load.
                    shownCounterPanel = true;
                }

                blockerDoor.Unlock();
                blockerDoor.Open();
                while(!blockerDoor.isOpen) yield return null;

                yield return IgAutoSpawn.SpawnCoroutine(psps, SpawnAnimation, true);
                // ждём окончания выполнения рутин (великий и ужасный хак!)
                yield return IgSingletonMonoBehaviour<IgGame>.i.WaitUnitsIdle();

                blockerDoor.Close();
                blockerDoor.Lock();

                // Dialog 4 and the panel guide play only on the first successful panel show.
                if(shownCounterPanel && ShowCounterPanel(thisturn)){
                    if(firstShowPanel){
                        firstShowPanel = false;
                        yield return RandomSkipableDialog("soma2_dialog4");
                        yield return IgGuideDialog.ShowSpawnCounterPanel();
                    }
                }
            }else{
                // Before the break, AI turns spawn nothing and only move the reference turn
                // forward.
                enemyTurnToSpawn = turn;
            }
        }else if(wasBreak){
            // For example, enemyTurnToSpawn 6 and thisturn 7 ask for spawn step 2.
            psps = IgAutoSpawn.PrepareSpawnParameters(thisturn - enemyTurnToSpawn + 1);
            IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
        }

        StartTurn();
    }

    IEnumerator SpawnAnimation(IgAutoSpawn autospawn, IgUnit unit, IgCoord endPoind) {
        if(autospawn == spawnLeft)
            yield return DefaultSpawnAnimation1(spawnLeftAnimation, unit, endPoind);
        else
            yield return DefaultSpawnAnimation2(unit, endPoind, true);
    }

    bool CheckCops()
    {
        foreach(var p in IgUnit.units){
            // Checks originalTeam, so a living cop counts even if its current team differs.
            if(p.originalTeam.isAITeam && !p.dead && p.squad == copSquad){
                return true;
            }
        }

        return false;
    }

    void FindPrisoners()
    {
        prisoners = IgUnit.FindAliveUnitsAITeam().Where(x => x.parms.clas == IgUnit.Class.Hostage).ToArray();
        foreach(var p in prisoners){
            p.animator.Sit(true);
            p.SetupHealth(5);
        }
    }

    void DeletePrisoners()
    {
        // The array is replaced by an empty one afterwards so the destroyed objects are not
        // touched again.
        needDeletePrisoners = false;
        for(int i = 0; i < prisoners.Length; ++i){
            UnityEngine.Object.Destroy(prisoners[i].gameObject);
        }

        prisoners = new IgUnit[0];
    }

    IEnumerator PrisonBreak()
    {
        using(new Cutscene(false)){
            TaskComplete();
            yield return RandomSkipableDialog("soma2_dialog2");

            prison.Unlock();
            prison.Open();

            runawayDoor.Unlock();
            yield return CameraEx(
                new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(prison.zone.NearestToCenterCell()), 1.0f)
            );

            runawayDoor.Open();
            while(!runawayDoor.isOpen) yield return null;
            // The escape path is opened only for the runaway and is blocked again once the door
            // has stopped animating.
            BlockRunawayZone(false);
            yield return PrisonersRunaway(prisoners, runawayZone, prison.zone);

            runawayDoor.Close();

            CameraEx(new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(prison.zone.NearestToCenterCell()), 1.0f));

            while(runawayDoor.IsAnimationing) yield return null;
            runawayDoor.Lock();

            BlockRunawayZone(true);

            yield return CameraEx(
                new IgCameraLookAt(IgSingletonMonoBehaviour<IgCombat>.instance.activeAlly)
            );
            // Set before the hostage check, so a defeat here still leaves the break recorded.
            wasBreak = true;
            needDeletePrisoners = true;

            foreach(var p in prisoners){
                if(p.dead){
                    DefeatMissionEnd();
                    yield break;
                }
            }

            yield return RandomSkipableDialog("soma2_dialog3");
            // Prepared at once so the first wave's indications show without waiting for the next
            // player turn.
            psps = IgAutoSpawn.PrepareSpawnParameters(thisturn - enemyTurnToSpawn + 1);
            IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);

            ShowTask(IgLocTag.TASK_SOMA2_SURVIVE);

        }
    }

    void UpdateSpawnFinished()
    {
        spawnFinished = spawns.All(x => x.isFinishedSpawn);
    }

    int GetNextSpawnTurn()
    {
        int min = -1;

        foreach(var p in spawns){
            // The back spawner is left out, so only the left and right waves drive the counter.
            if(p == spawnBack) continue;

            int t = p.nextSpawnTime;
            if(t < 0) continue;

            if(min < 0 || t < min){
                min = t;
            }
        }

        return min;
    }

    bool ShowCounterPanel(int turn)
    {
        // Absolute turn of the next wave: a next spawn time of 4 with enemyTurnToSpawn 6 gives 10,
        // which shows as 2 on turn 7.
        int t = (GetNextSpawnTurn() + enemyTurnToSpawn);
        if(t > turn){
            IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowCounterPanel(this);
            IgSingletonMonoBehaviour<IgCombatUI>.instance.SetNewCounterText((t-turn -1).ToString());
            IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.icons.SetupIcon("COUNTER_WAVES");
            return true;
        }else {
            IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
        }

        return false;
    }

    void BlockRunawayZone(bool block)
    {
        // The flag makes a repeated call with the same value do nothing, so this method never adds
        // or removes the cells twice.
        if(blockedRunawayZone == block) return;
        blockedRunawayZone = block;

        if(block){
            IgSingletonMonoBehaviour<IgCombat>.i.AddDisabledWalkableNodes(runawayBlockZone.cells);
        }else{
            IgSingletonMonoBehaviour<IgCombat>.i.RemoveDisabledWalkableNodes(runawayBlockZone.cells);
        }
        IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();
    }

    protected override void OnDeserialized()
    {
        base.OnDeserialized();

        spawns = new []{spawnBack, spawnLeft, spawnRight};

        if(shownCounterPanel){
            ShowCounterPanel(IgSingletonMonoBehaviour<IgCombat>.i.turn);
        }

        if(blockedRunawayZone){
            // The flag is cleared so the early return in BlockRunawayZone does not skip reapplying
            // the blocked cells after a load.
            blockedRunawayZone = false;
            BlockRunawayZone(true);
        }
    }
}
