/*
 * Shows the loot section of the guide: three panels, a localized caption and a description box.
 * The description's content is picked through pairs of hud and help buttons. Showing wires each
 * hud button to OnInput, which finds the paired help button and forwards it to the description.
 * Hiding reopens the guide title list once the left panel is dismissed.
 */
using UnityEngine;

public class IgGuideLoot : MonoBehaviour 
{
    public UIPanel panelLeft;
    public UIPanel panelRight;
    public UIPanel panelCentr;

    public IgGuideTitle parent;

    public IgGuideDescription desc;
    public GameObject descPlace;

    [LocalizationField("TextInfoLoot")]
    public SpriteText textInfo;
    public UIPanel          textInfoPanel;

    public IgGuideHud.IgGuideHelpDescription[]  helpClick;
    
    private bool isShow;
    private bool showDesc = true;
    
    void Start()
    {
        ImmediateHide();
    }
    
    void SetTextInfoLoot([LocalizationTag("TextInfoLoot")]IgLocalizationTag tagId)
    {
        textInfo.Text = IgSingletonClassic<IgLocalization>.instance.GetString(tagId);
    }
    
    /// <summary>
    /// Guarded by isShow, so a second call while open neither brings panels in nor wires the
    /// buttons again.
    /// </summary>
    public void StandartShow()
    {
        if(!isShow)
        {
            panelLeft.BringIn();
            panelRight.BringIn();
            panelCentr.BringIn();
            textInfoPanel.BringIn();
            SetTextInfoLoot(IgLocTag.HELP_TITLE_LOOT);
            if(showDesc)
            {
                if(helpClick!=null)
                for(int i=0; i<helpClick.Length; i++)
                {
                    helpClick[i].buttonHud.SetClickedControlAction(OnInput);
                }
                // The description box is moved to this section's anchor before it is shown,
                // because it is also used by other sections.
                desc.gameObject.transform.position           = descPlace.transform.position;
                desc.StandartShow();
            }
            isShow = true;
            IgGuideTitle.FlurryEvent();
        }
    }

    /// <summary>
    /// Linear search over the helpClick pairs; returns the help button paired with the given hud
    /// button, or null when none matches or the array is null.
    /// </summary>
    IgGUIInputHelper GetHelp(IgGUIInputHelper hud)
    {
        if(helpClick != null)
            for(int i=0; i<helpClick.Length; i++)
        {
            if(hud == helpClick[i].buttonHud)
            {
                return helpClick[i].buttonHelp;
            }
        }
        return null;
    }

    /// <summary>
    /// Clicks on hud buttons without a pair are ignored.
    /// </summary>
    void OnInput(IgGUIInputHelper button)
    {
        IgGUIInputHelper but = GetHelp(button);
        if(but != null)
        {
            desc.OnInput(but);
        }
    }

    public void StandartHide()
    {
        if(!isShow)
            return;
        // Subscribed before Dismiss, so the title list comes back when the left panel's dismissal
        // ends.
        panelLeft.onDismissed += parent.StandartShow;
        panelLeft.Dismiss();
        panelRight.Dismiss();
        panelCentr.Dismiss();
        textInfoPanel.Dismiss();
        if(showDesc)
            desc.StandartHide();
        isShow = false;
    }

    public void ImmediateHide()
    {
        panelLeft.DismissImmediate();
        panelRight.DismissImmediate();
        panelCentr.DismissImmediate();
        isShow = false;
    }

}
