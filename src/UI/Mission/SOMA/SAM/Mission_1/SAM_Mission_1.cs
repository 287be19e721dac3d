/*
 * Runs a mission in which AI-team units entering destinationPoints count as lost. Losing
 * maxLoseCount of them, a limit set by difficulty, ends in defeat, and killing the last enemy once
 * every spawner has finished wins. OnTurnStart spawns AI units from parameters prepared on the
 * previous player turn. LoseUnit holds the game paused through pauseByMission, plays the camera
 * and counter-panel feedback, raises lostUnits and queues the unit for the next OnTurnStart to
 * delete. lostUnits is also the mission result and decides the perfect rating.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[SaveGameCoroutineSerialize]
public class SAM_Mission_1 : IgMissionScript
{
    public IgAutoSpawn[] spawns;
    public IgDestinationPoints[] destinationPoints;
    public IgDestinationPoints removeUnitPoints;

    /// <summary>
    /// Cached result of UpdateSpawnFinished, refreshed before each victory check so victory only
    /// comes after all spawners are done.
    /// </summary>
    [Serialize] bool spawnFinished;
    [Serialize] int lostUnits;

    /// <summary>
    /// Each flag is set once, so the one-third and two-thirds loss dialogs play a single time, also
    /// across a saved game.
    /// </summary>
    [Serialize] bool dialog_lose_1_3;
    [Serialize] bool dialog_lose_2_3;

    [DoNotSerialize]
    public int maxLoseCountEasy = 15;

    [DoNotSerialize]
    public int maxLoseCountNormal = 12;

    [DoNotSerialize]
    public int maxLoseCountHard = 10;

    [DoNotSerialize] public GameObject spawnAnimation;

    /// <summary>
    /// Units already counted as lost, kept until CheckUnitsToDestroy deletes their objects at the
    /// next OnTurnStart.
    /// </summary>
    [Serialize]
    IgUnit[] unitsToDestroy;

    /// <summary>
    /// Получение значения для текущей сложности игры
    /// </summary>
    int maxLoseCount
    {
        get{
            // Difficulties below NORMAL use the easy limit and those above it the hard one, so
            // NORMAL gives 12 with the defaults.
            if(IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty < IgMissionDifficulty.NORMAL) return maxLoseCountEasy;
            if(IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty > IgMissionDifficulty.NORMAL) return maxLoseCountHard;
            return maxLoseCountNormal;
        }
    }

    public override void OnGameEvent(IgGameEvent.Death e)
    {
        base.OnGameEvent(e);

        UpdateSpawnFinished();

        if(spawnFinished && IgSingletonMonoBehaviour<IgGame>.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())){
            Exec(MissionVictory());
        }
    }
    IEnumerator MissionVictory() {
        yield return SimpleVictoryFinal("soma1_dialog6");
    }

    public void OnGameEvent(IgGameEvent.Trigger t)
    {
        if(t.trigger == destinationPoints.Contains(t.trigger as IgDestinationPoints)){
            // The game stays paused by this script until LoseUnit reaches its end and removes the
            // same pause.
            if(t.enter && t.unit.team.isAITeam){
                IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += this;
                RadicalRoutine.Create(LoseUnit(t.unit)).Run();
            }
        }
    }

    public override IEnumerator OnMissionStart()
    {
        IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

        using(new Cutscene(false)){
            CameraEx(new IgCameraZoom(1.0f, 1.0f));

            yield return RandomSkipableDialog("soma1_dialog1");

            // Started without waiting, so the camera sweep below plays while this dialog runs; the
            // routine is awaited at the end of the cutscene.
            RadicalRoutine dialog = Exec(RandomSkipableDialog("soma1_dialog2"));

            IgUnit[] enemies = IgUnit.FindAliveUnitsAITeam();

            IgCameraThread tr = null;
            if(enemies != null && enemies.Length > 0){
                // вычисляем диаметр
                var coords = IgUtils.ArraySlice<IgCoord, IgUnit>(enemies, obj=>true,u=>u.coord);
                int diametrIndex0, diametrIndex1;
                // Picks the two enemies farthest apart by Manhattan distance, so the camera moves
                // from one end of the enemy group to the other.
                IgUtils.ArrayDiameterIndexes<IgCoord, int>(coords, out diametrIndex0, out diametrIndex1, (x,y) => IgCoord.ManhattanDistance(x, y));

                yield return CameraEx(
                    new IgCameraLookAt(enemies[diametrIndex0], 2.0f) &
                    new IgCameraZoom(0,1)
                );

                tr = CameraEx(new IgCameraLookAt(enemies[diametrIndex1], 5.0f));
            }

            yield return dialog;

            // The second camera move may still be running, or may be cancelled, when the dialog
            // ends; only a live one is stopped.
            if(tr != null && !tr.cancel){
                tr.Stop();
            }
        }

        ShowCounterPanel();

        yield return IgGuideDialog.ShowCounterPanel();

        UpdateSpawnFinished();

        ShowTask(IgLocTag.TASK_SOMA1_STOP_PIRATES);

        StartCombat();
    }

    public override IEnumerator OnTurnStart(int turn, IgTeam team)
    {
        // Lost units queued during the previous turn are destroyed first.
        CheckUnitsToDestroy();

        IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission += this;

        if(team.isAITeam){
            // psps was filled on the player's turn, so the AI spawns what the spawn indications
            // showed.
            yield return IgAutoSpawn.SpawnCoroutine(psps, SpawnAnimation, true);
        }else{
            // Prepared one turn ahead so the player sees where units will appear before the AI
            // turn spawns them.
            psps = IgAutoSpawn.PrepareSpawnParameters(turn + 1);
            IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
        }

        UpdateSpawnFinished();
        if(spawnFinished && IgSingletonMonoBehaviour<IgGame>.isInstantiated && AllEnemiesIsDead(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())){
            Exec(MissionVictory());
        }

        // The pause is released before StartTurn, and the waits below hold the hints until saving
        // has finished and the game is idle.
        IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= this;
        StartTurn();

        // ждём окончания всех параллельных рутин
        while(IgSingletonMonoBehaviour<IgGame>.i.needSaveMission) yield return null;
        while(!IgSingletonMonoBehaviour<IgGame>.i.IsIdle(true)) yield return null;

        IgGuideDialog.ShowSpawnIndications(psps);

        IgUnit kam;
        if(IgGuideDialog.CheckKamikadze(out kam)){
            IgGuideDialog.ShowKamikadze(kam, RandomSkipableDialog("soma1_dialog3"));
        }
    }

    IEnumerator SpawnAnimation(IgAutoSpawn autospawn, IgUnit unit, IgCoord endPoind) {
        yield return DefaultSpawnAnimation1(spawnAnimation, unit, endPoind);
    }

    void UpdateSpawnFinished()
    {
        spawnFinished = spawns.All(x => x.isFinishedSpawn);
    }

    IEnumerator LoseUnit(IgUnit unit) {
        unit.InterruptFollowPath();

        IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PullOut(false);
        IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled += this;

        yield return CameraEx(
            new IgCameraLookAt(unit, 1.0f) &
            new IgCameraZoom(0.8f)
        );

        unit.RemoveFromGame();

        int x, y;
        IgSingletonMonoBehaviour<IgGrid>.instance.RemapToUnitGrid(unit.position, out x, out y);
        IgCoord co = new IgCoord(x, y);

        UnitWalk(unit, removeUnitPoints.zone.NearestManhattan(co));

        RadicalRoutine dia = null;
        // Integer form of a fraction check: the count after this loss, lostUnits+1, reaching a
        // third of maxLoseCount. With 12 that is the 4th loss, and the two-thirds check fires at
        // the 8th. If both fire together, only the later dialog is awaited.
        if(!dialog_lose_1_3 && maxLoseCount <= ((lostUnits + 1) * 3)){
            dialog_lose_1_3 = true;
            dia = Exec(RandomSkipableDialog("soma1_dialog4"));
        }
        if(!dialog_lose_2_3 && (maxLoseCount * 2) <= ((lostUnits + 1) * 3)){
            dialog_lose_2_3 = true;
            dia = Exec(RandomSkipableDialog("soma1_dialog5"));
        }

        // говорим что потеряли юнита
        yield return Wait(0.5f);
        
        // lostUnits still holds the old value when the pulse starts and is raised a quarter-second
        // later.
        IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.PulseText(1.0f,1.5f, SetCounterText, maxLoseCount > lostUnits+1 + 1);
        yield return Wait(0.25f);
        lostUnits += 1;
        yield return Wait(0.5f);

        IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.autoPullInDisabled -= this;

        // A unique append keeps the unit from being queued twice if it triggers again.
        IgUtils.ArrayAppendUnique(ref unitsToDestroy, unit);

        if(dia != null){
            yield return dia;
        }

        IgSingletonMonoBehaviour<IgGame>.instance.pauseByMission -= this;

        // если потеряли максимум юнитов - мы проиграли миссию
        if(maxLoseCount <= lostUnits){
            DefeatMissionEnd();
            yield break;
        }

    }

    void SetCounterText()
    {
        // Shows how many more units may be lost without defeat: with maxLoseCount 12 it shows 11
        // when none are lost and 0 when 11 are lost. The clamp keeps the number from going
        // negative.
        int count = maxLoseCount - lostUnits - 1;
        if(count < 0) count = 0;

        IgSingletonMonoBehaviour<IgCombatUI>.instance.SetNewCounterText(count.ToString());
    }

    void CheckUnitsToDestroy()
    {
        if(unitsToDestroy == null || unitsToDestroy.Length == 0) return;

        for(int i = 0; i < unitsToDestroy.Length; ++i){
            Util.DestroyImmediateSafe(unitsToDestroy[i].gameObject);
        }

        // Cleared so the same units are not destroyed again next turn.
        unitsToDestroy = null;
    }

    void ShowCounterPanel()
    {
        IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowCounterPanel(this);
        SetCounterText();
        IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.icons.SetupIcon("COUNTER_UNITS");
    }

    protected override void OnDeserialized()
    {
        base.OnDeserialized();

        // After loading, the counter panel is rebuilt from the restored lostUnits.
        ShowCounterPanel();
    }

    public override object GetMissionResults()
    {
        IgPlayerProfile.MissionResultsSoma1 m = new IgPlayerProfile.MissionResultsSoma1();
        // SAM_Mission_2 reads this back as the soma1 result to size its first spawn.
        m.lostUnits = lostUnits;
        return m;
    }

    /// <summary> Идеальность выполнения миссии [только для выигранных миссий] (лавровый венок в финальной оценке) </summary>
    public override bool IsMissionPerfect()
    {
        return lostUnits == 0;
    }

    /// <summary> Получить максимальную награду в финальной оценке(показ подпиcи "ПОЛНАЯ НАГРАДА") (только для выигранных миссий)</summary>
    public override bool IsMaxReward()
    {
        return lostUnits == 0;
    }

    /// <summary> Показывать ли иконку особых условий(камешек) расширенного описнаия миссии в выборе миссии  </summary>
    public override bool HasSpecialConditions()
    {
        return true;
    }
}
