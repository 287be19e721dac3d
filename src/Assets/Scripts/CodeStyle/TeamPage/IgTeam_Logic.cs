/*
 * Drives a three-place team selection screen: three IgUnit models sit on carousel points, an icon
 * list supplies unit ids by click or drag, and the chosen ids are checked and written into the
 * player profile's team before a mission is loaded. Start(bool) builds the models and hooks up the
 * info arc, icon list and places once. ShowTeam then loads the team, from the profile or, in
 * fixed-team mode, from the mission, and HideTeam saves the team and hides everything. Each place
 * is mapped to a model through currentCharModel, the model at the carousel centre, and IsTeam
 * tells the plain team view apart from the info and shop views. An easing section lets the player
 * spin the centre unit and eases it back to its rest rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IgTeam_Logic : MonoBehaviour
{
    /// <summary>
    /// Result of CheckTeam, also returned by TeamSave. GetGoMissionTag builds localization keys
    /// from these member names, so renaming a member changes the key it looks up.
    /// </summary>
    public enum GoMissionTeamException
    {
        EMPTY_TEAM,
        DEAD_TEAM,
        NO_BUY_TEAM,
        NOT_FULL_TEAM,
        BLOCKED_TEAM,
        ALL_RIGHT
    }

    /// <summary>
    /// One carousel place. isActive means the place counts as a team member, and hidden means only
    /// its body is switched off. So HideUnit(true) keeps the unit in the team but invisible, while
    /// HideUnit(false) also empties the place.
    /// </summary>
    private class UnitModel
    {
        public IgUnit unit;
        public bool isActive;
        /// <summary>
        /// The statId the place held before SetUnit switched it to a different id. ChangeMenuState
        /// uses it to restore the previous unit when the new one cannot stay in the team.
        /// </summary>
        public string oldId = string.Empty;

        /// <summary>
        /// The id the place received when the team was loaded. In fixed-team mode CanAddToTeam
        /// accepts only this id for the place, and IconDrop swaps it between places.
        /// </summary>
        public string fixCommandId = string.Empty;

        public bool hidden { get; private set; }

        /// <summary>
        /// act becomes the new isActive. Only an emptied place loses its oldId, so a place that is
        /// hidden but still active can still revert later.
        /// </summary>
        public void HideUnit(bool act)
        {
            this.isActive = act;
            if (!this.isActive)
            {
                this.oldId = string.Empty;
            }
            // The body can be null when the model has not been built yet.
            if (this.unit.body != null)
                this.unit.body.SetActiveRecursivelySafe(false);
            UnityEngine.Object.DestroyObject(dead_unit);
            dead_unit = null;
            hidden = true;
        }

        /// <summary>
        /// When an active place switches to a different id, the previous id is kept in oldId and
        /// its ammunition is handed back through the info arc before the new description replaces
        /// it. Then the unit is rebuilt in a fixed order: strip ammunition, load the profile
        /// description for id, recompute params, run default start, re-apply ammunition, and set up
        /// the model. Reordering these steps would apply ammunition to stale parameters.
        /// </summary>
        public void SetUnit(string id, IgTeam_Logic logic)
        {
            if (this.isActive)
            {
                if (id != this.unit.statId)
                {
                    this.oldId = this.unit.statId;
                    logic.infoArc.RestoreUnitAmmunition(this.unit, true);
                }
            }
            else
            {
                this.oldId = string.Empty;
            }
            hidden = false;
            this.isActive = true;
            this.unit.RemoveAmmunition();
            this.unit.SetDesc(IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(id).desc.Clone());
            this.unit.UpdateParams();
            this.unit.OnDefaultStart();
            this.unit.ApplyAmmunition();
            SetupModel(logic);
        }
        /// <summary>
        /// Rebuilds only places that are both in the team and visible, so units hidden behind an
        /// info view stay hidden after a refresh.
        /// </summary>
        public void UpdateModel(IgTeam_Logic logic)
        {
            if (isActive && !hidden) SetupModel(logic);
        }

        /// <summary>
        /// Applies the mission's character state for the unit before its components are
        /// initialised. Outside fixed-team mode GetTeamCharacterState returns null.
        /// </summary>
        private void SetupModel(IgTeam_Logic logic)
        {
            this.unit.SetMissionCharacterState(logic.GetTeamCharacterState(this.unit.statId));
            this.unit.InitComponents(true);
            UnityEngine.Object.DestroyObject(dead_unit);
            dead_unit = null;
        }

        private GameObject dead_unit;
    }

    public IgTeamCarousel carousel;

    public Camera charCam;
    public Shader deadUnitsShader;
    public Shader replaceUnitsShader;
    /// <summary>
    /// Index into unitModels of the unit at the carousel centre, starting at 0. Place element k
    /// always shows unitModels[(k + currentCharModel) % 3]; for example, with currentCharModel 2,
    /// element 1 shows model 0.
    /// </summary>
    private int currentCharModel;

    private GameObject preloadedUnits;
    /// <summary>
    /// Three models created by CreateUnits in the order centre, right, left, so model 0 is at the
    /// centre when currentCharModel is 0.
    /// </summary>
    private UnitModel[] unitModels;

    public IgTeamIconList iconList;

    public IgSlideHereElement[] slideHereElements;

    public UIPanel[] arcs;

    public IgGUIInputHelper goButton;
    public UIPanel goPanel;

    private IgInfoArc infoArc;
    private IgUnitInfo unitInfo;

    public UIPanel[] statelabels;
    [SerializeField]
    private GameObject leftPanel;
    [SerializeField]
    private GameObject rightPanel;
    [SerializeField]
    private IgGUIInputHelper backButton;

    /// <summary>
    /// True between ShowTeam and HideTeam. IsTeam requires it, so all team-view editing is blocked
    /// while the screen is hidden.
    /// </summary>
    private bool isShow;
    /// <summary>
    /// Whether GetTeamFromProfile has filled the places since the last reset. OnChangeProfile, a
    /// pending carousel hint or a new fixed mission clear it, which makes the next ShowTeam reload
    /// the team.
    /// </summary>
    private bool wasGettedTeam;
    /// <summary>
    /// Ident of the fixed-team mission whose team was last loaded. Opening a different fixed
    /// mission forces a reload, and leaving fixed mode clears it.
    /// </summary>
    private string lastFixedMissionGettedTeam;

    public UIPanel messagePanel;
    public SpriteText messageText;

    /// <summary>
    /// Makes Start(bool) run once, whether Unity's Start, ShowTeam or HideTeam reaches it first.
    /// </summary>
    private bool wasStarted;

    /// <summary>
    /// Forwards to the info arc, so it may only be used after Start(bool) has found infoArc. isIdle
    /// reads it and OnGOClick clears it.
    /// </summary>
    public IgInfoArc.BackFromArcDelegate backFromTeam
    {
        get { return infoArc.BackFromArc; }
        set { infoArc.BackFromArc = value; }
    }
    private void Awake()
    {
    }

    /// <summary>
    /// Unity start-up runs the one-time setup in hidden mode.
    /// </summary>
    private void Start()
    {
        Start(true);
    }

    /// <summary>
    /// Chooses where the team comes from and packs it into the places. In normal mode it uses the
    /// profile team, first replacing it with three default ids when the team is empty, or in Steam
    /// mode while the carousel hint is still pending. In fixed mode with a mission it first rotates
    /// the carousel back to model 0, then takes the mission's team list. Setting isActive here does
    /// not build the models; that happens when FlyIcons' animations finish.
    /// </summary>
    private void GetTeamFromProfile()
    {
        string[] team = null;
        if (!IsFixedTeamMode())
        {
            bool needDefaultTeam = IgSingletonClassic<IgPlayerProfile>.instance.IsTeamEmpty();
            if (IgGameMode.gameMode == IgGameMode.Mode.Steam && NeedShowCarouselHintDialog())
            {
                needDefaultTeam = true;
            }

            if (needDefaultTeam)
            {
                IgSingletonClassic<IgPlayerProfile>.instance.team = new string[3];
                IgSingletonClassic<IgPlayerProfile>.instance.team[0] = "CHA_Grenade_1";
                IgSingletonClassic<IgPlayerProfile>.instance.team[1] = "CHA_Assault_1";
                IgSingletonClassic<IgPlayerProfile>.instance.team[2] = "CHA_Sniper_1";
            }
            team = IgSingletonClassic<IgPlayerProfile>.instance.team;
        }
        else if (IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null)
        {
            // Each immediate right rotation moves the centre index back by one, e.g. 2 → 1 → 0 in
            // two steps, so the loop ends with model 0 centred.
            while (this.currentCharModel != 0)
            {
                this.currentCharModel = (this.currentCharModel + 2) % 3;
                carousel.ImmediateRotateRight();
            }
            team = IgMissionLoader.Parameters.mission.teamList;
        }
        // j is the next free place. Only non-empty, bought ids are taken, packed to the front:
        // team {"", "A", "B"} with both bought puts A in place 0 and B in place 1, and place 2 is
        // emptied below. Ids beyond the third are ignored.
        int j = 0;
        if (team != null)
            for (int i = 0; i < team.Length; i++)
            {
                if (team[i] != null && !string.IsNullOrEmpty(team[i]) && IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(team[i]))
                {
                    if (j >= unitModels.Length)
                        break;
                    unitModels[j].unit.SetStatId(team[i]);
                    unitModels[j].isActive = true;
                    unitModels[j].fixCommandId = team[i];
                    j++;
                }
            }

        for (; j < unitModels.Length; j++)
        {
            unitModels[j].HideUnit(false);
            unitModels[j].fixCommandId = string.Empty;
        }
        UpdateMessagePanel();
        iconList.SetTapIcon(unitModels[this.currentCharModel].unit.statId);
        SetIconsDraggable();
        // With the hint pending the guide dialog runs the flight itself through its callback.
        // Otherwise the icons fly now and the fixed-mode guide follows; it returns at once outside
        // fixed mode.
        if (NeedShowCarouselHintDialog()) DialogCarousel();
        else FlyIcons(DialogCarouselFixed);
    }

    /// <summary>
    /// Animates each active place's icon to place element i and builds that model when it lands.
    /// onFinish runs only in the callback of the place at currentCharModel, so it is not called
    /// when the centre place is empty.
    /// </summary>
    private void FlyIcons(Action onFinish)
    {
        for (int i = 0; i < unitModels.Length; i++)
        {
            if (!unitModels[i].isActive)
            {
                continue;
            }
            // A for-loop variable is one variable shared by all iterations, so each callback needs
            // its own copy of the index.
            int pl = i;
            iconList.FlyIconTo(unitModels[i].unit.statId,
                slideHereElements[i].emptyBtn.gameObject.transform.position, () =>
                {
                    iconList.scrollList.ClipItems();
                    unitModels[pl].SetUnit(unitModels[pl].unit.statId, this);
                    if (pl == currentCharModel)
                    {
                        ShowInfoArc();
                        if (onFinish != null) onFinish();
                    }
                });
        }
    }

    /// <summary>
    /// Refreshes which units can be bought, rebuilds the icon list and routes its drops and clicks
    /// into IconDrop. With hide set the list panel is dismissed at once, so it does not appear
    /// during scene loading.
    /// </summary>
    private void SetIconTeamList(bool hide)
    {
        IgSingletonClassic<IgPlayerProfile>.i.UpdateUnitBuyForMissionProgress();
        iconList.Restart();
        iconList.SetIconDropDelegate(IconDrop);
        iconList.SetIconClickDelegate(IconClick);
        IgSliderClickHelper scrollClickHelper = IgGUIManager.GetComponent<IgSliderClickHelper>(iconList.gameObject);
        if (scrollClickHelper != null) scrollClickHelper.enableVisible = false;
        iconList.ArrowsEnabled = true;

        if (hide)
        {
            iconList.parentPanel.DismissImmediate();
        }
    }

    /// <summary>
    /// Creates one IgUnit under each carousel point, all sharing a single IgTeam. The local
    /// rotation (0, 90, 270) is the same rest rotation the easing code returns the centre unit to.
    /// </summary>
    private void CreateUnits()
    {
        IgTeam team = new IgTeam(true);
        GameObject[] cpos = new GameObject[] { carousel.centerPoint, carousel.rightPoint, carousel.leftPoint };
        unitModels = new UnitModel[cpos.Length];
        for (int i = 0; i < cpos.Length; ++i)
        {
            GameObject unitGo = new GameObject("CHA");
            unitGo.transform.parent = cpos[i].transform;
            unitGo.transform.localPosition = Vector3.zero;
            unitGo.transform.localEulerAngles = new Vector3(0, 90f, 270f);
            unitGo.transform.localScale = Vector3.one;

            UnitModel unitModel = new UnitModel();

            unitModel.unit = unitGo.AddComponent<IgUnit>();
            unitModel.unit.SetupTeam(team);
            unitModels[i] = unitModel;
        }
    }

    /// <summary>
    /// One-time setup. infoArc and unitInfo must be looked up first, because everything after it,
    /// including backFromTeam, goes through the info arc. ChangeMenuState is subscribed to the
    /// arc's state changes, so opening or closing an info or shop view re-runs it.
    /// </summary>
    private void Start(bool hide)
    {
        if (wasStarted) return;
        wasStarted = true;

        infoArc = transform.parent.gameObject.GetComponentInChildrenSafe<IgInfoArc>();
        unitInfo = transform.parent.gameObject.GetComponentInChildrenSafe<IgUnitInfo>();

        CreateUnits();

        SetIconTeamList(hide);

        infoArc.SetupAdditionalPanels(unitInfo, backButton, leftPanel, rightPanel, false);
        infoArc.ChangeState += ChangeMenuState;

        infoArc.updateTeamList = UpdateTeamModificators;

        messagePanel.DismissImmediate();
        for (int i = 0; i < slideHereElements.Length; i++)
        {
            slideHereElements[i].index = i;
            //слушатель даже если под ним юнитов нету
            slideHereElements[i].ClickCallBack = ClickToUnitPlace;
            slideHereElements[i].DragCallBack = DragUnitPlace;
        }
        // Element 0 always shows the centre unit, so dragging on it spins that unit.
        slideHereElements[0].emptyBtn.AddInputDelegate(CenterUnitRotateDrag);

        if (hide) /// дабы не показывать вкладку при sceneLoading'е 
        {
            this.isShow = false;
            foreach (UnitModel model in unitModels)
            {
                // Hides each body but keeps team membership, so a saved team survives the hidden
                // start.
                model.HideUnit(model.isActive);
            }
            this.infoArc.Hide(true);
            IgGUIManager.SetStatePanels(this.statelabels, false, true);
            IgGUIManager.SetStatePanels(this.arcs, false, true);
            for (int i = 0; i < slideHereElements.Length; ++i)
            {
                slideHereElements[i].CurrentState = IgSlideHereElement.State.DISABLED;
            }
            this.charCam.enabled = false;
        }

        // Lets the GUI manager query whether the centre unit is still easing.
        IgSingletonMonoBehaviour<IgGUIManager>.instance.AddScroll(IsUnitEasing);
    }

    /// <summary>
    /// Opens the screen. Start(false) makes sure setup has run without hiding anything. Then it
    /// decides whether the team must be reloaded, rewires the GO button and game events, and shows
    /// the list. On the first show it loads the team; on later shows it restores the current view
    /// and clears the new-unit flags.
    /// </summary>
    public void ShowTeam()
    {
        Start(false);

        iconList.fixedTeamMode = IsFixedTeamMode();
        infoArc.fixedTeamMode = IsFixedTeamMode();

        if (NeedShowCarouselHintDialog())
        {
            wasGettedTeam = false;
        }

        // IsFixedTeamMode being true guarantees that Parameters and its mission exist, so reading
        // ident here is covered by that check.
        if (IsFixedTeamMode() && lastFixedMissionGettedTeam != IgMissionLoader.Parameters.mission.ident)
        {
            lastFixedMissionGettedTeam = IgMissionLoader.Parameters.mission.ident;
            wasGettedTeam = false;
        }
        if (!IsFixedTeamMode())
        {
            lastFixedMissionGettedTeam = null;
        }

        SetIconTeamList(false);

        goButton.SetClickedAction(OnGOClick);
        this.infoArc.SetBack();
        IgGameEventDispatcher.AddHandler(OnGameEvent);
        this.isShow = true;
        if (IgChallengePanel.isInstantiated && IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState == IgChallengePanel.StateOther.SHOW)
        {
            this.iconList.rotatePanel.gameObject.transform.localRotation = Quaternion.identity;
        }
        this.iconList.parentPanel.BringIn();
        iconList.SetListTeamUnits();
        SelectCurrentUnit();
        iconList.RevertAllDragIconsToBasePosition();

        if (!wasGettedTeam)
        {
            GetTeamFromProfile();
            // curr = true makes ChangeMenuState rebuild every active place, including the centre
            // one.
            ChangeMenuState(infoArc.CurrentState, true);
            wasGettedTeam = true;
        }
        else
        {
            ChangeMenuState(infoArc.CurrentState, true);
            ShowInfoArc();
            CheckNewUnits();
        }
        UpdateTeamModificators();
        this.charCam.enabled = true;

        ChallengeClickOver();
    }

    /// <summary>
    /// Marks the centre unit's icon as tapped, or clears the mark when the centre place is empty.
    /// </summary>
    private void SelectCurrentUnit()
    {
        if (currentCharModel != -1 && unitModels[currentCharModel].isActive)
        {
            iconList.SetTapIcon(unitModels[currentCharModel].unit.statId);
        }
        else
        {
            iconList.SetTapIcon(string.Empty);
        }
    }

    /// <summary>
    /// Shows the info arc only for a centre place that holds a unit.
    /// </summary>
    private void ShowInfoArc()
    {
        if (unitModels[currentCharModel].isActive && unitModels[currentCharModel].unit != null)
        {
            infoArc.Show(unitModels[currentCharModel].unit, false, IgInfoArc.GUImenu.NONE);
        }
    }

    private void HideInfoArc()
    {
        infoArc.Hide(false);
    }

    /// <summary>
    /// index is a place element. It is mapped to a model, so with currentCharModel 1, element 2
    /// means model 0. Clicking the centre opens the unit's info. Clicking a side place rotates the
    /// carousel there, but only in the team view and only when that place holds a unit.
    /// </summary>
    private void ClickToUnitPlace(int index)
    {
        if (carousel.IsRotating) return;

        int id = (index + currentCharModel) % 3;
        if (id == currentCharModel)
        {
            if (unitModels[id].isActive)
                infoArc.OnUnitButtonClick();
            return;
        }

        if (!IsTeam()) return;

        if (unitModels[id].isActive)
        {
            int pl = id;
            // The handlers hide the arc when the rotation begins, redraw the places for the new
            // centre, and show the arc at the end. The arc reads currentCharModel, which is
            // updated right after the rotation starts.
            carousel.onBegin += HideInfoArc;
            carousel.onBegin += () => { SetSlideHere(pl);};
            carousel.onEnd += ShowInfoArc;

            // True exactly when id is (currentCharModel + 1) % 3, the next model, which needs a
            // left rotation. For example, with centre 0: id 1 gives 6 % 3 = 0 (left), and id 2
            // gives 7 % 3 = 1 (right). The 6 keeps the sum positive, because the smallest case is
            // 6 + 0 - 1 - 2 = 3.
            if ((6 + id - 1 - currentCharModel) % 3 == 0)
            {
                carousel.RotateLeft();
            }
            else
            {
                carousel.RotateRight();
            }
            currentCharModel = id;
            iconList.RevertAllDragIconsToBasePosition();
            iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
            SetIconsDraggable();
        }
    }

    /// <summary>
    /// Empties place idd and animates its icon back into the list. The message panel is refreshed
    /// only in the team view, and the arc is hidden if the emptied place was the centre.
    /// </summary>
    private void ReturnUnitToList(int idd)
    {
        if (!unitModels[idd].isActive)
            return;
        unitModels[idd].HideUnit(false);
        if (IsTeam()) UpdateMessagePanel();
        if (idd == currentCharModel) HideInfoArc();
        iconList.ShowBackIconAnimation(unitModels[idd].unit.statId);
        SetSlideHere(currentCharModel);
        iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
        SetIconsDraggable();
    }

    /// <summary>
    /// Swipe on a place in the team view. UP removes that unit, except in fixed-team mode. LEFT or
    /// RIGHT rotates the centre to the next or previous model; fixed-team mode refuses to rotate
    /// onto an empty place, while normal mode allows it.
    /// </summary>
    private void DragUnitPlace(IgSlideHereElement.Line line, int index)
    {
        if (carousel.IsRotating) return;
        if (index == -1) return;
        if (!IsTeam()) return;

        int id = (index + currentCharModel) % 3;
        switch (line)
        {
            case IgSlideHereElement.Line.UP:
                if (IsFixedTeamMode()) return;
                ReturnUnitToList(id);
                break;
            case IgSlideHereElement.Line.LEFT:
            case IgSlideHereElement.Line.RIGHT:
                int newCharModel;
                if (line == IgSlideHereElement.Line.LEFT)
                    newCharModel = (currentCharModel + 1) % 3;
                else
                    newCharModel = (currentCharModel + 2) % 3;
                if (IsFixedTeamMode() && !unitModels[newCharModel].isActive) return;
                currentCharModel = newCharModel;
                int pl = currentCharModel;

                carousel.onBegin += HideInfoArc;
                carousel.onBegin += () => { SetSlideHere(pl); };
                carousel.onEnd += ShowInfoArc;

                if (line == IgSlideHereElement.Line.LEFT)
                {
                    carousel.RotateLeft();
                }
                else
                {
                    carousel.RotateRight();
                }
                iconList.RevertAllDragIconsToBasePosition();
                iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
                SetIconsDraggable();
                break;

            default: return;
        }
    }

    /// <summary>
    /// Handles an icon placed from the list. current is true for a drop inside the list or a click,
    /// and false for a drag onto the 3D places, in which case pos is a screen point. Dropping the
    /// unit that is already at the centre does nothing. Apart from the early returns, every path
    /// ends in TeamSave(false), which writes to the profile only for a valid team in normal mode.
    /// </summary>
    private void IconDrop(string id, Vector3 pos, bool current, int index)
    {
        if (carousel.IsRotating) return;
        if (unitModels[currentCharModel].unit.statId == id && unitModels[currentCharModel].isActive) return;

        // The active place already holding this unit, or -1.
        int idd = IsVisibleUnit(id);

        bool isbuy = IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(id);
        // && binds before ||, so an unbought unit always takes this path. A bought unit takes it
        // only in fixed-team mode when it is clicked or dropped in the list and is not in the
        // team.
        bool need_entrance_shop_page = (IsFixedTeamMode() && current != false && idd < 0) || !isbuy;
        if (need_entrance_shop_page)
        {
            // The centre place previews the unit and the unit's info arc is opened. The method
            // then returns without saving, so ChangeMenuState reverts the place through oldId once
            // the team view is back.
            unitModels[currentCharModel].SetUnit(id, this);
            infoArc.Show(unitModels[currentCharModel].unit, false, IgInfoArc.GUImenu.NONE);
            if (infoArc.CurrentState == IgInfoArc.GUImenu.NONE || (infoArc.CurrentState != IgInfoArc.GUImenu.INFO && !isbuy))
                infoArc.OnUnitButtonClick();
            SetSlideHere(currentCharModel);
            iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
            SetIconsDraggable();
            return;
        }
        //бросили у себя в слайдере - making current
        if (current)
        {
            //бросили у текущий
            if (idd == currentCharModel)
            {
                infoArc.OnUnitButtonClick();
                return;
            }
            else if (!IsTeam() || idd == -1) ///змена позиции юнитов или их показа
            {
                // Outside the team view the chosen unit can sit in another place. The centre's
                // current unit moves to that place, hidden to match the info view, so the two
                // effectively swap. In normal mode an unbought centre unit empties that place
                // instead.
                if (idd != -1) /// идд != -1 - перетироет
                {
                    if (!IsFixedTeamMode())
                    {
                        bool needShow = IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(unitModels[currentCharModel].unit.statId);
                        /// Вернули старый ненужный юнит обратно в список и обновили идд.
                        if (needShow)
                        {
                            unitModels[idd].SetUnit(unitModels[currentCharModel].unit.statId, this);
                        }
                        unitModels[idd].HideUnit(needShow);
                    }
                    else
                    {
                        // In fixed-team mode the assigned ids are swapped too, so CanAddToTeam
                        // still accepts both places after the swap.
                        IgUtils.Swap(ref unitModels[idd].fixCommandId, ref unitModels[currentCharModel].fixCommandId);
                        unitModels[idd].SetUnit(unitModels[idd].fixCommandId, this);
                        unitModels[idd].HideUnit(true);
                    }
                }
                unitModels[currentCharModel].SetUnit(id, this);
                ShowInfoArc();
                iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
                SetIconsDraggable();
                if (IsTeam())
                {
                    UpdateMessagePanel();
                    SetSlideHere(currentCharModel);
                }
            }
            else///розворот на карусели
            {
                // In the team view, choosing a unit that is already in another place rotates the
                // carousel to it instead of moving it.
                int pl = idd;
                carousel.onBegin += HideInfoArc;
                carousel.onBegin += () => { SetSlideHere(pl); };
                carousel.onEnd += ShowInfoArc;

                if ((6 + idd - 1 - currentCharModel) % 3 == 0)
                {
                    carousel.RotateLeft();
                }
                else
                {
                    carousel.RotateRight();
                }
                iconList.RevertAllDragIconsToBasePosition();
                currentCharModel = idd;
                iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
                SetIconsDraggable();
                UpdateMessagePanel();                
            }
        }
        else
        {
            if (!IsTeam()) return;
            //определятор дропа
            int droppedUnit = -1;
            // Finds the place under the drop point by casting a ray from each element's camera at
            // its empty button. The first hit wins and is mapped to its model as in
            // ClickToUnitPlace.
            for (int i = 0; i < slideHereElements.Length; i++)
            {
                Ray ray = slideHereElements[i].emptyBtn.renderCamera.ScreenPointToRay(pos);

                float maxDistance = Mathf.Infinity;
                RaycastHit hit;
                if (slideHereElements[i].emptyBtn.collider.Raycast(ray, out hit, maxDistance))
                {
                    droppedUnit = (i + currentCharModel) % 3;
                    break;
                }
            }
            if (droppedUnit == -1)
            {
                iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
                SetIconsDraggable();
            }
            else
            {
                unitModels[droppedUnit].SetUnit(id, this);

                if (IsTeam()) UpdateMessagePanel();
                if (droppedUnit == currentCharModel) ShowInfoArc();
                iconList.SetTapIcon(!unitModels[this.currentCharModel].isActive ? string.Empty : unitModels[this.currentCharModel].unit.statId);
                SetIconsDraggable();
                SetSlideHere(currentCharModel);
            }
        }

        TeamSave(false);
    }

    /// <summary>
    /// First active place holding id, or -1. Inactive places are skipped even if their statId
    /// matches.
    /// </summary>
    private int IsVisibleUnit(string id)
    {
        for (int i = 0; i < unitModels.Length; ++i)
        {
            if (unitModels[i].isActive && unitModels[i].unit.statId == id)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// A click counts as a drop inside the list.
    /// </summary>
    private void IconClick(string id, int index)
    {
        IconDrop(id, Vector3.zero, true, index);
    }

    /// <summary>
    /// In fixed-team mode no icon can be dragged and none is marked. Otherwise the ids of active
    /// places are marked. Outside the team view dragging is off, and in the team view those team
    /// ids are passed to SetDraggableFalse.
    /// </summary>
    private void SetIconsDraggable()
    {
        List<string> triangleIds = new List<string>();
        if (IsFixedTeamMode())
        {
            iconList.SetDraggable(false, false);
            iconList.SetTriangles(triangleIds);
            return;
        }

        for (int i = 0; i < unitModels.Length; i++)
        {
            if (unitModels[i].isActive)
            {
                triangleIds.Add(unitModels[i].unit.statId);
            }
        }

        if (!IsTeam())
        {
            iconList.SetDraggable(false, false);
            iconList.SetTriangles(triangleIds);
        }
        else
        {
            iconList.SetDraggableFalse(triangleIds, true);
        }
    }

    private void ChangeArcs(bool immediate)
    {
        // Arc 0 is always shown; the others are shown only in the team view.
        for (int i = 0; i < this.arcs.Length; ++i)
            IgGUIManager.SetStatePanel(this.arcs[i], i == 0 || IsTeam(), immediate);
    }

    private void HideArcs(bool immediate)
    {
        IgGUIManager.SetStatePanels(this.arcs, false, immediate);
    }

    /// <summary>
    /// Sets every place for centre cur. In the team view an empty place is offered for filling, or
    /// disabled in fixed-team mode, and an occupied place is HIDE_ACTIVE. Outside the team view
    /// only the centre stays HIDE_ACTIVE. The element index is (3 + id - cur) % 3, the inverse of
    /// (k + cur) % 3: with cur 2, model 0 goes to element 1.
    /// </summary>
    private void SetSlideHere( int cur )
    {
        bool isTeam = IsTeam();
        for( int id = 0;  id < unitModels.Length; ++id )
        {
            IgSlideHereElement.State state = IgSlideHereElement.State.HIDE_ACTIVE;
            if( isTeam && !unitModels[id].isActive )
            {
                state = (! IsFixedTeamMode()) ? IgSlideHereElement.State.SHOW_ACTIVE : IgSlideHereElement.State.DISABLED;
            }
            if( ! isTeam && id == cur )
            {
                state = IgSlideHereElement.State.HIDE_ACTIVE;
            }
            if( ! isTeam && id != cur )
            {
                state = IgSlideHereElement.State.DISABLED;
            }

            slideHereElements[ (3 + id - cur) % 3 ].CurrentState = state;
        }
    }

    /// <summary>
    /// The team view is the shown screen with no info or shop view open in the arc.
    /// </summary>
    private bool IsTeam()
    {
        return this.isShow && this.infoArc.CurrentState == IgInfoArc.GUImenu.NONE;
    }

    /// <summary>
    /// False when no mission parameters or mission are loaded, so callers may read the mission only
    /// after this returns true.
    /// </summary>
    public static bool IsFixedTeamMode()
    {
        if( !IgMissionLoader.ParametersExists ) return false;
        IgMissionParameters parameters  = IgMissionLoader.Parameters;
        if( parameters.mission == null ) return false;
        return parameters.mission.FixedTeamMode();
    }

    /// <summary>
    /// Per-unit state defined by a fixed-team mission; null in normal mode.
    /// </summary>
    private IgDatabase.Mission.CharacterState GetTeamCharacterState(string stateId)
    {
        if( ! IsFixedTeamMode() ) return null;
        return IgMissionLoader.Parameters.mission.GetTeamCharacterState(stateId);
    }

    /// <summary>
    /// Проверка состава команды. 
    /// </summary>
    private GoMissionTeamException CheckTeam()
    {
        // The checks run in order. An unbought active unit returns NO_BUY_TEAM before anything
        // else, then no active unit gives EMPTY_TEAM. With a mission loaded, fewer active units
        // than min_team gives NOT_FULL_TEAM (for example, 2 active with min_team 3), and any
        // active unit listed in blockedUnits gives BLOCKED_TEAM. Without a mission only the first
        // two checks apply.
        int count = 0;
        foreach (UnitModel model in unitModels)
        {
            if (model.isActive)
            {
                count++;
                IgPlayerProfile.UnitInfo unitInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(model.unit.statId);
                if (!unitInfo.isbuy)
                {
                    return GoMissionTeamException.NO_BUY_TEAM;
                }
            }
        }
        if (count == 0)
        {
            return GoMissionTeamException.EMPTY_TEAM;
        }
        if (IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null)
        {
            IgDatabase.Mission mis = IgMissionLoader.Parameters.mission;
            if (count < mis.min_team)
            {
                return GoMissionTeamException.NOT_FULL_TEAM;
            }
            if (!IgUtils.IsArrayNone(mis.blockedUnits))
            {
                foreach (UnitModel model in unitModels)
                {                    
                    if (model.isActive && Array.FindIndex( mis.blockedUnits, obj => obj == model.unit.statId ) != -1)
                    {
                        return GoMissionTeamException.BLOCKED_TEAM;
                    }
                }
            }
        }
        return GoMissionTeamException.ALL_RIGHT;
    }

    /// <summary>
    /// Сохранение команды в профайл. 
    /// </summary>
    private GoMissionTeamException TeamSave(bool shake)
    {
        // The profile team is written only for a valid team outside fixed-team mode. The check
        // result is returned in every case, so callers can refuse to continue.
        GoMissionTeamException exception = CheckTeam();
        if( exception == GoMissionTeamException.ALL_RIGHT && ! IsFixedTeamMode() )
        {
            IgUtils.Assert(unitModels.Length == IgSingletonClassic<IgPlayerProfile>.i.team.Length);

            // Profile entry i mirrors place i; an empty place stores an empty string.
            for (int i = 0; i < unitModels.Length; ++i)
            {
                if (unitModels[i].isActive)
                {
                    IgSingletonClassic<IgPlayerProfile>.instance.team[i] = unitModels[i].unit.statId;
                }
                else
                {
                    IgSingletonClassic<IgPlayerProfile>.instance.team[i] = string.Empty;
                }
            }

            // Reorders only the saved profile order, not the places, using a start index in 0..2
            // and a direction in 0..1. The new order is start, start+1+dir and start+2-dir, all
            // mod 3. For example, start 1 with dir 0 gives [t1, t2, t0], and with dir 1 gives [t1,
            // t0, t2]. The six combinations produce the six orderings.
            if (shake)
            {
                int start = UnityEngine.Random.Range(0, 3);
                int dir = UnityEngine.Random.Range(0, 2);
                string start_id = IgSingletonClassic<IgPlayerProfile>.instance.team[start];
                string next_id = IgSingletonClassic<IgPlayerProfile>.instance.team[(start + 1 + dir) % 3];
                string last_id = IgSingletonClassic<IgPlayerProfile>.instance.team[(start + 2 - dir) % 3];
                IgSingletonClassic<IgPlayerProfile>.instance.team[0] = start_id;
                IgSingletonClassic<IgPlayerProfile>.instance.team[1] = next_id;
                IgSingletonClassic<IgPlayerProfile>.instance.team[2] = last_id;
            }

            IgSingletonClassic<IgPlayerProfile>.instance.Modified();
        }
        return exception;
    }

    /// <summary>
    /// Launches the mission. Tutorial missions first require every unit in mission.team; otherwise
    /// the guide highlights the missing icons. Next the team must pass TeamSave, and an energy
    /// mission must be accepted by the energy panel when that panel exists.
    /// </summary>
    private void OnGOClick()
    {
        if( IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null && IgMissionLoader.Parameters.mission.pack.ident == IgDatabase.MissionPack.Ident.TUTOR )
        {
            List<string> unique;
            List<GameObject> objs;
            if (!ComandComplete(IgMissionLoader.Parameters.mission, out unique, out objs))
            {
                IgGuideDialog.ShowTeamFail(objs.ToArray(), unique.ToArray());
                return;
            }
        }

        GoMissionTeamException exception = TeamSave(true);
        if (exception != GoMissionTeamException.ALL_RIGHT) return;

        if (IgMissionLoader.ParametersExists && 
            IgMissionLoader.Parameters.mission.energy && 
            IgSingletonMonoBehaviour<IgEnergyPanel>.isInstantiated && 
            !IgSingletonMonoBehaviour<IgEnergyPanel>.i.OnStartMission(IgMissionLoader.Parameters.mission))
        {
            return;
        }
        IgStatistics.EventEnd("GUI Team");

        // Clearing the back callback and the click action and disabling the button stops further
        // input from firing them while the mission loads.
        this.backFromTeam = null;
        this.goButton.Clicked = null;
        this.goButton.Control.controlIsEnabled = false;

        if (IgMissionLoader.ParametersExists)
        {
            IgMissionLoader.Parameters.SetupTeam();
            IgMissionLoader.LoadMissionWithDefaultParameters();
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// In normal mode any bought unit may join. In fixed-team mode a place accepts only the id it
    /// was assigned.
    /// </summary>
    private bool CanAddToTeam(string statId, int placeId)
    {
        if (!IsFixedTeamMode()) return IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(statId);
        return unitModels[placeId].fixCommandId == statId;
    }

    /// <summary>
    /// Re-applies the screen for arc state state. Any info or shop view keeps only the centre unit
    /// visible and disables the side places. The team view checks each place again: a unit that
    /// cannot stay, such as an unbought unit previewed from the list, falls back to its previous id
    /// or empties the place. curr decides whether the centre model is rebuilt too. The state labels
    /// are switched last.
    /// </summary>
    private void ChangeMenuState(IgInfoArc.GUImenu state, bool curr)
    {
        iconList.RevertAllDragIconsToBasePosition();

        ChangeArcs(false);

        if (  state != IgInfoArc.GUImenu.NONE )
        {
            for (int i = 1; i < this.slideHereElements.Length; ++i)
            {
                this.slideHereElements[i].CurrentState = IgSlideHereElement.State.DISABLED;
            }
            this.slideHereElements[0].CurrentState = IgSlideHereElement.State.HIDE_ACTIVE;
            for (int i = 0; i < unitModels.Length; ++i)
            {
                if (i != currentCharModel)
                {
                    // Side units are hidden but stay in the team.
                    unitModels[i].HideUnit(1 == 1 && unitModels[i].isActive);
                }
                else if (unitModels[i].hidden && wasGettedTeam)
                {
                    unitModels[i].SetUnit(unitModels[i].unit.statId, this);
                }
            }
            SetIconsDraggable();
            this.goPanel.Dismiss();
            this.messagePanel.Dismiss();
            // prevState still holds the previous call's state, because it is updated only after
            // this branch.
            if (prevState == IgInfoArc.GUImenu.NONE)
            {
                IgStatistics.EventEnd("GUI Team");
            }
        }
        else
        {
            for (int i = 0; i < unitModels.Length; ++i)
            {
                // The centre is skipped unless curr is set, so returning from an info view keeps
                // the centre model as it was shown there.
                if (i != currentCharModel || curr)
                {
                    if (unitModels[i].isActive && wasGettedTeam)
                    {
                        unitModels[i].SetUnit(unitModels[i].unit.statId, this);
                    }
                }
            }
            for (int i = 0; i < unitModels.Length; ++i)
            {

                // A place whose id has no profile info is emptied.
                IgPlayerProfile.UnitInfo unitInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(unitModels[i].unit.statId);

                if (unitInfo == null)
                {
                    unitModels[i].HideUnit(false);
                    if (i == currentCharModel) HideInfoArc();
                    continue;
                }
                if (!CanAddToTeam(unitInfo.id, i))
                {
                    // In normal mode the fallback is the id held before the last change; in
                    // fixed-team mode it is the assigned id. The fallback is refused when it
                    // cannot join, or when another active place already holds it, since that would
                    // put the unit in two places. An empty id is also refused in fixed-team mode.
                    string oldId = !IsFixedTeamMode() ? unitModels[i].oldId : unitModels[i].fixCommandId;
                    var oldIdIndex = IsVisibleUnit(oldId);
                    if (!CanAddToTeam(oldId, i) || oldIdIndex != -1 || (IsFixedTeamMode() && string.IsNullOrEmpty(oldId)))
                    {
                        unitModels[i].HideUnit(false);
                        if (i == currentCharModel) HideInfoArc();
                    }
                    else
                    {
                        iconList.SetTapIcon(oldId);
                        unitModels[i].SetUnit(oldId, this);
                    }
                }
            }
            SetSlideHere(currentCharModel);
            SetIconsDraggable();
            UpdateMessagePanel();
            // Eases the centre unit back to its rest rotation after any spinning done in the info
            // view.
            StartRotateEasingToEnd();
            goPanel.BringIn();
            IgStatistics.EventBgn("GUI Team");
        }
        prevState = state;

        string actName = string.Empty;
        // The label whose object name matches is brought in and all others are dismissed. WEAPON
        // and BODY share the shop label.
        switch( state )
        {
            case IgInfoArc.GUImenu.NONE: actName = "GUI_TEAM"; break;
            case IgInfoArc.GUImenu.INFO: actName = "GUI_INFO"; break;
            case IgInfoArc.GUImenu.WEAPON: actName = "GUI_SHOP"; break;
            case IgInfoArc.GUImenu.BODY: actName = "GUI_SHOP"; break;
        }
        for (int i = 0; i< statelabels.Length; i++)
        {
            if (statelabels[i].gameObject.name == actName)
            {
                statelabels[i].BringIn();
            }
            else
            {
                statelabels[i].Dismiss();
            }
        }
        SelectCurrentUnit();
    }

    /// <summary>
    /// Shows the check result to the player and enables the GO button only for ALL_RIGHT.
    /// </summary>
    private void UpdateMessagePanel()
    {
        GoMissionTeamException exc = CheckTeam();
        switch (exc)
        {
            case GoMissionTeamException.ALL_RIGHT:
                messagePanel.Dismiss();
                goButton.BState = UIButton.CONTROL_STATE.NORMAL;
                break;
            case GoMissionTeamException.BLOCKED_TEAM:
                // The localized text for BLOCKED_TEAM is used as a format string, and the blocked
                // unit names are inserted joined by ", ". For example, two blocked units give
                // "NameA, NameB".
                var blockedStr = IgSingletonClassic<IgLocalization>.instance.GetString(GetGoMissionTag(exc));
                if( IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null )
                {
                    var mission = IgMissionLoader.Parameters.mission;
                    if (!IgUtils.IsArrayNone(mission.blockedUnits))
                    {                        
                        string blockedUnitsNames = string.Empty;                        
                        for (int i = 0; i < mission.blockedUnits.Length; ++i)
                        {
                            blockedUnitsNames += IgSingletonClassic<IgLocalization>.i.GetString(IgUnit.GetNameTag(mission.blockedUnits[i]));
                            if (i < mission.blockedUnits.Length - 1)
                                blockedUnitsNames += ", ";
                        }

                        blockedStr = string.Format(blockedStr, blockedUnitsNames);
                    }

                    messageText.Text = blockedStr;
                    goButton.BState = UIButton.CONTROL_STATE.DISABLED;
                    messagePanel.BringIn();
                }
                break;
            default:
                messageText.Text = IgSingletonClassic<IgLocalization>.instance.GetString(GetGoMissionTag(exc));
                goButton.BState = UIButton.CONTROL_STATE.DISABLED;
                messagePanel.BringIn();
                break;
        }
    }

    /// <summary>
    /// NOT_FULL_TEAM, for example, yields the key "GOMISS_EXC_NOT_FULL_TEAM".
    /// </summary>
    private static IgLocalizationTag GetGoMissionTag(GoMissionTeamException exc)
    {
        return new IgLocalizationTag("GOMISS_EXC_" + exc.ToString().ToUpper());
    }

    /// <summary>
    /// Yields three of the message tags, each paired with messageText.
    /// </summary>
    [LocalizationTag]
    private IEnumerator LocalizationTags()
    {
        {
            yield return new IgLocalizationTagInfo(GetGoMissionTag(GoMissionTeamException.DEAD_TEAM), this.messageText);
            yield return new IgLocalizationTagInfo(GetGoMissionTag(GoMissionTeamException.EMPTY_TEAM), this.messageText);
            yield return new IgLocalizationTagInfo(GetGoMissionTag(GoMissionTeamException.NO_BUY_TEAM), this.messageText);
        }
    }

    /// <summary>
    /// Closes the screen. Start(false) runs first so that the fields exist even if the screen was
    /// never shown. The team is saved without reordering, the profile is saved, and event handling
    /// stops. Units are hidden but keep their membership for the next ShowTeam.
    /// </summary>
    public void HideTeam()
    {
        Start(false);

        if (!isShow) return;
        IgStatistics.EventEnd("GUI Team");
        this.isShow = false;
        iconList.RevertAllDragIconsToBasePosition();
        TeamSave(false);
        IgSingletonClassic<IgPlayerProfile>.instance.Save();
        IgGameEventDispatcher.RmHandler(OnGameEvent);
        for (int i = 0; i < unitModels.Length; ++i)
        {
            unitModels[i].HideUnit(unitModels[i].isActive);
        }
        infoArc.Hide(false);

        // While the challenge panel is shown, the list's rotate panel is brought in at once and
        // its parent panel is dismissed at once.
        if (IgChallengePanel.isInstantiated && IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState == IgChallengePanel.StateOther.SHOW )
        {
            iconList.rotatePanel.BringInImmediate();
            iconList.parentPanel.DismissImmediate();
        }
        else
        {
            iconList.parentPanel.Dismiss();
        }
        messagePanel.Dismiss();
        for (int i = 0; i < statelabels.Length; i++)
        {
            statelabels[i].Dismiss();
        }
        HideArcs(false);
        for (int i = 0; i < this.slideHereElements.Length; ++i)
            this.slideHereElements[i].CurrentState = IgSlideHereElement.State.DISABLED;
        this.charCam.enabled = false;
    }

    private void UpdateTeamModificators()
    {
        iconList.UpdateModificator();
    }

    /// <summary>
    /// Animated toggle of the list's rotate panel to follow the challenge panel's state.
    /// </summary>
    public void ChallengeClick()
    {
        iconList.RevertAllDragIconsToBasePosition();
        switch (IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState)
        {
            case IgChallengePanel.StateOther.HIDE:
                iconList.parentPanel.BringInImmediate();
                iconList.rotatePanel.BringIn();
                break;
            case IgChallengePanel.StateOther.SHOW:
                iconList.rotatePanel.Dismiss();
                break;
        }
    }
    /// <summary>
    /// Immediate version used at the end of ShowTeam. For the SHOW state it also dismisses the
    /// list's parent panel.
    /// </summary>
    private void ChallengeClickOver()
    {
        iconList.RevertAllDragIconsToBasePosition();
        switch (IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState)
        {
            case IgChallengePanel.StateOther.HIDE:
                iconList.parentPanel.BringInImmediate();
                iconList.rotatePanel.BringInImmediate();
                break;
            case IgChallengePanel.StateOther.SHOW:
                iconList.rotatePanel.DismissImmediate();
                iconList.parentPanel.DismissImmediate();
                break;
        }
    }

    #region Easing rotate
    /// <summary>
    /// True while the centre unit is being dragged or eased.
    /// </summary>
    [HideInInspector]
    public bool isUnitRotate = false;

    private float nowEasingTime;
    /// <summary>
    /// Easing duration in seconds of real time. LateUpdate interpolates with t = nowEasingTime /
    /// 0.3.
    /// </summary>
    private float rotateCenterUnitEasing = 0.3f;

    private bool isEasing = false;

    /// <summary>
    /// Set when a drag should end in a fling on release.
    /// </summary>
    private bool useAutoRotation = false;

    /// <summary>
    /// Used twice in the fling angle. Release calls StartRotateEasing(5 * oldDelta.x), which
    /// rotates by -5 * d, so oldDelta.x = 2 gives -50 degrees.
    /// </summary>
    private float rotateDeltaEasingAngle = 5f;

    /// <summary>
    /// Degrees turned per drag event; rotateCourse gives the sign.
    /// </summary>
    private float rotateDeltaAngle = 0.2f;

    /// <summary>
    /// +1 or -1, following the sign of the last horizontal drag delta.
    /// </summary>
    private int rotateCourse = 1;

    private Quaternion startEasingRotation;
    private Quaternion endEasingRotation;

    /// <summary>
    /// Arc state from the previous ChangeMenuState call.
    /// </summary>
    IgInfoArc.GUImenu prevState;

    /// <summary>
    /// Last drag delta whose horizontal size exceeded 1, otherwise zero. A slow final movement
    /// therefore gives no fling.
    /// </summary>
    private Vector3 oldDelta;

    public bool IsUnitEasing()
    {
        return isEasing;
    }

    /// <summary>
    /// Eases the centre unit back to the rest rotation set in CreateUnits. An empty centre place
    /// snaps there at once.
    /// </summary>
    private void StartRotateEasingToEnd()
    {
        if (!unitModels[currentCharModel].isActive)
        {
            unitModels[currentCharModel].unit.transform.localRotation = Quaternion.Euler(new Vector3(0, 90f, 270f));
            isUnitRotate = false;
            return;
        }
        startEasingRotation = unitModels[currentCharModel].unit.transform.localRotation;
        endEasingRotation = Quaternion.Euler(new Vector3(0, 90f, 270f));
        nowEasingTime = 0;
        useAutoRotation = false;
        isEasing = true;
        isUnitRotate = true;
    }

    /// <summary>
    /// Starts a fling for the centre unit, but only outside the team view. This object's own
    /// transform is used as scratch space: it takes the unit's local rotation, is turned about
    /// -Vector3.back (forward) by -5 * d degrees, and its result becomes the target. This leaves
    /// this object's rotation changed.
    /// </summary>
    private void StartRotateEasing(float d)
    {
        if (!unitModels[currentCharModel].isActive || IsTeam())
        {
            unitModels[currentCharModel].unit.transform.localRotation = Quaternion.Euler(new Vector3(0, 90f, 270f));
            isUnitRotate = false;
            return;
        }
        startEasingRotation = unitModels[currentCharModel].unit.transform.localRotation;
        gameObject.transform.rotation = startEasingRotation;
        gameObject.transform.RotateAround(gameObject.transform.position, -Vector3.back, -rotateDeltaEasingAngle * d);
        endEasingRotation = gameObject.transform.rotation;
        nowEasingTime = 0;
        useAutoRotation = false;
        isEasing = true;
        isUnitRotate = true;
    }

    /// <summary>
    /// Runs only while easing. It advances by real time, interpolates between the start and end
    /// rotations, and snaps to the end once 0.3 s have passed. An empty centre place ends the
    /// easing at the rest rotation.
    /// </summary>
    private void LateUpdate()
    {
        if (!isEasing)
            return;

        if (!unitModels[currentCharModel].isActive)
        {
            unitModels[currentCharModel].unit.transform.localRotation = Quaternion.Euler(new Vector3(0, 90f, 270f));
            isEasing = false;
            isUnitRotate = false;
            return;
        }

        nowEasingTime += IgUtils.RealTimeStep();

        if (nowEasingTime >= rotateCenterUnitEasing)
        {
            unitModels[currentCharModel].unit.transform.localRotation = endEasingRotation;
            isEasing = false;
            isUnitRotate = false;
            return;
        }
        unitModels[currentCharModel].unit.transform.localRotation = Quaternion.Lerp(startEasingRotation, endEasingRotation, nowEasingTime / rotateCenterUnitEasing);
    }

    /// <summary>
    /// Input delegate on the centre place for spinning the centre unit. It works only in an info or
    /// shop view, while the carousel is still and the centre place holds a unit. Events carrying
    /// the NO_CONTROL bit are ignored.
    /// </summary>
    private void CenterUnitRotateDrag(ref POINTER_INFO ptr)
    {
        if (IsTeam() || carousel.IsRotating || !unitModels[currentCharModel].isActive)
            return;
        if ((ptr.evt & POINTER_INFO.INPUT_EVENT.NO_CONTROL) != 0)
            return;

        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.DRAG:
                isUnitRotate = true;
                // A drag during easing stops it, and this event does not set a fling. Later drag
                // events see isEasing false and enable the fling again.
                if (isEasing)
                {
                    isEasing = false;
                    useAutoRotation = false;
                }
                else
                {
                    useAutoRotation = true;
                }

                if (ptr.inputDelta.x > 0)
                {
                    rotateCourse = 1;
                }
                else
                {
                    rotateCourse = -1;
                }

                if (Mathf.Abs(ptr.inputDelta.x) > 1.0f)
                {
                    oldDelta = ptr.inputDelta;
                }
                else
                {
                    oldDelta = Vector3.zero;
                }
                IgUtils.RotateAroundAxisLocal( unitModels[currentCharModel].unit.transform, -Vector3.back, rotateCourse * rotateDeltaAngle);
                break;

            // Releasing after a drag flings the unit unless easing is already running. Without a
            // fling the rotating flag is cleared.
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                if (useAutoRotation && !isEasing)
                {
                    StartRotateEasing(rotateDeltaEasingAngle * oldDelta.x);
                }
                if (!useAutoRotation)
                {
                    isUnitRotate = false;
                }
                break;
        }
    }
    #endregion

    /// <summary>
    /// True while the info arc's back callback is set; OnGOClick clears it.
    /// </summary>
    public bool isIdle
    {
        get
        {
            return backFromTeam != null;
        }
    }

    /// <summary>
    /// Makes the next ShowTeam reload the team from the new profile.
    /// </summary>
    public void OnChangeProfile()
    {
        wasGettedTeam = false;
    }

    /// <summary>
    /// Registered in ShowTeam and removed in HideTeam and OnDestroy. Only unit resurrection is
    /// handled: modifiers are refreshed, visible models are rebuilt, the message is updated in the
    /// team view, and the centre arc is shown again.
    /// </summary>
    public void OnGameEvent(IgGameEventDispatcher.GameEvent evnt)
    {
        var resEvnt = evnt as IgGameEvent.UnitResurrected;
        if (resEvnt != null)
        {
            UpdateTeamModificators();
            foreach (UnitModel model in unitModels)
            {
                model.UpdateModel(this);
            }
            if (infoArc.CurrentState == IgInfoArc.GUImenu.NONE)
            {
                UpdateMessagePanel();
            }
            ShowInfoArc();
        }
    }

    public void OnDestroy()
    {
        IgGameEventDispatcher.RmHandler(OnGameEvent);
    }

    /// <summary>
    /// Copies mis.team into nonus and removes one occurrence for each active place whose unit is
    /// listed. Duplicates must each be matched: a required ["A","A","B"] against places A and B
    /// leaves ["A"], so the team is incomplete. objs collects the icon borders of the ids still
    /// missing.
    /// </summary>
    private bool ComandComplete(IgDatabase.Mission mis, out List<string> nonus, out List<GameObject> objs)
    {
        /// два одинаковых юнита считаются
        nonus = new List<string>(mis.team);
        for (int i = 0; i < unitModels.Length; ++i)
        {
            if (!unitModels[i].isActive || !IgUtils.ArrayContains(mis.team, unitModels[i].unit.statId)) continue;
            nonus.Remove(unitModels[i].unit.statId);
        }

        objs = new List<GameObject>();
        for (int i = 0; i < iconList.teamIconButtons.Length; ++i)
        {
            if (nonus.Contains(iconList.teamIconButtons[i].stringId))
            {
                objs.Add(iconList.teamIconButtons[i].border.gameObject);
            }
        }
        bool complete = nonus.Count == 0;
        // Completeness is decided first; nonus is then reset to the full required list, so the
        // caller gets every required id and only objs marks the missing ones.
        nonus = new List<string>(mis.team);
        return complete;
    }

    /// <summary>
    /// The carousel hint is due only while it has not been seen and outside fixed-team mode.
    /// </summary>
    private bool NeedShowCarouselHintDialog()
    {
        return !IgSingletonClassic<IgPlayerProfile>.instance.GetHint(IgPlayerProfile.TutorialHint.TEAM_CAROUSEL) && !IsFixedTeamMode();
    }

    /// <summary>
    /// Collects the icon borders of the units in the profile team; holded stays null when none
    /// match. The dialog gets FlyIcons, a callback that empties every place, and
    /// RotateCarouselToUnit.
    /// </summary>
    private void DialogCarousel()
    {
        GameObject[] holded = null;
        string[] charInTeam = IgSingletonClassic<IgPlayerProfile>.instance.team;
        for (int a = 0; a < iconList.teamIconButtons.Length; ++a)
        {
            if (IgUtils.ArrayContains(charInTeam, iconList.teamIconButtons[a].stringId))
            {
                IgUtils.ArrayAppend( ref holded, iconList.teamIconButtons[a].border.gameObject );
            }
        }

        IgGuideDialog.ShowCarouselAbout(holded, FlyIcons, 
            () =>
            {
                for (int i = 0; i < unitModels.Length; ++i)
                {
                    ReturnUnitToList(i);
                }
            },
            RotateCarouselToUnit);
    }

    /// <summary>
    /// Returns the carousel's rotation time, or 0 when no active place holds charId or it is
    /// already centred. Unlike the other rotation paths, currentCharModel changes only when the
    /// rotation ends.
    /// </summary>
    private float RotateCarouselToUnit(string charId)
    {
        int toMake = -1;
        for (int i = 0; i < unitModels.Length; ++i)
        {
            if (unitModels[i].isActive && unitModels[i].unit.statId == charId)
            {
                toMake = i;
                break;
            }
        }
        if (toMake == -1 || toMake == currentCharModel) return 0f;
        carousel.onBegin += HideInfoArc;
        carousel.onEnd += () =>
           {
               currentCharModel = toMake;
               iconList.SetTapIcon(unitModels[this.currentCharModel].unit.statId);
               SetIconsDraggable();
               ShowInfoArc();
           };
        // Same direction rule as in ClickToUnitPlace: the next model means a left rotation.
        if ((6 + toMake - 1 - currentCharModel) % 3 == 0)
        {
            carousel.RotateLeft();
        }
        else
        {
            carousel.RotateRight();
        }
        iconList.RevertAllDragIconsToBasePosition();
        return carousel.rotation_time;
    }

    /// <summary>
    /// Runs only in fixed-team mode. It passes the guide the first empty place, the occupied
    /// places, the arc's icon panels and a blocked-unit marker.
    /// </summary>
    private void DialogCarouselFixed()
    {
        if (!IsFixedTeamMode()) return;
        IgGuideDialog.ShowCarouselFixedAbout(GetLockedPlace(), GetUnitPlaces(), infoArc.secondaryIconsPanel.gameObject,
            infoArc.generalIconsPanel.gameObject, infoArc, GetBlockedSign());
    }

    /// <summary>
    /// Returns the modifier object of the first icon whose unit is blocked by missions, or null
    /// when there is none.
    /// </summary>
    private GameObject GetBlockedSign()
    {
        foreach (var icon in iconList.teamIconButtons)
        {
            if (IgSingletonClassic<IgPlayerProfile>.i.IsUnitBlockedByMissions(icon.stringId))
            {
                return icon.GetModificator().gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// First place element whose mapped model is empty, or null when all three are filled.
    /// </summary>
    private GameObject GetLockedPlace()
    {
        for (int i = 0; i < slideHereElements.Length; ++i)
        {
            if (unitModels[(i + currentCharModel) % 3].isActive) continue;
            return slideHereElements[i].emptyBtn.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Place elements with occupied models, in element order.
    /// </summary>
    private List<GameObject> GetUnitPlaces()
    {
        List<GameObject> res = new List<GameObject>();
        for (int i = 0; i < slideHereElements.Length; ++i)
        {
            if (!unitModels[(i + currentCharModel) % 3].isActive) continue;
            res.Add(slideHereElements[i].emptyBtn.gameObject);
        }
        return res;
    }

    /// <summary>
    /// Clears the new flag on each listed unit that still has it.
    /// </summary>
    private void CheckNewUnits()
    {
        var teamIconButtons = iconList.teamIconButtons;
        if (teamIconButtons == null || teamIconButtons.Length == 0) return;

        int[] newIdx = null;
        for (int i = 0; i < teamIconButtons.Length; ++i)
        {
            if (IgSingletonClassic<IgPlayerProfile>.instance.UnitIsNew(teamIconButtons[i].stringId))
            {
                IgUtils.ArrayAppend(ref newIdx, i);
                IgSingletonClassic<IgPlayerProfile>.instance.ToOldUnit(teamIconButtons[i].stringId);
            }
        }

        if (newIdx == null) return;
    }

    /// <summary>
    /// Runs once: later calls return while the container exists. It preloads resources for every
    /// allied unit stat under one container parented here, then deactivates the container.
    /// </summary>
    private void PreloadUnits()
    {
        if (preloadedUnits != null) return;
        preloadedUnits = new GameObject("preloaded units");
        preloadedUnits.transform.parent = this.transform;
        foreach( var stat in IgSingletonClassic<IgDatabase>.i.Stats() )
        {
            if( !IgDatabase.IsUnitAlly(stat.id) ) continue;
            IgUnitResources.PreloadUnitResources(stat.id, preloadedUnits);
        }
        preloadedUnits.SetActiveRecursivelySafe(false);
    }
}
