/*
 * Runs a close-up unit info screen that temporarily takes over from the combat view, then hands
 * control back to it. ShowInfo filters the requested unit and starts ShowInfoImpl as a coroutine.
 * That coroutine builds one icon list per team that has visible units and hides the combat UI.
 * Under a blackout fade it flies a character camera from the game camera's pose to a pose near the
 * unit, then swaps the GUI and ray cameras and opens the info arc. HideInfo starts HideInfoImpl,
 * which undoes those steps, destroys the team lists and returns to the game camera. A State field
 * moves INACTIVE, BRINGIN, ACTIVE, DISMISS and back to INACTIVE, and guards both entry points.
 * currentUnit, currentTeamList and the saved aim target are shared by the list, rotation and
 * unit-switch handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;

public class IgUnitInfoScene : IgSingletonMonoBehaviour<IgUnitInfoScene>
{

	/// <summary>
	/// Both are taken in Start from the IgCamera and IgCombatUI singletons. They are disabled while
	/// the info screen is up and enabled again in HideInfoImpl.
	/// </summary>
	Camera gameCamera;
	Camera combatCamera;

	/// <summary>
	/// characterCamera shows the unit close-up and is the camera the fly-in and fly-out move. In
	/// Start, guiCamera renders guiRenderObjects and the notification UI, backCamera renders the
	/// back panel, and backUnScale renders the arc panel.
	/// </summary>
	public Camera characterCamera;
	public Camera guiCamera;
	public Camera backCamera;
	public Camera backUnScale;

	/// <summary>
	/// This light is active only while the info screen is shown: it is switched on under the
	/// blackout in ShowInfoImpl and off again in HideInfoImpl.
	/// </summary>
	public GameObject c_light;

	public GameObject[] guiRenderObjects;

	/// <summary>
	/// Used only by the fallback in CalculateUnitCameraLocator, when the unit has no UnitInfo
	/// anchor. The x and z parts are rotated by the unit's yaw, and y is added unchanged as height.
	/// </summary>
	public Vector3 cameraDelta = new Vector3(0f, 1.25f, 8f);

	public UIPanel backButtonPanel;
	public IgGUIInputHelper backButton;

	public GameObject parentUnitInfo;
	IgUnitInfo unitInfo;

	public GameObject parentInfoArc;
	IgInfoArc infoArc;

	public GameObject parentShop;
	IgShopInfo shopInfo;
	IgChestStorage storage;

    /// <summary>
    /// These are layer indices, not masks; the code always uses them as 1 &lt;&lt; layer. The
    /// unit's body and skill effects move to CharacterSceneInterfaceLayer while the unit is shown.
    /// </summary>
    public int CharacterLayer = 8;
    public int GuiLayer = 9;
    public int CharacterSceneInterfaceLayer = 17;

	public Shader deadUnitsShader;
	public Shader replaceUnitsShader;
	/// <summary>
	/// Cache of dead-unit contour models, matched by statId. UpdateModel creates it lazily and
	/// fills it.
	/// </summary>
	List<ContourModel> cmodels;

	/// <summary>
	/// Drags on this element rotate the close-up camera through CenterInputDelegate. Clicks on it
	/// are forwarded to the info arc through CenterClickInputDelegate.
	/// </summary>
	public UIButton centerDropElement;

	[SerializeField]
	GameObject parentBackPanel;
	UIPanel backPanel;

	public GameObject parentArc;
	UIPanel arcPanel;

	public float cameraFocusTime = 0.3f;
	/// <summary>
	/// The character camera's own field of view, read in Start before it is overwritten with the
	/// game camera's. It is the end field of view of the fly-in.
	/// </summary>
	float characterCameraFOV;

	/// <summary>
	/// One entry per team that has units passing ShownInTeamList. Entries are built in ShowInfoImpl
	/// and destroyed in HideInfoImpl. teamIndex is the selected icon's index into units, and is 0
	/// when the current unit is not in that team.
	/// </summary>
	class TeamList
	{
		public GameObject parent;
		public UIPanel teamListPanel;
		public IgTeamIconList teamList;
		public IgTeam team;
		public IgUnit[] units;
		public int teamIndex;
	}

	[SerializeField]
	GameObject teamListsParent;

	[SerializeField]
	GameObject teamListPrefab;

	List<TeamList> teamLists = new List<TeamList>();
	/// <summary>
	/// The list whose panel is on screen; null when none is selected. ChangeListToTeam sets it.
	/// </summary>
	TeamList currentTeamList;

	/// <summary>
	/// The two-button player/enemies switch, used when a game exists and is not multiplayer.
	/// changeTeamListPanel below is the previous/next switch used otherwise; changeTeamPanel picks
	/// between them.
	/// </summary>
	public UIPanel changeListPanel;

	public IgGUIInputHelper changeToTeamBtn;
	public IgGUIInputHelper changeToEnemiesBtn;
	public SpriteText enemiesButtonText;

	public UIPanel changeTeamListPanel;

	public IgGUIInputHelper changePrevTeamBtn;
	public IgGUIInputHelper changeNextTeamBtn;
	public SpriteText currentTeamName;

	public UIPanel blackout;

	/// <summary>
	/// Start can run early through BackPanel or ShowInfo, before Unity calls it. This flag makes
	/// every later call return at once.
	/// </summary>
	bool wasStarted = false;

	/// <summary>
	/// UIManager's settings entry for the combat camera. It points at guiCamera while the screen is
	/// shown and is set back to combatCamera in HideInfoImpl.
	/// </summary>
	EZCameraSettings replacedCamera;

	public GameObject notificationLocator;

	/// <summary>
	/// Poses of the notification UI and the share dialog, saved before ShowInfoImpl moves them in
	/// front of the GUI camera and restored by HideInfoImpl.
	/// </summary>
	Vector3 notificationNormalPosition = new Vector3();
	Quaternion notificationNormalRotation = new Quaternion();

	Vector3 shareNormalPosition = new Vector3();
	Quaternion shareNormalRotation = new Quaternion();

	/// <summary>
	/// Raised with true after a unit moves into the interface layer, and with false after it moves
	/// back.
	/// </summary>
	public System.Action<bool, IgUnit> OnShowUnitInInterface;

	IgUnit currentUnit;

	/// <summary>
	/// Radians of rotation per drag step, multiplied by rotationCount in RotateUnitCamera.
	/// </summary>
	float rotateDeltaAngle = 0.2f;

	public IgInfoArc InfoArc
	{
		get
		{
			return infoArc;
		}
	}

	public IgShopInfo ShopInfo
	{
		get
		{
			return shopInfo;
		}
	}
	public  IgTransportItem transportInfo {get; private set;}   
    
    /// <summary>
    /// backPanel is only assigned in Start, so this getter runs Start first if needed.
    /// </summary>
    public UIPanel BackPanel
	{
		get
		{
			if (!wasStarted)
				Start();
			return backPanel;
		}
	}

    public GameObject tutorialParent { get; private set; } 
    
    UIPanel changeTeamPanel
	{
		get
		{
			return IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer ? changeTeamListPanel : changeListPanel;
		}
	}

	/// <summary>
	/// Registers guiCamera with UIManager at the end of its camera list (index = current length)
	/// with a mask of the GUI layer only; for GuiLayer 9 the mask is 512.
	/// </summary>
	public override bool Awake()
	{
		base.Awake();
		
        UIManager.instance.AddCamera(guiCamera, 1 << GuiLayer, Mathf.Infinity, UIManager.instance.uiCameras.Length);

        return true;
	}

	/// <summary>
	/// Lazy one-time setup. unitInfo must be fetched before SetupAdditionalPanels receives it, and
	/// characterCameraFOV must be read before the game camera's FOV overwrites the character
	/// camera's.
	/// </summary>
	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;

        CreateTutorialParent();
        
		backPanel = Util.GetComponentInChildrenSafe<UIPanel>(parentBackPanel);
		backPanel.DismissImmediate();

		arcPanel = Util.GetComponentInChildrenSafe<UIPanel>(parentArc);
		arcPanel.DismissImmediate();

		unitInfo = Util.GetComponentInChildrenSafe<IgUnitInfo>(parentUnitInfo);

		guiCamera.enabled = false;
		characterCamera.enabled = false;
		backCamera.enabled = false;
		backUnScale.enabled = false;
		Util.SetActiveSafe(c_light.gameObject, false);

		characterCameraFOV = characterCamera.fieldOfView;

		gameCamera = IgSingletonMonoBehaviour<IgCamera>.instance.camera;

		characterCamera.fieldOfView = gameCamera.fieldOfView;
		combatCamera = IgSingletonMonoBehaviour<IgCombatUI>.instance.camera;

		backButtonPanel.DismissImmediate();

		changeToEnemiesBtn.Clicked += ChangeListToEnemies;
		changeToTeamBtn.Clicked += ChangeListToTeam;

		changeListPanel.DismissImmediate();

		changePrevTeamBtn.Clicked += delegate { ChangeListTeam(false); };
		changeNextTeamBtn.Clicked += delegate { ChangeListTeam(true); };

		changeTeamListPanel.DismissImmediate();

		// The shop's LEFT and RIGHT children are passed to the arc as extra panels, together with
		// unitInfo and the back button.
		infoArc = Util.GetComponentInChildrenSafe<IgInfoArc>(parentInfoArc);

        infoArc.SetupAdditionalPanels(unitInfo, backButton, IgUtilsExtensions.FindChild(parentShop, "LEFT"), IgUtilsExtensions.FindChild(parentShop, "RIGHT"), true);

		shopInfo = Util.GetComponentInChildrenSafe<IgShopInfo>(parentShop);
		
        // Includes inactive children and takes the first match. parentShop must hold at least one
        // IgTransportItem, or the index throws.
        transportInfo = parentShop.GetComponentsInChildren<IgTransportItem>(true)[0];
        shopInfo.transportInfo = transportInfo;
		
        storage = Util.GetComponentInChildrenSafe<IgChestStorage>(parentShop);
		// The chest storage button is given this camera and storage only if that singleton already
		// exists.
		if (IgSingletonMonoBehaviour<IgChestStorageButton>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgChestStorageButton>.i.CharacterCamera = characterCamera;
			IgSingletonMonoBehaviour<IgChestStorageButton>.i.storage = storage;
		}
		
        shopInfo.Start();

        centerDropElement.AddInputDelegate(CenterClickInputDelegate);
		centerDropElement.AddInputDelegate(CenterInputDelegate);

		unitInfo.Hide(true);
		infoArc.BackFromArc = OnHideInfo;

		// Each panel is assigned its render camera and moved to that camera's layer, so it is
		// drawn only by that camera.
		for (int i = 0; i < guiRenderObjects.Length; i++)
			SetRenderCamera(guiRenderObjects[i], guiCamera);
		SetRenderCamera(backPanel.gameObject, backCamera);
		SetLayerRecursively(parentBackPanel.gameObject, backCamera.gameObject.layer);
		SetRenderCamera(arcPanel.gameObject, backUnScale);
		SetLayerRecursively(arcPanel.gameObject, backUnScale.gameObject.layer);

		SetRenderCamera(IgSingletonMonoBehaviour<IgNotificationUI>.i.gameObject, guiCamera);
		SetLayerRecursively(IgSingletonMonoBehaviour<IgNotificationUI>.i.gameObject, guiCamera.gameObject.layer);

		
		
		infoArc.Hide(true);
        Util.SetActiveRecursivelySafe(centerDropElement.gameObject, false);

        if (IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.instance.StandartHide();
        }

		// Whenever the info arc changes state, the team-switch panel for the current mode is
		// brought in again.
		infoArc.ChangeState += delegate(IgInfoArc.GUImenu state, bool curr) { IgGUIManager.SetStatePanel(changeTeamPanel, true, false); };
	}

    /// <summary>
    /// Reuses an existing TutorialParent child of parentBackPanel if there is one, so repeated
    /// calls never create a duplicate. A new one is placed at zero local position and rotation.
    /// </summary>
    void CreateTutorialParent()
    {
        string tutorialName = "TutorialParent";
        tutorialParent = IgUtils.FindGameObject(tutorialName, parentBackPanel.transform);
        if (tutorialParent == null)
        {
            tutorialParent = new GameObject(tutorialName);
            tutorialParent.SetParentRadical(parentBackPanel);
            tutorialParent.transform.localPosition = Vector3.zero;
            tutorialParent.transform.localEulerAngles = Vector3.zero;
        }
    }

    void ShowTutorialParent(bool show)
    {
        tutorialParent.SetRenderableRecursively(show);
    }

	/// <summary>
	/// True through the whole cycle, including BRINGIN and DISMISS, not only when fully shown.
	/// </summary>
	public bool isActive
	{
		get
		{
			return state != State.INACTIVE;
		}
	}

	enum State
	{
		INACTIVE,
		BRINGIN,
		ACTIVE,
		DISMISS,
	}
	State state;

	/// <summary>
	/// Ignores null, hidden, out-of-game and hostage units, and units not listed by
	/// ShownInTeamList. It also does nothing unless the screen is fully inactive. rotationCount is
	/// reset so the camera starts at the unit's default angle.
	/// </summary>
	public void ShowInfo(IgUnit curu, IgInfoArc.GUImenu menu = IgInfoArc.GUImenu.NONE)
	{
		if (curu == null)
			return;
		if (!ShownInTeamList(curu))
			return;

		if (curu.IsHidden() || !curu.UnitInGame)
			return;

		if (curu.parms.clas == IgUnit.Class.Hostage)
			return;

		if (!wasStarted)
			Start();
		if (state != State.INACTIVE)
			return;
		
		currentUnit = curu;
		rotationCount = 0;

		StopAllCoroutines();
		RadicalRoutineExtensions.StartExtendedCoroutine(this, ShowInfoImpl(menu));
	}

	/// <summary>
	/// For player-team units in a game that exists and is not multiplayer, the unit only needs to
	/// be a database ally, so a dead ally can still be listed. In every other case the unit must be
	/// alive. Player-team units that are completely dead or non-player characters are always
	/// excluded.
	/// </summary>
	static bool ShownInTeamList(IgUnit u)
	{
		if (u.originalTeam.isPlayerTeam)
		{
			if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
			{
				if (!IgDatabase.IsUnitAlly(u.statId))
					return false;
			}
			else
			{
				if (!u.alive)
					return false;
			}

			if (u.completelyDead || u.nonPlayerCharacter)
				return false;
		}
		else
		{
			if (!u.alive)
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Each step that swaps cameras or moves units between layers runs while the blackout covers
	/// the screen. Input stays locked from the first line until state becomes ACTIVE.
	/// </summary>
	IEnumerator ShowInfoImpl(IgInfoArc.GUImenu menu)
	{
		UIManager.instance.LockInput(this);

		state = State.BRINGIN;

		// Registers this object with the unit aim pause; HideInfoImpl removes it at its very end.
		IgUnit.pauseAimUpdate += this;

		// Lights that reach the character layer also light the interface layer while the unit is
		// shown during the fade. The bits are removed again once the blackout is in.
		List<Light> changedLights = SetupCharacterLights();

		yield return null;
		
		// This local shadows the field. The field is set only later, through ChangeListToTeam.
		TeamList currentTeamList = null;
		for (int i = 0; i < IgSingletonMonoBehaviour<IgGame>.i.teamsList.Length; i++)
		{
			IgTeam team = IgSingletonMonoBehaviour<IgGame>.i.teamsList[i];

			var teamList = new TeamList();
			// Units are grouped by originalTeam, so a unit whose team changed is still listed with
			// its original team.
			teamList.units = IgUnit.units.Where(x => x.originalTeam == team && ShownInTeamList(x)).ToArray();
			if (teamList.units.Length == 0)
				continue;

			var listParent = UnityEngine.Object.Instantiate(teamListPrefab) as GameObject;
			listParent.transform.parent = teamListsParent.transform;
			// Offsets each list by the team's position i in teamsList along local z. Skipped teams
			// still use up an index: with team 0 empty, team 1's list sits at z + 1.
			listParent.transform.localPosition = teamListPrefab.transform.localPosition + new Vector3(0.0f, 0.0f, i);
			listParent.transform.localRotation = teamListPrefab.transform.localRotation;

			teamList.team = team;
			teamList.parent = listParent;
			teamList.teamList = Util.GetComponentInChildrenSafe<IgTeamIconList>(listParent);
			teamList.teamListPanel = teamList.teamList.parentPanel;
			teamList.teamListPanel.DismissImmediate();
			teamList.teamList.SetListState(teamList.units);
			teamList.teamList.SetIconClickDelegate((id, idx) => IconTeamClick(id, idx, true));
			SetRenderCamera(teamList.teamList.gameObject, guiCamera);

			teamList.teamListPanel.DismissImmediate();
			teamList.teamList.SetDraggable(false, false);
			teamList.teamList.ArrowsEnabled = false;
			// The list that holds currentUnit becomes the starting list. Other lists start at
			// their first icon.
			teamList.teamIndex = Array.IndexOf(teamList.units, currentUnit);
			if (teamList.teamIndex >= 0)
				currentTeamList = teamList;
			else
				teamList.teamIndex = 0;

			teamLists.Add(teamList);
		}

		// The enemies button is grayed when at most one team has listed units.
		if(IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
			enemiesButtonText.SetColorRGB(teamLists.Count <= 1 ? Color.gray : Color.white);

		IgSingletonMonoBehaviour<IgCombatUI>.i.DefeatBox.LockPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowDebugOptions(false, this);
		IgSingletonMonoBehaviour<IgInput>.instance.Disable(this);

		IgSingletonMonoBehaviour<IgCombatUI>.i.HideMainPanel(this);
		
		var placements = gameObject.GetComponentsInChildren<IgPlacement>(true);
		for (int i = 0; i < placements.Length; i++)
            placements[i].UpdateAlign();

		// The unit's aim target is saved and aiming stops for the close-up. UnitAnimationRestore
		// aims again later.
		currentUnitaimTarget = currentUnit.aimTarget;
		if (currentUnitaimTarget.HasValue)
			currentUnit.StopAiming();
		currentUnit.animator.disableSpecialIdle += this;
		
		// Waits on the IgCameraFocusOnUnit thread added to a freshly stopped IgCamera, which
		// focuses the game camera on the unit over cameraFocusTime.
		yield return IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(new IgCameraFocusOnUnit(currentUnit, cameraFocusTime));

		// The character camera takes the game camera's exact pose, so switching cameras shows no
		// jump.
		CopyGameCameraToCharacterCamera();
		characterCamera.enabled = true;
		// Dead units are not moved into the interface layer; they are shown by a contour model at
		// the end of the fly-in instead.
		if (currentUnit.alive)
			ShowUnitInInterface(currentUnit);
		backCamera.enabled = true;

		backPanel.DismissImmediate();
		blackout.BringIn();
		
		// Waits until the blackout fully covers the screen, then swaps cameras and UI while it
		// hides them.
		while (blackout.IsTransitioning)
			yield return new WaitForEndOfFrame();

		Util.SetActiveSafe(c_light.gameObject, true);

		RestoreCharacterLights(changedLights);

		IgSingletonMonoBehaviour<IgTooltipManager>.i.Hide();
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitArrows(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitStates(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitEffectSigns(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideUnitActions(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideTaskPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideCounterPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideItemsPanel(this);

		yield return new WaitForEndOfFrame();

		gameCamera.enabled = false;
		combatCamera.enabled = false;

		// Input rays and the combat camera's UIManager entry switch to guiCamera until
		// HideInfoImpl switches them back.
		replacedCamera = UIManager.instance.FindCameraSettings(combatCamera);
		if (replacedCamera != null)
			replacedCamera.camera = guiCamera;
		UIManager.instance.rayCamera = guiCamera;

		var notTransform = IgSingletonMonoBehaviour<IgCombatUI>.i.Notification.transform;
		notificationNormalPosition = notTransform.position;
		notificationNormalRotation = notTransform.rotation;
		notTransform.position = notificationLocator.transform.position;
		notTransform.rotation = notificationLocator.transform.rotation;
		IgSingletonMonoBehaviour<IgCombatUI>.i.Notification.Disable(this);

		var shareTransform = IgSingletonMonoBehaviour<IgShareDialog>.instance.gameObject.transform;
		shareNormalPosition = shareTransform.position;
		shareNormalRotation = shareTransform.rotation;
		// The share dialog is placed 10 units in front of the GUI camera, facing the same way.
		shareTransform.position = guiCamera.gameObject.transform.position + guiCamera.gameObject.transform.forward * 10;
		shareTransform.rotation = guiCamera.gameObject.transform.rotation;

		backPanel.SetDuration(1f);
		backPanel.BringInImmediate();
		blackout.Dismiss();

		Vector3 tmpTargetPos;
		Quaternion tmpTargetRot;
		// Angle 0 gives the unit's default viewing pose; drags later add rotationCount *
		// rotateDeltaAngle.
		CalculateUnitCameraLocator(currentUnit, 0.0f, out tmpTargetPos, out tmpTargetRot);

		FlyParams flyBgn, flyEnd;
		CalculateCameraFlyParameters(
			gameCamera.gameObject.transform.position, tmpTargetPos,
			gameCamera.transform.rotation, tmpTargetRot,
			gameCamera.fieldOfView, characterCameraFOV,
			out flyBgn, out flyEnd);

		// The fly and the shadow fade use the blackout's "Dismiss Forward" duration, or 0.5 s when
		// it has none. The shadow factor fades to 0.
		EZTransition brintInTransition = blackout.Transitions.Find("Dismiss Forward");
		float transitionTime = (brintInTransition != null) ? brintInTransition.Duration() : 0.5f;
		StartCoroutine(SmoothChangeLightFactor(transitionTime, 0.0f));

		// The loop ends with t still below the duration, so an explicit step at 1 lands exactly on
		// the end pose. With 0.5 s and 0.2 s frames, the steps fall at 0, 0.4, 0.8 and then 1.
		for (float t = 0.0f; t < transitionTime; t += Time.deltaTime)
		{
			yield return new WaitForEndOfFrame();
			CameraFlyStep(t / transitionTime, flyBgn, flyEnd);
		}
		CameraFlyStep(1.0f, flyBgn, flyEnd);

		while (blackout.IsTransitioning)
			yield return new WaitForEndOfFrame();

		if (currentUnit.dead)
			UpdateModel(currentUnit, true);
		PlayCurentUnitSpecialIdle();
		guiCamera.enabled = true;
		backUnScale.enabled = true;
		backButtonPanel.BringIn();
		changeTeamPanel.BringIn();
		arcPanel.BringIn();

		// When no list holds currentUnit, neither the info arc nor a team list is opened.
		if (currentTeamList != null)
		{
			if (currentTeamList.team.isPlayerTeam)
				infoArc.Show(currentUnit, true, IgInfoArc.GUImenu.INFO);
			else
				infoArc.Show(currentUnit, true, IgInfoArc.GUImenu.INFO, IgUnitInfo.InfoButtonType.UNIT);
			// The field currentTeamList is still null here, so ChangeListToTeam selects this list
			// and calls IconTeamClick without the same-unit check. That hides and reshows the unit
			// and snaps the camera to its angle-0 locator.
			ChangeListToTeam(currentTeamList, false);
		}

		Util.SetActiveRecursivelySafe(centerDropElement.gameObject, true);

		 if (IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.instance.StandartShow();
        }

        SetupMoneyGemsPanel();

		ShowButtonPanels(true);

		IgSingletonMonoBehaviour<IgDialogUI>.i.ReplaceCamera(guiCamera, 5.0f);
		IgSingletonMonoBehaviour<IgGUIDialog>.i.ReplaceCamera(guiCamera, 5.0f);
		IgSingletonMonoBehaviour<IgCombatUI>.i.Notification.Enable(this);

		IgSeaAnimatorChecker.StopAll();

		UIManager.instance.UnlockInput(this);
	
		// ACTIVE is set only after input is unlocked and all panels are up; HideInfo can also be
		// entered during BRINGIN.
		state = State.ACTIVE;
	}

	/// <summary>
	/// Adds the interface layer only to live lights that cover CharacterLayer and lack that bit,
	/// and returns exactly those lights. With layers 8 and 17, a mask holding 256 but not 131072
	/// gains 131072. RestoreCharacterLights then clears only bits this call added.
	/// </summary>
	List<Light> SetupCharacterLights()
	{
		var changedLights = new List<Light>();
		foreach (var enumerator in IgCharacterLightRegistrator.characterLights)
		{
			var l = enumerator;
			if (!l || !l.gameObject)
				continue;
			if ((l.cullingMask & (1 << CharacterLayer)) == 0)
				continue;
			if ((l.cullingMask & (1 << CharacterSceneInterfaceLayer)) != 0)
				continue;
			l.cullingMask |= 1 << CharacterSceneInterfaceLayer;
			changedLights.Add(l);
		}
		return changedLights;
	}

	void SetupMoneyGemsPanel()
	{
    }

	/// <summary>
	/// Skips lights destroyed since setup and clears the interface layer bit from the rest.
	/// </summary>
	void RestoreCharacterLights(List<Light> changedLights)
	{
		foreach (var enumerator in changedLights)
		{
			var l = enumerator;
			if (!l)
				continue;
			l.cullingMask &= ~(1 << CharacterSceneInterfaceLayer);
		}
	}

	void OnHideInfo()
	{
		HideInfo();
	}

	/// <summary>
	/// Does nothing when inactive or already dismissing, so it can be called while BRINGIN or
	/// ACTIVE. StopAllCoroutines halts coroutines started on this behaviour, such as a running
	/// SmoothChangeLightFactor.
	/// </summary>
	public void HideInfo()
	{
		if (state == State.INACTIVE)
			return;

		if (state == State.DISMISS)
			return;

		StopAllCoroutines();
		RadicalRoutineExtensions.StartExtendedCoroutine(this, HideInfoImpl());
	}

	IEnumerator HideInfoImpl()
	{
		UIManager.instance.LockInput(this);

		state = State.DISMISS;

		// Hides the dead unit's contour model that ShowInfoImpl or ChangeActiveUnit made visible.
		if (currentUnit.dead)
			UpdateModel(currentUnit, false);

		backButtonPanel.Dismiss();
		ShowTeamList(false);
		infoArc.Hide(false);
        Util.SetActiveRecursivelySafe(centerDropElement.gameObject, false);
		arcPanel.Dismiss();

		if (IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.instance.StandartHide();
        }

		ShowButtonPanels(false);

		var notTransform = IgSingletonMonoBehaviour<IgCombatUI>.i.Notification.transform;
		notTransform.position = notificationNormalPosition;
		notTransform.rotation = notificationNormalRotation;
		IgSingletonMonoBehaviour<IgCombatUI>.i.Notification.Disable(this);

		var shareTransform = IgSingletonMonoBehaviour<IgShareDialog>.instance.gameObject.transform;
		shareTransform.position = shareNormalPosition;
		shareTransform.rotation = shareNormalRotation;

		// An alive unit is selected again in the combat UI before the camera returns to it.
		if (currentUnit != null && currentUnit.alive)
			IgSingletonMonoBehaviour<IgCombatUI>.instance.SelectUnit(currentUnit);

		if (currentUnit != null)
		{
			// The game camera is aimed at the unit and processed once, then its threads stop. Its
			// pose is now fixed and becomes the end of the fly-out.
			yield return IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(new IgCameraLookAt(currentUnit));

			IgSingletonMonoBehaviour<IgCamera>.i.ProcessCamera(0.0f, true);

			IgSingletonMonoBehaviour<IgCamera>.i.StopThreads();
		}

		UnitAnimationRestore();

		FlyParams flyBgn;
		FlyParams flyEnd;
		// Same fly as the fly-in, run from the character camera's current pose back to the game
		// camera's pose and FOV.
		CalculateCameraFlyParameters(
			characterCamera.gameObject.transform.position, gameCamera.gameObject.transform.position,
			characterCamera.transform.rotation, gameCamera.gameObject.transform.rotation,
			characterCamera.fieldOfView, gameCamera.fieldOfView,
			out flyBgn, out flyEnd);

		blackout.BringIn();

		// Uses the blackout's "Bring In Forward" duration, or 0.5 s, and fades the shadow factor
		// back to 1.
		EZTransition brintInTransition = blackout.Transitions.Find("Bring In Forward");
		float transitionTime = (brintInTransition != null) ? brintInTransition.Duration() : 0.5f;
		StartCoroutine(SmoothChangeLightFactor(transitionTime, 1.0f));

		for (float t = 0.0f; t < transitionTime; t += Time.deltaTime)
		{
			yield return new WaitForEndOfFrame();
			CameraFlyStep(t / transitionTime, flyBgn, flyEnd);
		}
		CameraFlyStep(1.0f, flyBgn, flyEnd);

		while (blackout.IsTransitioning)
			yield return new WaitForEndOfFrame();

		// Once the blackout covers the screen, every team list object is destroyed and the
		// selection is cleared; the next ShowInfo rebuilds them.
		backPanel.DismissImmediate();
		foreach (var teamList in teamLists)
			Destroy(teamList.parent);
		teamLists.Clear();
		currentTeamList = null;

		guiCamera.enabled = false;
		backUnScale.enabled = false;

		IgSingletonMonoBehaviour<IgDialogUI>.i.ReplaceCamera(IgSingletonMonoBehaviour<IgCombatUI>.i.camera, 0.2f);
		IgSingletonMonoBehaviour<IgGUIDialog>.i.ReplaceCamera(IgSingletonMonoBehaviour<IgCombatUI>.i.camera, 0.2f);
		
		gameCamera.enabled = true;
		combatCamera.enabled = true;
		if (replacedCamera != null)
		{
			replacedCamera.camera = combatCamera;
			replacedCamera = null;
		}
		UIManager.instance.rayCamera = combatCamera;

		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowMainPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowUnitActions(this);
		IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowUnitHUD(this);

		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowTaskPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowItemsPanel(this);

		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowDebugOptions(true, this);

		IgSingletonMonoBehaviour<IgCombatUI>.i.DefeatBox.UnlockPanel(this);

		// The unit is still in the interface layer when the blackout lifts. Lights cover that
		// layer again until the unit moves back below, then the added bits are removed.
		var changedLights = SetupCharacterLights();
		Util.SetActiveSafe(c_light.gameObject, false);

		blackout.Dismiss();

		while (blackout.IsTransitioning)
			yield return null;

		SetRenderCamera(IgSingletonMonoBehaviour<IgNotificationUI>.i.gameObject, combatCamera);
		SetLayerRecursively(IgSingletonMonoBehaviour<IgNotificationUI>.i.gameObject, combatCamera.gameObject.layer);

		// Uses the same alive check as ShowInfoImpl, so only a unit that was moved into the
		// interface layer is moved back.
		if (currentUnit.alive)
			HideUnitInInterface(currentUnit);
			
		RestoreCharacterLights(changedLights);

		characterCamera.enabled = false;
		backCamera.enabled = false;

		IgSingletonMonoBehaviour<IgCamera>.i.StopThreads().AddThread(new IgCameraUserControl());
		IgSingletonMonoBehaviour<IgInput>.instance.Enable(this);

		IgSingletonMonoBehaviour<IgCombatUI>.i.Notification.Enable(this);

		IgSeaAnimatorChecker.PlayAll();

		IgUnit.pauseAimUpdate -= this;

		// INACTIVE is set before input unlocks; ShowInfo accepts new requests only in this state.
		state = State.INACTIVE;

		UIManager.instance.UnlockInput(this);
	}

	/// <summary>
	/// Starts a random special idle only for an alive, non-boss unit that is not already playing
	/// one.
	/// </summary>
	void PlayCurentUnitSpecialIdle()
	{
		if (currentUnit.alive && !currentUnit.isBoss)
			if(!currentUnit.animator.IsPlayingSpecialIdle())
				currentUnit.animator.PlayRandomSpecialIdle();
	}

	/// <summary>
	/// Net count of drag steps since the current unit was chosen; positive and negative drags
	/// cancel out.
	/// </summary>
	Int32 rotationCount = 0;
	/// <summary>
	/// Aim target saved when a unit is shown; UnitAnimationRestore aims at it again, and it is null
	/// when the unit was not aiming.
	/// </summary>
	Vector3? currentUnitaimTarget;

	/// <summary>
	/// A camera pose described around currentUnit: h is height, a is the angle in the XZ plane from
	/// +X toward +Z, and r is the horizontal distance. scrnPt is where the unit projects on screen,
	/// and rotation is the leftover rotation on top of the pose MakeCameraRotation builds.
	/// </summary>
	class FlyParams
	{
		public float h;
		public float a;
		public float r;
		public float fov;
		public Vector2 scrnPt;
		public Vector3 position;
		public Quaternion rotation;
	}

	/// <summary>
	/// Places the character camera at each pose and measures it. The stored rotation is the inverse
	/// of MakeCameraRotation's result times the real rotation, so MakeCameraRotation times the
	/// stored rotation gives back the real rotation at t = 0 and t = 1. The end pose is measured
	/// first and the camera is left at the begin pose. The end angle is rebuilt from the normalized
	/// difference, so interpolating a follows that difference instead of the raw one.
	/// </summary>
	void CalculateCameraFlyParameters(Vector3 bp, Vector3 ep, Quaternion bq, Quaternion eq, float bfov, float efov, out FlyParams flyBgn, out FlyParams flyEnd)
	{
		Vector3 ev = ep - currentUnit.position;
		characterCamera.transform.position = ep;
		characterCamera.transform.rotation = eq;
		characterCamera.fieldOfView = efov;

		flyEnd = new FlyParams();
		flyEnd.fov = efov;
		flyEnd.position = ep;
		flyEnd.rotation = eq;
		flyEnd.h = ev.y;
		flyEnd.a = IgMath.AngleNormalizeRad(Mathf.Atan2(ev.z, ev.x));
		flyEnd.r = ev.To2D().magnitude;
		flyEnd.scrnPt = (Vector2)characterCamera.WorldToScreenPoint(currentUnit.transform.position);
		flyEnd.rotation = Quaternion.Inverse(MakeCameraRotation(flyEnd.fov, flyEnd.a, flyEnd.r, flyEnd.h, flyEnd.scrnPt)) * flyEnd.rotation;

		Vector3 bv = bp - currentUnit.position;
		characterCamera.transform.position = bp;
		characterCamera.transform.rotation = bq;
		characterCamera.fieldOfView = bfov;

		flyBgn = new FlyParams();
		flyBgn.fov = bfov;
		flyBgn.position = bp;
		flyBgn.rotation = bq;
		flyBgn.h = bv.y;
		flyBgn.a = IgMath.AngleNormalizeRad(Mathf.Atan2(bv.z, bv.x));
		flyBgn.r = bv.To2D().magnitude;
		flyBgn.scrnPt = (Vector2)characterCamera.WorldToScreenPoint(currentUnit.transform.position);
		flyBgn.rotation = Quaternion.Inverse(MakeCameraRotation(flyBgn.fov, flyBgn.a, flyBgn.r, flyBgn.h, flyBgn.scrnPt)) * flyBgn.rotation;

		characterCamera.transform.position = bp;
		characterCamera.transform.rotation = bq;

		float da = IgMath.AngleNormalizeRad(flyEnd.a - flyBgn.a);
		flyEnd.a = flyBgn.a + da;
	}

	/// <summary>
	/// Puts the camera at the cylindrical position and looks straight at the unit with world up. It
	/// then rotates the camera so the ray through scrnPt points at the unit, which makes the unit
	/// appear at scrnPt. It sets the camera's position and FOV as a side effect, and CameraFlyStep
	/// relies on that.
	/// </summary>
	Quaternion MakeCameraRotation(float fov, float a, float r, float h, Vector2 scrnPt)
	{
		Vector3 v = new Vector3(Mathf.Cos(a)*r, h, Mathf.Sin(a)*r);
		Vector3 loc = currentUnit.transform.position;
		characterCamera.transform.position = loc + v;
		characterCamera.fieldOfView = fov;

		Vector3 v3 = -v.normalized;
		characterCamera.transform.rotation = Quaternion.LookRotation(v3, new Vector3(0.0f, 1.0f, 0.0f));

		Vector3 v2 = characterCamera.ScreenPointToRay(new Vector3(scrnPt.x, scrnPt.y, 0.0f)).direction.normalized;

		Quaternion q = Quaternion.FromToRotation(v2, v3);

		return q * characterCamera.transform.rotation;
	}

	/// <summary>
	/// Interpolates each pose parameter and the leftover rotation. Position and FOV come from
	/// MakeCameraRotation. At t = 0.5, FOVs of 40 and 60 give 50. t is clamped, so the last step at
	/// 1 is exact.
	/// </summary>
	void CameraFlyStep(float t, FlyParams flyBgn, FlyParams flyEnd)
	{
		t = Mathf.Clamp01(t);

		float fov = Mathf.Lerp(flyBgn.fov, flyEnd.fov, t);
		float a = Mathf.Lerp(flyBgn.a, flyEnd.a, t);
		float r = Mathf.Lerp(flyBgn.r, flyEnd.r, t);
		float h = Mathf.Lerp(flyBgn.h, flyEnd.h, t);
		Vector2 scrnPt = Vector2.Lerp(flyBgn.scrnPt, flyEnd.scrnPt, t);
		Quaternion q = Quaternion.Slerp(flyBgn.rotation, flyEnd.rotation, t);

		characterCamera.transform.rotation = MakeCameraRotation(fov, a, r, h, scrnPt) * q;
	}

	/// <summary>
	/// angle is in radians. With a UnitInfo anchor, the anchor's local pose is applied to the body
	/// transform turned by -angle in degrees; 0.2 rad turns it about -11.46 degrees. Otherwise
	/// cameraDelta is rotated around the unit. At yaw 0 and angle 0, the default delta puts the
	/// camera at the unit plus (0, 1.25, 8).
	/// </summary>
	void CalculateUnitCameraLocator(IgUnit unit, float angle, out Vector3 targetPos, out Quaternion targetRot)
	{
		Transform t = unit.GetAnchorTransform(IgUnitResources.Anchor.UnitInfo);
		if (t != null)
		{
			Vector3 pos = unit.resources.bodyResources.transform.position;
			Quaternion rot = unit.resources.bodyResources.transform.rotation * Quaternion.Euler(0.0f, -180f * angle/Mathf.PI, 0.0f); 

			targetPos = rot * t.localPosition + pos;
			targetRot = t.localRotation * rot;
		}
		else
		{

			// Converts Unity yaw (degrees, clockwise from above) into a negated radian angle, then
			// adds the drag angle; a yaw of 90 gives -π/2 + angle.
			float anglez_rad = -3.1415927f * unit.gameObject.transform.eulerAngles.y / 180.0f + angle;

			targetPos = unit.transform.position + new Vector3(Mathf.Cos(anglez_rad) * cameraDelta.x - Mathf.Sin(anglez_rad) * cameraDelta.z,
			                                                  cameraDelta.y, 
			                                                  Mathf.Sin(anglez_rad) * cameraDelta.x + Mathf.Cos(anglez_rad) * cameraDelta.z);
		
			targetRot = Quaternion.FromToRotation( new Vector3(-Mathf.Cos(anglez_rad), 0.0f, Mathf.Sin(anglez_rad)), new Vector3(1.0f, 0.0f, 0.0f));
		}
	}

	void CopyGameCameraToCharacterCamera()
	{
		characterCamera.transform.position = gameCamera.transform.position;
		characterCamera.transform.rotation = gameCamera.transform.rotation;

		characterCamera.fieldOfView = gameCamera.fieldOfView;
	}

	static void SetLayerRecursively(GameObject obj, int l)
	{
		IgUtils.ForeachRecursively(obj, o => o.layer = l);
	}

	void SetRenderCamera(GameObject obj, Camera cam)
	{
		IgGUIManager.SetRenderCamera(obj, cam);
	}

	/// <summary>
	/// check is true for icon clicks, so clicking the already-shown unit is ignored. index indexes
	/// currentTeamList.units directly. Player units reopen the arc with no menu; other units get
	/// the INFO menu with a UNIT button.
	/// </summary>
	void IconTeamClick(string id, int index, bool check)
	{
		if (currentTeamList == null)
			return;
		if (check && currentTeamList.units[index] == currentUnit)
			return;
		currentTeamList.teamIndex = index;
		currentTeamList.teamListPanel.BringIn();
		currentTeamList.teamList.SetTapIcon(index);
		ChangeActiveUnit(currentUnit, currentTeamList.units[index]);

		if (currentTeamList.team.isPlayerTeam)
			infoArc.Show(currentUnit, true, IgInfoArc.GUImenu.NONE);
		else
			infoArc.Show(currentUnit, true, IgInfoArc.GUImenu.INFO, IgUnitInfo.InfoButtonType.UNIT);
	}

	/// <summary>
	/// Moves the body and skill effects into the interface layer and creates a shadow unless fake
	/// shadow mode is on. HideUnitInInterface undoes these steps in reverse order.
	/// </summary>
	void ShowUnitInInterface(IgUnit u)
	{		
        if (OnShowUnitInInterface != null)
            OnShowUnitInInterface(true, u);

		if (!IgUnitResources.FakeShadowMode())
			u.resources.CreateShadow();

		SetLayerRecursively(u.body, CharacterSceneInterfaceLayer);

		foreach (var fx in u.GetSkillFX())
			SetLayerRecursively(fx, CharacterSceneInterfaceLayer);
	}

	void HideUnitInInterface(IgUnit u)
	{
		SetLayerRecursively(u.body, CharacterLayer);

		foreach (var fx in u.GetSkillFX())
			SetLayerRecursively(fx, CharacterLayer);

		if (!IgUnitResources.FakeShadowMode())
			u.resources.DestroyShadow();

		if (OnShowUnitInInterface != null)
			OnShowUnitInInterface(false, u);
	}

	/// <summary>
	/// Dead units are shown or hidden through their contour model instead of a layer change. The
	/// camera snaps to the new unit's angle-0 pose without a fly.
	/// </summary>
	void ChangeActiveUnit(IgUnit oldU, IgUnit newU)
	{
		if (!oldU.dead)
			HideUnitInInterface(oldU);
		else
			UpdateModel(oldU, false);

		if (!newU.dead)
			ShowUnitInInterface(newU);
		else
			UpdateModel(newU, true);

		// Runs while currentUnit is still the old unit, because UnitAnimationRestore acts on
		// currentUnit.
		UnitAnimationRestore();
			
		currentUnit = newU;
		rotationCount = 0;

		currentUnitaimTarget = currentUnit.aimTarget;
		if (currentUnitaimTarget.HasValue)
			currentUnit.StopAimingNow();
		currentUnit.animator.disableSpecialIdle += this;

		PlayCurentUnitSpecialIdle();
		
		Vector3 targetPos;
		Quaternion targetRot;
		CalculateUnitCameraLocator(newU, 0.0f, out targetPos, out targetRot);
		characterCamera.transform.position = targetPos;
		characterCamera.transform.rotation = targetRot;
	}

	/// <summary>
	/// Lifts this object's block on special idles and, for a live unit, aims again at the saved
	/// target with its primary weapon.
	/// </summary>
	void UnitAnimationRestore()
	{
		currentUnit.animator.disableSpecialIdle -= this;
		if (currentUnitaimTarget.HasValue && currentUnit.alive)
			currentUnit.Aim(currentUnitaimTarget.Value, currentUnit.parms.primary);
	}

	/// <summary>
	/// Returns null for a team with no listed units; ChangeListToTeam ignores null.
	/// </summary>
	TeamList FindList(IgTeam team)
	{
		return teamLists.Find(x => x.team == team);
	}

	void ChangeListToTeam()
	{
		ChangeListToTeam(FindList(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()), true);			
	}

	void ChangeListToEnemies()
	{
		ChangeListToTeam(FindList(IgSingletonMonoBehaviour<IgGame>.i.GetAITeam()), true);
	}

	/// <summary>
	/// Steps cyclically through the lists, and an unknown current list counts as index 0. Adding
	/// Count - 1 steps back without going negative: with 3 lists, going back from 0 gives (0 + 2) %
	/// 3 = 2, and going forward from 2 gives 0.
	/// </summary>
	void ChangeListTeam(Boolean next)
	{
		if (teamLists.Count == 0)
			return;
		int index = teamLists.IndexOf(currentTeamList);
		if (index < 0)
			index = 0;
		index = (index + (next ? 1 : teamLists.Count - 1)) % teamLists.Count;
		ChangeListToTeam(teamLists[index], true);
	}

	/// <summary>
	/// notScroll true makes the call do nothing while a GUI list is scrolling. Switching to another
	/// list dismisses the old panel and selects the new list's stored unit through IconTeamClick
	/// without the same-unit check. The same list with a hidden panel is only brought back in with
	/// its icon highlighted.
	/// </summary>
	void ChangeListToTeam(TeamList team, Boolean notScroll)
	{
		if (team == null || team.units == null || team.units.Length == 0)
			return;
		if (notScroll && IgSingletonMonoBehaviour<IgGUIManager>.instance.IsScrollingList())
			return;

		if(IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
		{
            changeToEnemiesBtn.Tap = team.team.isAITeam;
			changeToTeamBtn.Tap = team.team.isPlayerTeam;
		}
		else
		{
			changePrevTeamBtn.Tap = false;
			changeNextTeamBtn.Tap = false;
			currentTeamName.Text = team.team.InterfaceName;
		}
		if (currentTeamList != team)
		{
			if (currentTeamList != null)
				currentTeamList.teamListPanel.Dismiss();
			currentTeamList = team;
			IconTeamClick(team.units[team.teamIndex].statId, team.teamIndex, false);
		}
		else if (!currentTeamList.teamListPanel.gameObject.IsActiveSafe())
		{
			currentTeamList.teamListPanel.BringIn();
			currentTeamList.teamList.SetTapIcon(currentTeamList.teamIndex);
		}
	}

	/// <summary>
	/// CenterInputDelegate ignores any pointer event whose value has this bit set.
	/// </summary>
	const int IgnoredInputEventFlag = 256;

	/// <summary>
	/// Reacts only to drags that started on centerDropElement while the screen is active and input
	/// is not blocked. The negated horizontal delta goes to RotateUnitCamera.
	/// </summary>
	void CenterInputDelegate(ref POINTER_INFO ptr)
	{
		if (!isActive || !UIManager.IsInstantiated || UIManager.instance.blockInput)
			return;
		if (((int)ptr.evt & IgnoredInputEventFlag) != 0)
			return;
		if (ptr.pressObject != centerDropElement)
			return;
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.DRAG)
			return;
		if (Mathf.Approximately(ptr.inputDelta.x, 0.0f))
			return;
		RotateUnitCamera(-ptr.inputDelta.x);
	}

	/// <summary>
	/// Only the sign of delta counts: each drag event adds or removes one step. Three events with a
	/// positive pointer x delta give rotationCount -3 and an angle of -0.6 rad. Stationary units
	/// and units without raw parameters are skipped.
	/// </summary>
	void RotateUnitCamera(Single delta)
	{
		if(currentUnit == null || currentUnit.parms == null || currentUnit.parms.raw == null || currentUnit.isStationary)
			return;

		 if (delta > 0) rotationCount++; else rotationCount--;
		delta = rotationCount * rotateDeltaAngle;

		Vector3 targetPos;
		Quaternion targetRot;
		CalculateUnitCameraLocator(currentUnit, delta, out targetPos, out targetRot);
		characterCamera.transform.position = targetPos;
		characterCamera.transform.rotation = targetRot;
	}

	/// <summary>
	/// Passed to the shop as its back callback; it undoes each step of ToShop and turns the
	/// character camera back on.
	/// </summary>
	void MoneyShopBack()
	{
		IgSingletonMonoBehaviour<IgNotificationUI>.instance.Enable(this);
		infoArc.Show(currentUnit, true, IgInfoArc.GUImenu.NONE);
        Util.SetActiveRecursivelySafe(centerDropElement.gameObject, true);
		arcPanel.BringIn();
		backButtonPanel.BringIn();
		ShowTeamList(true);
		ShowButtonPanels(true);
		characterCamera.enabled = true;
        ShowTutorialParent(true);
		SetupMoneyGemsPanel();
	}

	/// <summary>
	/// Does nothing if the combat UI has no shop or the shop is already open.
	/// </summary>
	public void ToItemsShop(string itemId)
	{
		if (IgSingletonMonoBehaviour<IgCombatUI>.i.Shop == null)
            return;
        if (IgSingletonMonoBehaviour<IgCombatUI>.i.Shop.isActive)
            return;
        ToShop(() => IgSingletonMonoBehaviour<IgCombatUI>.i.Shop.StandartShow(itemId, false, MoneyShopBack, true, true));
	}
    
    /// <summary>
    /// Hides the info screen's UI and tutorial objects and disables the character camera while the
    /// shop shows. MoneyShopBack reverses this.
    /// </summary>
    void ToShop(System.Action showAction)
    {
        IgSingletonMonoBehaviour<IgNotificationUI>.instance.Disable(this);
        infoArc.Hide(false);
        Util.SetActiveRecursivelySafe(centerDropElement.gameObject, false);
        arcPanel.Dismiss();
        backButtonPanel.Dismiss();
        ShowTeamList(false);
        ShowButtonPanels(false);
        showAction();
        ShowTutorialParent(false);
        characterCamera.enabled = false;
    }
    
	/// <summary>
	/// The storage, shop and challenge buttons appear only when showing in a game that exists and
	/// is not multiplayer. Every other call takes the hide branch, which also clears the challenge
	/// callback.
	/// </summary>
	void ShowButtonPanels(Boolean show)
	{
		if (show && IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
		{
			if (IgSingletonMonoBehaviour<IgChestStorageButton>.isInstantiated)
				IgSingletonMonoBehaviour<IgChestStorageButton>.i.Show();
			if (IgSingletonMonoBehaviour<IgShopItemButton>.isInstantiated)
				IgSingletonMonoBehaviour<IgShopItemButton>.i.StandartShow();

			if (IgSingletonMonoBehaviour<IgChallengePanel>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.instance.IsChallengesEnabled())
			{
				IgSingletonMonoBehaviour<IgChallengePanel>.i.ShowChallengeButton();
				IgSingletonMonoBehaviour<IgChallengePanel>.instance.ChangeStateCallBack = ChallengeButtonClick;
			}
		}
		else
		{
			if (IgSingletonMonoBehaviour<IgChestStorageButton>.isInstantiated)
				IgSingletonMonoBehaviour<IgChestStorageButton>.i.Hide();
			if (IgSingletonMonoBehaviour<IgShopItemButton>.isInstantiated)
				IgSingletonMonoBehaviour<IgShopItemButton>.i.StandartHide();
			if (IgSingletonMonoBehaviour<IgChallengePanel>.isInstantiated)
			{
				IgSingletonMonoBehaviour<IgChallengePanel>.instance.ChangeStateCallBack = null;
				IgSingletonMonoBehaviour<IgChallengePanel>.i.HideChallengeButton();
				IgSingletonMonoBehaviour<IgChallengePanel>.i.HideChallengePanel(true);
			}
		}
	}

	/// <summary>
	/// The team list is shown while the challenge panel is hidden and hidden while it is open.
	/// </summary>
	void ChallengeButtonClick(IgChallengePanel.StateOther state)
	{
		ShowTeamList(state == IgChallengePanel.StateOther.HIDE);
	}

	void ShowTeamList(Boolean show)
	{
		if (show)
		{
			if (currentTeamList != null)
				currentTeamList.teamListPanel.BringIn();
			changeTeamPanel.BringIn();
		}
		else
		{
			if (currentTeamList != null)
				currentTeamList.teamListPanel.Dismiss();
			changeTeamPanel.Dismiss();
		}
	}

	/// <summary>
	/// Creates at most one contour model per statId, then moves it to the unit's current pose and
	/// shows or hides it. Units sharing a statId share one model.
	/// </summary>
	void UpdateModel(IgUnit unit, Boolean state)
	{
		if (cmodels == null)
			cmodels = new List<ContourModel>();

		ContourModel cm = null;
		for (Int32 i = 0; i < cmodels.Count; i++)
			if (cmodels[i].id == unit.statId)
			{
				cm = cmodels[i];
				break;
			}
		if (cm == null)
		{
			cm = new ContourModel();
			cm.CreateCM(
				unit, 
				CharacterSceneInterfaceLayer,
				replaceUnitsShader, 
				deadUnitsShader);
			cmodels.Add(cm);
		}

		cm.SetPosition();
		cm.SetView(state);
	}

	/// <summary>
	/// Lerps the shadow factor from its current value by elapsed Time.time and then sets the exact
	/// target. Going from 1 to 0 over 0.5 s gives 0.5 after 0.25 s; a duration of 0 sets the target
	/// at once.
	/// </summary>
	IEnumerator SmoothChangeLightFactor(float duration, float factor)
	{
		float startFactor = IgSingletonMonoBehaviour<IgGame>.i.shadowmap.shadowFactor;
		float startTime = Time.time;
		while (true)
		{
			float t = Time.time - startTime;
			if (t >= duration)
				break;
			IgSingletonMonoBehaviour<IgGame>.i.shadowmap.shadowFactor = Mathf.Lerp(startFactor, factor, t / duration);
			yield return null;
		}
		IgSingletonMonoBehaviour<IgGame>.i.shadowmap.shadowFactor = factor;
	}

	/// <summary>
	/// Wraps one dead model built for a unit. CreateCM leaves it hidden until SetView(true).
	/// </summary>
	class ContourModel
	{
		public string id;
		GameObject dead_model;
		IgUnit unit;

		public void CreateCM(IgUnit un, int layer, Shader replaceShader, Shader shader)
		{
			id = un.statId;

			unit = un;
			dead_model = IgUnitResources.CreateDeadModel(unit, layer, replaceShader, shader);
			SetView(false);
		}

		public void SetPosition()
		{
			dead_model.transform.position = unit.gameObject.transform.position;
			dead_model.transform.rotation = unit.gameObject.transform.rotation;
		}

		public void SetView(bool state)
		{
			dead_model.SetRenderableRecursively(state);
		}
	}

	/// <summary>
	/// When the GUI manager counts this pointer event as a click on centerDropElement, the click
	/// goes to the info arc's unit button handler.
	/// </summary>
	void CenterClickInputDelegate(ref POINTER_INFO ptr)
	{
		if (!IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
			return;
		if (IgSingletonMonoBehaviour<IgGUIManager>.instance.IsButtonClick(IgGUIManager.sinvokes, ref ptr, centerDropElement, true))
		{
			if (infoArc == null)
				return;

			infoArc.OnUnitButtonClick();
		}
	}
}
