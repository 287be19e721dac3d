/*
 * Drives the guide's title screen: a scroll list with one button per section the player may see,
 * each opening its section through SendMessage. Opening a section first dismisses the title panel,
 * and the section is shown from that panel's onDismissed handler. Sections call StandartShow here
 * to bring the list back. The back button either leaves the guide, running the mainMenu callback
 * once the label is dismissed, or closes whichever section is open.
 */
using UnityEngine;
using System.Collections;

public class IgGuideTitle : IgSingletonMonoBehaviour<IgGuideTitle>
{
    public UIPanel  panel;
    public UIPanel  panelLabel;

    public UIScrollList scroll;
    public GameObject   prefab;

    public IgGuideHud   hud;
    public IgGuideLustre lustre;
    public IgGuideInfo  info;
    public IgGuideDescription desc;
    public IgGuideLoot  loot;

    public IgGUIInputHelper buttonBack;
    public UIPanel          buttonBackPanel;

    public IgGUIInputHelper buttonGo;
    public UIPanel          buttonGoPanel;

    public SpriteText       textInfo;
    public UIPanel          textInfoPanel;

    public delegate void showLastMenu();
    public showLastMenu mainMenu;

    /// <summary>
    /// Section ids; each one builds both its button text tag and its Show method name, so renaming
    /// one needs matching changes in both.
    /// </summary>
    static string[] list = {"hud","lustre","info","loot"};

    bool isShow;

    static bool isFlurryEventWasSent = false;

    /// <summary>
    /// Returns false until both the profile and database singletons exist and the first tutorial is
    /// complete; loot also needs skirmish to be available, and every other id is accepted.
    /// </summary>
    public bool isNeedAdd(string name) 
    {
        if(!IgSingletonClassic<IgPlayerProfile>.isInstantiated || !IgSingletonClassic<IgDatabase>.isInstantiated)
            return false;

        if(!IgSingletonClassic<IgPlayerProfile>.i.IsFirstTutorialComplete())
            return false;

        if(name == "loot")
            return IgSingletonClassic<IgPlayerProfile>.i.IsSkirmishAvailable();

        return true;
    }

    void AddButton(string listId)
    {
        GameObject  go = Radical.AddChild(panel.gameObject,prefab.transform);
        
        IgGUIInputHelper[] helpers = go.GetComponentsInChildren<IgGUIInputHelper>(true);

        if(helpers == null)
            return;

        // Example: listId hud sends ShowHUD to this object; a missing receiver is ignored.
        helpers[0].Clicked += ()=>SendMessage("Show" + listId.ToUpper(),SendMessageOptions.DontRequireReceiver);


        PackedSprite[] pack = go.GetComponentsInChildren<PackedSprite>(true);

        PackedSprite sprite = null;
        if(pack == null)
            return ;

        // The last child named picture wins; its state is chosen by the id, and a sprite without
        // that state ends setup before the text and scroll entry are added.
        for(int i = 0;i<pack.Length;++i)
        {
            if(pack[i].gameObject.name == "picture")
            {
                sprite = pack[i];
            }
        }

        if(sprite == null)
        {
            return;
        }

        if(sprite.GetStateIndex(listId)>=0)
            sprite.SetState(sprite.GetStateIndex(listId));
        else
            return;



        SpriteText text = FindButtonText(go);

        if(text == null)
        {
            return;
        }

        text.Text = IgSingletonClassic<IgLocalization>.i.GetString(GetHelpTitleTag(listId));

        UIListItemContainer[] itemContainers = go.GetComponentsInChildren<UIListItemContainer>(true);

        if(itemContainers != null)
        if(itemContainers.Length>0)
        {
            scroll.AddItem(itemContainers[0]);
        }
    }

    /// <summary>
    /// Returns the last SpriteText, inactive ones included, whose object is named text, or null.
    /// </summary>
    static SpriteText FindButtonText(GameObject go)
    {
        SpriteText[] texts = go.GetComponentsInChildren<SpriteText>(true);

        SpriteText text = null;

        if(texts == null)
            return null;

        for(int i=0; i<texts.Length; i++)
        {
            if(texts[i].gameObject.name == "text")
            {
                text = texts[i];
            }
        }
        return text;
    }

    static IgLocalizationTag GetHelpTitleTag(string id)
    {
        return new IgLocalizationTag("HELP_TITLE_" + id.ToUpper());
    }

    /// <summary>
    /// Yields one tag per section id, each paired with the prefab's text component.
    /// </summary>
    [LocalizationTag]
    IEnumerator LocalizationTags()
    {
        SpriteText st = FindButtonText(prefab);
        foreach(var i in list)
        {
            yield return new IgLocalizationTagInfo(GetHelpTitleTag(i),st);
        }
    }

    void ClearScroll()
    {
        if(IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
        {
            // When the GUI manager exists, items are destroyed through it first and the list is
            // then cleared with false; otherwise the list is cleared with true.
            for(int i = 0;i<scroll.Count;++i)
                IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(scroll.GetItem(i).gameObject);

            scroll.ClearList(false);
        }
        else
        {
            scroll.ClearList(true);
        }
    }

    public void StandartShow()
    {
        if(isShow)
            return;

        isShow = true;

        ClearScroll();

        if(list == null)
            return ;

        for(int i=0; i<list.Length; i++)
        {
            if(isNeedAdd(list[i]))
            AddButton(list[i]);
        }

        // Touch scrolling is turned on only when the items do not all fit in view.
        if(scroll.AllInView)
            scroll.TouchScroll = false;
        else
            scroll.TouchScroll = true;

        panel.BringIn();
        panelLabel.BringIn();
        buttonBackPanel.BringIn();
        buttonBack.Clicked = ClickBack;
        textInfo.Text = " ";
        textInfoPanel.BringIn();

    }

    /// <summary>
    /// hideLabel false keeps the label and back button for a switch to a section; true leaves the
    /// guide and calls mainMenu after the label is dismissed.
    /// </summary>
    public void StandartHide(bool hideLabel)
    {
        isShow = false;
        panel.Dismiss();
        textInfoPanel.Dismiss();
        if(hideLabel)
        {
            panelLabel.onDismissed+=()=>
            {
                if(mainMenu != null)
                mainMenu();
            };

            panelLabel.Dismiss();
            buttonBackPanel.Dismiss();
            buttonGoPanel.Dismiss();
        }
    }

    public void ImmediateHide()
    {
        isShow = false;
        panel.DismissImmediate();
        panelLabel.DismissImmediate();
        textInfoPanel.DismissImmediate();
        buttonBackPanel.DismissImmediate();
        buttonGoPanel.DismissImmediate();
    }

    void Start()
    {
        ImmediateHide();
        IgSingletonMonoBehaviour<IgGUIManager>.instance.AddScroll(scroll);
    }


    public void ShowINFO()
    {
        // The handler is added before StandartHide, so the section opens only when the title
        // panel's dismissal ends.
        panel.onDismissed+=()=>
        {
            info.StandartShow(IgGuideInfo.ChangeUnit.HERO,false);
        };
        StandartHide(false);
    }

    public void ShowHUD()
    {
        panel.onDismissed+=()=>
        {
            hud.StandartShow(false);
        };
        StandartHide(false);
    }

    public void ShowLUSTRE()
    {
        panel.onDismissed+=()=>
        {
            lustre.StandartShow(IgGuideLustre.ChangeUnit.HERO,false);
        };
        StandartHide(false);
    }

    public void ShowLOOT()
    {
        panel.onDismissed+=()=>
        {
            loot.StandartShow();
        };
        StandartHide(false);
    }

    void ClickBack()
    {
        // From the list, the statistics flag is reset and the guide closes; otherwise each section
        // is told to hide, and info, lustre and loot return early unless shown.
        if(isShow)
        {
            isFlurryEventWasSent = false;
            StandartHide(true);
        }
        else
        {
            info.StandartHide();
            lustre.StandartHide();
            hud.StandartHide();
            loot.StandartHide();
        }
    }


    public void ShowAfterTutorial()
    {
        panelLabel.BringIn();
        buttonGoPanel.BringIn();
        // Assigning instead of using += replaces any earlier handler, so the go button runs only
        // ClickBack.
        buttonGo.Clicked = ClickBack;
    }

    /// <summary>
    /// Sends the statistics event on the first call only; later calls do nothing until ClickBack
    /// resets the flag.
    /// </summary>
    public static void FlurryEvent()
    {
        if(!isFlurryEventWasSent)
            IgStatistics.Event("GUI Guide");
        
        isFlurryEventWasSent = true;
        
    }
}
