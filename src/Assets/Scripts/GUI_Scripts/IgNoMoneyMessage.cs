/*
 * Yes/no prompt shown when the player lacks a currency. ShowMessage sets the text either from the
 * currency's tag or from a given tag, stores the two callbacks, brings in the blocking and dialog
 * panels, and registers OnNo as the back-press handler. Yes, No, a tap on the blocking panel or
 * the back key each run their callback and then call Hide. The callback runs at once, or after the
 * dialog finishes dismissing when the matching wait flag is set. Without a yes callback, the yes
 * button is disabled and the no button moves to posCancel2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class IgNoMoneyMessage : MonoBehaviour
{
    public UIPanel parentPanel;
    public UIButton yesBtn;
    public UIButton noBtn;
    public IgFullscreenPanel blockPanel;
    public IgLocalized message;
    /// <summary>
    /// Local x of the no button when a yes callback is present; posCancel2 is used when it is
    /// absent.
    /// </summary>
    public float posCancel1 = 57;
    public string COINS_tag;
    public string GEMS_tag;
    public string COINS_BANK_tag;
    public string GEMS_BANK_tag;
    private bool isShow;
    public float posCancel2;
    private bool waitYes;
    private bool waitNo;
    private bool wasStarted;
    private System.Action onYes;
    private System.Action onNo;

    public bool IsShow
    {
        get
        {
            return isShow;
        }
    }

    private void Start()
    {
        if (wasStarted == true)
        {
            return;
        }
        wasStarted = true;
        yesBtn.AddInputDelegate(this.OnYesInput);
        noBtn.AddInputDelegate(this.OnNoInput);
        // Taps on the blocking panel count as No, so touching outside the dialog declines.
        blockPanel.AddInputDelegate(this.OnNoInput);
        this.parentPanel.DismissImmediate();
        this.blockPanel.DismissImmediate();
    }

    public void ShowMessage(IgCurrency curr, System.Action _onYes, bool _waitYes, System.Action _onNo, bool _waitNo)
    {
        // Start is run here so the input delegates exist even if ShowMessage is called before
        // Unity calls Start.
        if (wasStarted == false)
        {
            Start();
        }
        this.waitYes = _waitYes;
        this.waitNo = _waitNo;
        this.isShow = true;
        SetLocalization(curr);
        SetButton(_onYes, _onNo);
    }

    public void ShowMessage(IgLocalizationTag currentTag, System.Action _onYes, bool _waitYes, System.Action _onNo, bool _waitNo)
    {
        if (wasStarted == false)
        {
            Start();
        }
        this.waitYes = _waitYes;
        this.waitNo = _waitNo;
        this.isShow = true;
        SetLocalization(currentTag);
        SetButton(_onYes, _onNo);
    }

    private void SetLocalization(IgCurrency curr)
    {
        // Only Money and Gems pick a tag; any other currency leaves the previous message text in
        // place.
        switch (curr)
        {
        case IgCurrency.Money:
            this.message.Localize(new IgLocalizationTag(this.COINS_tag));
            break;
        case IgCurrency.Gems:
            this.message.Localize(new IgLocalizationTag(this.GEMS_tag));
            break;
        }
    }

    private void SetLocalization(IgLocalizationTag currentTag)
    {
        this.message.Localize(currentTag);
    }

    private void SetButton(System.Action _onYes, System.Action _onNo)
    {
        this.onYes = _onYes;
        this.onNo = _onNo;
        Vector3 curLocalPosition = ((Component)this.noBtn).gameObject.transform.localPosition;
        if (this.onYes == null)
        {
            curLocalPosition.x = this.posCancel2;
        }
        else
        {
            curLocalPosition.x = this.posCancel1;
        }
        ((Component)this.noBtn).gameObject.transform.localPosition = curLocalPosition;
        IgGUIManager.SetEnableEZGUI(((Component)this.yesBtn).gameObject, !(this.onYes == null));
        this.blockPanel.BringInImmediate();
        this.parentPanel.BringIn();
        IgSingletonMonoBehaviour<IgGUIManager>.i.AddPressBackDelegate(this.OnNo);
    }

    private void OnYesInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            this.OnYes();
        }
    }

    private void OnYes()
    {
        if (this.onYes != null)
        {
            if (this.waitYes == true)
            {
                // The handler reads onYes when the dialog finishes dismissing and then clears it,
                // so the callback fires only once per prompt.
                this.parentPanel.onDismissed += () =>
                    {
                        this.onYes();
                        this.onYes = null;
                    };
            }
            else
            {
                this.onYes();
                this.onYes = null;
            }
        }
        this.Hide();
    }

    private void OnNoInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            this.OnNo();
        }
    }

    /// <summary>
    /// Returns bool to match the delegate type taken by AddPressBackDelegate, and returns true in
    /// every case.
    /// </summary>
    private bool OnNo()
    {
        if (this.onNo != null)
        {
            if (this.waitNo == true)
            {
                this.parentPanel.onDismissed += () =>
                    {
                        this.onNo();
                        this.onNo = null;
                    };
            }
            else
            {
                this.onNo();
                this.onNo = null;
            }
        }
        this.Hide();
        return true;
    }

    [LocalizationTag]
    private IEnumerator LocalizationTags()
    {
        // Yields one tag entry per configured tag string, each bound to the message component.
        yield return new IgLocalizationTagInfo(new IgLocalizationTag(this.COINS_tag), new Component[] { message });
        yield return new IgLocalizationTagInfo(new IgLocalizationTag(this.GEMS_tag), new Component[] { message });
        yield return new IgLocalizationTagInfo(new IgLocalizationTag(this.COINS_BANK_tag), new Component[] { message });
        yield return new IgLocalizationTagInfo(new IgLocalizationTag(this.GEMS_BANK_tag), new Component[] { message });
    }

    private void OnDestroy()
    {
        if (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated == true)
        {
            // The back-press handler is removed only while the dialog is marked shown and the GUI
            // manager still exists, because SetButton is the only place that registers it.
            if (isShow == true)
            {
                IgGUIManager.instance.DelPressBackDelegate(OnNo);
            }
        }
    }
}
