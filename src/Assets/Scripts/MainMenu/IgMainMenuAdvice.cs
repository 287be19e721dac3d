/*
 * Shows a rotating advice "bubble" in the main menu, with texts taken from localization keys
 * numbered from zero under a fixed prefix. Start counts how many consecutive keys exist and then
 * hides the object. StandartShow opens the bubble, and from then on Update calls Change every
 * timeDeltaChange seconds; Change plays the out animation and, once it ends, InvokeShowBullon
 * shows the next text. adviceTap keeps one flag per advice reached in the session, and Change and
 * StandartHide read it to decide when to stop and whether to stamp the profile. Update also hides
 * the bubble while a message box is open and reopens it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Advices in main menu - '3D frame'.
/// </summary>
public partial class IgMainMenuAdvice : MonoBehaviour
{
    /// <summary>
    /// 'Bubble' appears after # seconds.
    /// </summary>
    private const float timeDeltaChange = 10.0f;
    private const float timeDelayChange = 3.0f;
    /// <summary>
    /// Upper bound for the advice count checked in Start; LocalizationTags also declares keys 0
    /// through this value.
    /// </summary>
    private const int maxAdviceIndex = 100;

    private const string tagAdviceInApps = "MAIN_MENU_ADVICE_";
    private const string tagAdviceNoInApps = "MAIN_MENU_ADVICE_C_";

    private const int amountMoney = 500;

    public UIPanel moneyPanel;

    public UIPanel moneyFly;

    public ParticleSystem particle;

    public GameObject posMoneyLeft;
    public GameObject posMoneyRigth;

    public AudioSource soundBallon;

    public AudioSource soundTap;
    public AudioSource soundMoney;

    /// <summary>
    /// Guards Start so the setup runs once, even when StandartShow calls it before Unity does.
    /// </summary>
    private bool wasStart;

    /// <summary>
    /// Index of the advice currently displayed; it is appended to tagAdvice to build the
    /// localization key.
    /// </summary>
    private int numberTag;

    private float timeLastChange;

	/// <summary>
	/// One flag per advice index reached in this session; Change appends a false entry whenever
	/// numberTag moves past the end, so its count grows up to maxAdvice.
	/// </summary>
	private List<bool> adviceTap;

    /// <summary>
    /// Mesh where drawing backplate with text.
    /// </summary>
    public SpriteText  adviceText;

    /// <summary>
    /// Animation for text.
    /// </summary>
    public Animation  adviceAnimation;

    /// <summary>
    /// True from the start of the in animation until HideAnimation begins the out animation; taps
    /// are ignored while it is false.
    /// </summary>
    private bool adviceIsShow;

    public UIButton advice3Dbutton;

    public float timeDeltaSound = 0.3f;

    private bool stopShow;
    /// <summary>
    /// Number of consecutive advice keys found in Start; zero disables showing.
    /// </summary>
    private int maxAdvice;

    [HideInInspector]
    public Color textColor = Color.black;

    /// <summary>
    /// Moment of the last flag reset; CheckChangeDateInSession compares it with the current time.
    /// </summary>
    private DateTimeOffset checkDateTime = DateTimeOffset.Now;

    /// <summary>
    /// Need show this menu after close dialog.
    /// </summary>
    private bool needShow;
    
    /// <summary>
    /// Gets IAP advice key for actual user IAP settings.
    /// </summary>
    /// <value>The tag advice.</value>
    private string tagAdvice
    {
        get
        {
			// Always the no-in-app prefix, so only those keys are counted and shown.
			return tagAdviceNoInApps;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is show.
    /// </summary>
    /// <value><c>true</c> if this instance is show; otherwise, <c>false</c>.</value>
    public bool isShow { get; private set; }

    private void Start()
    {
        if (wasStart)
            return;
        wasStart = true;

        isShow = false;
		adviceTap = new List<bool>();
        // Hide all child panels.
        IgGUIManager.SetStatePanels(gameObject.GetComponentsInChildren<UIPanel>(true), false, true);

        // Counts keys upward from index 0 and stops at the first missing one, so with keys 0, 1
        // and 2 present maxAdvice ends at 3; a gap hides every later key.
        while (IgLocalization.instance.IsString(new IgLocalizationTag(tagAdvice + maxAdvice)))
        {
            maxAdvice++;
        }
        if (maxAdvice == 0)
            stopShow = true;

        IgUtils.Assert(maxAdvice< maxAdviceIndex);

        advice3Dbutton.AddInputDelegate(CheckTap);

        // For hide by default.
        Util.SetActiveRecursivelySafe(gameObject, false);
    }


    // Update is called once per frame
    private void Update()
    {
        // While a message box is shown, the bubble is hidden. StandartHide clears isShow, so it is
        // set back, and the object is made active again so that Update, which Unity runs only on
        // active objects, can notice the dialog closing.
        if (isShow && !needShow && IgMessageBoxDialog.isInstantiated
			&& IgMessageBoxDialog.instance.IsShow
			)
        {
            needShow = true;
            StandartHide();
            Util.SetActiveSafe(gameObject, true, true);
            isShow = true;
        }

        // Rotation is paused while waiting for the dialog.
        if (isShow && !needShow && Time.time >= timeLastChange + timeDeltaChange)
            Change();

        // When the dialog closes, the bubble is reopened through StandartShow, which restarts from
        // advice 0.
        if (needShow && (!IgMessageBoxDialog.isInstantiated || !IgMessageBoxDialog.instance.IsShow))
        {
            needShow = false;
            if (isShow)
            {
                isShow = false;
                StandartShow();
            }
        }
    }

    private void Sound()
    {
        IgGUIManager.PlayGUIAudioSource(soundBallon);
    }


    /// <summary>
    /// Check new day (advice will show again).
    /// </summary>
    private void CheckChangeDateInSession()
    {
        if (maxAdvice==0)
            stopShow = true;

        // Without a loaded profile, or when the profile does not allow advice money, showing stops
        // for this call.
        if (!IgPlayerProfile.isInstantiated || !IgPlayerProfile.instance.AdviceCanGiveMoney())
        {
            stopShow = true;
            return;
        }


        // When the current time compares greater than the stored moment, the session's flags are
        // cleared and numbering restarts at 0, so advice shown earlier can appear again.
        if (IgUtils.CompareDateTimeOffset(DateTimeOffset.Now, checkDateTime)>0)
        {
            checkDateTime = DateTimeOffset.Now;

			adviceTap = new List<bool>();
            stopShow = false;
            numberTag = 0;
			adviceTap.Add(false);
        }
    }

    public void StandartShow()
    {
        if (!wasStart)
            Start();

        CheckChangeDateInSession();
        if (stopShow)
            return;

        Util.SetActiveRecursivelySafe(gameObject, true);
        isShow = true;
        needShow = false;

        // Starts the timer that Update compares with timeDeltaChange.
        timeLastChange = Time.time;

        // Each show starts at advice 0; the first flag is created if the list is empty.
        numberTag = 0;
		if (adviceTap.Count == 0)
			adviceTap.Add(false);
	
        adviceText.SetColor(textColor);
        adviceText.Text = IgLocalization.instance.GetString(new IgLocalizationTag(tagAdvice + numberTag));
        adviceIsShow = false;
        ShowAnimation();

        IgGUIManager.PlayGUIAudioSource(soundBallon);

        // Paired with the unsubscription in StandartHide.
        IgApp.instance.onQuit += OnApplicationQuit;
    }

    private void CheckTap(ref POINTER_INFO ptr)
    {
        // Taps count only while the bubble is fully shown and no animation is playing.
        if (!isShow || adviceAnimation.isPlaying || !adviceIsShow)
            return;

        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            Tap();
        }
    }

    private void ShowAnimation()
    {
        if (adviceIsShow)
            return;

        Util.SetActiveSafe(adviceText.gameObject, true, true);
        adviceAnimation.Play("AdviceIn");
        adviceIsShow = true;
    }

    private void HideAnimation(string method)
    {
        // Keeps a second call from replaying AdviceOut or scheduling the callback twice.
        if (!adviceIsShow)
            return;

        adviceIsShow = false;
        adviceAnimation.Play("AdviceOut");
        if (String.IsNullOrEmpty(method))
            return;

        // The callback is delayed by the clip length, so the next step runs once AdviceOut has
        // finished.
        AnimationClip anim = adviceAnimation.GetClip("AdviceOut");
        // ReSharper disable once PossibleNullReferenceException
        Invoke(method, anim.length);
    }

    private void InvokeShowBullon()
    {
        // Skips the scheduled refresh if, while the out animation played, the bubble was hidden or
        // began waiting for a dialog.
        if (!isShow)
            return;

        if (isShow && needShow)
            return;
        
		adviceText.Text = IgLocalization.instance.GetString(new IgLocalizationTag(tagAdvice + numberTag));
        ShowAnimation();
        Util.SetActiveSafe(adviceText.gameObject, true, true);

        // The balloon sound follows the start of the in animation by timeDeltaSound seconds.
        Invoke("Sound", timeDeltaSound);
    }

    private void Change()
    {
        if (maxAdvice == 0)
        {
            stopShow = true;
            return;
        }

        // Have tap, stop show.
		if (this.adviceTap.Count == maxAdvice)
		{
			// Stop show.
			bool haveNotTap = true;

			// haveNotTap stays true only when every flag is true. In that case the bubble plays
			// its out animation, then StandartHide closes it, and stopShow blocks reopening until
			// the flags are reset.
			for (int i = 0; i < adviceTap.Count; i++)
			{
				if (!adviceTap[i])
				{
					haveNotTap = false;
					break;
				}
			}

			if (haveNotTap)
			{
				stopShow = true;
				needShow = false;
				
				HideAnimation("StandartHide");

				return;
			}
		}

        // Have not tap. Next or back.
		if (this.adviceTap.Count == maxAdvice)
        {
            // Once every index has a flag, the next advice is the first false flag after
            // numberTag, wrapping to the start. For example, with flags [false, true, false] and
            // numberTag 2, the forward search finds nothing and the wrap search picks 0. If
            // numberTag's own flag is the only false one, it stays.
            int findNormal = -1;
            for (int i = numberTag + 1; i < maxAdvice; i++)
            {
                if (!adviceTap[i])
                {
                    findNormal = i;
                    break;
                }
            }
            if (findNormal == -1)
            {
                for (int i = 0; i < numberTag; i++)
                {
                    if (!adviceTap[i])
                    {
                        findNormal = i;
                        break;
                    }
                }
            }

            if (findNormal != -1)
                numberTag = findNormal;
        }
        else
        {
            // Next.
            numberTag = (numberTag + 1)%maxAdvice;
        }

        timeLastChange = Time.time;

		if (this.numberTag >= adviceTap.Count)
			this.adviceTap.Add(false);

        // The new text is set by InvokeShowBullon after the out animation ends.
        HideAnimation("InvokeShowBullon");
    }

    public void StandartHide()
    {
        if (!isShow)
            return;

        Util.SetActiveRecursivelySafe(gameObject, false);
        isShow = false;

		// Save in profile if have tap.
		for (int i = 0; i < adviceTap.Count; i++)
		{
			if(adviceTap[i])
			{
		        IgPlayerProfile.instance.AdviceSetTimeLastNow();
				break;
			}
		}

		if (IgApp.isInstantiated)
		{
			IgApp.instance.onQuit -= OnApplicationQuit;
		}
    }

    /// <summary>
    /// Called when application quit.
    /// </summary>
    private void OnApplicationQuit()
    {
        // Only an open bubble records the time and saves the profile on quit.
        if (!isShow)
            return;

        IgPlayerProfile.instance.AdviceSetTimeLastNow();
        IgPlayerProfile.instance.Save();
    }

    [LocalizationTag]
    private IEnumerator LocalizationTags()
    {
        // Declares both prefixes for indices 0 through maxAdviceIndex inclusive, 101 keys each,
        // regardless of which prefix tagAdvice returns.
        for (int i = 0; i <= maxAdviceIndex; i++)
        {
            yield return new IgLocalizationTagInfo(new IgLocalizationTag(tagAdviceInApps + i), IgLocalizationTagInfo.Type.Conditional, adviceText);
            yield return new IgLocalizationTagInfo(new IgLocalizationTag(tagAdviceNoInApps + i), IgLocalizationTagInfo.Type.Conditional, adviceText);
        }
    }
}
