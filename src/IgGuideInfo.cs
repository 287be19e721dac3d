/*
 * Shows the info section of the guide: hero, enemy, boss and point panels, a change panel, a
 * localized caption and a description box. Player profile hints remember, per unit type, whether
 * that view was already seen. Hiding dismisses every panel, then either returns to the guide title
 * list or, after a tutorial, closes the guide through the parent. Start hides everything at once,
 * so the section begins closed.
 */
using UnityEngine;

public partial class IgGuideInfo : MonoBehaviour
{
    public UIPanel  panelChange;

    public IgGUIInputHelper butHero;
    public IgGUIInputHelper butEnemy;

    public GameObject[]  somalyObjects;
    public GameObject[]  firstTutorialHideObjects;

    public UIPanel  panelHero;
    public UIPanel  panelHeroPoints;

    public UIPanel  panelEnemy;
    public UIPanel  panelEnemyPoints;

    public UIPanel  panelBoss;

    public IgGuideDescription   desc;
    public GameObject           descPlace;

    public IgGuideTitle parent;

    [LocalizationField("TextInfoInfo")]
    public SpriteText       textInfo;
    public UIPanel          textInfoPanel;

    private bool isShow;

    public enum ChangeUnit
    {
        HERO,ENEMY
    }
    private ChangeUnit  nowChange;

    private bool        afterTutorial;

    private bool showDescription = true;

    /// <summary>
    /// Sets the caption from the localization table and reports the shared guide statistics event,
    /// which IgGuideTitle sends at most once until its flag is reset.
    /// </summary>
    void SetTextInfoInfo([LocalizationTag("TextInfoInfo")]IgLocalizationTag tagId)
    {
        textInfo.Text = IgSingletonClassic<IgLocalization>.instance.GetString(tagId);
        IgGuideTitle.FlurryEvent();
    }

    /// <summary>
    /// Maps a unit mode to its profile hint; any value other than ENEMY falls to the HERO hint.
    /// </summary>
    IgPlayerProfile.TutorialHint Hint(ChangeUnit mode)
    {
        switch(mode)
        {
        default:
            return IgPlayerProfile.TutorialHint.SHOWN_GUIDE_INFO_HERO;   
        case ChangeUnit.ENEMY:
            return IgPlayerProfile.TutorialHint.SHOWN_GUIDE_INFO_ENEMY;
        }
    }

    /// <summary>
    /// True when the profile already holds the hint for that unit.
    /// </summary>
    public bool CheckShown(ChangeUnit willChange)
    {
        return IgSingletonClassic<IgPlayerProfile>.i.GetHint(Hint(willChange));
    }

    bool ShowOtherHeroElements()
    {
        return true;
    }

    bool ShowChangeEnemyHero()
    {
        return true;
    }

    bool ShowChangeBoss()
    {
        return true;
    }

    
    public void StandartHide()
    {
        // Returns early when the section is not showing, so repeated calls do nothing.
        if(!isShow)
            return;;

        isShow = false;

        // Outside the tutorial, the title list is reopened once the change panel finishes
        // dismissing; after a tutorial, the parent hides together with its label instead.
        if(!afterTutorial)
        {
            panelChange.onDismissed += parent.StandartShow;
        }
        else
        {
            parent.StandartHide(true);
        }

        panelHero.Dismiss();
        panelEnemy.Dismiss();

        panelHeroPoints.Dismiss();
        panelEnemyPoints.Dismiss();
        panelBoss.Dismiss();

        if(showDescription)
            desc.StandartHide();

        panelChange.Dismiss();
        textInfoPanel.Dismiss();
    }

    public void ImmediateHide()
    {
        isShow = false;
        panelHero.DismissImmediate();
        panelEnemy.DismissImmediate();
        panelBoss.DismissImmediate();
        panelHeroPoints.DismissImmediate();
        panelEnemyPoints.DismissImmediate();
        panelChange.DismissImmediate();
        textInfoPanel.DismissImmediate();
    }

    void Start()
    {
        ImmediateHide();
    }


    void OnHeroClicked()
    {
        // Re-shows the section for the hero view, keeping the tutorial flag from the last show.
        StandartShow(IgGuideInfo.ChangeUnit.HERO,afterTutorial);
    } 
           

    void OnEnemyClicked()
    {
        StandartShow(IgGuideInfo.ChangeUnit.ENEMY,afterTutorial);
    }

    /// <summary>
    /// The boss panel always comes in with the enemy panel, since ShowChangeBoss returns true.
    /// </summary>
    void BringInEnemyPanels()
    {
        panelEnemy.BringIn();
        if(ShowChangeBoss())
            panelBoss.BringIn();
    }

}
