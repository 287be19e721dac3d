/*
 * Options screen singleton built from tabs, each owning its panels and an optional scroll list.
 * Start wires every tab for the Android platform, hides all panels and subscribes to the pause
 * menu's back callback. ShowOptions brings in the general panels, plus the parent panels when not
 * inside the pause menu, and forces the GENERAL tab; ChangeState then swaps which tab's panels are
 * visible. HideOptions saves the game options, records slider tutorial hints, dismisses everything
 * and runs the one-shot onClose once the first parent panel has dismissed, or at once when there
 * is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IgOptionsMenu : IgSingletonMonoBehaviour<IgOptionsMenu>
{
    public IgGUIInputHelper backBtn;
    public UIPanel[] parentPanels;
    public UIPanel[] generalPanels;
    private bool wasStarted;
    [SerializeField]
    private GameObject scrollArrowsPrefab;
    [SerializeField]
    private PackedSprite logoSprite;
    public OptionTab[] tabs;
    /// <summary>
    /// Object passed to IgBackground when showing and again when hiding, so both calls refer to the
    /// same owner.
    /// </summary>
    private UnityEngine.Object _ofset;

    /// <summary>
    /// Cleared after it fires in OnCloseAfterDismiss, so subscribers must register again for each
    /// opening.
    /// </summary>
    public event System.Action onClose;

    public OptionState currentState
    {
        get;
        private set;
    }

    private void Start()
    {
        if (this.wasStarted == true)
        {
            return;
        }
        this.wasStarted = true;
        this.backBtn.Clicked += new System.Action(this.HideOptions);
        OptionTab.TabPlatform tabPlatform = OptionTab.TabPlatform.ANDROID;

        tabPlatform = OptionTab.TabPlatform.ANDROID;

        // Unavailable tabs switch off their own button inside Initial; every tab's panels are then
        // hidden.
        for (int i = 0; i < this.tabs.Length; i++)
        {
            this.tabs[i].Initial(new ChangeStateDelegate(this.ChangeState), tabPlatform, this.scrollArrowsPrefab);
            IgGUIManager.SetStatePanels(this.tabs[i].statePanels, false, true);
        }

        // change logo
        string state = "google";

        if (this.logoSprite != null)
        {

            this.logoSprite.SetState(state);
        }

        IgGUIManager.SetStatePanels(this.generalPanels, false, true);
        IgGUIManager.SetStatePanels(this.parentPanels, false, true);

        if (IgGamePauseMenu.isInstantiated == true)
        {
            // Lets the pause menu close the options when its back action reports the OPTIONS
            // state.
            IgGamePauseMenu.instance.BackClickCallBack += this.OptionsInGameChangeState;
        }
    }

    public void ChangeState(OptionState state)
    {
        this.ChangeState(state, false);
    }

    private void ChangeState(OptionState state, bool now)
    {
        // The now flag bypasses the same-state shortcut. currentState starts as GENERAL, the
        // enum's first value, so ShowOptions passes now to redraw the GENERAL tab even when it is
        // already current.
        if (now == false && state == this.currentState)
        {
            return;
        }
        if (this.currentState != state)
        {
            // Runs before currentState changes, so the hint recorded is for the tab being left.
            this.TutorialHelperSliderMoved(false);
        }
        this.currentState = state;
        for (int i = 0; i < this.tabs.Length; i++)
        {
            // Only the tab whose state equals the new state keeps its panels shown, and every list
            // scrolls back to the top.
            IgGUIManager.SetStatePanels(this.tabs[i].statePanels, this.tabs[i].state == this.currentState, false);
            this.tabs[i].UpdateState(this.currentState);
            if (this.tabs[i].stateList != null)
            {
                this.tabs[i].stateList.ScrollPosition = 0f;
            }
        }
    }

    public bool IsShow
    {
        get;
        private set;
    }

    public void ShowOptions()
    {
        ShowOptions(this);
    }

    public void ShowOptions(UnityEngine.Object ofset)
    {
        if (this.wasStarted == false)
        {
            Start();
        }
        this.IsShow = true;
        this._ofset = ofset;
        if (IgBackground.isInstantiated == true)
        {
            IgBackground.i.Show(this._ofset, new System.Action(this.HideOptions));
        }
        // Inside the pause menu, the parent panels are switched off instead of brought in.
        if (IgGamePauseMenu.isInstantiated == false)
        {
            IgGUIManager.SetStatePanels(this.parentPanels, true, false);
        }
        else
        {
            IgGUIManager.SetStatePanels(this.parentPanels, false, true);
        }
        IgGUIManager.SetStatePanels(this.generalPanels, true, false);
        this.ChangeState(OptionState.GENERAL, true);
        IgOptionsSlider.OnShowMusicOptions(false);
    }

    public void HideOptions()
    {
        this.IsShow = false;
        IgOptionsSlider.OnHideMusicOptions();
        IgGameOptions.instance.Save();
        this.TutorialHelperSliderMoved(true);
        IgGUIManager.SetStatePanels(this.generalPanels, false, false);
        for (int i = 0; i < this.tabs.Length; i++)
        {
            IgGUIManager.SetStatePanels(this.tabs[i].statePanels, false, false);
        }

        // The close callback and the pause menu's ShowElements wait for the first parent panel to
        // finish dismissing; with no parent panel they run right away.
        if (this.parentPanels.Length > 0 && this.parentPanels[0] != null)
        {
            this.parentPanels[0].onDismissed += this.OnCloseAfterDismiss;

            if (IgGamePauseMenu.isInstantiated == true)
            {
                this.parentPanels[0].onDismissed += IgGamePauseMenu.instance.ShowElements;
            }
        }
        else
        {
            this.OnCloseAfterDismiss();
            if (IgGamePauseMenu.isInstantiated == true)
            {
                IgGamePauseMenu.instance.ShowElements();
            }
        }

        IgGUIManager.SetStatePanels(this.parentPanels, false, false);
        if (IgBackground.isInstantiated == true)
        {
            IgBackground.i.Hide(_ofset);
        }
        if (IgCombat.isInstantiated == true && IgGame.isInstantiated == true)
        {
            // In turbo mode during a turn not controlled by the player, the camera drops its
            // current threads and looks at the last active ally.
            if (IgCombat.i.turboMode == true && IgCombat.i.turnTeam.isPlayerControlled == false)
            {
                IgCamera.i.StopThreads().AddThread(new IgCameraLookAt(IgCombat.i.lastActiveAlly));
            }
        }
    }

    private void OptionsInGameChangeState(IgGamePauseMenu.StateEnum st)
    {
        if (st == IgGamePauseMenu.StateEnum.OPTIONS)
        {
            this.HideOptions();
        }
    }

    private void OnCloseAfterDismiss()
    {
        if (this.onClose != null)
        {
            this.onClose();
            this.onClose = null;
        }
    }

    private void BackFadeClick(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
        {
            return;
        }
        this.HideOptions();
    }

    /// <summary>
    /// Only GAME and GENERAL record a hint, and these are the same hints passed to
    /// CreateScrollArrows in OptionTab.Initial. When not hiding, every tab then refreshes its
    /// button and arrows.
    /// </summary>
    private void TutorialHelperSliderMoved(bool onHide)
    {
        switch (this.currentState)
        {
        case OptionState.GAME:
            IgPlayerProfile.instance.SetHint(IgPlayerProfile.TutorialHint.OPTIONS_SLIDER_IND);
            break;
        case OptionState.GENERAL:
            IgPlayerProfile.instance.SetHint(IgPlayerProfile.TutorialHint.OPTIONS_SLIDER_GEN);
            break;
        }
        if (onHide == false)
        {
            for (int i = 0; i < this.tabs.Length; i++)
            {
                this.tabs[i].UpdateState(this.currentState);
            }
        }
    }

    public enum OptionState
    {
        GENERAL,
        GAME,
        FACEBOOK,
        TWITTER,
        GAMECENTER,
        SOCIALS,
        GOOGLEPLAY,
        STEAMCENTER

    }

    public delegate void ChangeStateDelegate(OptionState state);

    /// <summary>
    /// One tab of the options screen: its button, its panels, and a scroll list filled from
    /// container lists at startup.
    /// </summary>
    [Serializable]
    public class OptionTab
    {
        public IgGUIInputHelper tabButton;
        public UIPanel[] statePanels;
        public UIScrollList stateList;
        public List<UIListItemContainer> stateContainers;
        public List<UIListItemContainer> iosContainers;
        public List<UIListItemContainer> androidContainers;
        public List<UIListItemContainer> steamContainers;
        public List<UIListItemContainer> steamTacticsContainers;
        public IgOptionsMenu.OptionState state;
        private IgOptionsMenu.ChangeStateDelegate del;
        private IgGuideDialog.ScrollArrows scrollArrows;
        public TabPlatform tabPlatform;

        public enum TabPlatform
        {
            ALL,
            IOS,
            ANDROID,
            STEAM,
            STANDALONE
        }

        /// <summary>
        /// A tab is available when its platform is ALL or matches, and a GOOGLEPLAY tab also needs
        /// the social game service to be available.
        /// </summary>
        private bool IsAvailable(TabPlatform platform)
        {
            if (tabPlatform != TabPlatform.ALL && tabPlatform != platform)
            {
                return false;
            }
            if (state == OptionState.GOOGLEPLAY && IgSocialGameServiceHelper.isServiceAvailable == false)
            {
                return false;
            }
            return true;
        }

        public void Initial(IgOptionsMenu.ChangeStateDelegate d, TabPlatform platform, GameObject scrollArrowsPrefab)
        {
            // An unavailable tab gets no click handler and no list items, and its button and
            // panels are switched off.
            if (this.IsAvailable(platform) == false)
            {
                IgGUIManager.SetEnableEZGUI(this.tabButton.gameObject, false);
                IgGUIManager.SetStatePanels(this.statePanels, false, true);
                return;
            }
            this.del = d;

            if (this.tabButton != null)
            {
                this.tabButton.Clicked += () =>
                    {
                        this.del(this.state);
                    };
            }
            if (this.stateList == null)
            {
                return;
            }
            // A container listed in both stateContainers and androidContainers is added only once;
            // the HashSet tracks what is already in the list.
            HashSet<UIListItemContainer> added = new HashSet<UIListItemContainer>();

            AddStates(this.stateContainers, added);

            AddStates(this.androidContainers, added);
      

            this.stateList.LateUpdate();

            // Scroll arrows are made only for the GENERAL and GAME tabs. Other tabs keep a null
            // scrollArrows, which UpdateState still passes on.
            switch (this.state)
            {
            case OptionState.GENERAL:
                this.scrollArrows = IgGuideDialog.CreateScrollArrows(this.stateList.slider, scrollArrowsPrefab, IgPlayerProfile.TutorialHint.OPTIONS_SLIDER_GEN);
                break;
            case OptionState.GAME:
                this.scrollArrows = IgGuideDialog.CreateScrollArrows(this.stateList.slider, scrollArrowsPrefab, IgPlayerProfile.TutorialHint.OPTIONS_SLIDER_IND);
                break;
            }
        }

        private void AddStates(List<UIListItemContainer> states, HashSet<UIListItemContainer> added)
        {
            if (states == null)
            {
                return;
            }
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i] == null)
                {
                    continue;
                }
                if (IgOptionsMenu.OptionTab.IsStateAvailable(states[i]) == false)
                {
                    continue;
                }
                if (added.Contains(states[i]) == true)
                {
                    continue;
                }
                added.Add(states[i]);
                // The list receives the object that Radical.AddChild returns under the list's
                // GameObject, not the container itself.
                GameObject g = Radical.AddChild(this.stateList.gameObject, states[i].transform);
                this.stateList.AddItem(g);
            }
        }

        public void UpdateState(OptionState current)
        {
            if (this.tabButton != null)
            {
                // Only the tab matching the current state shows its button as tapped, and the same
                // match flag is passed to SetScrollArrows.
                this.tabButton.Tap = this.state == current;
            }
            IgGuideDialog.SetScrollArrows(this.scrollArrows, this.state == current);
        }

        private static bool IsStateAvailable(UIListItemContainer st)
        {
            if (st == null)
            {
                return false;
            }
            // Inactive children are searched too. One unavailable slider excludes the whole
            // container, while a container with no sliders counts as available.
            IgOptionsSlider[] sliders = st.GetComponentsInChildren<IgOptionsSlider>(true);
            if (sliders != null)
            {
                foreach (IgOptionsSlider slider in sliders)
                {
                    if (slider.IsAvailable() == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

    }
}
