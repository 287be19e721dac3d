using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a panel; the click hides it and then opens a scroll message box built from a fresh copy of
/// the prefab.
/// </summary>
public class IgMainMenu_Info : MonoBehaviour
{
    private const bool SHOW_INFO = true;
    private const string titleTest = "NAME_HEALTH";
    private const string yesTagTest = "MESS_TO_SHOP";

    public UIPanel panel;
    public IgGUIInputHelper button;
    public GameObject prefab;

    private bool wasStart = false;

    private IgLocalizationTag title;
	private IgLocalizationTag yesTag;
    private Action closeSurprise;
    private Action closeResult;

    // Use this for initialization
    private void Start ()
    {
        // StandartShow may call Start before Unity does, so this guard keeps a later Start from
        // wiping the title and callbacks just stored.
        if (wasStart)
            return;

        wasStart = true;

        ImmediateHide();
     
        button.Clicked = Click;

        // Start always stores no-op callbacks, so closeSurprise is non-null once shown.
        StandartShow(new IgLocalizationTag(titleTest), new IgLocalizationTag(), () => { }, () => { });
    }

    public void StandartShow(IgLocalizationTag setTitle, IgLocalizationTag setYesTag, Action setCloseSurprise, Action setCloseResult)
    {
        if (!wasStart)
            Start();

        bool show = true;
        
        if (!show)
            return;

        panel.BringIn();

        title = setTitle;
        yesTag = setYesTag;
        closeSurprise = setCloseSurprise;
        closeResult = setCloseResult;
    }

    private void Click()
    {
        // Subscribed before Dismiss so the message box opens only once the hide has finished.
        panel.onDismissed += () =>
            {
                GameObject go = Radical.AddChild(this.gameObject, prefab.transform);
                UIListItemContainer[] ulis = go.GetComponentsInChildren<UIListItemContainer>(true);
                List<UIListItemContainer> customList = new List<UIListItemContainer>();
                // The message box is opened only when the prefab holds exactly one
                // UIListItemContainer.
                if (ulis != null && ulis.Length == 1)
                {
                    customList.Add(ulis[0]); 
                    IgSingletonMonoBehaviour<IgMessageBoxDialog>.i.ShowInfoScroll(title, yesTag, closeResult, customList);
                }
            };

        closeSurprise();
        StandartHide();
    }

    private void ImmediateHide()
    {
        panel.DismissImmediate();
        title = IgLocalizationTag.space;
        yesTag = IgLocalizationTag.space;
        closeSurprise = null;
        closeResult = null;
    }

    private void StandartHide()
    {
        panel.Dismiss();
    }
}
