/*
 * Runs a scripted combat tutorial. OnMissionInit spawns the player unit and three enemies.
 * OnMissionStart locks the UI through IgTutorialHacks and the shared disabler token, then runs a
 * fixed chain of stage coroutines in order. Each stage waits on player actions such as camera
 * moves, moves to waypoints, attacks, looting, switch use, resurrect and healing. The shared
 * counter skip is decremented once per stage, so a positive value sends the first stages down
 * their shortcut branch, which places or kills units directly. variant0 picks the last two stages
 * and the reward path in Final, and the helper coroutines at the end draw arrow prefabs along
 * contours, around circles and over cells.
 */
using LORROTEC.FendeTia.Ai.Units;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[SaveGameCoroutineSerialize]
public class ELDEDEX_Tutorial : IgTutorialScript
{
	
	/// <summary>
	/// Speed of the contour arrow in FollowContourLine, in world units per second: each frame adds
	/// Time delta × 5 to the offset along the contour, so a 0.2 s gap moves it 1 unit.
	/// </summary>
	private const float contourArrowSpeed = 5f;
	
	/// <summary>
	/// Number of leading stages to skip. Each stage call tests skip-- &gt; 0, so with skip = 2
	/// Stage0 and StageCamera take the skip branch (2 &gt; 0, then 1 &gt; 0) and StageCellsInfo
	/// sees 0 and runs normally; skip keeps going negative afterwards.
	/// </summary>
	public int skip;
	/// <summary>
	/// Selects the VARIANT0 path: Stage10_0/Stage11_0 instead of Stage10/Stage11, shop items
	/// instead of a chest in Final, and NextMission instead of StopMission. OnMissionStart
	/// overwrites it from the mission parameters unless the mission was started in debug mode.
	/// </summary>
	public bool variant0;
	
	/// <summary>
	/// Spawn point used once in OnMissionInit; the unit it produces is stored in teddy, the player
	/// unit that every stage moves, selects and checks.
	/// </summary>
	[DoNotSerialize]
	public IgSpawn spawn_teddy;
	[Serialize] IgUnit teddy;
	
	[DoNotSerialize]
	public IgSpawn spawn_kaktus;
	/// <summary>
	/// Filled only when Stage11 or Stage11_0 spawns it, so it is null during every earlier stage.
	/// </summary>
	[Serialize] IgUnit kaktus;
	
	[DoNotSerialize]
	public IgSpawn spawn_enemy1;
	/// <summary>
	/// Target of the Stage2 attack and the Stage3 loot search; Init sets its armor and action
	/// points to zero.
	/// </summary>
	[Serialize] IgUnit enemy1;

	[DoNotSerialize]
	public IgSpawn spawn_enemy2;
	/// <summary>
	/// The enemy that is revealed in Stage7, walks to point6 and fires at teddy in Stage8; Init
	/// sets its armor to zero.
	/// </summary>
	[Serialize] IgUnit enemy2;

	[DoNotSerialize]
	public IgSpawn spawn_enemy3;
	/// <summary>
	/// Walks to point8 and attacks in Stage9, then is the close-attack target in Stage10 or
	/// Stage10_0; Init sets its armor to zero.
	/// </summary>
	[Serialize] IgUnit enemy3;

    /// <summary>
    /// The waypoint fields are not set in the inspector; Init looks each one up by child name under
    /// Waypoints, and Array.Find leaves a field null when no child has that name.
    /// </summary>
    [Serialize] IgWaypoint point1;
    [Serialize] IgWaypoint point2;
    [Serialize] IgWaypoint point3;
    [Serialize] IgWaypoint point4;
    [Serialize] IgWaypoint point5;
    [Serialize] IgWaypoint point6;
    [Serialize] IgWaypoint point7;
    [Serialize] IgWaypoint point8;
    [Serialize] IgWaypoint point9;
    [Serialize] IgWaypoint point10;
    [Serialize] IgWaypoint point11;
    [Serialize] IgWaypoint point12;
    [Serialize] IgWaypoint point13;
    [Serialize] IgWaypoint point14;
    [Serialize] IgWaypoint point15;
    [Serialize] IgWaypoint pointEnd;
	/// <summary>
	/// Root whose IgWaypoint children Init searches, inactive children included because of the true
	/// argument.
	/// </summary>
	[DoNotSerialize]
	public GameObject Waypoints;
	
	/// <summary>
	/// Camera target for the cell-info explanation in StageCellsInfo.
	/// </summary>
	[DoNotSerialize]
	public GameObject campoint_1;
	
	/// <summary>
	/// OnGameEvent reacts only to events from this switch, and Stage6 polls its state to know when
	/// the player has used it.
	/// </summary>
	[Serialize]
	public IgSwitch switchDoor1;
	[Serialize]
	public IgDoor door1;
	
	/// <summary>
	/// When null, every arrow effect is skipped: StageCellsInfo, Stage7 and Stage10 test it before
	/// placing arrows, FollowContourLine returns at once, and CreateArrowObject passes it to
	/// CreatePrefabArrowObject.
	/// </summary>
	[DoNotSerialize]
	public GameObject contourArrowPrefab;

	/// <summary>
	/// The single moving arrow owned by FollowContourLine; it is created lazily there and removed
	/// either by that routine or by FinishFollowPath.
	/// </summary>
	[DoNotSerialize]
	GameObject contourArrowObject;
	[DoNotSerialize]
	readonly List<GameObject> moveAreaObjects = new List<GameObject>();
	[DoNotSerialize]
	readonly List<GameObject> attackArrowObjects = new List<GameObject>();

	[DoNotSerialize]
	RadicalRoutine followPath	= null;
	
	[Serialize]
	IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

	[UnityEngine.SerializeField]
	[DoNotSerialize]
	IgZone moveSelectorZone1;
	
	[SerializeField]
	[DoNotSerialize]
	IgZone moveSelectorZone2;

	[Serialize]
	bool firstTime;
	
	/// <summary>
	/// Number of finished passes written by FollowContourLine; reset to 0 each time that routine
	/// starts.
	/// </summary>
	int followContourLineLoop;
	
	/// <summary>
	/// One object instance passed to every UI hide, show and disable call in this script and added
	/// to TaskPanel.autoPullInDisabled, so all those calls use the same reference.
	/// </summary>
	object disabler = new object();

	/// <summary>
	/// Speaker id for all narrator dialogs; the lines spoken by kaktus use kaktus.statId instead.
	/// </summary>
	string dialogUnit
	{
		get { return "Radiocharacter"; }
	}
	
	/// <summary>
	/// Returns the same string that OnMissionStart compares the mission variant against, or an
	/// empty string when variant0 is false.
	/// </summary>
	public override string GetMissionVariant()
	{
		return variant0 ? "VARIANT0" : string.Empty;
	}

	/// <summary>
	/// Runs synchronously and returns null instead of an enumerator. The profile is switched to
	/// main just for the completion check and then back to tutorial before the units are spawned.
	/// </summary>
	public override IEnumerator OnMissionInit()
	{
		IgSingletonMonoBehaviour<IgGame>.i.blockStatistics += this;
		
		//Для правильного расчёта чекбоксов
		IgSingletonClassic<IgPlayerProfile>.i.SwitchToMain();
		// With no mission set (for example a debug start) firstTime becomes false, so neither the
		// chest nor the shop items are given later.
		firstTime = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null && 
			!IgSingletonClassic<IgPlayerProfile>.i.IsMissionComplete(IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident);
		
		IgSingletonClassic<IgPlayerProfile>.i.SwitchToTutorial();
		
		// Only teddy and the three enemies are spawned here; kaktus waits until the last stage.
		teddy = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_teddy);
		enemy1 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_enemy1);
		enemy2 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_enemy2);
		enemy3 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_enemy3);
		
		return null;
	}

	/// <summary>
	/// Hides panels, reads the variant, runs Init, blocks input and UI through IgTutorialHacks and
	/// the disabler token, starts combat and then yields each stage in turn. Final runs only after
	/// the last stage has finished.
	/// </summary>
	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideItemsPanel(this);
		
		// In a debug start the inspector value of variant0 is kept, so both branches can be tried
		// without a mission.
		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null && !IgSingletonMonoBehaviour<IgGame>.i.missionParams.debugStart)
		{
			variant0 = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.missionVariant == "VARIANT0";
		}
		
		// Init needs the units spawned in OnMissionInit and the Waypoints root, so it must run
		// before any stage touches the waypoint fields.
		Init();
		
		IgTutorialHacks.SetAll();
		IgTutorialHacks.BlockAllCellsInfo(true);
		IgTutorialHacks.ignoreOptionsCellsInfo = true;
		
		// These calls use disabler as their key; the stages later call ShowUnitActions,
		// ShowUnitHUD and the other show methods with the same object.
		IgSingletonMonoBehaviour<IgCombatUI>.i.TaskPanel.autoPullInDisabled += disabler;
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitHUD(disabler);
		IgTutorialHacks.HideAllButtons();
		IgSingletonMonoBehaviour<IgCombatUI>.instance.Notification.Disable(disabler);
		IgTutorialHacks.blockToolTips = true;
		IgTutorialHacks.blockMoveCameraByButtons = true;
		IgTutorialHacks.blockBonusLoot = true;
		
		// Two frames pass after StartCombat before teddy is selected as the active ally.
		StartCombat();
		yield return null;
		yield return null;
		
		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy, true);
		
		#region STAGE-0 "Добро пожаловать - Next turn"
		// Every stage below uses the same skip-- > 0 test, so the order of these calls decides
		// which stages a given skip value bypasses.
		yield return Stage0(skip-- > 0);
		#endregion
		
		#region STAGE-CAMERA
		// "Управление камерой move+rotate"
		yield return StageCamera(skip-- > 0);
		#endregion
		
		#region STAGE-CELLS-INFO
		// "Информация о клетках"
		yield return StageCellsInfo(skip-- > 0);
		#endregion
		
		#region STAGE-1
		// "АП, вывод подвижных клеток"
		yield return Stage1(skip-- > 0);
		#endregion
		
		#region STAGE-2
		// "Атака, вывод дальности атаки AP"
		yield return Stage2(skip-- > 0);
		#endregion
		
		#region STAGE-3
		// "Обыск, лут"
		yield return Stage3(skip-- > 0);
		#endregion
		
		#region STAGE-4
		// "AI действия противника - к телеге"
		yield return Stage4(skip-- > 0);
		#endregion
		
		#region STAGE-5
		// "Предложить пойти на заднюю линию в укрытие (точка 11 интеракт)"
		yield return Stage5(skip-- > 0);
		#endregion
		
		#region STAGE-6
		//Спец приём - дверь/рычаг/ловушка
		yield return Stage6(skip-- > 0);
		#endregion
		
		#region STAGE-7
		// "Укрытия от стрельбы, не видят без 2го действия = AP"
		yield return Stage7(skip-- > 0);
		#endregion
		
		#region STAGE-8
		// "Ответный огонь"
		yield return Stage8(skip-- > 0);
		#endregion
		
		#region STAGE-9
		yield return Stage9(skip-- > 0);
		#endregion
		
		#region STAGE-dif - НЕ ELDEDEX
		// Only one pair of closing stages runs: Stage10/Stage11 teach the knife, resurrect, unit
		// switch and medikit, while Stage10_0/Stage11_0 use a plain attack and dialogs only.
		if (!variant0)
		{
			// "Нож вблизи"
			yield return Stage10(skip-- > 0);
			
			// "Resurrect, аптечка, смена юнита"
			yield return Stage11(skip-- > 0);
		}
		else
		{
			//Вариант для ELDEDEX-а
			// "Нож вблизи"
			yield return Stage10_0(skip-- > 0);
			
			// порядок - диалог 9_2, диалог 10_1
			yield return Stage11_0(skip-- > 0);
		}
		#endregion
		
		// Final closes the mission after the stage chain; VictoryMissionEnd can also start it
		// through Exec.
		yield return Final();
	}

	
	/// <summary>
	/// Starts Final as a separate routine when victory is reached outside the stage chain.
	/// </summary>
	public override void VictoryMissionEnd()
	{
		Exec( Final() );
	}
	
	
	/// <summary>
	/// Builds the reward, ends combat with VICTORY, and then either hands out the variant0 gifts
	/// and moves to the next mission or stops the mission. The profile is switched back to main
	/// before any reward or shop item is written.
	/// </summary>
	IEnumerator Final()
	{
		IgSingletonClassic<IgPlayerProfile>.i.SwitchToMain();
		
		IgSingletonMonoBehaviour<IgGame>.i.reward = new IgGame.Reward();
		// The tutorial chest is attached only when GetChest holds, so a repeated run or a variant0
		// run gets money alone.
		IgSingletonMonoBehaviour<IgGame>.i.reward.lootChest = GetChest() ? 
			IgSingletonClassic<IgDatabase>.i.GetGeneralVariables().chest_tutorial : null;
		// The cast truncates a fractional reward, e.g. 150.9 becomes 150, before RoundMoney runs.
		IgSingletonMonoBehaviour<IgGame>.i.reward.lootMoney = (int)IgSingletonClassic<IgDatabase>.i.GetGeneralVariables().reward_tutorial;
		IgSingletonMonoBehaviour<IgGame>.i.reward.place = -1;
		IgSingletonMonoBehaviour<IgGame>.i.reward.RoundMoney();
		
		yield return StopCombat(IgGameState.VICTORY);
		
		// On a variant0 run the gifts are added only on the first completion, and
		// WaitNotifications runs before NextMission; the other variant ends through StopMission.
		if (variant0)
		{
			//Четыре подарка - только при первом прохождении (variant0)
			if (firstTime)
			{
				IgSingletonClassic<IgPlayerProfile>.i.AddShopItem("i_adrenaline", 4);
				IgSingletonClassic<IgPlayerProfile>.i.AddShopItem(IgDatabase.ShopItem.i_phoenix, 1);
				IgSingletonClassic<IgPlayerProfile>.i.AddShopItem("i_medikit_1", 4);
				IgSingletonClassic<IgPlayerProfile>.i.AddShopItem("i_armorshard", 2);
			}
			
			yield return WaitNotifications();
			IgMissionScript.NextMission();
		}
		else
		{
			StopMission();	//Анимка и за ней роуминг в город
		}
	}

	
	/// <summary>
	/// True only on a first run of the non-variant0 tutorial; CreateChest, ShowAPAndChest, Stage11
	/// and Final all branch on it.
	/// </summary>
	private bool GetChest()
	{
		return firstTime && !variant0;
	}
	
	
	/// <summary>
	/// Disables AI so enemies act only when a stage moves them with BuildPath/FollowPath or fires
	/// with TryUseSkill. Also sets starting stats and resolves the waypoint fields by name.
	/// </summary>
	private void Init()
	{
		IgSingletonMonoBehaviour<IgGame>.i.isFirstTutorialGame = IgSingletonClassic<IgPlayerProfile>.i.MiniTutorialsBlocked();
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = false;
		IgSingletonMonoBehaviour<IgGame>.i.combat.demoMode = false;
		
		// apChange is set relative to maxAp, e.g. maxAp 40 gives apChange 20 and maxAp 60 gives 0.
		teddy.SetupActionPoints(50);
		teddy.apChange = 60 - teddy.maxAp;
		
		enemy1.stateArmor = 0;
		enemy1.SetupActionPoints(0);
		
		enemy2.stateArmor = 0;
		
		enemy3.stateArmor = 0;
		
		// Searches inactive children as well, so waypoints that are switched off in the scene are
		// still found.
		var all = Waypoints.GetComponentsInChildren<IgWaypoint>(true);
		point1 = Array.Find(all, x => x.name=="point1");
		point2 = Array.Find(all, x => x.name=="point2");
		point3 = Array.Find(all, x => x.name=="point3");
		point4 = Array.Find(all, x => x.name=="point4");
		point5 = Array.Find(all, x => x.name=="point5");
		point6 = Array.Find(all, x => x.name=="point6");
		point7 = Array.Find(all, x => x.name=="point7");
		point8 = Array.Find(all, x => x.name=="point8");
		point9 = Array.Find(all, x => x.name=="point9");
		point10 = Array.Find(all, x => x.name=="point10");
		point11 = Array.Find(all, x => x.name=="point11");
		point12 = Array.Find(all, x => x.name=="point12");
		point13 = Array.Find(all, x => x.name=="point13");
		point14 = Array.Find(all, x => x.name=="point14");
		point15 = Array.Find(all, x => x.name=="point15");
		pointEnd = Array.Find(all, x => x.name=="pointEnd");
	}
	
	
	// "Добро пожаловать - Next turn"
	IEnumerator Stage0(bool _skip)
	{
		// Each stage starts by calling SetAll and then clears only the flags it needs, so flags
		// opened by an earlier stage do not carry over unless the stage reopens them.
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			// The End Turn button helper stays up for the length of the welcome dialog and is
			// removed right after it.
			ButtonHelper buttonDialog = CreateButtonHelper("End Turn", IntantiatedPrefab.Parent.DialogUI, new Vector3(100, 100, 0.1f));
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_0);
			
			DestroyButtonHelper(buttonDialog);
		}
		
		yield break;
	}
	
	
	// "Управление камерой"
	IEnumerator StageCamera(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			Camera(new IgCameraLookAt(teddy));
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_CAMERA_1);
			
			// The drag finger is shown at teddy while the camera itself pans to enemy1 over 2.5 s,
			// demonstrating the gesture before the player tries it.
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_drag", new Vector3(0,0,11), null, teddy.position);
			yield return Wait(0.7f);
			yield return Camera(new IgCameraLookAt(enemy1, 2.5f));
			DestroyTutorialPrefab(pref);
			
			yield return Wait(0.5f);
			pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_drag", new Vector3(0,0,11), null, teddy.position);
			yield return Wait(0.7f);
			yield return Camera(new IgCameraLookAt(teddy, 2.5f));
			DestroyTutorialPrefab(pref);
			
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitArrows(disabler);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_CAMERA_2);
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_CAMERA_MOVE);
			// Saved here and restored at the end of the stage, after the player has finished
			// panning inside the narrowed bounds.
			var backupBounds = IgSingletonMonoBehaviour<IgCamera>.i.bounds;
			IgSingletonMonoBehaviour<IgCamera>.i.SetBounds( MakeMoveCameraBounds(teddy.coord, enemy1.coord) );
			// Scale 2 makes each target zone a square with side 2 × cellSize centred on the unit's
			// cell, e.g. 4 units wide for cellSize 2.
			var cellTeddy = MakeCellCameraBounds(teddy.coord, 2f);
			var cellEnemy = MakeCellCameraBounds(enemy1.coord, 2f);
			IgTutorialHacks.blockCameraMove = false;
			IgTutorialHacks.blockMoveCameraByButtons = false;
			// Existing camera threads are stopped before user control is added; after the first
			// target is reached the threads are stopped again so the camera stops responding to
			// the player.
			IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(new IgCameraUserControl());
			Vector3 buttonsOffset = new Vector3(-260, 164, 10);
			var buttonLeft = CreateButtonHelper("Camera Left", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(-100, 0, 10)+buttonsOffset);
			var buttonRight = CreateButtonHelper("Camera Right", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(100, 0, 10)+buttonsOffset);
			var buttonForward = CreateButtonHelper("Camera Forward", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(0, 100, 10)+buttonsOffset);
			var buttonBackward = CreateButtonHelper("Camera Backward", IntantiatedPrefab.Parent.NextTurnUI, new Vector3(0, -100, 10)+buttonsOffset);
			// Polled once per frame; the task completes only when the camera target's 2D point
			// lies inside enemy1's zone.
			while (!IsCameraInZone(cellEnemy))
			{
				yield return null;
			}
			
			TaskComplete();
			IgTutorialHacks.blockCameraMove = true;
			IgTutorialHacks.blockMoveCameraByButtons = true;
			IgSingletonMonoBehaviour<IgCamera>.i.StopThreads();
			DestroyButtonHelper(buttonLeft);
			DestroyButtonHelper(buttonRight);
			DestroyButtonHelper(buttonForward);
			DestroyButtonHelper(buttonBackward);
			yield return null;
			
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
			IgTutorialHacks.hideButtonActiveUnit = false;
			IgTutorialHacks.blockAllyUnitTapButton = false;
			// Only teddy can be chosen, so tapping the ally button is the intended way to bring
			// the camera back into teddy's zone.
			IgTutorialHacks.selectableUnit = teddy;
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_CAMERA_3);
			
			var buttonUnit = CreateButtonHelper("Unit 1", IntantiatedPrefab.Parent.LeftUI, IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.allyButton.transform.localPosition + new Vector3(115, -165, -2));
			var pref4 = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.LeftUI, "Tutorial_Finger_Tap_single", 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.allyButton.transform.localPosition + new Vector3(0, 0, -1), null, null, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.allyButton.transform.localPosition + new Vector3(435, -205, -1));
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_CAMERA_RETURN);
			while (!IsCameraInZone(cellTeddy))
			{
				yield return null;
			}
			
			DestroyTutorialPrefab(pref4);
			DestroyButtonHelper(buttonUnit);
			
			// After the return, one second passes before SetAll, hiding the actions and restoring
			// the bounds.
			yield return Wait(1);
			IgTutorialHacks.SetAll();
			IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitActions(disabler);
			TaskComplete();
			IgSingletonMonoBehaviour<IgCamera>.i.StopThreads();
			IgSingletonMonoBehaviour<IgCamera>.i.SetBounds(backupBounds);
		}
		
		yield break;
	}
	
	
	// "Информация о клетках"
	IEnumerator StageCellsInfo(bool _skip)
	{
		// These flags are opened before the skip test, so the cell and path info features are
		// unlocked on the skip path too.
		IgTutorialHacks.SetAll();
		IgTutorialHacks.blockCellsInfo = false;
		IgTutorialHacks.blockAllyPathInfo = false;
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
		IgTutorialHacks.hideButtonActiveUnit = false;
		
		if ( !_skip )
		{
			Camera(new IgCameraLookAt(campoint_1, 1f));
			// Three circling arrows run in parallel through Exec, three rounds each;
			// StopShowMoveArea removes whatever is still on screen once the dialog closes.
			Exec(ShowMoveArea(point13.transform.position, 3));
			Exec(ShowMoveArea(point14.transform.position, 3));
			Exec(ShowMoveArea(point15.transform.position, 3));
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_CELLS_INFO_2);
			StopShowMoveArea();
			
			yield return Wait(0.5f);
			if (contourArrowPrefab != null)
			{
				// One static arrow is placed over each cell teddy can attack, looked up by cell id
				// in the graph; DestroyArrows removes them after the next dialog.
				var visibleCells = IgSingletonMonoBehaviour<IgGame>.i.BuildCanAttackCells(teddy);
				foreach (var cellId in visibleCells)
				{
					attackArrowObjects.Add( CreateArrowObject( IgSingletonMonoBehaviour<IgGame>.i.graph[cellId].position ) );
				}
			}
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_CELLS_INFO_3);
			DestroyArrows();
			
			yield return Wait(1f);
		}
		
		// Runs on both paths, after the explanation in the full path.
		IgTutorialHacks.hideButtonTargetUnit = false;
		IgTutorialHacks.hideButtonUnitAttack = false;
		
		yield break;
	}
	
	
	// "АП, вывод подвижных клеток"
	IEnumerator Stage1(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			yield return Wait(1f);
			
			// Zoom before the move is remembered and restored when the camera returns to teddy
			// after the player reaches point1.
			float backupZoom = IgSingletonMonoBehaviour<IgCamera>.i.state.zoom;

			var pref = CreateTutorialPrefabAP();
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_1_01);
			DestroyTutorialPrefab(pref);
			
			yield return Wait(1f);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_1_02);
			// The true argument shows the move button helpers during this first guided move.
			yield return WaitUserMoveToPoint(point1, true);
			TaskComplete();
			
			yield return Camera(new IgCameraLookAt(teddy) & new IgCameraZoom(backupZoom));
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_1_03);
			
			pref = CreateTutorialPrefabAP();
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_1_04);
			DestroyTutorialPrefab(pref);
		} else
		{
			// The skip path leaves teddy where the full stage would have walked it.
			teddy.SetupPositionAligned(point1.transform.position);
		}
        yield break;
	}
	
	
	/// <summary>
	/// Places the AP hint at a fixed offset from the ally button, so it follows wherever that
	/// button sits in the left UI.
	/// </summary>
	private IntantiatedPrefab CreateTutorialPrefabAP()
	{
		return TutorialPrefab("Tutorial_04_1", IntantiatedPrefab.Parent.LeftUI, 
			IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.allyButton.transform.localPosition + new Vector3(359, -171, -12));
	}

	
	// "Атака, вывод дальности атаки AP"
	IEnumerator Stage2(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			yield return Wait(1f);
		}
		
		// Attack-range display and enemy selection are opened before the skip test, so they are
		// unlocked even when this stage is skipped.
		IgTutorialHacks.blockAttackRange = false;
		IgTutorialHacks.blockEnemySelector = false;
		GameObject arrow = null;
		
		if ( !_skip )
		{
			// Cells inside teddy's primary attack range; their outline is linked into a contour
			// and followed by the moving arrow.
			IgCoord[] cells = GetUnitAttackContourCells(teddy);
			IgCoord minCell, maxCell;
			IgCoord.ZoneRectangle(cells, out minCell, out maxCell);
			Camera(new IgCameraLookAt(enemy1, 0.5f));
			IgContour.ContourElement[] contour = IgContour.LinkContour(IgContour.BuildContourElements(cells));
			// A loop count of -1 makes FollowContourLine circle indefinitely; FinishFollowPath
			// stops it once the player continues the dialog.
			followPath = Exec(FollowContourLine(contour, -1));
			contour = null;
		
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_2_01);
			FinishFollowPath();
			
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_2_02);
			
			arrow = CreateArrowObject(enemy1.position + new Vector3(0, 2, 0));
		}
		
		IgTutorialHacks.blockUnitAttack = false;
		IgTutorialHacks.blockBury = true;
		
		if ( !_skip )
		{
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_SELECT_ENEMY);
			
			var buttonSelectNext = CreateButtonHelper("Next Enemy", IntantiatedPrefab.Parent.RightUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[0].transform.localPosition + new Vector3(-100, 210, -6));
			var buttonSelectPrev = CreateButtonHelper("Prev Enemy", IntantiatedPrefab.Parent.RightUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[0].transform.localPosition + new Vector3(-100, 35, -6));
			// Next/Prev enemy helpers stay only until enemy1 is selected.
			yield return WaitUserSelectUnitSimple(enemy1);
			DestroyButtonHelper(buttonSelectNext);
			DestroyButtonHelper(buttonSelectPrev);
			TaskComplete();
			
			IgUtils.SafeDestroy(ref arrow);
			
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL);
			var prefab = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.RightUI, "Tutorial_Finger_Tap_single_45ccw", 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[0].transform.localPosition + new Vector3(0, 0, -7), null, null, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[0].transform.localPosition + new Vector3(-460, -75, -7));
			var buttonAttack = CreateButtonHelper("Attack", IntantiatedPrefab.Parent.RightUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[0].transform.localPosition + new Vector3(-150, 10, -6));
			
			yield return ShowSkillInfo(false, 0, 1);
			// The stage ends only when enemy1 is visually dead, so the player must finish the kill
			// with the attack button.
			while (enemy1.visualAlive)
			{
				yield return null;
			}
			
			DestroyButtonHelper(buttonAttack);
			TaskComplete();
			DestroyTutorialPrefab(prefab);
			// Tasks still queued on teddy from the attack are dropped before moving on.
			teddy.taskQueue.Clear();
		} else
		{
			// The skip path removes enemy1 directly with DieReason.Skip instead of a player
			// attack.
			enemy1.Kill(IgUnit.DieReason.Skip, false);
		}
		// Runs on both paths, so teddy's action points go through the same change whether or not
		// the stage was played.
		teddy.ChangeActionPoints(0);
		
		yield break;
	}
	
	
	// "Обыск, лут"
	IEnumerator Stage3(bool _skip)
	{	
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{	
			yield return Wait(1f);
			
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_3_01);
			// Money loot is attached to enemy1 here; the stage waits below until the player has
			// picked it up.
			CreateLoot(enemy1, 100);
			
			// Camera state before the close-up, restored with IgCameraChangeState after the loot
			// is taken.
			IgCamera.State state = IgSingletonMonoBehaviour<IgCamera>.i.state;
			Camera(new IgCameraLookAt(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(enemy1.coord.id), true) & new IgCameraZoom(0.9f));
		
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_LOOT);
			yield return Wait(1f);
			
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single", 
				(Vector3?)IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(enemy1.position, 11));
			
			IgTutorialHacks.blockBury = false;
			
			// Only enemy1's cell is selectable, and the cell buttons are unlocked only for the
			// duration of the loot wait.
			IgTutorialHacks.selectableCell = enemy1.coord;
			
			IgTutorialScript.UnblockSelectCellButtons(teddy);
			
			// Polled per frame; enemy1.loot becomes null once the loot has been taken.
			while (enemy1.loot != null)
			{
				yield return null;
			}
			
			IgTutorialScript.BlockSelectCellButtons();
			
			DestroyTutorialPrefab(pref);
			TaskComplete();
			// The camera restore starts before the dialog and is awaited after it, so both run at
			// the same time.
			IgCameraThread camtr = Camera(new IgCameraChangeState(state));
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_3_02);
			yield return camtr;
			IgTutorialHacks.SetAll();
		}
		
		yield break;
	}
	
	
	// "AI действия противника - к телеге"
	IEnumerator Stage4(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			yield return Wait(1f);
			Camera(new IgCameraLookAt(teddy));
			
			var pref = CreateTutorialPrefabAP();
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_4_01);
			DestroyTutorialPrefab(pref);
			
			yield return Wait(1f);
			// The player ends the turn, then AutoNextTurn advances past the enemy turn.
			yield return WaitUserEndTurn(true, true, true);
			yield return AutoNextTurn();
		} else
		{
			// Two AutoNextTurn calls take the place of the player's end turn plus the automatic
			// one, so the turn count matches the full path.
			Camera(new IgCameraLookAt(teddy));
			yield return AutoNextTurn();
			yield return AutoNextTurn();
		}
		
		yield break;
	}

	
	// "Предложить пойти на заднюю линию в укрытие (точка 11 интеракт)"
	IEnumerator Stage5(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			yield return Wait(1f);
			float origZoom = IgSingletonMonoBehaviour<IgCamera>.i.state.zoom;
			// Zoom goes to 0 over 0.5 s while the camera moves to point11, and origZoom is
			// restored when the camera returns to teddy.
			Camera( new IgCameraLookAt(point11.transform.position, 0.5f) & new IgCameraZoom(0, 0.5f) );
			
			// Yielded directly, so the single circle around point11 completes before the dialog
			// opens.
			yield return ShowMoveArea(point11.transform.position, 1);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_5_01);
			StopShowMoveArea();
			
			yield return WaitUserMoveToPoint(point2, false);
			yield return Wait(0.5f);
			yield return Camera( new IgCameraLookAt(teddy) & new IgCameraZoom(origZoom) );
			yield return WaitUserEndTurn();
			yield return AutoNextTurn();
		} else
		{
			// The skip path places teddy at point2 and passes the turns with two AutoNextTurn
			// calls.
			teddy.SetupPositionAligned(point2.transform.position);
			yield return AutoNextTurn();
			yield return AutoNextTurn();
		}
		
		yield break;
	}

	
	// Спец приём - дверь (Пройти дверь, поговорить с рычагом. Рычаг открывает оперативку)
	IEnumerator Stage6(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			yield return Wait(1f);
			// Before the dialog the camera centres on point3, the waypoint the player then has to
			// reach.
			Camera(new IgCameraLookAt(point3, 1f));
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_6_01);
			
			yield return WaitUserMoveToPoint(point3, false);
			yield return Camera(new IgCameraLookAt(teddy));
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_6_02);
			
			Vector3 uiPoint = IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(switchDoor1.locator.transform.position, 11);
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single", 
				(Vector3?)uiPoint, null, null, new Vector3(0, 0, 11));
			var button = CreateButtonHelper("Interaction", IntantiatedPrefab.Parent.MainUI, uiPoint + new Vector3(145, -45, -1));
			
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_PRESS_BUTTON);
			
			// Polled per frame until the player triggers the switch; OnGameEvent unlocks and opens
			// door1 at that moment.
			while (!switchDoor1.state)
			{
				yield return null;
			}
			
			DestroyButtonHelper(button);
			DestroyTutorialPrefab(pref);
			
			// The task completes only after the door has finished opening and half a second has
			// passed.
			yield return WaitDoorIsOpen(door1);
			
			yield return Wait(0.5f);
			
			IgTutorialHacks.SetAll();
			TaskComplete();
		} else
		{
			teddy.SetupPositionAligned(point3.transform.position);
			
			// The skip path does directly what OnGameEvent does for the switch.
			door1.Unlock();
			door1.Open();
			
			yield return Camera(new IgCameraLookAt(teddy));
		}
		
		yield break;
	}

	
	// "Укрытия от стрельбы, не видят без 2го действия = AP"
	IEnumerator Stage7(bool _skip)
	{
		IgTutorialHacks.SetAll();
		
		if ( !_skip )
		{
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_6_03);
			yield return WaitUserMoveToPoint(point4, false);
			yield return Camera(new IgCameraLookAt(enemy2, 1f));
			
			//Принудительная атака мелкого врага
			enemy2.perceptionState = PerceptionState.ReadyToFight;
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemy2, false);
			IgSingletonMonoBehaviour<IgCombatUI>.i.FocusOnUnit(enemy2, false);
			// After the player ends the turn, AutoNextTurn moves to the next turn, after which the
			// camera and selection are set back on enemy2.
			yield return WaitUserEndTurn(false, true, false);
			yield return AutoNextTurn();
			
			Camera(new IgCameraLookAt(enemy2, 0));
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemy2, false);
			IgSingletonMonoBehaviour<IgCombatUI>.i.FocusOnUnit(enemy2, false);
			
			if (contourArrowPrefab != null)
			{
				IgCoord center = enemy2.coord;
				IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;
			
				// Arrows go on the cell north of enemy2 and the one north of that; an index of -1
				// means the cell is not on the grid, and no arrow is placed there.
				int idx = grid.FindCellIndexById(center.north.id);
				if (idx != -1)
				{
					attackArrowObjects.Add( CreateArrowObject( grid.CalcCellCenterByIndex(idx) ) );
				}
			
				idx = grid.FindCellIndexById(center.north.north.id);
				if (idx != -1)
				{
					attackArrowObjects.Add( CreateArrowObject( grid.CalcCellCenterByIndex(idx) ) );
				}
			}
			
			yield return Wait(1.5f);
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_7_01);
			DestroyArrows();
			
			// Clearing the selection makes the player select enemy2 again through the arrow and
			// the Next Enemy helper.
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(null, false);
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_7_02);
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_SELECT_ENEMY);
			
			var arrowPoint = enemy2.position + new Vector3(0, 2, 0);
			var buttonSelect = CreateButtonHelper("Next Enemy", IntantiatedPrefab.Parent.MainUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(arrowPoint, 10) + new Vector3(100, 0, 0));
			
			var arrow = CreateArrowObject(arrowPoint);
			
			// Only enemy2's cell can be selected, and the cell buttons are unlocked only while
			// waiting for that selection.
			IgTutorialHacks.selectableCell = enemy2.coord;
			
			IgTutorialScript.UnblockSelectCellButtons(teddy);
			
			yield return WaitUserSelectUnitSimple(enemy2);
			
			IgTutorialScript.BlockSelectCellButtons();
			
			IgUtils.SafeDestroy(ref arrow);
			DestroyButtonHelper(buttonSelect);
			
			// Hints stay blocked while the player is inside the unit info screen and are unblocked
			// once the player leaves it.
			IgTutorialHacks.blockHints = true;
			
			yield return WaitUserEnterUnitInfo(false, true, null, true);
			TaskComplete();
			
			// Показ стрелки окружающей блок combat-статистики.
			var pref3 = TutorialPrefab("GuideArrow", IntantiatedPrefab.Parent.UnitInfoUIDescription, "GuideArrowDescMove2");
			yield return Wait(2f);
			
			// While dialog 7_03 plays, input is limited to buttons and filtered through
			// CheckUIRayDialog.
			IgInputManager.filterMode = IgInputManager.FilterMode.EnableButtons;
			UIManager.instance.SetInputFilter(IgTutorialScript.CheckUIRayDialog);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_7_03);
			
			DestroyTutorialPrefab(pref3);
			
			// Показ предложения выйти из панельки
			yield return WaitUserExitFromUnitInfo(false, false, variant0, true);
			IgTutorialHacks.blockHints = false;
				
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(null, false);
			Camera(new IgCameraLookAt(teddy));
			
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_UNIT_FIRST_MOVE);
			// This overload takes the unit explicitly; the task text is shown here and completed
			// after the move to point5.
			yield return WaitUserMoveToPoint(teddy, point5, false, true, false);
			
			TaskComplete();
			IgTutorialHacks.SetAll();
			
			// Подсвечивающаяся клетка. Переход на неё. Диалог с обьяснением
			var cell = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(point12.transform.position);
			var cellCenter = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(cell);
			yield return Camera(new IgCameraLookAt(cellCenter, 1f));
			
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_7_04);
			
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single", 
				(Vector3?)IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(cellCenter, 11));
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitEffectSigns(disabler);
			IgTutorialHacks.blockCellSelect = false;
			IgTutorialHacks.selectableCell = cell;
			
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_SELECT_SQUARE);
			// Only moveSelectorZone1's cells are unblocked, so the player cannot pick a cell
			// outside that zone.
			IgTutorialScript.UnblockSelectCellButtons(moveSelectorZone1.cells);
			
			while (IgSingletonMonoBehaviour<IgCombat>.i.targetCell != cell)
			{
				yield return null;
			}
			
			IgTutorialScript.BlockSelectCellButtons();
			
			DestroyTutorialPrefab(pref);
			TaskComplete();
			
			IgTutorialHacks.SetAll();
			// Return fire is unblocked before the last Stage7 dialogs and stays so into Stage8,
			// which clears it again after its SetAll.
			IgTutorialHacks.blockReturnFire = false;
			yield return Camera(new IgCameraLookAt(enemy2, 1f));
			
			var pref2 = TutorialPrefab("Tutorial_08_1", IntantiatedPrefab.Parent.MainUI, null,
				new Vector3(-135, 165, 0), 220, enemy2.position);
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_7_05);
			
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_7_06);
			
			DestroyTutorialPrefab(pref2);
			
			yield return WaitUserEndTurn(true, true, false);
		} else
		{
			// The skip path places teddy at point5 and calls AutoNextTurn only while the player
			// team holds the turn.
			teddy.SetupPositionAligned(point5.transform.position);
			
			if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
			{
				yield return AutoNextTurn();
			}
		}
		
		yield break;
	}
	
	
	// "Ответный огонь"
	IEnumerator Stage8(bool _skip)
	{
		// Stage8 drives enemy2 through this local: it walks to point6, fires on teddy and must die
		// before the stage continues.
		IgUnit enemy = enemy2;

		if (!_skip)
		{
			// Runs when teddy's action points are below the primary skill's use cost, e.g. 10 AP
			// against a cost of 20.
			if (teddy.ap < teddy.parms.primary.actualUseCost)
			{
				teddy.ChangeActionPoints(teddy.parms.primary.actualUseCost);
			}

			IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitActions(disabler);
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(enemy);

			IgTutorialHacks.SetAll();
			IgTutorialHacks.blockReturnFire = false;
			yield return Wait(1f);

			// The path is built to point6's cell and followed without player input; WaitUnitBusy
			// then blocks until enemy2 stops.
			int destination = IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point6.transform.position);
			IgCombat.PathDetails path = new IgCombat.PathDetails();
			IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(enemy, destination, path);
			IgCombat.FollowPath(enemy, path, false, false);

			Camera(new IgCameraLookAt(enemy, true));
			yield return WaitUnitBusy(enemy);

			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(teddy);

			yield return Camera( new IgCameraLookAt(enemy.position + new Vector3(0, 1.5f, 0)) & new IgCameraZoom(0.45f) );

			yield return Wait(0.5f);
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_7_07);
			
			yield return Camera(new IgCameraLookAt(teddy, 1f));
		}

		// Runs on both paths, restoring the unit HUD that OnMissionStart hid.
		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowUnitHUD(disabler);
		
		if (!_skip)
		{
			var pref2 = TutorialPrefab("Tutorial_08_1", IntantiatedPrefab.Parent.MainUI, null,
				new Vector3(155, -25, 1), 50, teddy.position);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_8_01);
			DestroyTutorialPrefab(pref2);
			
			// enemy2 gets full action points and fires its primary skill at teddy; nothing in this
			// method kills it, yet the loop below waits until it is visually dead.
			enemy.SetupActionPoints(enemy.maxAp);
			IgSingletonMonoBehaviour<IgGame>.i.combat.TryUseSkill(enemy.parms.primary, teddy);
			
			while (enemy.visualAlive)
			{
				yield return null;
			}
			
			yield return AutoNextTurn();
			
			// enemy2 receives 100 money loot, or 0 when ConstantReward is set.
			CreateLoot(enemy2, 100);
			yield return Wait(1f);
			IgTutorialHacks.SetAll();
			
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
		} else
		{
			// The skip path removes enemy2 directly and calls AutoNextTurn only when it is the AI
			// team's turn.
			enemy2.Kill(IgUnit.DieReason.Skip, false);
			
			if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isAITeam)
			{
				yield return AutoNextTurn();
			}
		}
		
		yield break;
	}

	
	/// <summary>
	/// The player moves to point7, inside moveSelectorZone2 only, and ends the turn; enemy3 then
	/// walks to point8 and fires at teddy, and the turn passes. The skip path sets 60 action points
	/// and places both units directly.
	/// </summary>
	IEnumerator Stage9(bool _skip)
	{
		if ( !_skip )
		{
			IgTutorialHacks.SetAll();
			
			yield return Wait(1f);
			yield return WaitUserMoveToPoint(point7, false, moveSelectorZone2.cells);
			// Action points are set to 0 between the move and the end-turn wait.
			teddy.ChangeActionPoints(0);
			yield return WaitUserEndTurn(false, true, false);
			
			IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitActions(disabler);
			var enemy = enemy3;
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(enemy);
			IgCombat.PathDetails path = new IgCombat.PathDetails();
			IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(enemy, IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexAt(point8.transform.position), path);
			IgCombat.FollowPath(enemy, path, false, false);
			Camera(new IgCameraLookAt(enemy, true));
			yield return WaitUnitBusy(enemy);
			
			// Called without arguments between enemy3 stopping and its attack on teddy.
			Camera();
			enemy.SetupActionPoints(enemy.maxAp);
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectUnit(teddy);
			IgSingletonMonoBehaviour<IgGame>.i.combat.TryUseSkill(enemy.parms.primary, teddy);
			
			yield return AutoNextTurn();
			yield return Wait(2);
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
			IgTutorialHacks.SetAll();
		} else
		{
			teddy.ChangeActionPoints(60);
			teddy.SetupPositionAligned(point7.transform.position);
			enemy3.SetupPositionAligned(point8.transform.position);
		}
		
		yield break;
	}

	
	// "Нож - Атака юнита вплотную"
	IEnumerator Stage10(bool _skip)
	{
		IgUnit enemy = enemy3;
		// Runs on both paths, before the skip test, so enemy3 starts this stage with zero action
		// points.
		enemy.SetupActionPoints(0);
		
		if ( !_skip )
		{
			IgTutorialHacks.SetAll();
			yield return Camera( new IgCameraLookAt(teddy, 1f) );
			// Close-attack info is opened only here; the arrows show every cell CloseAttackCells
			// reports around teddy, skipping ids not found on the grid.
			IgTutorialHacks.blockCloseAttackInfo = false;
			
			if (contourArrowPrefab != null)
			{
				IgGrid grid = IgSingletonMonoBehaviour<IgGame>.instance.grid;
				foreach (IgCoord cell in IgSingletonMonoBehaviour<IgCombat>.i.CloseAttackCells(teddy.coord))
				{
					int idx = grid.FindCellIndexById(cell.id);
					if (idx != -1)
					{
						attackArrowObjects.Add( CreateArrowObject( grid.CalcCellCenterByIndex(idx) ) );
					}
				}
			}
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_8_02);
			DestroyArrows();
			
			yield return Wait(1f);
			GameObject arrow = CreateArrowObject( enemy.position + new Vector3(0, 2, 0) );
			yield return WaitUserMoveToPoint(point9, false);
			
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL_KNIFE);
			
			// The knife button (skill slot A) is unhidden and unblocked only after enemy3 has been
			// pointed out and the move to point9 is done.
			IgTutorialHacks.hideButtonUnitSkillA = false;
			IgTutorialHacks.blockUnitSkillA = false;
			
			yield return WaitUserSelectUnitSimple(enemy);
			IgUtils.SafeDestroy(ref arrow);
			yield return Wait(0.5f);
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.RightUI, "Tutorial_Finger_Tap_single_45ccw", 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[1].transform.localPosition + new Vector3(0, 0, -7), null, null, 
				new Vector3(-460, 20, -7));
			
			var buttonAttack = CreateButtonHelper("Attack A", IntantiatedPrefab.Parent.RightUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[1].transform.localPosition + new Vector3(0, -130, -6));
				
			// Index 1 matches the second right-side skill button that the finger and the Attack A
			// helper point at.
			yield return ShowSkillInfo(false, 1, 1);
			while (enemy.visualAlive)
			{
				yield return null;
			}
			
			// The chest or money loot is attached as soon as enemy3 dies, before the follow-up
			// dialog in ShowAPAndChest.
			CreateChest(enemy);
			
			DestroyButtonHelper(buttonAttack);
			DestroyTutorialPrefab(pref);
			IgTutorialHacks.SetAll();
			TaskComplete();
			
			yield return WaitUnitBusy(teddy);
			yield return Wait(1f);
			yield return ShowAPAndChest(enemy);
			
			TaskComplete();
			IgTutorialHacks.SetAll();
		} else
		{
			teddy.SetupPositionAligned(point9.transform.position);
			// The skip path places teddy at point9 and kills enemy3 directly, so no loot is
			// attached to it.
			enemy3.Kill(IgUnit.DieReason.Skip, false);
		}
		
		yield break;
	}


	/// <summary>
	/// With a chest, dialog 9_01 plays and then the routine waits up to 3 s for the chest to be
	/// taken, playing 9_02 if it was. If the chest is still there after 3 s, Stage11 or Stage11_0
	/// check the loot again and play 9_02 then. Without a chest only 9_01 plays.
	/// </summary>
	IEnumerator ShowAPAndChest(IgUnit enemy)
	{
		var pref = CreateTutorialPrefabAP();
		
		if ( GetChest() )
		{
			yield return TutorialDialogWithContinue(dialogUnit, IgLocTag.DLG_TUTORIAL_9_01);
			DestroyTutorialPrefab(pref);
			
			IgMissionScript.WaitForSeconds wait = Wait(3);
			// Ends on whichever comes first: the loot is picked up (loot becomes null) or the 3 s
			// wait finishes.
			while (enemy.loot != null && !wait.finished)
			{
				yield return null;
			}
			
			if (enemy.loot == null)
			{
				yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_9_02);
			}
		} else
		{
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_9_01);
			DestroyTutorialPrefab(pref);
		}
	}
	

	// "Resurrect, аптечка, смена юнита"
	IEnumerator Stage11(bool _skip)
	{
		if ( !_skip )
		{
			yield return Wait(1f);
		}
		
		IgTutorialHacks.SetAll();
		
		// Spawned on both paths with 5 health, no items except a medikit put in slot 0, so the
		// heal lesson later uses that item.
		kaktus = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_kaktus);
		kaktus.SetupHealth(5);
		kaktus.RemoveAllItems();
		kaktus.SetItem("i_medikit_1", 0);

		if ( !_skip )
		{
			// Read before kaktus walks in, so dialog 9_02 plays only when a chest exists and was
			// still unclaimed at that moment.
			bool needLootDialog = GetChest() && enemy3.loot != null;
			
			UnitWalk(kaktus, point10.transform.position);
			yield return WaitUnitBusy(kaktus);
			
			if (needLootDialog)
			{
				yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_9_02);
			}
			
			kaktus.FaceTarget(teddy.position);
			teddy.FaceTarget(kaktus.position);
			// The second WaitUnitBusy lets kaktus finish turning toward teddy before the camera
			// moves.
			yield return WaitUnitBusy(kaktus);
			IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitActions(disabler);
			teddy.StopAiming();
			yield return Camera( new IgCameraLookAt(IgUtils.Middle(teddy, kaktus)) & new IgCameraZoom(1) );
			yield return Wait(1);
			yield return TutorialDialog(kaktus.statId, IgLocTag.DLG_TUTORIAL_10_00);
			
			// Killed by the script; the stage waits until kaktus is idle, which includes the death
			// animation, before the next dialog.
			kaktus.Kill(IgUnit.DieReason.Unknown, false);
			while (!kaktus.isIdle)
			{
				yield return null;
			}
			yield return Wait(0.5f);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_10_00B);

			IgTutorialHacks.hideButtonTeamUnits = false;
			IgTutorialHacks.blockCellSelect = false;
			// kaktus's cell is the only selectable one; the stage waits until the combat target
			// cell is that cell.
			IgTutorialHacks.selectableCell = kaktus.coord;
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
			
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single", 
				(Vector3?)IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(kaktus.position, 11));
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_CHOOSE);
			
			IgTutorialScript.UnblockSelectCellButtons(teddy);
			
			while (IgSingletonMonoBehaviour<IgCombat>.i.targetCell != kaktus.coord)
			{
				yield return null;
			}
			
			IgTutorialScript.BlockSelectCellButtons();
			
			DestroyTutorialPrefab(pref);

			TaskComplete();
			IgTutorialHacks.SetAll();
			
			yield return Wait(1f);
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
			
			var pref2 = TutorialPrefab("Tutorial_Arrow_Right", IntantiatedPrefab.Parent.MainUI, "Tutorial_arrow_blinks", 
				MakeSkillButtonPointerPosition(false, 0));
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_10_00D);
			DestroyTutorialPrefab(pref2);
			
			yield return ShowSkillInfo(false, 0, 0);
			
			// When kaktus is dead at this point, a turn is passed and its cell is selected again
			// before the resurrect prompt.
			if (kaktus.dead)
			{
				yield return WaitUserEndTurn();
				yield return AutoNextTurn();
				IgSingletonMonoBehaviour<IgCombatUI>.i.SelectCell(IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(kaktus.coord.id), false);
				
			}
			
			Vector3 buttonPos = MakeSkillButtonPointerPosition(false, 0);
			var pref3 = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single_45ccw", buttonPos);
			var buttonResurrect = CreateButtonHelper("Resurrect", IntantiatedPrefab.Parent.MainUI, buttonPos + new Vector3(0, -130, -1));
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_R);
			// Polled until the resurrect succeeds; afterwards the stage also waits for
			// HasAttackers to turn false before kaktus speaks.
			while (kaktus.dead)
			{
				yield return null;
			}
			
			DestroyButtonHelper(buttonResurrect);
			DestroyTutorialPrefab(pref3);

			IgTutorialHacks.SetAll();
			TaskComplete();

			while (IgSingletonMonoBehaviour<IgGame>.i.HasAttackers())
			{
				yield return null;
			}
			
			yield return TutorialDialog(kaktus.statId, IgLocTag.DLG_TUTORIAL_10_00R);
			
			IgTutorialHacks.blockAllyUnitsSwipeButton = false;
			IgTutorialHacks.selectableUnit = kaktus;
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
			
			pref3 = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.LeftUI, "Tutorial_Finger_Tap_single_45", 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.teamButtons[0].transform.localPosition + new Vector3(0, 0, -1), null, null, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.teamButtons[0].transform.localPosition + new Vector3(388, -305, -1));
			var buttonSwitch = CreateButtonHelper("Switch Unit", IntantiatedPrefab.Parent.LeftUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.teamButtons[0].transform.localPosition + new Vector3(170, -205, -2));
			var buttonUnit2 = CreateButtonHelper("Unit 2", IntantiatedPrefab.Parent.LeftUI, 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.teamButtons[0].transform.localPosition + new Vector3(170, -5, -2));
			
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_CHOOSE);
			// The cast makes == use UnityEngine.Object's comparison, so the loop ends once kaktus
			// is the active ally.
			while ((UnityEngine.Object)IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != kaktus)
			{
				yield return null;
			}
			IgTutorialHacks.blockAllyUnitsSwipeButton = true;
			IgTutorialHacks.selectableUnit = null;
			IgTutorialHacks.hideButtonTeamUnits = false;
			IgTutorialHacks.hideButtonUnitItems = false;
			IgTutorialHacks.blockUnitItem = true;
			DestroyButtonHelper(buttonSwitch);
			DestroyButtonHelper(buttonUnit2);
			DestroyTutorialPrefab(pref3);

			TaskComplete();
			IgTutorialHacks.SetAll();
			
			yield return Wait(1f);
			// Baseline health read after switching units; the loop below ends once visualHealth
			// rises above it, i.e. once the medikit has been used.
			float kaktusHealth = kaktus.visualHealth;
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitActions(disabler);
			
			IgTutorialHacks.blockUnitItem = false;

			buttonPos = MakeSkillButtonPointerPosition(true, 0);
			var pref4 = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.MainUI, "Tutorial_Finger_Tap_single_45", buttonPos, null, null, 
				new Vector3(0, 0, 5));
			var buttonUse = CreateButtonHelper("Use Item 1", IntantiatedPrefab.Parent.MainUI, buttonPos + new Vector3(0, -120, -1));
			yield return ShowSkillInfo(true, 0, 1);
			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_HEAL);
			while (kaktus.visualHealth <= kaktusHealth)
			{
				yield return null;
			}
			
			DestroyButtonHelper(buttonUse);
			DestroyTutorialPrefab(pref4);

			IgTutorialHacks.SetAll();
			TaskComplete();
			while (IgSingletonMonoBehaviour<IgGame>.i.HasAttackers())
			{
				yield return null;
			}
			
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_10_01);
			
			// kaktus sets off for pointEnd half a second before teddy follows.
			UnitWalk(kaktus, pointEnd.transform.position);
			yield return Wait(0.5f);
			UnitWalk(teddy, pointEnd.transform.position);
			yield return Wait(1);
		} else
		{
			// The skip path only places kaktus at point10; the kill, resurrect and heal lessons do
			// not run.
			kaktus.SetupPositionAligned(point10.transform.position);
		}
	}


	// "Нож - Атака юнита вплотную"
	IEnumerator Stage10_0(bool _skip)
	{
		IgUnit enemy = enemy3;
		enemy.SetupActionPoints(0);
		
		if ( !_skip )
		{
			IgTutorialHacks.SetAll();
			yield return Camera( new IgCameraLookAt(teddy, 1f) );

			ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL);
			// Only the attack is unblocked and enemy3 is preselected, so the player just taps the
			// primary skill button shown by the finger.
			IgTutorialHacks.blockUnitAttack = false;
			IgSingletonMonoBehaviour<IgCombatUI>.i.SelectEnemy(enemy, false);
			yield return Wait(0.5f);
			
			var pref = TutorialPrefab("GuideFinger", IntantiatedPrefab.Parent.RightUI, "Tutorial_Finger_Tap_single_45ccw", 
				IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[0].transform.localPosition + new Vector3(0, 0, -7), null, null, 
				new Vector3(-460, -75, -7));
			
			while (enemy.visualAlive)
			{
				yield return null;
			}
			
			CreateChest(enemy);
			
			DestroyTutorialPrefab(pref);
			IgTutorialHacks.SetAll();
			TaskComplete();
			
			yield return WaitUnitBusy(teddy);
			yield return Wait(1f);
			yield return ShowAPAndChest(enemy);
			
			TaskComplete();
			IgTutorialHacks.SetAll();
			// teddy is sent to point9 at the end, the position the skip path sets directly.
			UnitWalk(teddy, point9.transform.position);
		} else
		{
			teddy.SetupPositionAligned(point9.transform.position);
			enemy3.Kill(IgUnit.DieReason.Skip, false);
		}
		
		yield break;
	}

	
	// порядок - диалог 9_2, диалог 10_1
	IEnumerator Stage11_0(bool _skip)
	{
		if ( !_skip )
		{
			yield return Wait(1f);
		}
		
		IgTutorialHacks.SetAll();
		
		kaktus = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawn_kaktus);
		kaktus.SetupHealth(5);

		if ( !_skip )
		{
			bool needLootDialog = GetChest() && enemy3.loot != null;
			
			UnitWalk(kaktus, point10.transform.position);
			yield return WaitUnitBusy(kaktus);
			
			if (needLootDialog)
			{
				yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_9_02);
			}
			
			kaktus.FaceTarget(teddy.position);
			teddy.FaceTarget(kaktus.position);
			yield return WaitUnitBusy(kaktus);
			IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitActions(disabler);
			teddy.StopAiming();
			yield return Camera( new IgCameraLookAt(IgUtils.Middle(teddy, kaktus)) & new IgCameraZoom(1) );
			yield return Wait(1);
			yield return TutorialDialog(kaktus.statId, IgLocTag.DLG_TUTORIAL_10_00);
			yield return TutorialDialog(dialogUnit, IgLocTag.DLG_TUTORIAL_10_01);
		} else
		{
			kaktus.SetupPositionAligned(point10.transform.position);
		}
	}
	
	
	/// <summary>
	/// Writes the four corners of a cell square into points starting at pointId and advances
	/// pointId by 4, so the array needs four free slots. Each corner is the cell centre offset by
	/// ±cellSize × 0.5 × scale on x and z; for cellSize 2 and scale 1 the offsets are ±1.
	/// </summary>
	private static void AddCellCorners(IgCoord point, float scale, Vector3[] points, ref int pointId)
	{
		var nulls = new Vector3[] {new Vector3(1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, 1), new Vector3(-1, 0, -1)};
		float szWall = IgSingletonMonoBehaviour<IgGrid>.i.cellSize;
		Vector3 pt = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(point);
		for (int i = 0; i < 4; i++)
		{
			points[pointId++] = pt + nulls[i] * (szWall * 0.5f * scale);
		}
	}


	/// <summary>
	/// Gives the corners of both cells, eight points, to one polygon; StageCamera uses it as the
	/// camera bounds while the player pans between teddy and enemy1.
	/// </summary>
	private static IgConvexPolygon MakeMoveCameraBounds(IgCoord point1, IgCoord point2)
	{
		Vector3[] points = new Vector3[8];
		int pointId = 0;
		AddCellCorners(point1, 1, points, ref pointId);
		AddCellCorners(point2, 1, points, ref pointId);
		IgConvexPolygon result = new IgConvexPolygon();
		result.Add( points );
		return result;
	}
	
	
	/// <summary>
	/// Gives the scaled square around one cell to a polygon; with scale 2 its side is twice the
	/// cell size.
	/// </summary>
	private static IgConvexPolygon MakeCellCameraBounds(IgCoord point, float scale)
	{
		Vector3[] points = new Vector3[4];
		int pointId = 0;
		AddCellCorners(point, scale, points, ref pointId);
		IgConvexPolygon result = new IgConvexPolygon();
		result.Add( points );
		return result;
	}
	

	/// <summary>
	/// Tests the camera's target point, projected to 2D with IgUtils.To2D, against the polygon, not
	/// the camera position itself.
	/// </summary>
	private static bool IsCameraInZone(IgConvexPolygon zone)
	{
		Vector2 pt = IgUtils.To2D( IgSingletonMonoBehaviour<IgCamera>.i.state.target );
		return zone.IsPointInside(pt);
	}
	
	
	/// <summary>
	/// Default overload with animation on; both overloads use contourArrowPrefab.
	/// </summary>
	GameObject CreateArrowObject(Vector3 pos)
	{
		return CreatePrefabArrowObject(pos, true, contourArrowPrefab);
	}
	
	
	GameObject CreateArrowObject(Vector3 pos, bool animate)
	{
		return CreatePrefabArrowObject(pos, animate, contourArrowPrefab);
	}
	
	
	/// <summary>
	/// Moves contourArrowObject along the linked contour at contourArrowSpeed until loopCounter
	/// passes are done, then destroys it. A negative loopCounter never finishes, so only a cancel
	/// stops it. Does nothing when the contour is null or empty or no prefab is set.
	/// </summary>
	IEnumerator FollowContourLine(IgContour.ContourElement[] contour, int loopCounter)
	{
		if ( (contour != null) && (contour.Length > 0) && (contourArrowPrefab != null) )
		{
			
			if (contourArrowObject == null)
			{
				contourArrowObject = CreateArrowObject(Vector3.zero);
			}
			
			if (contourArrowObject != null)
			{
				float lastTime = Time.timeSinceLevelLoad;
				float contourLinkOffset = 0;
				int contourLinkId = 0;
				// With loopCounter 2, the first wrap leaves loops at 1 and followContourLineLoop
				// at 1, and the second leaves 0 and finishes. Counts 0 and 1 both stop after one
				// pass.
				int loops = loopCounter;
				followContourLineLoop = 0;
				
				while (true)
				{
					float time = Time.timeSinceLevelLoad;
					float dt = time - lastTime;
					lastTime = time;
					// The offset keeps growing with time, and the inner loop below walks it along
					// the contour elements.
					contourLinkOffset += dt * contourArrowSpeed;
				
					IgContour.ContourElement e = contour[0];
					bool finished = false;
					// Subtracts each element's length until the offset fits one element. With
					// lengths 3, 3, 3 and offset 7 it passes the first (offset 4) and the second
					// (offset 1), and places the arrow 1 unit into the third.
					while (true)
					{
						if (contourLinkId >= contour.Length)
						{
							if (loops >= 0)
							{
								loops--;
								followContourLineLoop = loopCounter - loops;
								if (loops <= 0)
								{
									finished = true;
									break;
								}
							}
							// After a completed pass that has not reached its count, the walk
							// starts again at the first element with the leftover offset.
							contourLinkId = 0;
						}
						e = contour[contourLinkId];
						if (contourLinkOffset <= e.length)
						{
							break;
						}
						contourLinkOffset -= e.length;
						contourLinkId++;
					}
					if (finished)
					{
						break;
					}
					Vector3 p = e.point(contourLinkOffset);
				
					if (contourArrowObject != null)
					{
						contourArrowObject.transform.position = p;
					}
					
					yield return null;
				}
				
				// Reached only when the loop count runs out; the indefinite case in Stage2 relies
				// on FinishFollowPath to remove the arrow.
				IgUtils.SafeDestroy(ref contourArrowObject);
			}
		}
       
		yield break;
	}
	
	
	/// <summary>
	/// Converts the attack zone's cell indexes into coordinates through the visibility table, in
	/// the set's iteration order.
	/// </summary>
	private static IgCoord[] GetUnitAttackContourCells(IgUnit unit)
	{
		IgIntSet cells = IgSingletonMonoBehaviour<IgGame>.i.BuildAttackZone(unit.coord, unit.parms.primary.range);

		IgCoord[] result = new IgCoord[cells.Count];
		int i = 0;
		foreach (int cell in cells)
		{
			result[i++] = IgSingletonMonoBehaviour<IgGame>.i.visibility[cell].coord;
		}
		
		return result;
	}
	
	
	/// <summary>
	/// Collects the coordinates of graph nodes reachable within availableSteps. The start node is
	/// excluded from the lock check by the delegate, so the unit's own cell never counts as locked.
	/// </summary>
	private static IgCoord[] GetUnitMoveContourCells(IgUnit unit)
	{
		IgGraph graph = IgSingletonMonoBehaviour<IgGame>.instance.graph;
		IgCoord at = unit.coord;
		int startIndex = graph.FindNodeIndexAt(at);
		int steps = unit.availableSteps;
		IgIntSet nodes = graph.FindReachableNodes(at, steps, delegate(int id) { return (id != startIndex) && graph.GetNodeLockDelegate()(id); } );
		
		IgCoord[] result = new IgCoord[nodes.Count];
		int i = 0;
		foreach(int node in nodes)
		{
			result[i++] = graph[node].coord;
		}
		
		return result;
	}
	
	
	/// <summary>
	/// Also destroys the arrow, since with a loop count of -1 FollowContourLine never reaches its
	/// own SafeDestroy. Works when no path is running.
	/// </summary>
	void FinishFollowPath()
	{
		if (followPath != null)
		{
			followPath.Cancel();
		}
		followPath = null;
		IgUtils.SafeDestroy(ref contourArrowObject);
	}
	

	/// <summary>
	/// Destroys every static arrow and empties the list, so a later stage starts with none.
	/// </summary>
	void DestroyArrows()
	{
		foreach (GameObject go in attackArrowObjects)
		{
			UnityEngine.Object.Destroy(go);
        }
		attackArrowObjects.Clear();
	}

	
	/// <summary>
	/// Handles any switch event but acts only for switchDoor1: it stops the switch from toggling
	/// back, hides it, turns off its trigger, and unlocks and opens door1, the same steps Stage6's
	/// skip path takes.
	/// </summary>
	public void OnGameEvent(IgGameEvent.Switch e)
	{
		if (e.swtch == switchDoor1)
		{
			switchDoor1.disableSwitchToggle = true;
			switchDoor1.Hide();
			switchDoor1.trigger.Deactivate();
			
			door1.Unlock();
			door1.Open();
		}
	}

	
	/// <summary>
	/// Replaces any loot on the victim; under ConstantReward the money amount is 0 whatever summ is
	/// passed.
	/// </summary>
	void CreateLoot(IgUnit victim, int summ)
	{
		victim.loot = new IgLootMoney(IgSingletonMonoBehaviour<IgGame>.i.ConstantReward() ? 0 : summ);
	}
	
	
	/// <summary>
	/// Gives the tutorial chest on a first non-variant0 run, and 100 money loot otherwise.
	/// </summary>
	void CreateChest(IgUnit victim)
	{
		if ( GetChest() )
		{
			IgDatabase.Loot loot = IgSingletonClassic<IgDatabase>.i.GetLootByIndex(IgSingletonClassic<IgDatabase>.i.GetGeneralVariables().chest_tutorial);
			victim.loot = new IgLootChest(loot);
		} else
		{
			CreateLoot(victim, 100);
		}
	}
	
	
	/// <summary>
	/// Loops the finger drag animation while the prefab exists: the finger moves from its start
	/// point along moveVector during the drag part of the clip, holds, and then slides back. Stops
	/// at once if the prefab or its animation is missing.
	/// </summary>
	IEnumerator ProcessAnimateDragFinger(IntantiatedPrefab prefab, IgCoord point)
	{
		if (prefab.gameObject == null)
		{
			yield break;
		}
		
		if (prefab.gameObject.animation == null)
		{
			yield break;
		}
		
		Vector3 targetCenter = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(point);
		string animName = "Tutorial_Finger_drag";
		float dragStart = 0.7f;
		float dragFinish = 1f;
		// The drag phase runs from 0.7 s to clip length minus 1 s; a 2 s clip gives 0.7–1.0 s, and
		// a clip of 1.7 s or shorter skips the routine entirely.
		float dragEnd = prefab.gameObject.animation[animName].length - dragFinish;
		
		if (dragEnd <= dragStart)
		{
			yield break;
		}
		
		while (prefab.gameObject != null)
		{
			prefab.gameObject.animation.Stop();
			prefab.gameObject.animation.Play(animName);
			
			Vector3 startPosition = new Vector3(0, 0, 11);
			Vector3 cameraPoint = IgSingletonMonoBehaviour<IgCamera>.i.state.target;
			Vector3 targetPoint = IgSingletonMonoBehaviour<IgCombatUI>.i.WorldToUISpace(targetCenter, 0);
			// Clamped to a length of 50–300 UI units: a length of 20 is scaled by 2.5 to 50, a
			// length of 600 by 0.5 to 300, and a length of 0 stays zero.
			Vector3 moveVector = cameraPoint - targetPoint;
			float moveLength = moveVector.magnitude;
			if (moveLength > 0)
			{
				if (moveLength < 50)
				{
					moveVector *= 50 / moveLength;
				}
				else if (moveLength > 300)
				{
					moveVector *= 300 / moveLength;
				}
			}
			
			prefab.gameObject.transform.localPosition = startPosition;
	
			yield return Wait(dragStart);
		
			float t = 0;
			while (prefab.gameObject != null)
			{
				// t is the clip's progress through the drag phase, from 0 at dragStart to 1 at
				// dragEnd, and drives the finger's position along moveVector.
				t = (prefab.gameObject.animation[animName].time - dragStart) / (dragEnd - dragStart);
				
				if (t < 0)
				{
					yield return null;
				}
				
				if (t >= 1)
				{
					break;
				}
				
				prefab.gameObject.transform.localPosition = startPosition + moveVector * t;
				
				yield return null;
			}
			
			yield return Wait(dragFinish);
			
			t = 1;
			while (prefab.gameObject != null)
			{
            	// The return slide goes from t = 1 down to 0 at 2 per second, so it lasts about
            	// half a second.
            	t -= Time.deltaTime * 2.0f;
				
				if (t < 0)
				{
					break;
				}
				
				prefab.gameObject.transform.localPosition = startPosition + moveVector * t;

				yield return null;
			}
		
		}
	}

	
	/// <summary>
	/// Circles one arrow around point for the given number of rounds at 4 rad/s, on a radius of
	/// 0.26 × cellSize and 0.2 below the point. Three rounds take 2π × 3 / 4 ≈ 4.7 s, after which
	/// the arrow is removed from moveAreaObjects and destroyed.
	/// </summary>
	IEnumerator ShowMoveArea(Vector3 point, int rounds)
	{
		Vector3 centerRotation = point;
		centerRotation.y -= 0.2f;
		float radiusRotation = IgSingletonMonoBehaviour<IgGrid>.i.cellSize * 0.5f * 0.52f;
		float angleSpeed = 4;
		// If no arrow can be created (for example no prefab), the routine ends at once without
		// yielding.
		GameObject obj = CreateArrowObject(Vector3.zero, false);
		if ( obj != null )
		{
			moveAreaObjects.Add(obj);
			float startTime = Time.timeSinceLevelLoad;
			while (true)
			{
				float time = Time.timeSinceLevelLoad;
				float angle = (time - startTime) * angleSpeed;
				if (angle >= Mathf.PI * 2 * rounds)
				{
					break;
				}
				Vector3 p = centerRotation + new Vector3( Mathf.Cos(angle), 0, Mathf.Sin(angle) ) * radiusRotation;
				
				if (obj != null)
				{
					obj.transform.position = p;
				}
				
				yield return null;
			}
			moveAreaObjects.Remove(obj);
			IgUtils.SafeDestroy(ref obj);
		}
	}

	
	/// <summary>
	/// Destroys every arrow still in moveAreaObjects and clears the list. The if (obj) test uses
	/// Unity's object truth check, so entries already destroyed by ShowMoveArea are skipped.
	/// </summary>
	void StopShowMoveArea()
	{
		StopCoroutine("ShowMoveArea");
		foreach(GameObject obj in moveAreaObjects)
		{
			if ( obj )
			{
				GameObject.Destroy(obj);
			}
		}
		moveAreaObjects.Clear();
	}
	
	
	/// <summary>
	/// Short overload with no cell restriction.
	/// </summary>
	IEnumerator WaitUserMoveToPoint(IgWaypoint point, bool showButtons)
	{
		return WaitUserMoveToPoint(point, showButtons, null);
	}
	
	
	/// <summary>
	/// Wraps the base-class move wait for teddy with the move task: the task is shown before and
	/// completed after. cells, when not null, limits which cells the player may use.
	/// </summary>
	IEnumerator WaitUserMoveToPoint(IgWaypoint point, bool showButtons, IgCoord[] cells)
	{
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_UNIT_FIRST_MOVE);
		yield return WaitUserMoveToPoint(teddy, point, true, true, showButtons, cells);
		TaskComplete();
	}

	
	/// <summary>
	/// Compares ids case-insensitively through ToUpper; a null id throws NullReferenceException.
	/// </summary>
	public override bool IsTeamDialogUnit(string id)
	{
		return id.ToUpper() == "CHA_Sniper_1".ToUpper();
	}
}
