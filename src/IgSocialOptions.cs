/*
 * Drives a social options panel with two jobs: it wires each configured login button to the
 * Twitter or Facebook manager singleton, and it draws a progress slider of sharing award marks.
 * Start runs once, guarded by wasStarted. It initialises every button, and each button subscribes
 * to its manager's state-change event; the outer OnDestroy removes those subscriptions only if
 * Start ran. Start and OnEnable both end in UpdateAll, which refreshes every button's state.
 * UpdateAll rebuilds the slider only when the profile's SharingProgressPoints differ from the
 * cached sliderposition, destroying and re-creating the mark objects on each rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IgSocialOptions : MonoBehaviour
{
    /// <summary>
    /// One serialisable login entry, bound by socialType to either the Twitter or the Facebook
    /// manager, which it stores in the inherited social field.
    /// </summary>
    [System.Serializable]
    public class LoginOptionButton : IgShareDialog.LoginButton
    {
        public SocialType socialType;
        /// <summary>
        /// Localization tags, not display text; they are wrapped in IgLocalizationTag for the
        /// no-network dialog shown by CheckReachability.
        /// </summary>
        public string err_netw_title = IgLocTag.GUI_NOINTERNET_TITLE.tag;
        public string err_netw_message = IgLocTag.GUI_NOINTERNET_MESSAGE.tag;

        /// <summary>
        /// Must run before any UpdateState or click, because social is assigned only here; the
        /// matching event subscription is removed in OnDestroy.
        /// </summary>
        public void Initial()
        {
            switch (socialType)
            {
                case SocialType.TWITTER:
                    {
                        social = IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance;
                        IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.changeTwitterState += UpdateState;
                    }
                    break;
                case SocialType.FACEBOOK:
                    {
                        social = IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance;
                        IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance.changeFacebookState += UpdateState;
                    }
                    break;
            }
            button.Clicked = OnAvatarClick;
            if (loginButton != null)
                loginButton.Clicked = OnButtonClick;
            if (signButton != null)
                signButton.Clicked += OnAvatarClick;
            // Initial refresh so the button reflects the manager's current login state right after
            // wiring.
            UpdateState(ChangeStateReason.NOREASON);
        }

        protected override bool hideLogoutButton()
        {
            return false;
        }

        /// <summary>
        /// When the network is disabled, the base update runs and then the avatar button is
        /// disabled. A CHANGE_WAITING reason goes straight to the base update without touching the
        /// menu page.
        /// </summary>
        public override void UpdateState(ChangeStateReason reason)
        {
            if (!social.isEnabled)
            {
                base.UpdateState(reason);
                IgGUIManager.SetEnableEZGUI(button.gameObject, false);
                return;
            }

            // ignore update if processing
            if (reason == ChangeStateReason.CHANGE_WAITING)
            {
                base.UpdateState(reason);
                return;
            }

            // Any other change while the options menu is open switches it to the SOCIALS page, so
            // the user sees the new state.
            if (IgOptionsMenu.instance.IsShow && IgOptionsMenu.instance.currentState != IgOptionsMenu.OptionState.SOCIALS)
            {
                IgOptionsMenu.instance.ChangeState(IgOptionsMenu.OptionState.SOCIALS);
            }
            base.UpdateState(reason);
        }

        /// <summary>
        /// Both networks use the FB_LOGIN and FB_LOGOUT tags for the label. The button is blocked
        /// while blockedButton is set or a login is in progress.
        /// </summary>
        protected override void UpdateButtonState()
        {
            if (loginButtonText != null)
                loginButtonText.Localize(social.loggedIn ? IgLocTag.FB_LOGOUT : IgLocTag.FB_LOGIN);
            if (loginButton != null)
                loginButton.block = blockedButton || social.isProcessLogin;
        }

        /// <summary>
        /// Toggles login for the bound network. When logged out, it first checks reachability; if
        /// that fails, it refreshes the state and returns without starting a login.
        /// </summary>
        void OnButtonClick()
        {
            switch (socialType)
            {
                case SocialType.FACEBOOK:
                    {
                        if (!social.loggedIn)
                        {
                            if (!IgWWWInputHelper.CheckReachability(new IgLocalizationTag(err_netw_title), new IgLocalizationTag(err_netw_message)))
                            {
                                UpdateState(ChangeStateReason.NOREASON);
                                return;
                            }

                            IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance.StartLogin();
                        }
                        else
                        {
                            IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance.UnLogin();
                        }
                        // Refreshes right away, so the block flag picks up isProcessLogin once
                        // StartLogin has been called.
                        UpdateButtonState();
                    }
                    break;
                case SocialType.TWITTER:
                    {
                        if (!social.loggedIn)
                        {
                            // Repeated clicks are ignored while a Twitter login is pending and
                            // while the Twitter options page is already shown.
                            if (blockedButton)
                                return;
                            if (IgOptionsMenu.instance.currentState == IgOptionsMenu.OptionState.TWITTER)
						    	return;
                            if (!IgWWWInputHelper.CheckReachability(new IgLocalizationTag(err_netw_title), new IgLocalizationTag(err_netw_message)))
                            {
                                UpdateState(ChangeStateReason.NOREASON);
                                return;
                            }
                            // blockedButton stays set until the Login callback runs, and the
                            // callback clears it whether or not the login succeeded.
                            blockedButton = true;
                            IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.Login((success) =>
                            {
                                if (success)
                                {
                                    //show the twitter options page automatically after a successful login
                                    if (IgOptionsMenu.isInstantiated && IgOptionsMenu.instance.IsShow && IgOptionsMenu.instance.currentState != IgOptionsMenu.OptionState.TWITTER)
                                        IgOptionsMenu.instance.ChangeState(IgOptionsMenu.OptionState.TWITTER);
                                }
                                blockedButton = false;
                            });
                        }
                        else
                        {
                            IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.UnLogin();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// While logged in, the avatar toggles social.post and refreshes; otherwise it behaves like
        /// the login button.
        /// </summary>
        void OnAvatarClick()
        {
            if (social.loggedIn)
            {
                social.post = !social.post;
                UpdateState(ChangeStateReason.NOREASON);
            }
            else
            {
                OnButtonClick();
            }
        }

        /// <summary>
        /// Called from the outer OnDestroy. The isInstantiated check means the manager's instance
        /// is only touched if it already exists.
        /// </summary>
        public void OnDestroy()
        {
            switch (socialType)
            {
                case SocialType.TWITTER:
                    {
                        if (IgSingletonMonoBehaviourAuto<IgTwitterManager>.isInstantiated)
                            IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.changeTwitterState -= UpdateState;
                    }
                    break;
                case SocialType.FACEBOOK:
                    {
                        if (IgSingletonMonoBehaviourAuto<IgFacebookManager>.isInstantiated)
                            IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance.changeFacebookState -= UpdateState;
                    }
                    break;
            }
        }

        /// <summary>
        /// Yields both possible label tags with their text object, so both the login and logout
        /// strings are known up front.
        /// </summary>
        public IEnumerator LocalizationTags()
        {
            yield return new IgLocalizationTagInfo(IgLocTag.FB_LOGIN, loginButtonText);
            yield return new IgLocalizationTagInfo(IgLocTag.FB_LOGOUT, loginButtonText);
        }
    }

    /// <summary>
    /// Wraps one instantiated mark prefab. Initial takes the first UIPanel and the first SpriteText
    /// found in its children, including inactive ones, so the prefab must contain at least one of
    /// each.
    /// </summary>
    private class SharingMark
    {
        public GameObject go { get; private set; }
        private SpriteText count;
        private UIPanel effect;

        public void Initial(GameObject obj, int c)
        {
            go = obj;
            effect = obj.GetComponentsInChildren<UIPanel>(true)[0];
            count = obj.GetComponentsInChildren<SpriteText>(true)[0];
            count.Text = c.ToString();
        }

        public void PlayEffect()
        {
            effect.BringIn();
        }

        public Vector3 Position
        {
            get { return effect.gameObject.transform.position; }
        }

        public void Destroy()
        {
            IgGUIManager.instance.DestroyGameObject(go);
        }
    }

    public LoginOptionButton[] loginButtons;
    /// <summary>
    /// Set by the first Start. Start can also be reached through UpdateAll, and this flag stops a
    /// second initialisation.
    /// </summary>
    private bool wasStarted = false;

    public SimpleSprite slider;
    public Vector3 markDelta = new Vector3(0, 40, -0.2f);
    public GameObject markPrefab;
    public UIPanel sliderPanel;
    public SpriteText sliderCount;
    /// <summary>
    /// Starts at -1, so the first UpdateAll rebuilds the slider unless the profile's points are
    /// also -1.
    /// </summary>
    private int sliderposition = -1;

    private List<SharingMark> marks;


    private void Start()
    {
        if (wasStarted) return;

        wasStarted = true;

        for (var i = 0; i < loginButtons.Length; i++)
        {
            loginButtons[i].Initial();
        }

        UpdateAll();
    }

    void OnEnable()
    {
        // Skips the refresh before Start has run and while the object is only temporarily
        // activated.
        if (wasStarted && !TemporaryActivate.IsTemporaryActivated(gameObject))
            UpdateAll();
    }

    void OnDestroy()
    {
        if (!wasStarted) return;
        for (var i = 0; i < loginButtons.Length; i++)
        {
            loginButtons[i].OnDestroy();
        }
    }

    /// <summary>
    /// Start itself calls UpdateAll after setting wasStarted, so the two never recurse into each
    /// other.
    /// </summary>
    private void UpdateAll()
    {
        //update only twitter and facebook status
        if (!wasStarted)
            Start();
        else
            for (int i = 0; i < loginButtons.Length; i++)
            {
                loginButtons[i].UpdateState(ChangeStateReason.NOREASON);
            }

        //check is player profile already pass current position
        if (sliderposition != IgPlayerProfile.instance.SharingProgressPoints)
            CalculateSliderParameters(IgPlayerProfile.instance.SharingProgressPoints);
    }

    /// <summary>
    /// Shows a window of marks around nowPosition. Example: mark progress 0, 10, 20, 30,
    /// nowPosition 12 and a 200-pixel slider. The first mark above 12 is 20 (n=2), so left is 10,
    /// right is 30, offset is 10 and delta is 20. Marks 10, 20 and 30 sit at x -100, 0 and 100, and
    /// the slider is truncated to (12-10)/20 = 0.1.
    /// </summary>
    private void CalculateSliderParameters(int nowPosition)
    {
        sliderposition = nowPosition;
        if (sliderCount != null)
            sliderCount.Text = sliderposition.ToString();

        List<IgDatabase.AwardMark> players = IgDatabase.instance.sharingMarks;

        int pixelslider_width = Mathf.RoundToInt(slider.width);

        // Defaults to the last mark when no mark's progress exceeds nowPosition; the list must not
        // be empty.
        int n = players.Count - 1;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].progress > nowPosition)
            {
                n = i;
                break;
            }
        }

        int left_player = 0;
        int right_player = players[players.Count - 1].progress;
        //if first or last player - should be only one player
        if (n > 0)
            left_player = players[n - 1].progress;
        if (n + 1 < players.Count)
            right_player = players[n + 1].progress;


        int player_offset = left_player;
        int player_delta = right_player - left_player;

        ///calculate marks
        if (marks != null)
        {
            for (int j = 0; j < marks.Count; j++)
                marks[j].Destroy();
            marks.Clear();
        }
        else
            marks = new List<SharingMark>();
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].progress >= left_player && players[i].progress <= right_player)
            {
                var mark = new SharingMark();
                var m = Radical.AddChild(slider.gameObject, markPrefab.transform);
                // Maps progress linearly from [left, right] onto [-width/2, width/2] around the
                // slider's centre, then adds markDelta. The multiply and divide use integers, so
                // the pixel offset truncates.
                m.transform.localPosition = new Vector3(-pixelslider_width / 2f + pixelslider_width * (players[i].progress - player_offset) / player_delta, 0, 0) + markDelta;
                mark.Initial(m, players[i].progress);
                marks.Add(mark);
            }
        }

        // Every transform under the slider, including the slider itself and the new marks, is
        // handed to sliderPanel.
        Transform[] tr = slider.gameObject.GetComponentsInChildren<Transform>(true);
        for (int j = 0; j < tr.Length; j++)
            sliderPanel.AddSubject(tr[j].gameObject);
        //truncate
        nowPosition -= player_offset;

        slider.TruncateRight((float)nowPosition / (float)player_delta);
    }

    /// <summary>
    /// Yields each button's own tag enumerator, not the individual tags.
    /// </summary>
    [LocalizationTag]
    IEnumerator LocalizationTags()
    {
        if (loginButtons != null)
        {
            foreach (LoginOptionButton las in loginButtons)
            {
                if (las != null)
                    yield return las.LocalizationTags();
            }
        }
    }


}
