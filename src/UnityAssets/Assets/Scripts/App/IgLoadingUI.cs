/*
 * Runs a loading screen that survives scene loads and shows a progress bar, tips, and optional
 * prompts: difficulty choice, tap to continue, bundle download, and a game-data error. BringIn
 * mutes sound effects, resets the bar and turns on the own camera, then brings in the panels at
 * the end of the frame; onBroughtIn fires once all of them report. Update moves the bar toward the
 * progress of the operation passed to Setup. Dismiss animates out every active panel and counts
 * the replies; the last one clears isActive, fires onDismissed and tears down the camera, art
 * texture, statistics event and FPS lock. Art mode swaps the plain back panel for full-screen art,
 * changing its texture from Resources on a timer.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class IgLoadingUI : IgSingletonMonoBehaviour<IgLoadingUI> {

    //-----------------------------------------------------------------------------------------------
    public event Action onBroughtIn;
    /// <summary>
    /// Both events are one-shot: OnBroughtIn and OnDismissed set them to null after invoking, so
    /// listeners must subscribe again for each show or hide.
    /// </summary>
    public event Action onDismissed;

    /// <summary>
    /// Awake sets this to true, so a BringIn made before the first Dismiss has finished returns
    /// early.
    /// </summary>
    public bool isActive { get; private set; }
    /// <summary>
    /// True while any panel started by BringInPanels or DismissPanels(params) has not yet reported
    /// back.
    /// </summary>
    public bool isTransition {
        get { return transitionInCounter != 0 || transitionOutCounter != 0; }
    }

    /// <summary>
    /// When the base singleton setup returns false, none of the setup below runs and false is
    /// passed on.
    /// </summary>
    public override bool Awake() {
        if (base.Awake() == false) {
            return false;
        }
        
        Util.DontDestroyOnLoad(gameObject);

        // The material is cloned so LoadArtTexture can set mainTexture without changing the shared
        // asset; OnDestroy destroys the clone.
        artMaterialClone = new Material(artSprite.renderer.sharedMaterial);
        artSprite.renderer.sharedMaterial = artMaterialClone;

        isActive = true;

        transform.parent = null;

        transform.position = new Vector3(10000.0f, 10000.0f, 10000.0f);

        // With type None and includeHelp false, only tipsText is shown; the skills and items
        // balloons are hidden and tipsHelpText is left as it is.
        ActivateTips(IgGameTips.Type.None, false);

        //---
        ClockMode(true);

        return true;
    }
    
    /// <summary>
    /// Releases any art texture loaded through Resources, then destroys the material clone made in
    /// Awake.
    /// </summary>
    public override void OnDestroy() {
        base.OnDestroy();

        UnloadArtTexture();

        IgUtils.SafeDestroyImmediate(ref artMaterialClone);
    }
    
    //-----------------------------------------------------------------------------------------------
    public UIProgressBar progress;
    public GameObject    logo;
    public GameObject    artLogo;

    public UIPanel            panel;
    public IgFullscreenPanel  back;
    public UIPanel            difficulty;
    public UIPanel            difficultyLabel;
    public UIPanel            tapToContinue;
    public UIPanel            rotateCamera;
    public SpriteText         rotateCameraText;
    public UIPanel            errorGameData;
    public UIPanel            newHintPanel;

    public UIPanel bundleLoadingPanel;
    public GameObject    cachingMark;

    public IgLocalized tipsHelpText;

    public IgSpeechBalloon tipsText;
    public IgSpeechBalloon skillsTipsText;
    public IgSpeechBalloon itemsTipsText;
    public SimpleSprite    tipsIcon;
    public SimpleSprite[]  skillsTipsIcons;

    public AudioSource sound;
    
    public Camera selfCamera;
    //-----------------------------------------------------------------------------------------------
    [SerializeField] private SimpleSprite artSprite;
    [SerializeField] private SimpleSprite artBackground;
    [SerializeField] private UIPanel      artPanel;
    [SerializeField] private UIPanel      artBackgroundPanel;

    /// <summary>
    /// Seconds between texture changes in SwitchArtTextures.
    /// </summary>
    [SerializeField] private float    artSwitchPeriod = 10.0f;
    /// <summary>
    /// Names of textures under Resources/LoadingBackgrounds; LoadArtTexture wraps currentArtSprite
    /// back to 0 when it passes the end.
    /// </summary>
    [SerializeField] private string[] artTextures;
    
    int currentArtSprite = 0;
    /// <summary>
    /// Selects which back panels GetBackPanels returns and whether the plain logo or the art logo
    /// is shown.
    /// </summary>
    bool artMode = false;
    
    Material artMaterialClone;
    Texture  artTexture;
    //-----------------------------------------------------------------------------------------------
    public UIButton[]     diffBtns    = new UIButton    [IgMissionDifficultyIndex.Count];
    public GameObject[]   diffBullets = new GameObject  [IgMissionDifficultyIndex.Count];
    bool[]                avlblDiffs  = new bool        [IgMissionDifficultyIndex.Count];
    public IgAutoSetupIcon[] completeIcons = new IgAutoSetupIcon[IgMissionDifficultyIndex.Count];
    public GameObject[]   rewards     = new GameObject  [IgMissionDifficultyIndex.Count];
    //-----------------------------------------------------------------------------------------------
    
    [SerializeField] private SpriteText bundleLoadingButtonLabel;
    [SerializeField] private SpriteText bundleLoadingError;
    [SerializeField] private IgGUIInputHelper bundleLoadingButton;
    /// <summary>
    /// Invoked on every click and kept, so it can fire repeatedly; DismissPanels() and Dismiss set
    /// it to null.
    /// </summary>
    Action onBundleLoadingButton = null;
    
    [SerializeField] private IgGUIInputHelper errorGameDataButton;
    /// <summary>
    /// Cleared after it runs once, in the handler OnRetryBundleLoadingButton attaches to
    /// errorGameData.onDismissed.
    /// </summary>
    Action onRetryBundleLoadingButton = null;
    //-----------------------------------------------------------------------------------------------
    [SerializeField] private GameObject[] premiumOnlyObjects;

    [SerializeField] private SpriteText tacticsLabel;
    //-----------------------------------------------------------------------------------------------    

    bool wasStarted;
    /// <summary>
    /// Highest rise of the bar per second; with 2.0 and a frame of 0.016 s, the bar climbs at most
    /// 0.032 per frame.
    /// </summary>
    public float speed = 2.0f;

    IgProgress operation;
    /// <summary>
    /// Target value that Update moves progress.Value toward; it becomes 1 when the operation
    /// reports done.
    /// </summary>
    float opProgress;
    
    /// <summary>
    /// Number of panels still expected to report brought in or dismissed; the callbacks act when
    /// the count reaches zero.
    /// </summary>
    int transitionInCounter;
    int transitionOutCounter;

    Action<IgMissionDifficulty> onDifficulty;
    Action onContinue;

    IgGameTips[] currentTips;
    /// <summary>
    /// Index into currentTips of the tip on screen, or -1 when there is none.
    /// </summary>
    int          currentHint = -1;

    /// <summary>
    /// Set by PlaceNewHintButton; true only when the next-hint button would land above the bottom
    /// of the screen.
    /// </summary>
    bool canShowNewHintButton = false;

    /// <summary>
    /// Kept so SwitchArtMode can reapply logo and progress visibility after it changes the mode.
    /// </summary>
    bool          isProgressVisible = true;
    bool          isLogoVisible     = true;
    //-----------------------------------------------------------------------------------------------

    public void ClockMode(bool show) {
    }

    /// <summary>
    /// BringIn and SwitchArtMode call Start directly, so the wasStarted guard stops a second call
    /// from adding the Clicked handlers twice.
    /// </summary>
    void Start() {
        if (wasStarted == true) {
            return;
        }

        wasStarted = true;

        //---
        bundleLoadingButton.Clicked += OnBundleLoadingButton;
        // SetupBundleLoadingButton turns Tap back on only for a non-empty tag other than the pause
        // tag.
        bundleLoadingButton.Tap = false;

        errorGameDataButton.Clicked += OnRetryBundleLoadingButton;
        errorGameDataButton.Tap = false;

        //---
        if (EZAnimator.Exists() == true) {
            // Stops any EZAnimator animation running on the two buttons, but only when an
            // EZAnimator instance exists.
            EZAnimator.instance.Stop(bundleLoadingButton.gameObject);
            EZAnimator.instance.Stop(errorGameDataButton.gameObject);
        }
        
        //---
        IgUIUtils.StartSprites(gameObject, selfCamera);
        
        //---
        DismissPanels();

        // Because Awake leaves the screen active, an enabled camera at start means the progress
        // bar and logo should show at once.
        if (selfCamera.enabled) {
            SetProgressVisible(true, true);
        }
    }

    /// <summary>
    /// Example: with startValue 0.3 the bar and target start at 0.3 and op is wrapped by
    /// IgProgressRange with bounds 0.3 and 1. With a null op the target stays at startValue.
    /// BringIn sets the bar and target to 0, so a Setup made before BringIn loses its start value.
    /// </summary>
    public void Setup(IgProgress op, float startValue) {
        progress.Value = startValue;
        opProgress     = startValue;
        operation      = op;
        if (operation != null && startValue > 0.0f) {
            operation = new IgProgressRange(operation, startValue, 1.0f);
        }
    }

    public void SetCaching(bool cachingMode) {
        if (cachingMark != null) {
            cachingMark.SetRenderableRecursively(cachingMode);
        }
    }

    /// <summary>
    /// Does nothing while the screen is active; Dismiss must finish, through OnDismissed, before
    /// the screen can be brought in again.
    /// </summary>
    public void BringIn(IgGameTips[] _tips) {
        if (isActive == true) {
            return;
        }

        Start();
        
        // Sound effects are stopped and muted for the whole loading time; Dismiss restores the
        // volume from the game options.
        IgSingletonMonoBehaviourAuto<IgAudioManager>.i.StopSfxSounds();
        IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.setSfxVolume(0);

        isActive = true;
        
        SwitchCamera(true);
        
        progress.Value = 0.0f;
        opProgress     = 0.0f;
        
        ActivateTips(IgGameTips.Type.None, false);

        tipsIcon.SetRenderableRecursively(false);
        
        SetProgressVisible(true, true);

        ClockMode(true);
        
        // The panels are brought in from a coroutine that first waits for the end of the frame.
        StartCoroutine(BringInInvoke(_tips));

        // Ended by EventEnd in OnDismissed once the last panel is gone.
        IgStatistics.EventBgn("GUI Loading");
        
        // exclude control gameOptions.controlFPS setting
        IgSingletonClassic<IgGameOptions>.i.lockControlFPS.Lock(this);
    }
    
    /// <summary>
    /// Hides every overlay panel at once, with no callbacks or counters, and drops both button
    /// callbacks; the main panel and back panels are not touched.
    /// </summary>
    void DismissPanels() {
        artPanel          .DismissImmediate();
        artBackgroundPanel.DismissImmediate();
    
        difficulty       .DismissImmediate();
        difficultyLabel  .DismissImmediate();
        tapToContinue    .DismissImmediate();
        newHintPanel     .DismissImmediate();
        errorGameData    .DismissImmediate();
        bundleLoadingPanel.DismissImmediate();
        
        onBundleLoadingButton = null;
        onRetryBundleLoadingButton = null;
        
        rotateCamera     .DismissImmediate();
    }

    /// <summary>
    /// Runs one frame-end after BringIn. The tips are set here, then the back panels for the
    /// current mode go through BringInPanels: three panels in art mode, two otherwise.
    /// </summary>
    IEnumerator BringInInvoke(IgGameTips[] _tips) {
        yield return new WaitForEndOfFrame();
        
        SetTips(_tips);

        if (artMode) {
            LoadArtTexture();
            StartCoroutine("SwitchArtTextures");

            BringInPanels(panel, artPanel, artBackgroundPanel);
        } else {
            BringInPanels(panel, back);
        }
    }

    /// <summary>
    /// Shows or hides panels with no counters and no callbacks; SwitchArtMode uses it to swap back
    /// panels while the screen is up.
    /// </summary>
    void ChangePanels(bool show, bool immediate, params UIPanel[] panels) {
        foreach (UIPanel panel in panels) {
            if (show) {
                if (!immediate) panel.BringIn();
                else            panel.BringInImmediate();
            } else {
                if (!immediate) panel.Dismiss();
                else            panel.DismissImmediate();
            }
        }
    }
    
    /// <summary>
    /// Example: in art mode three panels are passed, so transitionInCounter is 3 and onBroughtIn
    /// fires on the third reply.
    /// </summary>
    void BringInPanels(params UIPanel[] panels) {
        transitionInCounter = panels.Length;
        foreach (UIPanel panel in panels) {
            panel.onBroughtIn += OnBroughtIn;
            panel.BringIn();
        }
    }
    
    /// <summary>
    /// All active panels are counted before any Dismiss call so that a panel reporting at once
    /// cannot drive the counter to zero early. When no panel is active the counter stays 0 and
    /// OnDismissed never runs, so isActive stays true.
    /// </summary>
    void DismissPanels(params UIPanel[] panels) {
        transitionOutCounter = 0;
        
        foreach (UIPanel panel in panels) {
            if (panel.gameObject.IsActiveSafe() == true) {
                transitionOutCounter++;
            }
        }
        
        foreach (UIPanel panel in panels) {
            if (panel.gameObject.IsActiveSafe() == true) {
                panel.onDismissed += OnDismissed;
                panel.Dismiss();
            }
        }
    }

    public void SetOneTips(IgGameTips _tips) {
        SetTips(new IgGameTips[] { _tips });
    }
    
    /// <summary>
    /// Ignored when the screen is inactive. A list whose first tip is of type Skills always shows
    /// index 0; otherwise RandomItem picks the index. A null or empty list sets the index to -1 and
    /// shows the no-tip layout.
    /// </summary>
    public void SetTips(IgGameTips[] _tips) {
        if (isActive == false) {
            return;
        }

        currentTips = _tips;
        if (currentTips != null && currentTips.Length > 0) {
            if (currentTips[0].type == IgGameTips.Type.Skills) {
                currentHint = 0;
            } else {
                currentHint = IgMath.RandomItem(currentTips);
            }
            SetOneHint(currentTips[currentHint]);
        } else {
            currentHint = -1;
            SetOneHint(null);
        }
    }

    /// <summary>
    /// The icon shows only when asked, the id is non-empty and the icons manager exists; in any
    /// other case it is hidden.
    /// </summary>
    void SetTipsIcon(bool show, string id) {
        if (show == true && string.IsNullOrEmpty(id) == false && IgSingletonMonoBehaviour<IgIconsManager>.isInstantiated) {
            tipsIcon.SetRenderableRecursively(true);
            IgIconDesc icon = IgSingletonMonoBehaviour<IgIconsManager>.i.GetIcon(id, false);
            IgIconsTools.SetupIcon(tipsIcon, icon);
        } else {
            tipsIcon.SetRenderableRecursively(false);
        }
    }

    /// <summary>
    /// Big and Small set tipsText the same way, but ActivateTips leaves tipsText visible only for
    /// None and Big. After any tip, the next-hint button is moved under the new text.
    /// </summary>
    void SetOneHint(IgGameTips _tips) {
        if (_tips != null) {
            ActivateTips(_tips.type, true);
            switch (_tips.type) {
            case IgGameTips.Type.Big:
            tipsText.text = IgSingletonClassic<IgLocalization>.i.GetString(_tips.id);
            SetTipsIcon(true, _tips.icon);
            break;
            case IgGameTips.Type.Small:
            tipsText.text = IgSingletonClassic<IgLocalization>.i.GetString(_tips.id);
            SetTipsIcon(true, _tips.icon);
            break;
            case IgGameTips.Type.Skills:
            // Sets the skills balloon again with its own current text; the tip's id is not used.
            skillsTipsText.SetText(skillsTipsText.text);
            
            int i = 0;
            // Fills icons in order from SelectSkillIcons; example: with four icon slots and two
            // ids returned, slots 0 and 1 get icons and the loop below hides slots 2 and 3.
            foreach (string icon in IgSingletonClassic<IgGameTipsManager>.i.SelectSkillIcons(skillsTipsIcons.Length)) { 
                IgIconsTools.SetupIcon(skillsTipsIcons[i++], IgSingletonMonoBehaviour<IgIconsManager>.i.GetIcon(icon, false));
            }
            
            while (i < skillsTipsIcons.Length) {
                skillsTipsIcons[i++].SetRenderableRecursively(false);
            }
            break;
            case IgGameTips.Type.Items:
            itemsTipsText.SetText(itemsTipsText.text);
            break;
            }
            PlaceNewHintButton();
        } else {
            ActivateTips(IgGameTips.Type.None, true);
        }
    }

    /// <summary>
    /// Visibility by type: None shows tipsText and help, Big shows tipsText, Skills shows the
    /// skills balloon, Items shows the items balloon and help. Small shows none of these. Help
    /// changes only when includeHelp is true.
    /// </summary>
    void ActivateTips(IgGameTips.Type type, bool includeHelp) {
        tipsText      .SetRenderableRecursively(type == IgGameTips.Type.None || type == IgGameTips.Type.Big);

        if (includeHelp) {
            tipsHelpText  .SetRenderableRecursively(type == IgGameTips.Type.None || type == IgGameTips.Type.Items);
        }

        skillsTipsText.SetRenderableRecursively(type == IgGameTips.Type.Skills);
        itemsTipsText .SetRenderableRecursively(type == IgGameTips.Type.Items);
    }

    //-----------------------------------------------------------------------------------------------
    public void SetProgressVisible(bool v, bool vlogo) {
        // Stored before use so SwitchArtMode can apply the same flags after it changes the mode.
        isProgressVisible = v;
        isLogoVisible     = vlogo;

        progress.SetRenderableRecursively(isProgressVisible);
        // The plain logo and tactics label show only outside art mode, the art logo only in art
        // mode; the tactics label also needs the Tactics game mode.
        logo    .SetRenderableRecursively(artMode == false && isLogoVisible);
        
        if (tacticsLabel != null) {
            tacticsLabel.gameObject.SetRenderableRecursively(artMode == false && isLogoVisible == true && IgGameMode.gameMode == IgGameMode.Mode.Tactics);
        }
        
        artLogo .SetRenderableRecursively(artMode == true  && isLogoVisible);
    }

    public void ShowTapToContinue(Action _btnHandler) {
        if (isActive == false) {
            return;
        }

        // OnContinue invokes this handler once, clears it and then dismisses the screen.
        onContinue = _btnHandler;

        EnableUICamera();
        
        SetProgressVisible(false, false);
        
        tapToContinue.BringIn();
        
        PlaySound();

        // A skills tip is removed from the list before the next-hint button is offered, so the
        // button cycles only the other tips.
        SkipSkillsHint();
        ShowNewHintButton();

        ClockMode(false);
    }

    /// <summary>
    /// Shown only when a camera singleton exists and allows user rotation.
    /// </summary>
    public void ShowCameraRotateInfo() {
        IgCamera igCamera = IgSingletonMonoBehaviour<IgCamera>.instance;
        if (igCamera == null || igCamera.userRotation == false) {
            return;
        }

        IgLocalizationTag tag = IgLocTag.GUI_POSSIBLE_CAMERA_ROTATE;
        string text = IgSingletonClassic<IgLocalization>.i.GetString(tag);

        IgInputManagerAbstract.InputKeyInfo[] infos = IgSingletonClassic<IgInputManager>.i.GetKeysInfo();
        string leftKey  = System.Array.Find(infos, x => x.id == "Camera Rotate Left" ).key;
        string rightKey = System.Array.Find(infos, x => x.id == "Camera Rotate Right").key;
        string mouse    = System.Array.Find(infos, x => x.id == "Camera Rotate Mouse").key;

        // The localized text is filled with the left key, right key and mouse binding as arguments
        // 0, 1 and 2.
        text = string.Format(text, leftKey, rightKey, mouse);

        rotateCameraText.Text = text;
        rotateCamera.BringIn();
    }

    /// <summary>
    /// Takes the bottom centre of the tipsText mesh in world space, keeps the panel's own x and z,
    /// and moves it 57.5 units lower. It then projects a point 27.5 units below that; the button
    /// may show only if that point has a screen y above 0.
    /// </summary>
    void PlaceNewHintButton() {
        Vector2 n = tipsText.GetMeshCenter() + new Vector2(0.0f, -tipsText.GetMeshSize().y * 0.5f);
        Vector3 p = tipsText.transform.TransformPoint(new Vector3(n.x, n.y, 0.0f));
        p.x = newHintPanel.transform.position.x;
        p.z = newHintPanel.transform.position.z;
        
        newHintPanel.transform.position = p + new Vector3(0, -57.5f, 0);
        
        canShowNewHintButton = false;
        if (selfCamera != null) {
            Vector3 sp = selfCamera.WorldToScreenPoint(newHintPanel.transform.position + new Vector3(0, -27.5f, 0));
            canShowNewHintButton = (sp.y > 0.0f);
        }
    }
    
    /// <summary>
    /// All of these must hold: active screen, button fits on screen, tipsText rendered, at least
    /// two tips and a current hint.
    /// </summary>
    void ShowNewHintButton() {
        if (isActive == false) {
            return;
        }

        if (canShowNewHintButton == false) {
            return;
        }

        if (tipsText.renderer.enabled == false) {
            return;
        }

        if (currentTips == null || currentTips.Length < 2 || currentHint < 0) {
            return;
        }

        EnableUICamera();
        
        SetProgressVisible(false, false);
    
        newHintPanel.BringIn();
    }

    /// <summary>
    /// Plays the click sound and shows a tip other than the current one.
    /// </summary>
    void OnNewHint() {
        PlaySound();
        ShowNewHint();
    }

    /// <summary>
    /// Removes the current Skills tip from currentTips for good and picks another; with currentHint
    /// at -1 the exclusion passed to RandomExcept matches no index.
    /// </summary>
    void SkipSkillsHint() {
        if (currentHint >= 0 && currentTips[currentHint].type == IgGameTips.Type.Skills) {
            IgUtils.ArrayRemoveAt<IgGameTips>(ref currentTips, currentHint);
            currentHint = -1;
            ShowNewHint();
        }
    }

    /// <summary>
    /// Picks an index in the range 0 to the list length, other than currentHint; example: two tips
    /// with current 0 gives 1. A negative result leaves the tip on screen unchanged.
    /// </summary>
    void ShowNewHint() {
        if (currentTips == null || currentTips.Length == 0) {
            return;
        }
        currentHint = IgMath.RandomExcept(0, currentTips.Length, currentHint);
        if (currentHint < 0) {
            return;
        }
        SetOneHint(currentTips[currentHint]);
    }

    void PlaySound() {
        IgGUIManager.PlayGUIAudioSource(sound);
    }
    //-----------------------------------------------------------------------------------------------    
    public void ShowGameDataError(Action onButton) {
        if (isActive == false) {
            return;
        }

        // The retry button is shown only when a callback is given.
        onRetryBundleLoadingButton = onButton;
        
        EnableUICamera();
        
        SetProgressVisible(false, false);
    
        errorGameData.BringIn();
        
        PlaySound();
        
        errorGameDataButton.gameObject.SetActiveRecursivelySafe(onRetryBundleLoadingButton != null);
    }

    /// <summary>
    /// Ignored unless the error panel is active. The callback runs only after the panel has
    /// finished its dismiss animation, and is cleared so it runs once.
    /// </summary>
    void OnRetryBundleLoadingButton() {
        if (errorGameData.gameObject.IsActiveSafe() == false) {
            return;
        }

        errorGameData.onDismissed += () => {
            if (onRetryBundleLoadingButton != null) {
                onRetryBundleLoadingButton();
                onRetryBundleLoadingButton = null;
            }
        };
            
        errorGameData.Dismiss();
    }
    
    public void ShowBundleLoading(Action onButton) {
        if (isActive == false) {
            return;
        }

        onBundleLoadingButton = onButton;

        //---
        EnableUICamera();
        
        // Keeps the progress bar but hides the logo while bundles load.
        SetProgressVisible(true, false);

        bundleLoadingPanel.BringIn();

        // An empty tag hides the button label's parent and turns off Tap; the state text is
        // cleared too.
        SetupBundleLoadingButton(IgLocalizationTag.empty);
        SetupBundleLoadingState(string.Empty);
    }

    /// <summary>
    /// Animates out only the bundle panel; it does not touch the counters, so the loading screen
    /// stays up.
    /// </summary>
    public void DismissBundleLoading() {
        if (isActive == false) {
            return;
        }

        if (bundleLoadingPanel.gameObject.IsActiveSafe() == false) {
            return;
        }
        
        bundleLoadingPanel.Dismiss();
    }

    public bool IsBundleLoading() {
        return (bundleLoadingPanel.gameObject.IsActiveSafe() == true);
    }

    /// <summary>
    /// The label's parent shows only for a non-empty tag. Tap is turned on for any non-empty tag
    /// except the pause tag.
    /// </summary>
    public void SetupBundleLoadingButton(IgLocalizationTag tag) {
        bundleLoadingButtonLabel.                         transform.parent.gameObject.SetRenderableRecursively(tag.IsEmpty() == false);
        bundleLoadingButtonLabel.Text = IgSingletonClassic<IgLocalization>.i.GetString(tag);
        bundleLoadingButton      .Tap = (tag != IgLocTag.GUI_PAUSE_BUNDLES) && tag.IsEmpty() == false;
    }

    public void SetupBundleLoadingState(string text) {
        bundleLoadingError.Text = text;
    }

    /// <summary>
    /// Runs the stored callback on every click and does not clear it.
    /// </summary>
    void OnBundleLoadingButton() {
        if (onBundleLoadingButton != null) {
            onBundleLoadingButton();
        }
    }
    //-----------------------------------------------------------------------------------------------
    public void ShowDifficultySelection(IgMissionParameters missionParams, Action<IgMissionDifficulty> _btnHandler) {
        // Ignored unless the screen is active.
        if (isActive == false) {
            return;
        }

        // With no mission, the id stays empty and every difficulty counts as available.
        string missionId = string.Empty;
        if (missionParams != null && missionParams.mission != null) {
            missionId = missionParams.mission.ident;
            
            for (int i = 0; i < avlblDiffs.Length; ++i) {
                avlblDiffs[i] = IgSingletonClassic<IgPlayerProfile>.i.IsDifficultyAvailable(missionParams.mission, (IgMissionDifficulty)new IgMissionDifficultyIndex(i));
            }
        }  else {
            for (int i = 0; i < avlblDiffs.Length; ++i) {
                avlblDiffs[i] = true;
            }
        }

        for (int i = 0; i < avlblDiffs.Length; ++i) {
            if (diffBullets[i] != null) {            
                foreach (PackedSprite bullet in diffBullets[i].GetComponentsInChildren<PackedSprite>(true)) {
                    // Bullet sprites take state 1 for an available difficulty and 0 for an
                    // unavailable one.
                    bullet.SetState(avlblDiffs[i] ? 1 : 0);
                }
            }

            if (diffBtns[i] != null) {
                diffBtns[i].SetControlState(avlblDiffs[i] ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED);
            }

            if (rewards[i] != null) {
                // Reward objects are always hidden here.
                rewards[i].SetRenderableRecursively(false);
            }

            if (completeIcons[i] != null) {
                completeIcons[i].SetupIcon(IgSingletonClassic<IgPlayerProfile>.i.IsMissionDifficultyVictoried(missionId, (IgMissionDifficulty)new IgMissionDifficultyIndex(i)) ? "CHALLENGE_COMPLETE" : "CHALLENGE_UNCOMPLETE");
            }
        }

        // SelectDifficulty invokes this handler once, clears it and then dismisses the screen.
        onDifficulty = _btnHandler;
        
        EnableUICamera();
        
        SetProgressVisible(false, false);

        difficulty     .BringIn();
        difficultyLabel.BringIn();

        SkipSkillsHint();
        ShowNewHintButton();

        ClockMode(false);
    }
    //-----------------------------------------------------------------------------------------------
    UIPanel[] GetBackPanels() {
        // The back panels for the current mode: back alone, or the two art panels.
        return artMode == false ? new UIPanel[] { back } :
                                  new UIPanel[] { artPanel, artBackgroundPanel };
    }
    
    /// <summary>
    /// Only panels that are active are animated out; isActive stays true until the last one reports
    /// in OnDismissed. Sound-effect volume is restored at once, not when the animation ends.
    /// </summary>
    public void Dismiss() {
        if (isActive == false) {
            return;
        }
        
        onBundleLoadingButton = null;
        onRetryBundleLoadingButton = null;

        if (artMode == false) {
            DismissPanels(panel,
                          back, 
                          difficulty, 
                          difficultyLabel, 
                          tapToContinue, 
                          rotateCamera,
                          newHintPanel, 
                          errorGameData, 
                          bundleLoadingPanel); 
        } else {
            DismissPanels(panel,
                          artPanel,
                          artBackgroundPanel,
                          difficulty, 
                          difficultyLabel, 
                          tapToContinue, 
                          rotateCamera,
                          newHintPanel, 
                          errorGameData, 
                          bundleLoadingPanel);
        }

        // return sfx volume to the options value
        IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.setSfxVolume(IgSingletonClassic<IgGameOptions>.instance.sfxVolume);
    }
    
    /// <summary>
    /// The bar only rises: a target below the shown value is ignored. Example: target 0.5, value
    /// 0.49, step 0.032 gives a rise of 0.01.
    /// </summary>
    void Update() {
        if (isActive == false) {
            return;
        } 

        if (operation != null) {
            IgProgress op = operation;
            // Once done, the operation is dropped and the target becomes 1, so the bar fills up
            // over the next frames.
            if (op.isDone == true) {
                if (op == operation) {
                    operation  = null;
                    opProgress = 1.0f;
                }
            } else {
                opProgress = operation.progress;
            }
        }

        float delta = opProgress - progress.Value;
        float s     = Mathf.Max(Time.deltaTime * speed, 0.0f);
        if (delta > 0.0f) {
            progress.Value += Mathf.Min(s, delta);
        }
    }

    /// <summary>
    /// Invoked by each panel started in BringInPanels; the event fires when the last one reports.
    /// </summary>
    void OnBroughtIn() {
        transitionInCounter--;
        if (transitionInCounter == 0 && onBroughtIn != null) {
            onBroughtIn();
            onBroughtIn = null;
        }
    }

    /// <summary>
    /// When the last panel reports, the screen becomes inactive and then tears down in order:
    /// event, UI camera, own camera, art cycling and texture, statistics, FPS lock.
    /// </summary>
    void OnDismissed() {
        transitionOutCounter--;
        if (transitionOutCounter == 0) {
            isActive = false;

            if (onDismissed != null) {
                onDismissed();
                onDismissed = null;
            }

            DisableUICamera();

            ClockMode(false);
            
            SwitchCamera(false);

            StopCoroutine("SwitchArtTextures");
            UnloadArtTexture();

            IgStatistics.EventEnd("GUI Loading");

            // unlock control fps
            IgSingletonClassic<IgGameOptions>.i.lockControlFPS.Unlock(this);
        }
    }

    /// <summary>
    /// Turns the camera object and the Camera component on or off together.
    /// </summary>
    public void SwitchCamera(bool on) {
        selfCamera.gameObject.SetActiveSafe(on, true);
        selfCamera.enabled = on;
    }

    void OnEasy() {
        SelectDifficulty(IgMissionDifficulty.EASY);
    }
    
    void OnNormal() {
        SelectDifficulty(IgMissionDifficulty.NORMAL);
    }

    void OnHard() {
        SelectDifficulty(IgMissionDifficulty.HARD);
    }
    
    /// <summary>
    /// The handler is called before Dismiss and cleared, so a second click before the panels are
    /// gone does not call it again.
    /// </summary>
    void SelectDifficulty(IgMissionDifficulty diff) {
        PlaySound();

        if (onDifficulty != null) onDifficulty(diff);
        onDifficulty = null;
        Dismiss();
    }
    //-----------------------------------------------------------------------------------------------
    void OnContinue() {
        PlaySound();

        if (onContinue != null) onContinue();
        onContinue = null;
        
        Dismiss();
    }
    //-----------------------------------------------------------------------------------------------    
    void EnableUICamera() {
        // Registers selfCamera with UIManager at an index equal to the current camera count, with
        // its culling mask and no distance limit, so its panels take input.
        UIManager.instance.AddCamera(selfCamera, 
                                     (LayerMask)selfCamera.cullingMask,
                                     Mathf.Infinity, 
                                     UIManager.instance.uiCameras.Length);
    }
    
    /// <summary>
    /// Undoes EnableUICamera; OnDismissed calls it once the screen is gone.
    /// </summary>
    void DisableUICamera() {
        UIManager.instance.RemoveCamera(selfCamera);
    }
    //-----------------------------------------------------------------------------------------------
    public void SwitchArtMode(bool mode, bool immediate) {
        // Does nothing when the mode is already set.
        if (artMode == mode) {
            return;
        }
        
        // Start is called first so the panels and buttons are set up even before Unity has run it.
        Start();

        if (isActive) {
            // dismiss back panels
            ChangePanels(false, immediate, GetBackPanels());
        }
        
        // setup mode && load textures && switch coroutine
        artMode = mode;
        if (artMode) {
            // Art starts at a random texture, then advances one per period.
            currentArtSprite = UnityEngine.Random.Range(0, artTextures.Length);
            LoadArtTexture();
            StartCoroutine("SwitchArtTextures");
        } 
        
        if (isActive) {
            // update logo&progress visibility
            SetProgressVisible(isProgressVisible, isLogoVisible);

            // turn on panels
            ChangePanels(true, immediate, GetBackPanels());
        }
    }

    /// <summary>
    /// Started by name so StopCoroutine("SwitchArtTextures") in OnDismissed can stop it; it loops
    /// while artMode is true.
    /// </summary>
    IEnumerator SwitchArtTextures() {
        while (artMode) {
            yield return new WaitForSeconds(artSwitchPeriod);

            currentArtSprite += 1;
            LoadArtTexture();
        }
    }

    //---
    void LoadArtTexture() {
        // The previous texture is released first. If the path does not load, artTexture stays null
        // and the material keeps no texture.
        UnloadArtTexture();

        // loop sprites
        if (currentArtSprite >= artTextures.Length) {
            currentArtSprite = 0;
        }

        // load texture
        string path = "LoadingBackgrounds/" + artTextures[currentArtSprite];
        artTexture = Resources.Load(path) as Texture;
        if (artTexture == null) {
            return;
        }

        // setup sprites
        artMaterialClone.mainTexture = artTexture;
        // Both sprites are sized to the camera: the art at scale 1.6 and the background at 1.0,
        // with different last flags.
        IgArtScreen.ResizeSprite(selfCamera, artSprite,      1.6f, true);
        IgArtScreen.ResizeSprite(selfCamera, artBackground,  1.0f, false);
    }

    /// <summary>
    /// Clears the material before unloading, so nothing still points at the released asset.
    /// </summary>
    void UnloadArtTexture() {
        if (artTexture == null) {
            return;
        }

        // destroy texture
        artMaterialClone.mainTexture = null;
        Resources.UnloadAsset(artTexture);
        artTexture = null;
    }
    //-----------------------------------------------------------------------------------------------
    [LocalizationTag]
    IEnumerator LocalizationTags() {
        // Lists the three tags that SetupBundleLoadingButton can put on the button label.
        yield return new IgLocalizationTagInfo(IgLocTag.GUI_PAUSE_BUNDLES,   bundleLoadingButtonLabel);
        yield return new IgLocalizationTagInfo(IgLocTag.GUI_RESUME_BUNDLES,  bundleLoadingButtonLabel);
        yield return new IgLocalizationTagInfo(IgLocTag.GUI_RESTART_BUNDLES, bundleLoadingButtonLabel);
    }

    /// <summary>
    /// Processing maps to pause, Paused to resume and Fail to restart; any other state gives the
    /// empty tag, which hides the button.
    /// </summary>
    public static IgLocalizationTag BundleLoadingButtonTag(GooglePlayDownloader.FetchOBBState state) {
        switch (state) {
        case GooglePlayDownloader.FetchOBBState.Processing: return IgLocTag.GUI_PAUSE_BUNDLES;
        case GooglePlayDownloader.FetchOBBState.Paused:     return IgLocTag.GUI_RESUME_BUNDLES;
        case GooglePlayDownloader.FetchOBBState.Fail:       return IgLocTag.GUI_RESTART_BUNDLES;
        }
        return IgLocalizationTag.empty;
    }
    //-----------------------------------------------------------------------------------------------    
    
    [NonSerialized] [HideInInspector] public bool needSetupScreen;

    /// <summary>
    /// One-shot: the flag is cleared first. Windowed mode restores the window frame, and the saved
    /// resolution is applied only when it differs from the screen and both sides are positive.
    /// </summary>
    public void SetupScreenParameters() {
        if (needSetupScreen == false) {
            return;
        }

        needSetupScreen = false;
        if (IgSingletonClassic<IgGameOptions>.i.fullScreen == false) {
            IgSingletonClassic<IgWindows>.i.RestoreFrame();
        }

        if (Screen.fullScreen != IgSingletonClassic<IgGameOptions>.i.fullScreen ||
            Screen.width      != IgSingletonClassic<IgGameOptions>.i.screenWidth ||
            Screen.height     != IgSingletonClassic<IgGameOptions>.i.screenHeight) {
            // from prefs
            if (IgSingletonClassic<IgGameOptions>.i.screenWidth > 0 && 
                IgSingletonClassic<IgGameOptions>.i.screenHeight > 0) {
                IgSingletonMonoBehaviourAuto<IgApp>.i.SetResolution(IgSingletonClassic<IgGameOptions>.i.screenWidth, IgSingletonClassic<IgGameOptions>.i.screenHeight, IgSingletonClassic<IgGameOptions>.i.fullScreen);
            }
        }
    }
}
