/*
 * Drives the 3D main menu: on start it picks one scene setup of units, panels, colours and
 * background from the current mission pack, then shows the title and buttons on timers. It routes
 * each button to another screen (options, achievements, credits, guide, comics) or to starting
 * play. A private state value gates every click handler so input only acts while the menu is in
 * MAIN. While the menu is shown, a coroutine and pointer clicks on the 3D units trigger their
 * special idle animations. Start must run before Show; Show calls it itself if Unity has not done
 * so yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Many steps are scheduled with Invoke, CancelInvoke and StartCoroutine by method name, so
/// renaming ShowTitle, ShowButtons, ShowProposition, ShowSpecialRewards, ApplicationQuit or
/// PlaySpecialIdle silently breaks those calls.
/// </summary>
public class IgDemoMainMenu_Logic : MonoBehaviour
{
    /// <summary>
    /// HIDE is both the initial value and the state after Hide; the other values mark which
    /// sub-screen has replaced the menu.
    /// </summary>
    private enum State
    {
        HIDE, MAIN, OPTIONS, ACHIEVEMENTS, CREDITS, GUIDE, COMICS
    }

    /// <summary>
    /// Backing field for currentState; always change it through the property so the back-press
    /// handler stays in step with it.
    /// </summary>
    State currentStateValue = State.HIDE;
    State currentState
    {
        get
        {
            return currentStateValue;
        }
        // OnExit is registered as the back-press handler only while the state is MAIN, so pressing
        // back opens the exit dialog only on the menu itself.
        set
        {
            // Assigning the current value again returns early; without this, setting MAIN twice
            // would register OnExit twice.
            if (currentStateValue == value)
            {
                return;
            }
            // Leaving MAIN removes the handler before the new value is stored, so another screen's
            // back press does not reach OnExit.
            if (currentStateValue == State.MAIN)
            {
                IgSingletonMonoBehaviour<IgGUIManager>.i.DelPressBackDelegate(OnExit);
            }
            currentStateValue = value;
            if (currentStateValue == State.MAIN)
            {
                IgSingletonMonoBehaviour<IgGUIManager>.i.AddPressBackDelegate(OnExit);
            }
        }
    }
    [SerializeField]
    UIPanel title;

    [SerializeField]
    UIPanel[] buttonsAll;
    [SerializeField]
    UIPanel[] buttonsSteam;

    [SerializeField]
    GameObject[] premiumOnlyObjects;

    /// <summary>
    /// The button panels shown and hidden with the title always come from buttonsAll.
    /// </summary>
    UIPanel[] buttons
    {
        get
        {
            return buttonsAll;
        }
    }

    public IgGUIInputHelper playbtn;
    public IgGUIInputHelper playHSbtn;
    public IgGUIInputHelper options;

    public IgGUIInputHelper creditsBtn;
    public IgGUIInputHelper achcenter;
    public IgGUIInputHelper guide;

    public IgGUIInputHelper exitButton;


    public IgGUIInputHelper comics;

    /// <summary>
    /// Resolves to freeIconButton, so Start keeps the free icon and destroys the premium one.
    /// </summary>
    IgWWWInputHelper iconButton
    {
        get
        {
            return freeIconButton;
        }
    }
    [SerializeField]
    IgWWWInputHelper freeIconButton;
    [SerializeField]
    IgWWWInputHelper premiumIconButton;

    public SpriteText buildConfidential;
    public SpriteText buildVersion;
    public SpriteText buildVersionInfo;

    public IgPlacement[] linksPlacements;

    /// <summary>
    /// Set once the buttons are up, on a return visit, or when a tutorial launches; isIdle exposes
    /// it to other code.
    /// </summary>
    bool idleMode = false;

    public bool isIdle
    {
        get
        {
            return idleMode;
        }
    }

    /// <summary>
    /// Set to false in Start and to true by PlaySpecialIdle after the configured first unit has
    /// played. Once true, Show skips the staged title and button intro.
    /// </summary>
    [HideInInspector]
    public bool wasfirst = false;

    /// <summary>
    /// Guards Start, because Show may call it before Unity does and Unity will call it as well.
    /// </summary>
    bool wasStarted = false;

    /// <summary>
    /// Callbacks invoked when play (after any comics) or the second play button is chosen; either
    /// may be null.
    /// </summary>
    public System.Action onClickPlay;
    public System.Action onClickHS;

    public Camera CharMainCam;
    public bool MessageTest;

    public GameObject prefabAdviceMoney; //для вывода сообщений об увеличении денег
    public GameObject prefabSpecialReward; //для вывода сообщений о специальных наградах

    /// <summary>
    /// Component taken from the prefabAdviceMoney instance made in Start; later code null-checks
    /// it.
    /// </summary>
    IgMainMenuAdvice mainMenuAdvice;

    [SerializeField]
    SimpleSprite backgroundSprite;
    /// <summary>
    /// Caches the background sprite's original shared material on first use, so every later texture
    /// load starts from that same base material.
    /// </summary>
    Material backgroundSpriteMaterial;
    /// <summary>
    /// Owns the loaded background texture; OnDestroy unloads it.
    /// </summary>
    readonly IgTextureLoader backgroundTextureLoader = new IgTextureLoader();
    [SerializeField]
    SpriteText tacticsLabel;

    public GameObject debugMenuPrefab;

    /// <summary>
    /// One selectable arrangement of 3D units. unitsPlaces comes from the Inspector; panels and
    /// animations are injected by SetUnitPlaces when this place is chosen.
    /// </summary>
    [Serializable]
    public class UnitsPlace
    {
        UIPanel[] panels;
        Animation[] animations;
        [NonSerialized]
        [HideInInspector]
        public IgUnit[] unitsList;
        [SerializeField]
        GameObject[] unitsPlaces;
        public int firstUnit;
        public int idleNumberFU;
        public int probability;
        public IgDatabase.MissionPack.Ident packProp;
        GameObject layerobj;
        /// <summary>
        /// Receives the panel array chosen in SetUnitPlaces, which may already have the flame panel
        /// removed.
        /// </summary>
        public void SetPanels(UIPanel[] ps)
        {
            panels = ps;
        }
        public void SetAnimations(Animation[] anims)
        {
            animations = anims;
        }
        /// <summary>
        /// Adds an IgUnit to each place object and uses the object's name as the unit's stat id.
        /// Null slots stay null in unitsList, so every loop over it must skip nulls.
        /// </summary>
        private void CreateUnits()
        {
            unitsList = new IgUnit[unitsPlaces.Length];
            for (int i = 0; i < unitsPlaces.Length; i++)
            {
                GameObject UP = unitsPlaces[i];
                if (UP == null)
                {
                    continue;
                }
                string s = UP.name;
                unitsList[i] = UP.gameObject.AddComponent<IgUnit>();
                IgUnit un = unitsList[i];
                IgUnitDesc desc = new IgUnitDesc();
                desc.statId = s;
                un.SetDesc(desc);
                unitsList[i].SetDefaultAmmunition();
            }
        }
        /// <summary>
        /// False as soon as any allied unit listed here is not bought or its stat is locked. Units
        /// with no name, no profile entry or no stat are ignored, so a place with none of these
        /// checks failing counts as available.
        /// </summary>
        public bool isAvailable
        {
            get
            {
                foreach (GameObject UP in unitsPlaces)
                {
                    if (UP == null)
                    {
                        continue;
                    }
                    string s = UP.name;
                    if (string.IsNullOrEmpty(s))
                    {
                        continue;
                    }
                    if (!IgDatabase.IsUnitAlly(s))
                    {
                        continue;
                    }
                    IgPlayerProfile.UnitInfo i = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(s);
                    if (i == null)
                    {
                        continue;
                    }
                    if (!i.isbuy)
                    {
                        return false;
                    }
                    IgDatabase.Stat st = IgSingletonClassic<IgDatabase>.i.GetStatById(s);
                    if (st == null)
                    {
                        continue;
                    }
                    if (st.locked)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Copies the layer of the object passed to UpdateUnits onto one child object.
        /// </summary>
        void Act(GameObject obj)
        {
            obj.layer = layerobj.layer;
        }
        /// <summary>
        /// Creates units on the first call, then brings each one up to date with the player
        /// profile. A unit that is already active with a body is left alone, unless it is an ally
        /// whose profile description has changed.
        /// </summary>
        public void UpdateUnits(GameObject _layerobj)
        {
            layerobj = _layerobj;
            // unitsList is built lazily, so HideUnits and PlaySpecial see null or empty slots
            // until this has run once.
            if (unitsList == null)
            {
                CreateUnits();
            }
            foreach (IgUnit un in unitsList)
            {
                if (un == null || string.IsNullOrEmpty(un.statId))
                {
                    continue;
                }
                // Allies take their description from the profile, so upgrades bought elsewhere
                // show in the menu. Other units keep the description CreateUnits gave them.
                if (IgDatabase.IsUnitAlly(un.statId))
                {
                    IgPlayerProfile.UnitInfo i = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(un.statId);
                    if (i == null)
                    {
                        continue;
                    }
                    // Nothing to do when the description matches, the object is active and the
                    // body exists; otherwise SetDesc below rebuilds the unit.
                    if ((un.CompareDesc(i.desc) && Util.IsActiveSafe(un.gameObject))
                        && un.body != null)
                    {
                        continue;
                    }
                    un.SetDesc(i.desc);
                }
                else
                {
                    if (Util.IsActiveSafe(un.gameObject) && un.body != null)
                    {
                        continue;
                    }
                }
                // Reactivates and reinitialises the unit. It also hooks this place into the
                // animator's disableSpecialIdle and moves every child onto the camera object's
                // layer.
                Util.SetActiveRecursivelySafe(un.gameObject, true);
                un.InitComponents(false);
                if (un.animator != null)
                {
                    un.animator.disableSpecialIdle += this;
                }
                IgUtils.ForeachChildrenRecursively(un.gameObject, Act);
            }
        }
        /// <summary>
        /// Deactivates each created unit; safe to call before any units exist.
        /// </summary>
        public void HideUnits()
        {
            if (unitsList == null)
            {
                return;
            }
            foreach (IgUnit un in unitsList)
            {
                if (un != null)
                {
                    Util.SetActiveRecursivelySafe(un.gameObject, false);
                }
            }
        }
        /// <summary>
        /// Passes false for showing to the shared panel helper; immediate skips the transition.
        /// </summary>
        public void HidePanels(bool immediate)
        {
            IgGUIManager.SetStatePanels(panels, false, immediate);
        }
        public void ShowPanels(bool immediate)
        {
            IgGUIManager.SetStatePanels(panels, true, immediate);
        }
        /// <summary>
        /// Plays every non-null animation injected by SetAnimations; does nothing if none were set.
        /// </summary>
        public void PlayAnimations()
        {
            if (animations == null || animations.Length == 0)
            {
                return;
            }
            for (int i = 0; i < animations.Length; i++)
            {
                if (animations[i] != null)
                {
                    animations[i].Play();
                }
            }
        }
    }
    /// <summary>
    /// A background and colour theme for one mission pack, picked by weighted chance in
    /// GetUnitPlaceElement.
    /// </summary>
    [Serializable]
    public class PlacePanels
    {
        [Serializable]
        public class SpriteColor
        {
            public SpriteRoot sprite;
            public Color col;
            public void SetColor()
            {
                sprite.SetColor(col);
            }
        }
        [Serializable]
        public class LabelColor
        {
            public SpriteText label;
            public Color col;
            public void SetColor()
            {
                label.SetColor(col);
            }
        }
        public Color titleColorPanel;
        public string backgroundTexture;
        public UIPanel[] panels;
        public Animation[] animations;
        public IgDatabase.MissionPack.Ident packProp;
        public int probability;
        public SpriteColor[] spriteColors;
        public LabelColor[] labelColors;
        /// <summary>
        /// Applies each configured sprite and label colour, skipping null entries.
        /// </summary>
        public void SetCollors()
        {
            if (spriteColors != null && spriteColors.Length > 0)
            {
                for (int i = 0; i < spriteColors.Length; i++)
                {
                    if (spriteColors[i] == null)
                    {
                        continue;
                    }
                    spriteColors[i].SetColor();
                }
            }
            if (labelColors != null && labelColors.Length > 0)
            {
                for (int i = 0; i < labelColors.Length; i++)
                {
                    if (labelColors[i] == null)
                    {
                        continue;
                    }
                    labelColors[i].SetColor();
                }
            }
        }
    }
    /// <summary>
    /// The single place chosen in Start; Show, Hide, PlaySpecial and the idle coroutine all work on
    /// it.
    /// </summary>
    UnitsPlace unitPlaceElement;
    public UnitsPlace[] unitPlaces;
    public PlacePanels[] placePanels;

    public GameObject eldedexFlamePanel;

    public IgInvisibleControl debugControl = null;

    /// <summary>
    /// When true, unavailable buttons stay visible but disabled; when false, they are made
    /// invisible.
    /// </summary>
    public bool disable_button_mode = false;

    /// <summary>
    /// The idle coroutine waits a random time in this range (default 5 to 10 seconds) between
    /// special idles.
    /// </summary>
    public float specialIdlePauseMin = 5.0f;
    public float specialIdlePauseMax = 10.0f;
    /// <summary>
    /// Delays from Show to the title and button fade-ins. Proposition and reward popups are timed
    /// from the larger of the two.
    /// </summary>
    public float show_title_time = 3.2f;
    public float show_buttons_time = 3.6f;

    /// <summary>
    /// Wires the click handlers, removes the exit button and version labels, and picks the unit
    /// place and theme. It also prepares units and hides every panel, so Show can bring things in
    /// with its own timing.
    /// </summary>
    public void Start()
    {
        if (wasStarted)
        {
            return;
        }
        wasStarted = true;

        IgSingletonMonoBehaviourAuto<IgApp>.i.SetupListener(new Vector3(-427, 227, -51), Quaternion.identity);//HACK fixed initial pos of listener

        currentState = State.HIDE;
        options.Clicked += OptionsClick;
        playbtn.Clicked += PlayClick;
        achcenter.Clicked += AchClick;
        creditsBtn.Clicked += OnCreditsClick;
        guide.Clicked += GuideClick;
        comics.Clicked += ComicsClick;

        HideExitButton();
        SetBuildVersion();

        // Clicks that hit no UI element are passed to PlaySpecial, which raycasts them against the
        // units.
        UIManager.instance.onMissUIHit += PlaySpecial;

        GameObject adviceMoney = Util.InstantiateGameObject(prefabAdviceMoney);
        mainMenuAdvice = IgGUIManager.GetComponent<IgMainMenuAdvice>(adviceMoney);

        // Must run before the loop below, which compares each place against the chosen
        // unitPlaceElement.
        GetUnitPlaceElement();
        foreach (UnitsPlace upel in unitPlaces)
        {
            if (upel == unitPlaceElement)
            {
                // Only the chosen place gets live units, placed on the camera object's layer. The
                // others have their units hidden, and all panels are hidden immediately.
                upel.UpdateUnits(CharMainCam.gameObject);
            }
            else
            {
                upel.HideUnits();
            }
            upel.HidePanels(true);
        }

        // Without hot seat mode the second play button is destroyed and nulled; ShowButton ignores
        // a null button.
        if (IgGameMode.isHotSeatEnabled)
        {
            playHSbtn.Clicked += PlayHS;
        }
        else
        {
            Util.DestroyImmediateSafe(playHSbtn.gameObject);
            playHSbtn = null;
        }

        wasfirst = false;

        if (debugControl != null)
        {
            debugControl.controlIsEnabled = false;
            IgGUIManager.SetEnableEZGUI(debugControl.gameObject, false);
        }

        // Keeps only the button returned by iconButton; the other one is destroyed.
        if (iconButton != freeIconButton) Util.DestroyImmediateSafe(freeIconButton.gameObject);
        if (iconButton != premiumIconButton) Util.DestroyImmediateSafe(premiumIconButton.gameObject);
        {
            string iconURL = IgSingletonClassic<IgDatabase>.i.GetGeneralVariables().menuIconLinkURL;
            iconButton.URL = iconURL;
            // An empty link URL in the general variables removes the icon button entirely.
            if (String.IsNullOrEmpty(iconURL))
            {
                Util.DestroyImmediateSafe(iconButton.gameObject);
            }

            if (IgGameMode.gameMode != IgGameMode.Mode.Tactics)
            {
                IgGUIManager.SetEnableEZGUI(tacticsLabel, false);
            }
        }
    }

    /// <summary>
    /// Undoes the Start subscriptions while their owners still exist. The back handler is removed
    /// only in MAIN, because only then is it registered.
    /// </summary>
    void OnDestroy()
    {
        if (UIManager.IsInstantiated)
        {
            UIManager.instance.onMissUIHit -= PlaySpecial;
        }

        if (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated && currentState == State.MAIN)
        {
            IgSingletonMonoBehaviour<IgGUIManager>.i.DelPressBackDelegate(OnExit);
        }
        backgroundTextureLoader.Unload();
    }

    /// <summary>
    /// Enters MAIN (registering the back handler), activates the menu and shows its parts. On the
    /// first showing the intro is staged; on later ones everything returns at once.
    /// </summary>
    public void Show()
    {
        if (!wasStarted)
        {
            Start();
        }
        currentState = State.MAIN;
        Util.SetActiveSafe(gameObject, true, true);
        // With the default times the title arrives at 3.2 s and the buttons at 3.6 s. The
        // proposition follows at 4.6 s and special rewards at 5.1 s.
        if (!wasfirst)
        {
            title.DismissImmediate();
            IgGUIManager.SetStatePanels(buttons, false, true);
            Invoke("ShowTitle", show_title_time);
            Invoke("ShowButtons", show_buttons_time);
            unitPlaceElement.UpdateUnits(CharMainCam.gameObject);
            unitPlaceElement.ShowPanels(false);
            unitPlaceElement.PlayAnimations();
            ShowMainAdvice();
            float wwTime = Mathf.Max(show_title_time, show_buttons_time);
            Invoke("ShowProposition", wwTime + 1.0f);
            Invoke("ShowSpecialRewards", wwTime + 1.5f);
        }
        else
        {
            // Return path: the buttons come back straight away through ShowLocal rather than on
            // timers.
            idleMode = true;
            unitPlaceElement.UpdateUnits(CharMainCam.gameObject);
            unitPlaceElement.ShowPanels(false);
            ShowLocal();
        }
        CharMainCam.enabled = true;

        // The achievements button needs a finished first tutorial or the demo build, plus
        // achievements or challenges enabled. Guide, comics and the second play button need the
        // finished tutorial and a non-demo build. Comics also needs the comics to have been seen
        // already.
        bool showOtherButton_ = showOtherButton;
        ShowButton(achcenter, (showOtherButton_ || IgApp.isDemoVersion) &&
            (IgGameMode.isAchievementsEnabled || IgGameMode.isChallengesEnabled));
        ShowButton(guide, showOtherButton_ && !IgApp.isDemoVersion);
        ShowButton(comics, showOtherButton_ && !IgApp.isDemoVersion && !NeedShowComics());
        ShowButton(playHSbtn, showOtherButton_ && !IgApp.isDemoVersion && IgSingletonClassic<IgPlayerProfile>.i.IsFirstTutorialComplete());

        // Started by name so that ChangeState can stop it with StopCoroutine by the same name.
        StartCoroutine("PlaySpecialIdle");
        //test ammunition icons
        IgSingletonClassic<IgDatabase>.i.CheckAmmunitionIcons();
    }

    /// <summary>
    /// Sets both the look and the input flags. enableClick and Lock are always updated, whichever
    /// display mode is used.
    /// </summary>
    void ShowButton(IgGUIInputHelper button, bool b)
    {
        if (button == null) return;
        if (disable_button_mode)
        {
            button.BState = b ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED;
            button.Control.controlIsEnabled = b;
        }
        else
        {
            button.gameObject.SetRenderableRecursively(b);
        }
        button.enableClick = b;
        button.Lock = !b;
    }

    /// <summary>
    /// Full exit to HIDE: stops the idle coroutine, hides the place panels and the menu, and
    /// deactivates the units.
    /// </summary>
    public void Hide()
    {
        ChangeState(State.HIDE, true);
        unitPlaceElement.HideUnits();
        idleMode = false;
    }

    /// <summary>
    /// Hides the camera, buttons and title. An advice popup that is showing is hidden, and one
    /// still waiting for its timer is cancelled.
    /// </summary>
    void HideLocal()
    {
        CharMainCam.enabled = false;
        IgGUIManager.SetStatePanels(buttons, false, false);
        title.Dismiss();
        if (mainMenuAdvice != null)
        {
            if (mainMenuAdvice.isShow)
            {
                mainMenuAdvice.StandartHide();
            }
            else
            {
                mainMenuAdvice.CancelInvoke("StandartShow");
            }
        }
    }

    /// <summary>
    /// Return from options or achievements, whose close events are hooked to this. Units stayed
    /// visible, so only the buttons, title and popups come back.
    /// </summary>
    void ShowLocal()
    {
        currentState = State.MAIN;
        CharMainCam.enabled = true;
        IgGUIManager.SetStatePanels(buttons, true, false);
        title.BringIn();
        ShowMainAdvice();
        Invoke("ShowSpecialRewards", 1.0f);
    }

    /// <summary>
    /// The first call only sets the BLOCK_FIRST_ADVICE hint, so the advice is skipped the very
    /// first time. Later calls schedule it at show_buttons_time + 2 s (5.6 s by default).
    /// </summary>
    void ShowMainAdvice()
    {
        if (mainMenuAdvice != null && IgSingletonClassic<IgPlayerProfile>.instance.GetHint(IgPlayerProfile.TutorialHint.BLOCK_FIRST_ADVICE))
        {
            mainMenuAdvice.Invoke("StandartShow", show_buttons_time + 2.0f);
        }
        else
        {
            IgSingletonClassic<IgPlayerProfile>.instance.SetHint(IgPlayerProfile.TutorialHint.BLOCK_FIRST_ADVICE);
        }
    }

    /// <summary>
    /// Runs from a delayed Invoke, so it checks again that nothing else is pending and the menu is
    /// still in MAIN.
    /// </summary>
    void ShowSpecialRewards()
    {
        if (IgUtils.waitSystemMessage)
        {
            return;
        }
        if (currentState != State.MAIN)
        {   // если перешли с этого меню, то не показываем сообщения для первого Мена.
            return;
        }
        if (prefabSpecialReward == null)
        {
            return;
        }
        if (IgSingletonClassic<IgPlayerProfile>.i.IsFirstTutorialComplete() && !IgApp.isDemoVersion)
        {
            IgSpecialReward.ShowSpecialRewards(prefabSpecialReward);
        }
    }

    /// <summary>
    /// Runs by Invoke from Show; reaching it counts as the menu having settled.
    /// </summary>
    void ShowButtons()
    {
        IgGUIManager.SetStatePanels(buttons, true, false);
        idleMode = true;
    }

    void ShowProposition()
    {
        IgPropositionMessages.Show(this);
    }

    void ShowTitle()
    {
        title.BringIn();
    }

    /// <summary>
    /// Tints the title's bring-in fade. Only fade-alpha animations in By mode get their target
    /// colour replaced, using parallel indexes into the type and parameter arrays.
    /// </summary>
    void SetTitleAlpha(Color a)
    {
        EZTransition tr = title.GetTransition(UIPanelManager.SHOW_MODE.BringInForward);
        if (tr == null)
        {
            return;
        }
        AnimParams[] ps = tr.animParams;
        if (ps == null || ps.Length == 0)
        {
            return;
        }
        EZAnimation.ANIM_TYPE[] ts = tr.animationTypes;
        for (int i = 0; i < ps.Length; i++)
        {
            if (ts[i] != EZAnimation.ANIM_TYPE.FadeSpriteAlpha && ts[i] != EZAnimation.ANIM_TYPE.FadeTextAlpha)
            {
                continue;
            }
            if (ps[i].mode != EZAnimation.ANIM_MODE.By)
            {
                continue;
            }
            ps[i].color2 = a;
        }
    }

    /// <summary>
    /// Opens the guide only if its singleton exists, and hooks Show to its return.
    /// </summary>
    void GuideClick()
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        if (IgSingletonMonoBehaviour<IgGuideTitle>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgGuideTitle>.i.mainMenu += Show;
            ChangeState(State.GUIDE, true);
            IgSingletonMonoBehaviour<IgGuideTitle>.i.StandartShow();
        }
    }

    /// <summary>
    /// Cancels pending popups so they cannot open over the new screen, then hides the menu. Screens
    /// that cover the whole view pass hideUnits to also stop the idle coroutine and hide the place
    /// panels.
    /// </summary>
    void ChangeState(State s, bool hideUnits)
    {
        CancelInvoke("ShowProposition");
        CancelInvoke("ShowSpecialRewards");
        currentState = s;
        HideLocal();
        if (hideUnits)
        {
            StopCoroutine("PlaySpecialIdle");
            unitPlaceElement.HidePanels(false);
        }
    }

    void ComicsClick()
    {
        ShowComics(Show);
    }

    /// <summary>
    /// If comics cannot be shown (not in MAIN or no comics object), onFinish runs at once so the
    /// caller's next step still happens.
    /// </summary>
    void ShowComics(System.Action onFinish)
    {
        if (currentState != State.MAIN || !IgSingletonMonoBehaviour<IgComics>.isInstantiated)
        {
            if (onFinish != null)
            {
                onFinish();
            }
            return;
        }
        // The hint is set before the pages open, so NeedShowComics returns false from now on and
        // the comics button can be shown.
        IgSingletonClassic<IgPlayerProfile>.i.SetHint(IgPlayerProfile.TutorialHint.SHOWN_TUTORIAL_COMICS);
        ChangeState(State.COMICS, true);
        IgSingletonMonoBehaviour<IgComics>.i.ShowPages(new string[] { "page1", "page2", "page3" }, onFinish);
    }

    /// <summary>
    /// Demo builds always start the tutorial. Otherwise play proceeds if the tutorial pack is
    /// complete or its first mission was played; a new player sees the comics, then the tutorial.
    /// </summary>
    void PlayClick()
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        if (IgApp.isDemoVersion)
        {
            StartTutorial();
            return;
        }
        if (IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackGeneralCompleted(IgDatabase.MissionPack.Ident.TUTOR))
        {
            ProcessPlayClick();
            return;
        }
        IgDatabase.MissionPack mp = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
        if (mp != null && mp.missions_single.Length >= 0 && IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPlayed(mp.missions_single[0].ident))
        {
            ProcessPlayClick();
            return;
        }
        ShowComics(StartTutorial);
    }

    void PlayHS()
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        if (onClickHS != null)
        {
            onClickHS();
        }
    }

    void MBUTest()
    {
        IgSingletonMonoBehaviour<IgMessageBoxDialog>.instance.ShowInfoRegim(null, new string[] { "UPD_1_01" });
    }

    /// <summary>
    /// Shows the comics first when required and passes onClickPlay through as the finish callback,
    /// so play continues after the last page.
    /// </summary>
    void ProcessPlayClick()
    {
        if (NeedShowComics())
        {
            ShowComics(onClickPlay);
            return;
        }
        if (onClickPlay != null)
        {
            onClickPlay();
        }
    }

    /// <summary>
    /// True only in Steam mode and only until the comics hint has been set by ShowComics.
    /// </summary>
    static bool NeedShowComics()
    {
        return IgGameMode.gameMode == IgGameMode.Mode.Steam &&
            !IgSingletonClassic<IgPlayerProfile>.i.GetHint(IgPlayerProfile.TutorialHint.SHOWN_TUTORIAL_COMICS);
    }

    /// <summary>
    /// Loads the first mission of the tutorial pack and copies its team list into the player
    /// profile before SetupTeam.
    /// </summary>
    void StartTutorial()
    {
        IgStatistics.PlayTutorial(true);
        IgDatabase.MissionPack mp = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
        int index = 0;
        IgMissionParameters parameters = new IgMissionParameters();
        parameters.mission = mp.missions_single[index];
        IgSingletonClassic<IgPlayerProfile>.instance.team = IgUtils.ArrayClone(parameters.mission.teamList);
        parameters.SetupTeam();
        idleMode = true;
        IgMissionLoader.LoadMission(parameters);
    }

    /// <summary>
    /// Units stay visible behind the options screen, whose onClose brings the buttons back through
    /// ShowLocal.
    /// </summary>
    void OptionsClick()
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        if (IgSingletonMonoBehaviour<IgOptionsMenu>.isInstantiated)
        {
            ChangeState(State.OPTIONS, false);
            IgSingletonMonoBehaviour<IgOptionsMenu>.instance.onClose += ShowLocal;
            IgSingletonMonoBehaviour<IgOptionsMenu>.instance.ShowOptions();
        }
    }

    /// <summary>
    /// Works like OptionsClick, using the achievement center's onHide to return through ShowLocal.
    /// </summary>
    void AchClick()
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        if (IgSingletonMonoBehaviour<IgAchievementCenter>.isInstantiated)
        {
            ChangeState(State.ACHIEVEMENTS, false);
            IgSingletonMonoBehaviour<IgAchievementCenter>.instance.onHide += ShowLocal;
            IgSingletonMonoBehaviour<IgAchievementCenter>.instance.ShowAchievementCenter();
        }
    }

    /// <summary>
    /// Loops for as long as it runs. The first pass plays the configured first unit with its idle
    /// number, and every later pass plays a random unit.
    /// </summary>
    IEnumerator PlaySpecialIdle()
    {
        yield return new WaitForSeconds(0.001f);
        int index = 0;
        while (true)
        {
            int specialIdleNumber = 0;
            // The first-unit step happens once per session, because wasfirst stays true and Start
            // is guarded by wasStarted.
            if (!wasfirst && unitPlaceElement.firstUnit >= 0 &&
                unitPlaceElement.firstUnit < unitPlaceElement.unitsList.Length)
            {
                index = unitPlaceElement.firstUnit;
                specialIdleNumber = unitPlaceElement.idleNumberFU;
                wasfirst = true;
            }
            else
            {
                // Picks from one fewer slot and shifts the result past the previous index, so the
                // same unit is not chosen twice in a row. With 4 units and index 2, a draw of 0 to
                // 2 maps to 0, 1 or 3.
                int newIndex = UnityEngine.Random.Range(0, unitPlaceElement.unitsList.Length - 1);
                if (newIndex >= index)
                {
                    index = newIndex + 1;
                }
                else
                {
                    index = newIndex;
                }
                // The integer Range excludes its upper bound, so this yields idle 0 or 1.
                specialIdleNumber = UnityEngine.Random.Range(0, 2);
            }
            IgUnit u = unitPlaceElement.unitsList[index];
            if (u.animator != null && !u.animator.IsPlayingSpecialIdle())
            {
                u.animator.PlaySpecialIdle(specialIdleNumber);
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(specialIdlePauseMin, specialIdlePauseMax));
        }
    }

    /// <summary>
    /// Handles taps on the 3D scene that missed every UI control. The first unit whose collider the
    /// ray hits gets an animation, and the method returns even if that unit was already busy.
    /// </summary>
    void PlaySpecial(POINTER_INFO ptr)
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        // Ignores taps seen through any camera other than the menu's character camera.
        if (CharMainCam != ptr.camera)
        {
            return;
        }
        RaycastHit hit;
        for (int i = 0; i < unitPlaceElement.unitsList.Length; i++)
        {
            IgUnit u = unitPlaceElement.unitsList[i];
            if (u.body == null)
            {
                continue;
            }
            if (u.animator == null)
            {
                continue;
            }
            if (u.body.collider.Raycast(ptr.ray, out hit, float.PositiveInfinity))
            {
                if (!u.animator.IsPlayingSpecialIdle())
                {
                    if (IgDatabase.IsUnitAlly(u.statId))
                    {
                        int n;
                        switch (u.statId)
                        {
                            // Range(0, 3) gives 0, 1 or 2: 0 and 1 play that special idle, and 2
                            // plays a SecondaryB attack instead.
                            case "CHA_Scout_2":
                                n = UnityEngine.Random.Range(0, 3);
                                if (!u.animator.IsPlayingSpecialIdle())
                                {
                                    if (n < 2)
                                    {
                                        u.animator.PlaySpecialIdle(n);
                                    }
                                    else
                                    {
                                        u.animator.Attack(IgSkill.Type.SecondaryB, string.Empty);
                                    }
                                }
                                break;
                            default:
                                u.animator.PlaySpecialIdle(-1);
                                break;
                        }
                    }
                    else
                    {
                        u.animator.PlayRandomSpecialIdle();
                    }
                }
                return;
            }
        }
    }

    /// <summary>
    /// Removes the version and confidential labels and fills only the info label from the build
    /// settings.
    /// </summary>
    void SetBuildVersion()
    {
        Destroy(buildVersion.gameObject);
        Destroy(buildConfidential.gameObject);
        buildVersionInfo.Text = IgBuildSettings.buildVersionInfo;
    }

    /// <summary>
    /// Credits cover the menu, so units are hidden, and closing the credits calls Show for the
    /// return path.
    /// </summary>
    void OnCreditsClick()
    {
        if (currentState != State.MAIN)
        {
            return;
        }
        if (IgSingletonMonoBehaviour<IgCredits>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgCredits>.instance.HideCreditsCallBack += Show;
            ChangeState(State.CREDITS, true);
            ShowCredits();
        }
    }

    void ShowCredits()
    {
        IgSingletonMonoBehaviour<IgCredits>.instance.ShowCredits();
    }

    /// <summary>
    /// Confirms quitting. On yes, the button's handlers are cleared and clicks disabled so it
    /// cannot fire again, and the quit follows 0.4 s later.
    /// </summary>
    void OnExitClick()
    {
        IgSingletonMonoBehaviour<IgMessageBoxDialog>.instance.ShowYesNo(new IgLocString(IgLocTag.GUI_EXIT_TEXT),
            delegate
            {
                if (exitButton != null)
                {
                    exitButton.Clicked = null;
                    exitButton.enableClick = false;
                }
                Invoke("ApplicationQuit", 0.4f);
            }, null);
    }

	void ApplicationQuit()
	{
		IgSingletonMonoBehaviourAuto<IgApp>.i.Quit();
	}

    /// <summary>
    /// Gathers the available unit places for the current pack and always adds unitPlaces[0] as a
    /// fallback. One is then picked by index from their probability values. A theme is picked the
    /// same way among placePanels of that pack, with a negative index treated as 0.
    /// </summary>
    void GetUnitPlaceElement()
    {
        IgDatabase.MissionPack.Ident ipack = GetNowPackIdent();
        List<UnitsPlace> lists = new List<UnitsPlace>(unitPlaces.Length);

        foreach (UnitsPlace upel in unitPlaces)
        {
            if (upel.isAvailable && ipack == upel.packProp)
            {
                lists.Add(upel);
            }
        }

        UnitsPlace oldPlace = unitPlaces[0];
        if (!lists.Contains(oldPlace))
        {
            lists.Add(oldPlace);
        }

        if (lists.Count == 0)
        {
            foreach (UnitsPlace upel in unitPlaces)
            {
                if (upel.isAvailable && !lists.Contains(upel))
                {
                    lists.Add(upel);
                }
            }
        }

        if (lists.Count == 0)
        {
            lists.Add(unitPlaces[0]);
        }

        unitPlaceElement = lists[IgMath.RandomItem(lists.Select(x => x.probability).ToList())];
        List<PlacePanels> panes = placePanels.Where(x => x.packProp == ipack).ToList();
        int indx = IgMath.RandomItem(panes.Select(x => x.probability).ToList());
        if (indx < 0)
        {
            indx = 0;
        }
        // When the index is not within the filtered pack themes, it is used to index the full
        // placePanels array instead.
        SetUnitPlaces(indx < panes.Count ? panes[indx] : placePanels[indx]);
    }

    /// <summary>
    /// Gives the chosen unit place its panels and animations, then applies the theme's colours to
    /// sprites, labels, the title fade and the advice text. It also loads the background texture
    /// from the MenuBackground folder.
    /// </summary>
    void SetUnitPlaces(PlacePanels panel)
    {
        Animation[] anims = IgUtils.ArrayClone(panel.animations);
        UIPanel[] panes = IgUtils.ArrayClone(panel.panels);
        // For the ELDEDEX pack, the flame panel and its animation are removed until mission
        // eldedex_p8 is complete.
        if (panel.packProp == IgDatabase.MissionPack.Ident.ELDEDEX && !IgSingletonClassic<IgPlayerProfile>.i.IsMissionComplete("eldedex_p8"))
        {
            IgUtils.ArrayRemoveIf(ref anims, i => i.gameObject == eldedexFlamePanel);
            IgUtils.ArrayRemoveIf(ref panes, i => i.gameObject == eldedexFlamePanel);
        }
        unitPlaceElement.SetAnimations(anims);
        unitPlaceElement.SetPanels(panes);
        panel.SetCollors();
        SetTitleAlpha(panel.titleColorPanel);
        if (mainMenuAdvice != null)
        {
            mainMenuAdvice.textColor = panel.titleColorPanel;
        }
        if (backgroundSpriteMaterial == null) backgroundSpriteMaterial = backgroundSprite.renderer.sharedMaterial;
        backgroundSprite.SetMaterial(
            backgroundTextureLoader.Load(backgroundSpriteMaterial, "MenuBackground/" + panel.backgroundTexture));
    }

    /// <summary>
    /// Uses the pack of the mission currently loaded, then the pack of the profile's last mission,
    /// then falls back to TUTOR.
    /// </summary>
    IgDatabase.MissionPack.Ident GetNowPackIdent()
    {
        if (IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null && IgMissionLoader.Parameters.mission.pack != null)
        {
            return IgMissionLoader.Parameters.mission.pack.ident;
        }
        IgDatabase.Mission mn = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(IgSingletonClassic<IgPlayerProfile>.instance.lastMission);
        if (mn != null && mn.pack != null)
        {
            return mn.pack.ident;
        }
        return IgDatabase.MissionPack.Ident.TUTOR;
    }

    /// <summary>
    /// Refreshes the units from the profile, then closes whichever of options, achievements or
    /// credits is open. Other states only get the refresh.
    /// </summary>
    public void ReturnToMainState()
    {
        unitPlaceElement.UpdateUnits(CharMainCam.gameObject);
        switch (currentState)
        {
            case State.OPTIONS:
                IgSingletonMonoBehaviour<IgOptionsMenu>.instance.HideOptions();
                break;
            case State.ACHIEVEMENTS:
                IgSingletonMonoBehaviour<IgAchievementCenter>.instance.HideAchievementCenter();
                break;
            case State.CREDITS:
                IgSingletonMonoBehaviour<IgCredits>.instance.HideCredits();
                break;
        }
    }

    bool showOtherButton
    {
        get
        {
            return IgSingletonClassic<IgPlayerProfile>.i.IsFirstTutorialComplete();
        }
    }

    /// <summary>
    /// Closes the gap left by the exit button before destroying it. With a button width of 100 and
    /// Xalign 200, the shift is 200 - 50 - 10 = 140, subtracted from each link placement's Xalign.
    /// </summary>
    void HideExitButton()
    {
        float exitWidth = exitButton.GetComponent<UIButton>().width * 0.5f;
        IgPlacement place = exitButton.GetComponent<IgPlacement>();
        float srel = (place.Xalign - exitWidth - 10.0f) * 1.0f;
        foreach (var place_ in linksPlacements)
        {
            if (place_ != null) place_.Xalign -= srel;
        }

        Destroy(exitButton.gameObject);
        exitButton = null;
    }

    /// <summary>
    /// Back-press handler registered only in MAIN. It opens a yes/no box whose yes calls
    /// ApplicationQuit, and it reports true to the caller.
    /// </summary>
    bool OnExit()
    {
        string title = string.Empty;
        string text = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_EXIT_TEXT);
        string buttonYesText = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_DIALOG_YES);
        string buttonNoText = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_DIALOG_NO);
        IgUtils.SystemMessageBoxYesNo(
            title, text, buttonYesText, buttonNoText, ApplicationQuit, null, this);
        return true;
    }
}
