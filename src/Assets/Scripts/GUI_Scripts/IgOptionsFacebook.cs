/*
 * Facebook section of the options screen. It subscribes SetupData to the Facebook manager's
 * state-change event, and SetupData redraws the section from the manager's current waiting flag,
 * pin code, error message and login state. The login button starts a login or logs out depending
 * on loggedIn, and the URL button asks the manager to enter a PIN. In mini mode, turned on by
 * AutoStartLogin, the same state changes also show or hide IgShareDialog's login panel, and a
 * coroutine closes it after a quiet spell once the user is logged out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgOptionsFacebook : MonoBehaviour
{
    private bool wasStarted;
    public SpriteText userName;
    [LocalizationField("OptionsFacebookMessage")]
    public IgLocalized message;
    public UIButton loginButton;
    [LocalizationField("OptionsFacebookLogin")]
    public IgLocalized loginText;
    public GameObject wait;
    public Sprite avatar;
    public UIButton urlButton;
    public SpriteText pinText;
    public GameObject pinElements;
    private bool miniMode;

    private void Awake()
    {
        // Subscribing in Awake lets events arrive before Start; SetupData ignores them until
        // wasStarted is set.
        IgFacebookManager.instance.changeFacebookState += SetupData;
    }

    private void OnDestroy()
    {
        if (IgFacebookManager.isInstantiated == true)
        {
            IgFacebookManager.instance.changeFacebookState -= SetupData;
        }
    }

    private void Start()
    {
        if (wasStarted == true)
        {
            return;
        }
        wasStarted = true;
        // The first full draw happens here, because any earlier state events were dropped by the
        // wasStarted check.
        SetupData(ChangeStateReason.NOREASON);
        if (loginButton != null)
        {
            IgGUIManager.instance.AddInput(loginButton, LoginClick);
        }
        if (urlButton != null)
        {
            IgGUIManager.instance.AddInput(urlButton, URLClick);
        }
    }

    /// <summary>
    /// The LocalizationTag key on the parameter matches the LocalizationField key on message.
    /// </summary>
    private void SetOptionsFacebookMessage([LocalizationTag("OptionsFacebookMessage")] IgLocalizationTag strId)
    {
        this.message.Localize(strId);
    }

    private void SetOptionsFacebookLogin([LocalizationTag("OptionsFacebookLogin")] IgLocalizationTag strId)
    {
        if (loginText != null)
        {
            this.loginText.Localize(strId);
        }
    }

    private void SetupData(ChangeStateReason reason)
    {
        if (wasStarted == false)
        {
            return;
        }
        this.SetWaiting(IgFacebookManager.instance.isWaiting);
        // While the manager is waiting, all text is blanked and both the pin elements and the
        // login button are disabled, so nothing can be clicked mid-request.
        if (IgFacebookManager.instance.isWaiting == true)
        {
            this.SetOptionsFacebookMessage(IgLocalizationTag.space);
            if (this.pinText != null)
            {
                this.pinText.text = string.Empty;
            }
            if (this.userName != null)
            {
                this.userName.Text = string.Empty;
            }
            if (this.pinElements != null)
            {
                IgGUIManager.SetEnableEZGUI(this.pinElements, false);
            }
            if (this.loginButton != null)
            {
                IgGUIManager.SetEnableEZGUI(this.loginButton.gameObject, false);
            }
        }
        else
        {
            // A non-empty pin code means the PIN step is pending: the code is shown with the
            // FB_PIN_ON_SITE message and the login button stays disabled.
            if (string.IsNullOrEmpty(IgFacebookManager.instance.pinCode) == false)
            {
                this.SetOptionsFacebookMessage(IgLocTag.FB_PIN_ON_SITE);
                if (this.pinText != null)
                {
                    this.pinText.Text = IgFacebookManager.instance.pinCode;
                }
                if (this.userName != null)
                {
                    this.userName.Text = string.Empty;
                }
                if (this.pinElements != null)
                {
                    IgGUIManager.SetEnableEZGUI(this.pinElements, true);
                }
                if (this.loginButton != null)
                {
                    IgGUIManager.SetEnableEZGUI(this.loginButton.gameObject, false);
                }
            }
            else
            {
                // Idle case: the message shows the manager's error, or a blank space tag when
                // there is none. In mini mode, an error also brings up the share dialog's login
                // panel.
                if (IgFacebookManager.instance.errorMessage.IsEmpty() == true)
                {
                    this.SetOptionsFacebookMessage(IgLocalizationTag.space);
                }
                else
                {
                    this.SetOptionsFacebookMessage(IgFacebookManager.instance.errorMessage);
                    if (this.miniMode == true)
                    {
                        IgShareDialog.instance.ShowLoginPanel(() => { });
                    }
                }
                // When logged in, the section shows the user name and a TWI_UNLOGIN label. When
                // logged out, it clears the name, shows TWI_LOGIN and, in mini mode, starts the
                // delayed panel close.
                if (IgFacebookManager.instance.loggedIn == true)
                {
                    if (this.userName != null)
                    {
                        this.userName.Text = IgFacebookManager.instance.userName;
                    }
                    this.SetOptionsFacebookLogin(IgLocTag.TWI_UNLOGIN);
                    if (this.miniMode == true)
                    {
                        IgShareDialog.instance.HideLoginPanel(() => { });
                    }
                }
                else
                {
                    if (this.userName != null)
                    {
                        this.userName.Text = string.Empty;
                    }
                    this.SetOptionsFacebookLogin(IgLocTag.TWI_LOGIN);
                    if (this.miniMode == true)
                    {
                        this.StartCoroutine(this.DelayedHidePanel());
                    }
                }
                if (this.loginButton != null)
                {
                    IgGUIManager.SetEnableEZGUI(this.loginButton.gameObject, true);
                }
                if (this.pinText != null)
                {
                    this.pinText.text = string.Empty;
                }
                if (this.pinElements != null)
                {
                    IgGUIManager.SetEnableEZGUI(this.pinElements, false);
                }
            }
        }
    }

    private void LoginClick()
    {
        if (IgFacebookManager.instance.loggedIn == false)
        {
            IgFacebookManager.instance.StartLogin();
        }
        else
        {
            IgFacebookManager.instance.UnLogin();
        }
    }

    private void URLClick()
    {
        IgFacebookManager.instance.EnterPIN();
    }

    /// <summary>
    /// Does nothing when no wait object is assigned; otherwise shows or hides it and plays or stops
    /// its legacy animation if it has one.
    /// </summary>
    private void SetWaiting(bool en)
    {
        if (this.wait == null)
        {
            return;
        }
        if (en == true)
        {
            IgGUIManager.SetEnableEZGUI(wait, true);
            if (this.wait.animation != null)
            {
                this.wait.animation.Play();
            }
        }
        else
        {
            IgGUIManager.SetEnableEZGUI(wait, false);
            if (this.wait.animation != null)
            {
                this.wait.animation.Stop();
            }
        }
    }

    /// <summary>
    /// Sets mini mode before starting login, so SetupData also drives the share dialog's login
    /// panel.
    /// </summary>
    private void AutoStartLogin()
    {
        this.miniMode = true;
        IgFacebookManager.instance.StartLogin();
    }

    /// <summary>
    /// Polls about every 0.1 seconds and adds 0.1 to the timer on each pass. Seeing the manager
    /// waiting resets the timer to zero, so the panel closes only after roughly five seconds, about
    /// fifty polls, with no waiting seen.
    /// </summary>
    private IEnumerator DelayedHidePanel()
    {
        float timer = 0;
        while (true)
        {
            if (IgFacebookManager.instance.isWaiting == true)
            {
                timer = 0;
                yield return null;
            }
            float t = 0.1f;
            yield return new WaitForSeconds(t);
            timer += t;
            if (timer > 5.0f)
            {
                break;
            }
        }
        IgShareDialog.instance.HideLoginPanel(() => { });
    }
}
