/*
 * Runs a guided tutorial mission for two player units, Rose and Sunny, as one long coroutine.
 * OnMissionInit spawns both units and prepares the shop. OnMissionStart then runs the stages in a
 * fixed order, from Stage0 to Stage3D; each stage either plays its dialogs, camera moves and
 * guided input, or, when its skip flag is set, puts units and enemies straight into the state that
 * stage would leave behind. Stages control what the player may touch through the static
 * IgTutorialHacks flags, usually calling SetAll and then clearing single block flags, and they
 * pass the shared disabler object to the UI hide and show calls. Game events run alongside the
 * stages: enemy deaths assign loot by kill count, player deaths play a line or fail the mission,
 * and player turn starts set the flag Stage3A waits on. FailMission reloads the checkpoint last
 * stored by Stage2WaitForSquadDeath or Stage3D, or restarts the mission if none was stored.
 */
using UnityEngine;
using System;
using System.Collections;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Tutorial_2 : IgTutorialScript
{
    //=====================================================================================
    // PARMS
    //=====================================================================================

    public int skip;

    /// <summary>
    /// Kill count that OnGameEvent(Death) builds the last drops around. With a chest pending, kill
    /// victims-1 carries the remaining money and kill victims carries the chest; with no chest,
    /// kill victims carries the money. Kills beyond this count drop random money, which is added to
    /// the reward.
    /// </summary>
    [SerializeField] int victims = 11;

    /// <summary>
    /// Both player units are spawned from these in OnMissionInit, before the combat starts.
    /// </summary>
    [SerializeField] IgSpawn    spawn_sunny;
    [SerializeField] IgSpawn    spawn_rose;
    /// <summary>
    /// Item id that OnMissionInit adds to the shop. startMoney prices it, the Stage3C loop repeats
    /// until Sunny carries an item with this id, and WaitUseStimulator waits for its effect on
    /// Sunny.
    /// </summary>
    [SerializeField] string     itemForSunny = "i_stimulator";
    /// <summary>
    /// Added only as a viewable shop entry, through AddViewShopItem.
    /// </summary>
    [SerializeField] string     itemForRose = "i_adrenaline";

    /// <summary>
    /// Activated in Stage1A as Rose's target; Stage1C waits for the user to move Rose onto it, and
    /// the skip branch deactivates it and places Rose there instead.
    /// </summary>
    [SerializeField] IgWaypoint waypoint_1_a; // Go for free voctims
    /// <summary>
    /// Its cell is the only selectable cell in Stage1C and Stage1D, and the guide arrow is placed
    /// on it.
    /// </summary>
    [SerializeField] Transform  waypoint_1_b; // Free Vicims
    /// <summary>
    /// Sunny's target in Stage1D; the Stage1D skip branch places Sunny here.
    /// </summary>
    [SerializeField] IgWaypoint waypoint_1_c; // Sunny free area

    /// <summary>
    /// waypoint3a and waypoint3b are mapped to grid coordinates, and SelectsBestRows splits them
    /// between Sunny and Rose in Stage3A.
    /// </summary>
    [SerializeField] Transform  waypoint3a; // stay point 
    [SerializeField] Transform  waypoint3b; // stay point
    /// <summary>
    /// Stage3A points the camera here while the third wave walks in.
    /// </summary>
    [SerializeField] Transform  waypoint3c; // look at point
    /// <summary>
    /// waypoint3f and waypoint3g are activated together in Stage3D; each is deactivated once either
    /// unit stands on its coordinate.
    /// </summary>
    [SerializeField] IgWaypoint waypoint3f;
    [SerializeField] IgWaypoint waypoint3g;

    [SerializeField] Transform  campoint_1; // WATCH TO ENENEMIES
    [SerializeField] Transform  campoint_2; // WATCH TO FREE VICTIMS

    /// <summary>
    /// First wave, spawned in Stage0 in two pairs. Stage1C waits until both shotgun units have zero
    /// armor, and Stage1D waits until all four are dead.
    /// </summary>
    [SerializeField] IgSpawn    spawn_a_assault_1;
    [SerializeField] IgSpawn    spawn_a_assault_2;
    [SerializeField] IgSpawn    spawn_a_shotgun_1;
    [SerializeField] IgSpawn    spawn_a_shotgun_2;

    /// <summary>
    /// Unlocked and opened before each wave spawns and closed after it, except in Stage3A, which
    /// opens it and leaves it open.
    /// </summary>
    [SerializeField] IgDoor     stage2Door;

    /// <summary>
    /// Paired by index with waypointsB and movepointsB, so both of those arrays need at least
    /// spawnsB.Length entries.
    /// </summary>
    [SerializeField] IgSpawn[]      spawnsB;
    [Serialize]
    [SerializeField] IgDoor         spawnsBDoor;
    [SerializeField] Transform[]    waypointsB;
    [SerializeField] Transform[]    movepointsB;

    /// <summary>
    /// Paired by index with waypointsC in Stage3A.
    /// </summary>
    [SerializeField] IgSpawn[]      spawnsC;
    [SerializeField] Transform[]    waypointsC;

    [SerializeField] Transform      waypoint_a_assault_1;
    [SerializeField] Transform      waypoint_a_assault_2;
    [SerializeField] Transform      waypoint_a_shotgun_1;
    [SerializeField] Transform      waypoint_a_shotgun_2;

    /// <summary>
    /// Stage3D ends on a player turn once both Rose's and Sunny's coordinates pass zone2.Check.
    /// </summary>
    [DoNotSerialize][SerializeField] IgZone     zone2;

    /// <summary>
    /// Optional; CreateArrowObject returns null when it is not set.
    /// </summary>
    [DoNotSerialize][SerializeField] GameObject arrowPrefab;

    /// <summary>
    /// Recomputed on every read as the retransport price of itemForSunny for the "CHA_Machinegun_1"
    /// id. Stage3C shows this amount above Rose and then grants it to the profile.
    /// </summary>
    int startMoney
    {
        get
        {
            return IgTransportItem.CalculateRetransportPrice(null, itemForSunny, "CHA_Machinegun_1");
        }
    }

    /// <summary>
    /// Cleared in OnMissionInit when the mission is already complete. When it is null or empty,
    /// both the death loot and the final reward fall back to money only.
    /// </summary>
    [SerializeField][Serialize] string lootChest = "chest_brown";
    /// <summary>
    /// Base money of the final reward. It is also the start value from which the last money drop
    /// deducts lootMoneyPerVictim for each earlier kill.
    /// </summary>
    [SerializeField] int lootMoney = 9000;
    [SerializeField] int lootMoneyPerVictim = 1000;

    /// <summary>
    /// Played once in Stage0, after the opening dialog.
    /// </summary>
    [SerializeField] AudioSource alarm;

    //=====================================================================================
    // VARIABLES
    //=====================================================================================

    [Serialize] IgUnit sunny;
    /// <summary>
    /// Together with sunny, the two player units. They are spawned once in OnMissionInit and read
    /// by every stage, by IsCommandAlive and by the death and turn handlers.
    /// </summary>
    [Serialize] IgUnit rose;

    /// <summary>
    /// First-wave enemies, spawned in Stage0; Stage1D kills them directly in its skip branch.
    /// </summary>
    [Serialize] IgUnit a_assault_1;
    [Serialize] IgUnit a_assault_2;
    [Serialize] IgUnit a_shotgun_1;
    [Serialize] IgUnit a_shotgun_2;

    /// <summary>
    /// unitsB is allocated in SpawnStage2Enemies to spawnsB.Length. ClearAPStage2 and
    /// Stage2AllEnemiesDead iterate it, so they are only called after that wave has spawned.
    /// </summary>
    [Serialize] IgUnit[]    unitsB;
    [Serialize] IgUnit[]    unitsC;

    /// <summary>
    /// Number of AI-team deaths so far; OnGameEvent(Death) increments it before choosing the loot.
    /// </summary>
    [Serialize] int victimsCount;
    /// <summary>
    /// Sum of the random money dropped by kills past victims, added to lootMoney when the reward is
    /// built.
    /// </summary>
    [Serialize] int addLootMoney;

    /// <summary>
    /// Save string captured by SaveCheckpoint; FailMission writes it back into the data store
    /// before trying to continue from it.
    /// </summary>
    [Serialize] string checkpointData;
    /// <summary>
    /// OnTurnStart sets it for the player team. Stage3A clears it before advancing the turn, so it
    /// waits for the next player turn rather than an earlier one.
    /// </summary>
    [DoNotSerialize] bool turnIsStarted;

	/// <summary>
	/// Arrow shared by ShowSkillArrow and HideSkillArrow; ShowSkillArrow does nothing while this is
	/// set.
	/// </summary>
	[DoNotSerialize] IgTutorialScript.IntantiatedPrefab skillArrow;

    /// <summary>
    /// One object passed as the key to each hide or disable call and to the matching show or enable
    /// call on the combat UI.
    /// </summary>
    object disabler = new object();

    [Serialize] IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

    //=====================================================================================
    // INIT
    //=====================================================================================

    public override IEnumerator OnMissionInit()
    {
        // Registers this script in IgGame.i.blockStatistics, with itself as the entry.
        IgGame.i.blockStatistics += this;
        
        // Each null check guards the next dereference. If the profile already marks this mission
        // complete, the chest is dropped from both the death loot and the reward.
        if (IgGame.i.missionParams != null &&
            IgGame.i.missionParams.mission != null &&
            IgPlayerProfile.i.IsMissionComplete(IgGame.i.missionParams.mission.ident))
        {
            lootChest = null;
        }

        // Paired with SwitchToMain after the last stage in OnMissionStart.
        IgPlayerProfile.i.SwitchToTutorial();
        // Rose's item is added only for viewing, while Sunny's item becomes a real shop item that
        // Stage3C guides the user to buy.
        IgPlayerProfile.i.AddViewShopItem(itemForRose, false, true, false);
        IgPlayerProfile.i.AddShopItem(itemForSunny);

        rose    = IgCombat.i.SpawnUnit(spawn_rose);
        sunny   = IgCombat.i.SpawnUnit(spawn_sunny);

        // Returns null rather than a running coroutine, so initialization takes no frames.
        return null;
    }

    public override IEnumerator OnMissionStart()
    {
        // Hides the counter panel, unit HUD, main panel and notifications and turns AI off before
        // any stage runs; Stage0 and Stage1A show parts again using the same disabler.
        IgCombatUI.instance.HideCounterPanel(this);

        IgAi.i.enableAi = false;

        IgGame.i.combat.demoMode = false;

        IgTutorialHacks.SetAll();

        IgTutorialHacks.BlockAllCellsInfo(true);
        IgTutorialHacks.blockToolTips = true;
        IgTutorialHacks.blockShop = true;

        IgTutorialHacks.hideButtonUnitSkillB = true;

        IgCombatUI.i.TaskPanel.autoPullInDisabled += disabler;
        IgCombatUI.i.HideUnitHUD(disabler);
        IgCombatUI.i.HideMainPanel(disabler);

        IgCombatUI.instance.Notification.Disable(disabler);

        StartCombat();
        // Waits two frames after StartCombat before the first stage runs.
        yield return null; yield return null; // HACK
        
        // Этап 0 - Rose и Sunny видят неходяящую группу противников.


        yield return Stage0(skip-- > 0);// Стадия 0 - Просто диалог со страхом теров
        yield return Stage1A(skip-- > 0);// Учим пользоваться прицелом, отступать
        yield return Stage1B(skip-- > 0);// Используем Азура для разведки пути.
        yield return Stage1C(skip-- > 0);// Сбивают противники Азура прицелом
        yield return Stage1D(skip-- > 0);// Заходит отряд с гранатометчиком

        // Stage2A needs the player's turn, so this waits out any AI turn left by Stage1D.
        while (IgCombat.i.turnTeam.isAITeam)
        {
            yield return null;
        }

        yield return Stage2A(skip-- > 0);
        yield return Stage2B(skip-- > 0);
        yield return Stage2C(skip-- > 0);

        yield return Stage2WaitForSquadDeath(skip-- > 0);

        yield return Stage3A(skip-- > 0);// Быстрое перенаправление Розы и Санни чтоб видеть "Поясняхи"
        yield return Stage3C(skip-- > 0);
        yield return Stage3D(skip-- > 0);// Alpha Roach, шутим с ним

        // Switches back to the main profile before the reward is built; the checkpoint and failure
        // paths do not reach this line.
        IgPlayerProfile.i.SwitchToMain();

        IgGame.i.reward = new IgGame.Reward();
        // addLootMoney holds the random drops from kills past victims, so extra kills raise the
        // final payout.
        IgGame.i.reward.lootMoney = lootMoney + addLootMoney;
        IgGame.i.reward.lootChest = lootChest;
        IgGame.i.reward.place = -1;        
        IgGame.i.reward.RoundMoney();

        // Notifications are re-enabled and the mission stopped only after the victory state has
        // finished.
        yield return StopCombat(IgGameState.VICTORY);

        IgCombatUI.instance.Notification.Enable(disabler);
        StopMission();
    }

    /// <summary>
    /// Unlocks and opens the door, then yields one frame at a time until it reports isOpen, so
    /// callers can spawn units knowing the way is open.
    /// </summary>
    IEnumerator OpenDoorUnlock(IgDoor door)
    {
        door.Unlock();
        door.Open();
        while (!door.isOpen)
        {
            yield return null;
        }
    }

    IEnumerator Stage0(bool _skip)
    {
        IgTutorialHacks.SetAll();

        if (!_skip)
        {
            // The alarm and the pause run only in the non-skip path; the skip path just snaps the
            // camera.
            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_0);
            alarm.Play();
            yield return Wait(1.5f);
        }

        if (!_skip)
        {
            // The & operator joins the look and the zoom so both run over the same 3 seconds.
            CameraEx(
                new IgCameraLookAt(campoint_1, 3f) & new IgCameraZoom(0.2f, 3f));
            yield return Wait(1.5f);
        }
        else
        {
            CameraEx(
                new IgCameraLookAt(campoint_1, 0f));
        }

        // Both doors open before the spawns, so walking units are not blocked; they close again
        // only after all four enemies are in place.
        yield return OpenDoorUnlock(stage2Door);
        yield return OpenDoor(spawnsBDoor);

        // Enemies come in two pairs. In normal play the first pair starts walking one second
        // before the second pair spawns; the skip path places every unit on its waypoint at once.
        a_assault_1     = IgCombat.i.SpawnUnit(spawn_a_assault_1);
        a_shotgun_1     = IgCombat.i.SpawnUnit(spawn_a_shotgun_1);

        if (!_skip)
        {
            UnitWalk(a_assault_1, IgGrid.i.RemapToCoord(waypoint_a_assault_1.position));
            UnitWalk(a_shotgun_1, IgGrid.i.RemapToCoord(waypoint_a_shotgun_1.position));

            yield return Wait(1.0f);
        }
        else
        {
            a_assault_1.SetupPositionAligned(waypoint_a_assault_1.position);
            a_shotgun_1.SetupPositionAligned(waypoint_a_shotgun_1.position);
        }

        a_assault_2     = IgCombat.i.SpawnUnit(spawn_a_assault_2);
        a_shotgun_2     = IgCombat.i.SpawnUnit(spawn_a_shotgun_2);

        if (!_skip)
        {
            UnitWalk(a_assault_2, IgGrid.i.RemapToCoord(waypoint_a_assault_2.position));
            UnitWalk(a_shotgun_2, IgGrid.i.RemapToCoord(waypoint_a_shotgun_2.position));

            // Waits until all walks finish before turning all four enemies toward Rose.
            yield return WaitForIdle();

            a_assault_1.FaceTarget(rose.position);
            a_assault_2.FaceTarget(rose.position);
            a_shotgun_1.FaceTarget(rose.position);
            a_shotgun_2.FaceTarget(rose.position);
        }
        else
        {
            a_assault_2.SetupPositionAligned(waypoint_a_assault_2.position);
            a_shotgun_2.SetupPositionAligned(waypoint_a_shotgun_2.position);
        }

        yield return CloseDoor(spawnsBDoor);
        stage2Door.Close();
        // Brings back the main panel, unit actions and effect signs that OnMissionStart hid, using
        // the same disabler.
        IgCombatUI.i.ShowMainPanel(disabler);
        IgCombatUI.i.ShowUnitActions(disabler);
        IgCombatUI.i.ShowUnitEffectSigns(disabler);

        if (!_skip)
        {
            yield return TutorialDialogWithContinue(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_2);
        }
    }

    IEnumerator Stage1A(bool _skip)
    {
        IgTutorialHacks.SetAll();

        IgCombatUI.i.ShowUnitStates(disabler);
        IgTutorialHacks.blockEnemySelector = false;

        // Stores the current zoom so the camera can return to it after the close-ups at zoom 1.0.
        var normZoom = IgCamera.i.state.zoom;
        var closeZoom = 1.0f;
        if (!_skip)
        {
            // Highlights each shotgun enemy in turn while the camera closes in, then clears the
            // selection before the dialog.
            IgCombatUI.i.SelectEnemy(a_shotgun_2, false);
            yield return CameraEx(
                new IgCameraLookAt(a_shotgun_2, 1f) & new IgCameraZoom(closeZoom, 1f));
            yield return Wait(1.0f);

            IgCombatUI.i.SelectEnemy(a_shotgun_1, false);
            yield return CameraEx(
                new IgCameraLookAt(a_shotgun_1, 1f));
            yield return Wait(1.0f);

            IgCombatUI.i.SelectEnemy(null, false);

            yield return TutorialDialogWithContinue(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_3);

            CameraEx(
                new IgCameraLookAt(rose) & new IgCameraZoom(normZoom));
            // Первая Тень показывает на список скилов

            IgTutorialScript.IntantiatedPrefab pref1 = TutorialPrefab("Tutorial_Arrow_Right", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(false, IgSkill.Type.SecondaryA));
            yield return ShowSkillInfo(false, IgSkill.Type.SecondaryA);
            yield return TutorialDialogWithContinue(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_4);
            yield return Wait(0.5f);
            DestroyTutorialPrefab(pref1);

            // Both branches activate waypoint_1_a, because Stage1C waits on it or deactivates it.
            waypoint_1_a.Activate();

            CameraEx(
                new IgCameraLookAt(waypoint_1_a));
            yield return TutorialDialogWithContinue(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_5);
            yield return Wait(0.5f);

            CameraEx(
                new IgCameraLookAt(waypoint_1_b));
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_5_2);

            ShowTask(IgLocTag.TASK_TUTORIAL2_1); // Podobrat vseh laidi

            yield return Wait(0.5f);
        }
        else
        {
            waypoint_1_a.Activate();
        }

        // Runs in both branches, so later stages always have path, cell and attack-range info
        // unblocked.
        IgTutorialHacks.blockAllyPathInfo = false;
        IgTutorialHacks.blockCellsInfo = false;
        IgTutorialHacks.blockAttackRange = false;
    }
    
    /// <summary>
    /// Called every frame. It destroys the arrow when it should be hidden, and creates one pointing
    /// at skill B when it should be shown and none exists; it does nothing when the arrow already
    /// matches the request.
    /// </summary>
    void UpdateSkillArrow(bool show, ref GameObject pref)
    {
        if (pref != null && !show)
        {
            IgUtils.SafeDestroy(ref pref);
        }
        else
        if (pref == null)
        {
            if (show)
            {
                // If the skill B button cannot be found yet, no arrow is made; pref stays null, so
                // the next frame's call tries again.
                if (FindSkillButton(true, IgSkill.Type.SecondaryB) < 0)
                {
                    return;
                }

                pref = CreateTutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB));
            }
        }
    }

    /// <summary>
    /// Frames the freed victims, shows two guide prefabs during Rose's dialog, then selects Rose
    /// and hands the camera to the user.
    /// </summary>
    IEnumerator Stage1B(bool _skip)
    {
        const float closeZoom = 1.0f;
        if (!_skip)
        {
            yield return Wait(1.0f);
        
            yield return CameraEx(
                new IgCameraLookAt(campoint_2, 1f) & new IgCameraZoom(closeZoom, 1f));

            IgTutorialScript.IntantiatedPrefab pref1 = TutorialPrefab("Tutorial2_01_1", IgTutorialScript.IntantiatedPrefab.Parent.MainUI);
            IgTutorialScript.IntantiatedPrefab pref2 = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", IgCombatUI.i.UnitActions.allyButton.ap.transform.position + Vector3.forward * -0.1f);
            
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_6);

            DestroyTutorialPrefab(pref1);
            DestroyTutorialPrefab(pref2);

            IgCombatUI.i.SelectUnit(rose);

            yield return IgCamera.i.StopThreads().AddThread(
                new IgCameraZoom(0, 1f));

            // A Lerp factor of 0.75 aims at the point three quarters of the way from campoint_2 to
            // waypoint_1_a.
            yield return IgCamera.i.StopThreads().AddThread(
                new IgCameraLookAt(Vector3.Lerp(campoint_2.position, waypoint_1_a.transform.position, 0.75f), 1f));

            // Copies the current zoom into userZoom, so user control starts at the zoom the
            // scripted moves left behind.
            IgCamera.i.common.userZoom = IgCamera.i.state.zoom;

            IgCamera.i.StopThreads().AddThread(
                new IgCameraUserControl());
        }
        else
        {
            IgCombatUI.i.SelectUnit(rose);
        }

    }

    /// <summary>
    /// True only while both player units are alive; the squad-death and Stage3C and Stage3D gates
    /// depend on it.
    /// </summary>
    bool IsCommandAlive()
    {
        return rose.alive && sunny.alive;
    }

    /// <summary>
    /// Guides Rose to waypoint_1_a, then requires the user to target the waypoint_1_b cell and use
    /// skill A until both shotgun units have zero armor.
    /// </summary>
    IEnumerator Stage1C(bool _skip)
    {
        if (!_skip)
        {

            ShowTaskIfNeed(IgLocTag.TASK_TUTORIAL2_1); // Podobrat vseh laidi 

            yield return WaitUserMoveToPoint(rose, waypoint_1_a);
            
            GameObject arr = CreateArrowObject(waypoint_1_b.position);

            IgCoord cell = IgGrid.i.RemapToCoord(waypoint_1_b.position);

            // Unblocks cell selection but limits it to this one cell, so targetCell can only ever
            // match it.
            IgTutorialHacks.blockCellSelect = false;
            IgTutorialHacks.selectableCell = cell;

            yield return IgCamera.i.StopThreads().AddThread(
                new IgCameraLookAt(waypoint_1_b, 1f));

            IgCamera.i.StopThreads().AddThread(
                new IgCameraUserControl());

            while (IgCombat.i.targetCell != cell)
            {
                yield return null;
            }

            IgTutorialHacks.SetAll();
            IgTutorialHacks.blockUnitSkillA = false;
            ShowSkillArrow();

            // Also waits for CanProcessStage, so the stage ends only after animations and camera
            // retargeting settle and while the game is not paused.
            while (!CanProcessStage()|| (a_shotgun_1.actualArmor != 0 || a_shotgun_2.actualArmor != 0))
            {
                yield return null;
            }

            IgTutorialHacks.SetAll();
            
            HideSkillArrow();
            IgUtils.SafeDestroy(ref arr);
            TaskComplete(); // Переход завершен. 
        }
        else
        {
            waypoint_1_a.Deactivate();

            rose.SetupPositionAligned(waypoint_1_a.transform.position);

            // The skip path sets the armor state directly to the end result the normal path waits
            // for.
            a_shotgun_1.stateArmor = 0;
            a_shotgun_2.stateArmor = 0;
        }
    }

    /// <summary>
    /// The game must be idle, with camera retargeting included in that check, and not paused; every
    /// guided wait loop here checks it.
    /// </summary>
    static bool CanProcessStage()
    {
        return IgGame.i.IsIdle(log: false, checkCameraRetargeting: true) && !IgGame.i.isPaused;
    }

    void ShowSkillArrow()
    {
        if (skillArrow != null)
        {
            return;
        }
        // The arrow is placed at skill A's button position for the currently shown unit.
        skillArrow = TutorialPrefab("Tutorial_Arrow_Right", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(false, IgSkill.Type.SecondaryA));
        
    }

    void HideSkillArrow()
    {
        // Clearing the field after destroying the prefab lets a later ShowSkillArrow create a new
        // arrow.
        DestroyTutorialPrefab(skillArrow);
        skillArrow = null;
    }

    /// <summary>
    /// Releases only skill B, unit selection, camera movement and zoom, and the ally swipe button;
    /// every other block flag keeps its value.
    /// </summary>
    static void FreeUserSkillB()
    {
        IgTutorialHacks.blockUnitSkillB = false;
        IgTutorialHacks.blockUnitSelect = false;
        IgTutorialHacks.blockCameraMove = false;
        IgTutorialHacks.blockCameraZoom = false;
        IgTutorialHacks.blockAllyUnitsSwipeButton = false;
    }

    /// <summary>
    /// Releases selection, camera, movement, cell selection, the unit tap buttons and
    /// move-by-buttons, but not attacks or skills.
    /// </summary>
    static void FreeUserMove()
    {
        IgTutorialHacks.blockUnitSelect = false;
        IgTutorialHacks.blockCameraMove = false;
        IgTutorialHacks.blockCameraZoom = false;

        IgTutorialHacks.blockUnitMove = false;
        IgTutorialHacks.blockCellSelect = false;

        IgTutorialHacks.blockAllyUnitsSwipeButton = false;
        IgTutorialHacks.blockAllyUnitTapButton = false;
        IgTutorialHacks.blockAllyUnitDoubleTapButton = false;
        IgTutorialHacks.blockEnemyUnitTapButton = false;
        IgTutorialHacks.blockEnemyUnitDoubleTapButton = false;

        IgTutorialHacks.blockInterruptFollow = false;
        IgTutorialHacks.blockMoveByButtons = false;
    }

    /// <summary>
    /// FreeUserMove plus attacks, both skills, return fire and ally auto-select;
    /// Stage2WaitForSquadDeath uses it to give full control.
    /// </summary>
    static void FreeUserAction()
    {
        FreeUserMove();

        IgTutorialHacks.blockUnitAttack = false;
        IgTutorialHacks.blockUnitSkillA = false;
        IgTutorialHacks.blockUnitSkillB = false;
        IgTutorialHacks.blockReturnFire = false;
        IgTutorialHacks.blockAutoSelectAlly = false;
    }

    /// <summary>
    /// Repeats the Stage1C pattern with Sunny, then waits until all four first-wave enemies are
    /// dead before spawning the second wave and passing turns.
    /// </summary>
    IEnumerator Stage1D(bool _skip)
    {
        if (!_skip)
        {
            IgCombatUI.i.SelectUnit(sunny);

            // marker2
            waypoint_1_c.Activate();
            CameraEx(new IgCameraLookAt(waypoint_1_c));

            IgTutorialScript.IntantiatedPrefab pref1 = TutorialPrefab("Tutorial_Arrow_Right", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(false, IgSkill.Type.SecondaryA));
            yield return ShowSkillInfo(false, IgSkill.Type.SecondaryA);
            yield return TutorialDialogWithContinue(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_9);

            yield return Wait(0.5f);
            
            DestroyTutorialPrefab(pref1);
            CameraEx(new IgCameraLookAt(waypoint_1_b));

            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_9_2);

            ShowTask(IgLocTag.TASK_TUTORIAL2_3); // Первый тик таверны. Отступи за азуром.

            yield return Wait(0.5f);

            yield return CameraEx(new IgCameraLookAt(sunny));
            
            yield return WaitUserMoveToPoint(sunny, waypoint_1_c);
            
            GameObject arr = CreateArrowObject(waypoint_1_b.position);

            IgCoord cell = IgGrid.i.RemapToCoord(waypoint_1_b.position);

            IgTutorialHacks.blockCellSelect = false;
            IgTutorialHacks.selectableCell = cell;

            while (IgCombat.i.targetCell != cell)
            {
                yield return null;
            }

            IgTutorialHacks.SetAll();
            IgTutorialHacks.blockUnitSkillA = false;
            ShowSkillArrow();

            // Continues only when the game can process the stage and none of the four first-wave
            // enemies is alive.
            while (!CanProcessStage() || (
                    a_shotgun_1.alive ||
                    a_shotgun_2.alive ||
                    a_assault_1.alive ||
                    a_assault_2.alive))
            {
                yield return null;
            }

            IgTutorialHacks.SetAll();

            HideSkillArrow();
            IgUtils.SafeDestroy(ref arr);
            TaskComplete(); // Переход завершен.
        }


        if (!_skip)
        {
            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_11);

            yield return SpawnStage2Enemies(_skip);

            // In normal play the user ends the turn and AutoNextTurn follows; the skip path calls
            // AutoNextTurn twice instead of waiting for the user.
            yield return WaitUserEndTurn(skipAiRoundTrip:true);

            // возможность выжить в первом раунде
            yield return AutoNextTurn();
        }
        else
        {
            IgCombatUI.i.SelectUnit(sunny);
            sunny.SetupPositionAligned(waypoint_1_c.transform.position);
            // Kills the first wave with DieReason.Skip, so the skip path ends in the same state as
            // the normal path before the second wave spawns.
            a_shotgun_1.Kill(IgUnit.DieReason.Skip);
            a_shotgun_2.Kill(IgUnit.DieReason.Skip);
            a_assault_1.Kill(IgUnit.DieReason.Skip);
            a_assault_2.Kill(IgUnit.DieReason.Skip);

            yield return SpawnStage2Enemies(_skip);

            yield return AutoNextTurn();
            yield return AutoNextTurn();
        }
    }

    /// <summary>
    /// Spawns each spawns[i] into units[i]. In normal play each unit walks to waypoints[i] and the
    /// method waits for idle at the end; with _skip each unit is placed there at once. units and
    /// waypoints need at least spawns.Length entries.
    /// </summary>
    IEnumerator SpawnEnemies(bool _skip, IgSpawn[] spawns, Transform[] waypoints, IgUnit[] units)
    {
        for (int i = 0; i < spawns.Length; ++i)
        {
            units[i] = IgCombat.i.SpawnUnit(spawns[i]);

            if (!_skip)
            {
                UnitWalk(units[i], IgGrid.i.RemapToCoord(waypoints[i].position));

                // Pauses one second after each odd index, so units walk out in pairs: with 4
                // spawns, units 0 and 1 start, a 1 s wait follows, then 2 and 3 start and another
                // 1 s wait follows.
                if (i > 0 && (i & 1) == 1)
                {
                    yield return Wait(1.0f);
                }
            }
            else
            {
                units[i].SetupPositionAligned(waypoints[i].position);
            }
        }

        if (!_skip)
        {
            yield return WaitForIdle();
        }
    }


    IEnumerator SpawnStage2Enemies(bool _skip)
    {
        // Buries the first wave's bodies before the new wave walks in.
        IgGame.i.BuryAllDeadBodies();

        if (!_skip)
        {
            yield return WaitForIdle();

            yield return IgCamera.i.StopThreads().AddThread(
                new IgCameraLookAt(waypoint_1_b, 1f));
        }

        yield return OpenDoorUnlock(stage2Door);

        yield return OpenDoor(spawnsBDoor);

        // Allocated fresh here, so unitsB always matches spawnsB in length.
        unitsB = new IgUnit[spawnsB.Length];
        yield return SpawnEnemies(_skip, spawnsB, waypointsB, unitsB);

        yield return CloseDoor(spawnsBDoor);
        stage2Door.Close();

        // Sets the new wave's action points to zero right after it spawns.
        ClearAPStage2();
    }

    /// <summary>
    /// Teaches Rose's skill B. The task ends when the visibility node at Rose's coordinate becomes
    /// locked; the skip path uses the skill directly on Rose's coordinate.
    /// </summary>
    IEnumerator Stage2A(bool _skip)
    {
        IgCombatUI.i.SelectUnit(rose);

        IgCamera.i.StopThreads().AddThread(new IgCameraUserControl()); // HotFix;


        if (!_skip)
        {
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_13);

            FreeUserSkillB();
            IgTutorialHacks.hideButtonUnitSkillB = false;
            // Stops the user from switching units while the arrow points at Rose's skill;
            // BlockChangeUnit(false) releases it after the dialog.
            BlockChangeUnit(true);
            yield return null;
            // Тень указывает на скил маркера
            IgTutorialScript.IntantiatedPrefab pref2 = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB));

            yield return ShowSkillInfo(true, IgSkill.Type.SecondaryB);
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_12B);
            yield return Wait(0.5f);
            DestroyTutorialPrefab(pref2);

            BlockChangeUnit(false);

            ShowTask(IgLocTag.TASK_TUTORIAL2_4); // Пометь зону.

            GameObject pref = null;
            // The node index is looked up once at Rose's current coordinate, and the loop polls it
            // every frame.
            int nodeId = IgGame.i.visibility.FindNodeIndexAt(rose.coord);
            while (!IgGame.i.visibility.IsNodeLocked(nodeId))
            {
                // Skill B is blocked and its button hidden whenever another ally is active, so the
                // skill can only be used as Rose, and the arrow follows the same state.
                var actived = IgCombat.i.activeAlly == rose;
                IgTutorialHacks.blockUnitSkillB     = !actived;
                IgTutorialHacks.hideButtonUnitSkillB= !actived;
                UpdateSkillArrow(actived, ref pref);
                yield return null;
            }

            TaskComplete(); // Задача выполнена

            IgUtils.SafeDestroy(ref pref);

            IgTutorialHacks.SetAll();
            yield return Wait(1.5f);
        }
        else
        {
            IgCombat.i.TryUseSkill(rose.parms.secondaryB, rose, rose.coord);
        }

        // Runs in both branches, so skill B's button stays visible after this stage.
        IgTutorialHacks.hideButtonUnitSkillB = false;
    }

    /// <summary>
    /// The same value is written to all three flags that allow switching units.
    /// </summary>
    static void BlockChangeUnit(bool block)
    {
        IgTutorialHacks.blockUnitSelect = block;
        IgTutorialHacks.blockAllyUnitsSwipeButton = block;
        IgTutorialHacks.blockAllyUnitTapButton = block;
    }

    /// <summary>
    /// Teaches Sunny's skill B. The loop ends when Sunny has no action points left, and skill B is
    /// usable only while Sunny is the active ally.
    /// </summary>
    IEnumerator Stage2B(bool _skip)
    {

        IgCombatUI.i.SelectUnit(sunny);


        if (!_skip)
        {
            FreeUserSkillB();
            BlockChangeUnit(true);

            // Тень указывает на скилы Санни. Включить файрвол.
            IgTutorialScript.IntantiatedPrefab pref1 = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(true, IgSkill.Type.SecondaryB));

            yield return ShowSkillInfo(true, IgSkill.Type.SecondaryB);
            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_13_2);
            yield return Wait(0.5f);

            DestroyTutorialPrefab(pref1);

            BlockChangeUnit(false);

            ShowTask(IgLocTag.TASK_TUTORIAL2_9); // Включите Файрвол.

            GameObject pref = null;
            // Action points are the completion signal here, not a specific skill event.
            while (sunny.ap != 0)
            {
                var actived = IgCombat.i.activeAlly == sunny;
                IgTutorialHacks.blockUnitSkillB = !actived;
                UpdateSkillArrow(actived, ref pref);
                yield return null;
            }

            TaskComplete(); // Задача выполнена

            IgUtils.SafeDestroy(ref pref);

            IgTutorialHacks.SetAll();

            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_14H);
        }
        else
        {
            IgCombat.i.TryUseSkill(sunny.parms.secondaryB, rose, rose.coord);
        }
    }

    /// <summary>
    /// After the turn passes, the second wave moves to movepointsB. The wave's action points are
    /// cleared before and after one automatic turn, then AI is enabled and any effect from Rose's
    /// skill B is finished.
    /// </summary>
    IEnumerator Stage2C(bool _skip)
    {
        if (!_skip)
        {
            yield return WaitUserEndTurn(skipAiRoundTrip: true);
        }
        else
        {
            yield return AutoNextTurn();
        }

        // movepointsB is indexed in step with unitsB, so it needs at least as many entries.
        for (int i = 0; i < unitsB.Length; ++i)
        {
            if (!_skip)
            {
                UnitWalk(unitsB[i], IgGrid.i.RemapToCoord(movepointsB[i].position));
            }
            else
            {
                unitsB[i].SetupPositionAligned(movepointsB[i].position);
            }
        }

        if (!_skip)
        {
            yield return WaitForIdle();
        }

        ClearAPStage2();

        yield return AutoNextTurn();

        // Cleared again after AutoNextTurn, so the wave still has zero action points when AI is
        // switched on.
        ClearAPStage2();
        IgAi.i.enableAi = true;

        // Finishes the effect only if GetSkillEffect found one; a null result skips the call.
        var effect = IgCombat.i.GetSkillEffect(rose.parms.secondaryB);
        if (effect != null)
        {
            IgCombat.i.FinishSkillEffect(effect);
        }
    }

    /// <summary>
    /// Sets every unit in unitsB to zero action points.
    /// </summary>
    void ClearAPStage2()
    {
        // Скип действий
        foreach (IgUnit unit in unitsB)
        {
            unit.SetupActionPoints(0);
        }
    }

    /// <summary>
    /// Uses visualAlive rather than alive, so a unit still counts until it is visually dead. An
    /// empty unitsB returns true.
    /// </summary>
    bool Stage2AllEnemiesDead()
    {
        foreach (IgUnit unit in unitsB)
        {
            if (unit.visualAlive)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Stores a checkpoint first, so a later failure reloads to the start of this fight. It then
    /// gives the user full control until the second wave is dead with both player units alive.
    /// </summary>
    IEnumerator Stage2WaitForSquadDeath(bool _skip)
    {
        yield return SaveCheckpoint();

        IgTutorialHacks.blockToolTips = false;

        if (!_skip)
        {
			ShowTask(IgLocTag.TASK_TUTORIAL2_2); // Уничтожте группу врага.
			
            FreeUserAction();

            IgTutorialHacks.blockNextTurn = false;

            // Even with every enemy dead, the loop keeps waiting while either Rose or Sunny is
            // dead.
            while (!Stage2AllEnemiesDead() || !IsCommandAlive())
            {
                yield return null;
            }
            TaskComplete(); // Задание выполнено
            
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_15);
            yield return TutorialDialog(IgMissionScript.bucketDlg, IgLocTag.DLG_TUTORIAL2_17);
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_18);

            // AI is turned off before the end-of-turn wait; Stage3A then runs on the AI turn,
            // which the Stage3D loop advances itself while AI stays off.
            IgAi.i.enableAi = false;

            yield return WaitUserEndTurn(skipAiRoundTrip: true);
        }
        else
        {
            foreach (IgUnit unit in unitsB)
            {
                unit.Kill(IgUnit.DieReason.Skip);
            }

            IgAi.i.enableAi = false;

            yield return AutoNextTurn();
        }
    }

    /// <summary>
    /// Returns whether two integer ranges overlap by more than an endpoint; the endpoints of each
    /// range are sorted first. Example: (5,2) and (5,8) become [2,5] and [5,8], and 5 &lt;= 5
    /// returns false; (2,5) and (3,7) return true.
    /// </summary>
    static bool CheckCrossIntervals(int a1, int a2, int b1, int b2)
    {
        if (a1 > a2)
        {
            IgUtils.Swap(ref a1, ref a2);
        }

        if (b1 > b2)
        {
            IgUtils.Swap(ref b1, ref b2);
        }

        if (a2 <= b1)
        {
            return false;
        }

        if (b2 <= a1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks which target coordinate each unit gets by column distance. Example: Sunny at col 2,
    /// Rose at col 6, pos1 col 3, pos2 col 7 gives 1+1=2 against 5+3=8; [2,3] and [6,7] do not
    /// overlap, so Sunny gets pos1. If the cheaper assignment's column ranges overlap, or it costs
    /// more, the units get the swapped targets.
    /// </summary>
    void SelectsBestRows(IgCoord pos1, IgCoord pos2, out IgCoord sunnyPosFinal, out IgCoord rosePosFinal)
    {
        if (Mathf.Abs(sunny.coord.col - pos1.col) + Mathf.Abs(rose.coord.col - pos2.col) <=
            Mathf.Abs(sunny.coord.col - pos2.col) + Mathf.Abs(rose.coord.col - pos1.col))
        {
            if (!CheckCrossIntervals(sunny.coord.col, pos1.col, rose.coord.col, pos2.col))
            {
                sunnyPosFinal   = pos1;
                rosePosFinal    = pos2;
                return;
            }
        }

        sunnyPosFinal   = pos2;
        rosePosFinal    = pos1;
    }

    /// <summary>
    /// Runs on an AI turn. It spawns the third wave and walks it in, advances the turn and waits
    /// for the player turn to start, then moves Rose and Sunny to the two stay points.
    /// </summary>
    IEnumerator Stage3A(bool _skip)
    {
        IgTutorialHacks.SetAll();

        // Stage2WaitForSquadDeath ends the player turn just before this stage runs, so the stage
        // expects the AI team to be on turn.
        IgUtils.Assert(IgCombat.i.turnTeam.isAITeam);
        unitsC = new IgUnit[spawnsC.Length];
        for (int i = 0; i < spawnsC.Length; ++i)
        {
            unitsC[i] = IgCombat.i.SpawnUnit(spawnsC[i]);

            // In skip mode units are placed at once; otherwise they walk after the camera move
            // below.
            if (_skip)
            {
                unitsC[i].SetupPositionAligned(waypointsC[i].position);
            }
        }

        yield return CameraEx(
            new IgCameraLookAt(waypoint3c.position, 2f) &
            new IgCameraZoom(0, 2f));

        if (!_skip)
        {
            for (int i = 0; i < spawnsC.Length; ++i)
            {
                UnitWalk(unitsC[i], IgGrid.i.RemapToCoord(waypointsC[i].position));
            }

            yield return WaitForIdle();
        }

        yield return null;
        
        turnIsStarted = false;
    
        yield return AutoNextTurn();

        yield return OpenDoorUnlock(stage2Door);
        
        // Waits until OnTurnStart reports a new player turn after the automatic advance.
        while (!turnIsStarted)
        {
            yield return null;
        }

        IgCoord sunnyPosFinal;
        IgCoord rosePosFinal;
        SelectsBestRows(IgGrid.i.RemapToCoord(waypoint3a.position),
            IgGrid.i.RemapToCoord(waypoint3b.position), out sunnyPosFinal,
            out rosePosFinal);

        // Moves in two steps: first along the current row to the target column, then, once
        // everything is idle, to the final cell.
        if (!_skip)
        {        
            IgCoord sunnyPos = sunny.coord;
            IgCoord rosePos = rose.coord;

            // The copies keep each unit's current row and change only the column.
            sunnyPos.col = sunnyPosFinal.col;
            rosePos.col = rosePosFinal.col;

            IgCamera.i.StopThreads().AddThread(new IgCameraLookAt(sunny, 2f, true));

            if (rose.coord != rosePos)
            {
                UnitWalk(rose, rosePos);
            }
            
            if (sunny.coord != sunnyPos)
            {
                UnitWalk(sunny, sunnyPos);
            }
            
            while (!IgGame.i.IsIdle())
            {
                yield return null;
            }
        
            UnitWalk(rose, rosePosFinal);
            UnitWalk(sunny, sunnyPosFinal);

            while (!IgGame.i.IsIdle())
            {
                yield return null;
            }
        }
        else
        {
            // The skip path sets the coordinates directly and then rebuilds the movement graph for
            // the new positions.
            rose.SetupPositionCoord(rosePosFinal);
            sunny.SetupPositionCoord(sunnyPosFinal);
            IgGame.i.UpdateMovementGraph();
        }
    }

    /// <summary>
    /// Игровики решили что так стоит добавить (!)
    /// </summary>
    IEnumerator Stage3CAddMoney()
    {
        // Runs in parallel from Stage3C through Exec; it grants startMoney once, as soon as the
        // unit info screen opens.
        while (!IgCombatUI.i.IsUnitInfoOpen())
        {
            yield return null;
        }

        IgPlayerProfile.i.AddMoney(startMoney);
    }

    /// <summary>
    /// Passed as otherClickAction to WaitUserEnterUnitInfo, so Sunny's line plays when that action
    /// fires.
    /// </summary>
    IEnumerator SunnyUnitInfoOtherClick()
    {
        yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_28_A);
    }

    /// <summary>
    /// Shop tutorial. It grants money, guides the user through unit info and the shop until Sunny
    /// carries itemForSunny, then waits for the item to be used. If either player unit is dead, it
    /// returns at once.
    /// </summary>
    IEnumerator Stage3C(bool _skip)
    {
        if (!IsCommandAlive())
        {
            yield break;
        }

        IgTutorialHacks.SetAll();
        IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.AVAILABLE_SHOP_BUTTON);

        // The camera move takes 1 second in normal play and 0 in skip mode.
        yield return CameraEx(new IgCameraLookAt(sunny, !_skip ? 1.0f : 0));

        if (!_skip)
        {

            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_23);
            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_24);
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_25);

            // Shows the startMoney amount above Rose; the money itself is added only when unit
            // info opens.
            IgCombatUI.i.CreateMoneyActionPoints(rose.position + Vector3.up * 2f, startMoney.ToString());

            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_28);

            // Mission saves and hints stay blocked through the unit info and shop steps, and both
            // flags are cleared again once the user has left unit info.
            IgTutorialHacks.blockMissionSave = true;
            IgTutorialHacks.blockHints = true; // HACK

            ShowTask(IgLocTag.TASK_TUTORIAL2_11); // Зарчитай бабки и зайдите в унит инфо

            yield return WaitUserSelectUnitSimple(sunny);

            Exec(Stage3CAddMoney());

            yield return WaitUserEnterUnitInfo(
                hideButtonShop: true,
                debugLogClick: false,
                otherClickAction: () => SunnyUnitInfoOtherClick()
                );

            // Тень показывает на магазин
            IgTutorialHacks.blockShop = false;

            // Each step installs an input filter for the UI it guides; the shop step uses the GUI
            // dialog filter and the later steps go back to the dialog filter.
            UIManager.instance.SetInputFilter((POINTER_INFO p) => CheckUIRayGUIDialog(p));

            yield return IgGuideDialog.ShowShopImpl(IgCombatUI.i.Shop, needOpenShop: true);
            IgCombatUI.i.Shop.StandartHide(false, true);
            yield return Wait(0.75f);

            UIManager.instance.SetInputFilter((POINTER_INFO p) => CheckUIRayDialog(p));

            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_29);

            // Waits for a tap on the upgrade button; the lambda reports done once the info arc
            // shows its SHOP menu.
            yield return WaitUserTapOnUnitInfoElement(IgUnitInfoScene.i.InfoArc.usedUpgradeButton.gameObject,
                () => IgUnitInfoScene.i.InfoArc.CurrentState == IgInfoArc.GUImenu.SHOP, null, new Vector3(30f, 0, 0),
                null, null, IgLocalizationTag.empty, true);

            yield return Wait(0.75f);

            UIManager.instance.SetInputFilter((POINTER_INFO p) => CheckUIRayDialog(p));

            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_30);

            // Repeats the slot tap, timer animation and transport tap until Sunny's items contain
            // one whose id is itemForSunny, so a user who backs out goes through the steps again.
            do
            {
                // Показывают рамку вокруг слота.
                yield return WaitUserTapOnUnitInfoElement(IgUnitInfoScene.i.InfoArc.slots[0].obj.gameObject,
                    () => Util.IsActiveSafe(IgUnitInfoScene.i.transportInfo.button.gameObject), "Tutorial_Finger_Tap_single", Vector3.zero,
                    null, IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_30A, false);

                yield return Wait(0.75f);
                
                IgTutorialScript.IntantiatedPrefab pref8 = TutorialPrefab("Tutorial2_03_2", IgTutorialScript.IntantiatedPrefab.Parent.UnitInfoUI);// Таймер для прокачки
            
			    // Waits for the timer prefab's animation to finish before it is destroyed.
			    yield return new WaitForAnimation(pref8.gameObject);
                DestroyTutorialPrefab(pref8);
                IgTutorialScript.IntantiatedPrefab pref9 = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.UnitInfoUI, "Tutorial_arrow_blinks", IgUnitInfoScene.i.transportInfo.button.transform.position + Vector3.forward * -150);

                yield return Wait(1f);
                DestroyTutorialPrefab(pref9);

                UIManager.instance.SetInputFilter((POINTER_INFO p) => CheckUIRayDialog(p));

                yield return Wait(0.75f);
                yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_31);

                float? transportAngle = null;

                //Показывают руку на стимуляторе
                yield return WaitUserTapOnUnitInfoElement(IgUnitInfoScene.i.transportInfo.button.gameObject,
                    () => IgUnitInfoScene.i.transportInfo.currentState == IgTransportItem.State.HIDE,
                    "Tutorial_Finger_Tap_single", Vector3.zero, transportAngle, IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_31A, false);
            }
            while (!System.Array.Exists(sunny.parms.items, x => x.id == itemForSunny));

            // диалог будет меняться от выбора состояния
            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_31A);

            UIManager.instance.SetInputFilter((POINTER_INFO p) => CheckUIRayDialog(p));
                
            IgTutorialHacks.blockShop = true;

            yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_32);

            yield return WaitUserExitFromUnitInfo();

            IgTutorialHacks.SetAll();
            IgTutorialHacks.blockMissionSave = false;
            IgTutorialHacks.blockHints = false;

            ShowTask(IgLocTag.TASK_TUTORIAL2_7); // Use Stim.

            yield return WaitUseStimulator();

            TaskComplete(); // Задача выполнена
            yield return WaitUnitIdle(sunny);
            yield return Wait(0.5f);

            CameraEx(new IgCameraRestoreZoom());

        }
        else
        {
            // The skip path equips itemForSunny in slot 0 of Sunny and uses it right away, without
            // opening unit info or the shop.
            CameraEx(new IgCameraLookAt(sunny, 0f));

            yield return null;

            IgCombatUI.i.SelectUnit(sunny);
            sunny.SetItem(itemForSunny, 0);
            IgCombat.i.TryUseItem(sunny, 0);
            CameraEx(new IgCameraFocusOnUnit(sunny, 0f));
            yield return Wait(1f);
        }
    }
    
    /// <summary>
    /// Last stage. After a checkpoint, the user moves both units into zone2 while waypoints mark
    /// the way and the AI may engage; the skip path places the units directly.
    /// </summary>
    IEnumerator Stage3D(bool _skip)
    {
        IgTutorialHacks.SetAll();

        yield return SaveCheckpoint();

        if (!_skip)
        {
            // AI is on while the timer prefab shows, but it is switched off by the time this loop
            // runs, so AI turns pass through AutoNextTurn.
            IgAi.i.enableAi = true;

            IgTutorialScript.IntantiatedPrefab pref1 = TutorialPrefab("Tutorial2_03_1", IgTutorialScript.IntantiatedPrefab.Parent.MainUI);// Таймер для файрволла
            // Диалог завершается, прискальзывая к следующей цели.
            yield return TutorialDialog(IgMissionScript.roseDlg, IgLocTag.DLG_TUTORIAL2_34);

            waypoint3f.Activate();
            waypoint3g.Activate();

            yield return CameraEx(
                new IgCameraLookAt(waypoint3f.transform.position, 1f) &
                new IgCameraZoom(0f, 0.5f));

            yield return Wait(1f);

            yield return CameraEx(
                new IgCameraLookAt(IgCombat.i.activeAlly, 1f)
                );

            IgTutorialHacks.blockNextTurn = false;
            IgTutorialHacks.blockUnitAttack = false;

            IgTutorialHacks.blockReturnFire = false;
            FreeUserMove();
            ShowTask(IgLocTag.TASK_TUTORIAL2_6); // Двигайся дальше

			// The loop exits only on a player turn with the game idle and unpaused, both units
			// inside zone2 and both alive.
			while (true)
            {
                if (CanProcessStage())
                {
                    if (IgCombat.i.turnTeam.isAITeam)
                    {
                        // Advances AI turns only while AI is disabled; with AI enabled, the loop
                        // waits for the AI to finish its turn.
                        if (!IgAi.i.enableAi)
                        {
                            yield return AutoNextTurn();
                        }
                    }
                    else 
                    {
                        if (zone2.Check(rose.coord) && zone2.Check(sunny.coord) && IsCommandAlive())
                        {
                            break;
                        }
                    }
                }

                if (rose.coord == waypoint3g.Coord ||
                    sunny.coord == waypoint3g.Coord)
                {
                    waypoint3g.Deactivate();
                }

                if (rose.coord == waypoint3f.Coord ||
                    sunny.coord == waypoint3f.Coord)
                {
                    waypoint3f.Deactivate();
                }

                // While the timer prefab exists, any living enemy whose perception is no longer
                // Calm removes the prefab and switches to active AI mode.
                if (pref1 != null)
                {
                    var enemies = IgUnit.FindAliveUnitsAITeam();
                    foreach (var i in enemies)
                    {
                        if (i != null && i.perceptionState != LORROTEC.FendeTia.Ai.Units.PerceptionState.Calm)
                        {
                            DestroyTutorialPrefab(pref1);
                            i.activeAIMode = true;
                        }
                    }
                }

                yield return null;
			}

            DestroyTutorialPrefab(pref1);
            waypoint3g.Deactivate();
            waypoint3f.Deactivate();
            TaskComplete(); // Точка достигнута
            yield return Wait(1f);
        }
        else
        {
            sunny.SetupPositionAligned(waypoint3g.transform.position);
            rose.SetupPositionAligned(waypoint3f.transform.position);
            IgCombatUI.i.SelectUnit(rose);
        }
    }

    /// <summary>
    /// Assigns loot to each AI-team death in order of kills. A player death either fails the
    /// mission, when both units are dead, or plays a short dialog.
    /// </summary>
    public override void OnGameEvent(IgGameEvent.Death e)
    {
        if (e.victim.team.isAITeam)
        {
            victimsCount++;
            // needChest decides whether the final two kills split into money and then the chest,
            // or whether only one final money drop is made.
            bool needChest = !string.IsNullOrEmpty(lootChest);
            IgLoot loot = null;
            if (needChest && victimsCount == victims - 1 ||
                !needChest && victimsCount == victims)
            {
                // The final money drop is lootMoney minus lootMoneyPerVictim for each earlier
                // kill, so the total from all kills up to this one is lootMoney.
                loot = new IgLootMoney(lootMoney-lootMoneyPerVictim*(victimsCount - 1));
            }
            else
            if (needChest && victimsCount == victims)
            {
                loot = new IgLootChest(IgDatabase.i.GetLootByIndex(lootChest));
            }
            else
            {
                // Kills before the final ones each drop lootMoneyPerVictim; kills past victims
                // drop money from the victim's lootBase and add it to addLootMoney.
                if (victimsCount <= victims)
                {
                    loot = new IgLootMoney(lootMoneyPerVictim);
                }
                else
                {
                    int i = IgGame.i.LootRandomValue(e.victim.parms.lootBase);
                    loot = new IgLootMoney(i);
                    addLootMoney += i;
                }
            }

            e.victim.loot = loot;
        }
        else 
        if (sunny.dead && rose.dead)
        {
            // Both units are dead, so the mission fails; with one unit still alive, OnDeath plays
            // instead.
            Exec(FailMission());
        }
        else
        {
            Exec(OnDeath());
        }
    }

	/// <summary>
	/// Fails the mission at the start of any turn if either player unit is completely dead.
	/// </summary>
	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
        if (sunny.completelyDead || rose.completelyDead)
        {
            Exec(FailMission());
        }
	}

    /// <summary>
    /// Plays the death dialog inside a cutscene, with the camera held on a random living player
    /// unit.
    /// </summary>
    IEnumerator OnDeath()
    {
        using (new Cutscene())
        {
            IgUnit dialogUnit = RandomAlivePlayerUnit();
            if (dialogUnit != null)
            {
                bool finishedDialog = false;
                // IgCameraWaitEvent holds the camera until finishedDialog is set after the dialog.
                // If no player unit is alive, nothing is shown.
                CameraEx(new IgCameraLookAt(dialogUnit, 1f), new IgCameraWaitEvent(() => finishedDialog));

                yield return TutorialDialog(dialogUnit.statId, IgLocTag.DLG_TUTORIAL2_D);

                finishedDialog = true;
            }
        }
    }

    /// <summary>
    /// Stops AI, then tries to continue from the stored checkpoint; if there is none, or continuing
    /// fails or is not possible, the mission restarts.
    /// </summary>
    IEnumerator FailMission()
    {
        using (new Cutscene())
        {
            IgAi.i.enableAi = false;
            if (!string.IsNullOrEmpty(checkpointData))
            {
                // Blocks further mission saves and writes the checkpoint back under "_SAVE_GAME_",
                // the same key SaveCheckpoint read it from, before asking whether the game can
                // continue.
                IgTutorialHacks.blockMissionSave = true;
                IgDataStore.SetString("_SAVE_GAME_", checkpointData);
                if (IgGame.CheckCanContinueGame())
                {
                    yield return null;
                    if (IgGame.ContinueGameLoadWithUI())
                    {
                        yield break;
                    }
                }
            }

            IgGame.i.RestartMission();
        }
    }

    /// <summary>
    /// Adds a child instance of arrowPrefab at pos and starts each Animation under it. Callers
    /// destroy the returned object, which is null when no prefab is set.
    /// </summary>
    GameObject CreateArrowObject(Vector3 pos)
    {
        if (arrowPrefab == null)
        {
            return null;
        }

        GameObject obj = Radical.AddChild(gameObject, arrowPrefab.transform);
        obj.transform.position = pos;

        Animation[] anims = obj.GetComponentsInChildren<Animation>(true);
        foreach (Animation anim in anims)
        {
            // Plays the "activate" clip where an Animation has one, and its default clip
            // otherwise.
            if (anim["activate"] != null)
            {
                anim.Play("activate");
            }
            else
            {
                anim.Play();
            }
        }

        return obj;
    }

    /// <summary>
    /// Unblocks item use and points at Sunny's item button, then waits until Sunny has
    /// itemForSunny's effect. Blocked attempts set a flag that triggers a reminder dialog, and the
    /// flag is reset after it plays.
    /// </summary>
    IEnumerator WaitUseStimulator()
    {
        IgTutorialHacks.blockUnitItem = false; // Нажать интсрумент для использования

        bool tryOtherAction = false;
        // Hooked into OnTryBlocked for the length of the wait and removed again once the effect is
        // found.
        Action otherAction = new Action(() => { tryOtherAction = true; });
        IgTutorialHacks.OnTryBlocked += otherAction;

        // Тень указывает на скил санни
        IgTutorialScript.IntantiatedPrefab pref3 = TutorialPrefab("Tutorial_Arrow_Left", IgTutorialScript.IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", MakeSkillButtonPointerPosition(true, 1, new Vector3(40, 0, 0)));
        yield return ShowSkillInfo(true, 1);
        CameraEx(new IgCameraLookAt(sunny, 1f) & new IgCameraZoom(1f, 1f));
        while (!IgCombat.i.CheckSkillEffect(sunny, itemForSunny))
        {
            if (tryOtherAction)
            {
                yield return TutorialDialog(IgMissionScript.sunnyDlg, IgLocTag.DLG_TUTORIAL2_5C); // Слишком рано
                tryOtherAction = false;
            }
            yield return null;
        }

        IgTutorialHacks.OnTryBlocked -= otherAction;
        DestroyTutorialPrefab(pref3);
    }

	/// <summary>
	/// Restarts user camera control and sets turnIsStarted only for the player team;
	/// IgMissionScript.StartTurn runs for every team.
	/// </summary>
	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
        IgMissionScript.StartTurn();

		// Была проблема когда камера убегала вперед при движении маркера вперед
		if (team.isPlayerTeam)
		{
			IgCamera.i.StopThreads().AddThread(new IgCameraUserControl()); // HotFix;
			turnIsStarted = true;
        }

		return null;
	}

    /// <summary>
    /// Requests a mission save and waits until it is written, then copies the saved string so
    /// FailMission can restore it; an empty result means FailMission restarts the mission.
    /// </summary>
    IEnumerator SaveCheckpoint()
    {
        IgGame.NeedSaveMission();
        while (IgGame.i.needSaveMission)
        {
            yield return null;
        }
        checkpointData = IgDataStore.GetString("_SAVE_GAME_", string.Empty);
    }
}
