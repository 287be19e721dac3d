/*
 * Shows the lustre section of the guide, switching between a hero view and an enemy view; the
 * enemy view also plays a fire effect. StandartShow records the profile hint for the chosen view
 * and opens the panels on the first call. On later calls it swaps views by dismissing the current
 * panel and bringing in the other when that dismissal ends. Button states mark which view is
 * active, and extra objects are enabled only when a given character is installed. StandartHide
 * returns to the guide title list, or after a tutorial closes the whole guide.
 */
using UnityEngine;

public class IgGuideLustre : MonoBehaviour 
{
    public UIPanel panelHero;
    public UIPanel panelEnemy;
    public UIPanel panelChange;

    public IgGuideTitle parent;

    public IgGUIInputHelper butHero;
    public IgGUIInputHelper butEnemy;

    public ParticleSystem effectFire;

    public IgGuideDescription desc;
    public GameObject         descPlace;
    
    public GameObject[]  valeryObjects;

    [LocalizationField("TextInfoLustre")]
    public SpriteText       textInfo;
    public UIPanel          textInfoPanel;

    public enum ChangeUnit
    {
        HERO,ENEMY
    }
    private ChangeUnit  showNow;
    private bool        isShow;
    private bool        afterTutorial;

    private bool showDescription = true;
    
    void SetTextInfoLustre([LocalizationTag("TextInfoLustre")]IgLocalizationTag tagId)
    {
        textInfo.Text = IgSingletonClassic<IgLocalization>.instance.GetString(tagId);
        IgGuideTitle.FlurryEvent();
    }

    IgPlayerProfile.TutorialHint Hint(ChangeUnit mode)
    {
        switch(mode)
        {
        default:
            return IgPlayerProfile.TutorialHint.SHOWN_GUIDE_LUSTRE_HERO;   
        case ChangeUnit.ENEMY:
            return IgPlayerProfile.TutorialHint.SHOWN_GUIDE_LUSTRE_ENEMY;
        }
    }

    public bool CheckShown(ChangeUnit change)
    {
        return IgSingletonClassic<IgPlayerProfile>.i.GetHint(Hint(change));
    }

    /// <summary>
    /// The hint is recorded before any early return, so even a repeated request for the view
    /// already shown marks it as seen.
    /// </summary>
    public void StandartShow(ChangeUnit change,bool  isTutorial)
    {
        IgSingletonClassic<IgPlayerProfile>.i.SetHint(Hint(change));
        afterTutorial = isTutorial;

        // After a tutorial, the parent shows only its label and go button around this section.
        if(isTutorial)
        {
            parent.ShowAfterTutorial();
        }

        if(!isShow)
        {
            if(ShowChangeEnemyHero())
            {
                // The lambdas read afterTutorial at click time, so they use the flag from the
                // latest show call.
                butHero.Clicked += ()=>StandartShow(ChangeUnit.HERO,afterTutorial);                              
                butEnemy.Clicked += ()=>StandartShow(ChangeUnit.ENEMY,afterTutorial);
                panelChange.BringIn();
            }
            
            textInfoPanel.BringIn();
            SetTextInfoLustre(IgLocTag.HELP_TITLE_LUSTRE);

            if(change==ChangeUnit.HERO)
            {
                panelHero.BringIn();
            }
            else if (change == ChangeUnit.ENEMY)
            {
                panelEnemy.BringIn();
                // The fire effect belongs to the enemy view only and starts as its panel comes in.
                effectFire.Play();
            }
        }
        else
        {
            if(ShowChangeEnemyHero())
            {
                // Same view already shown: returns before the button states, the description and
                // the extra objects are touched again.
                if(showNow == change)
                {
                    return;
                }
                
                if(change==ChangeUnit.HERO && showNow == ChangeUnit.ENEMY)
                {
                    // Switch example: showNow is ENEMY and change is HERO, so the enemy panel is
                    // dismissed and the hero panel comes in after it finishes.
                    panelEnemy.onDismissed+= ()=> {panelHero.BringIn();} ;
                    panelEnemy.Dismiss();            
                }
                else if(change == ChangeUnit.ENEMY && showNow == ChangeUnit.HERO)
                {
                    panelHero.onDismissed+= ()=> {panelEnemy.BringIn(); effectFire.Play();} ;
                    panelHero.Dismiss();
                }
            }
        }
        
        // The active button follows the requested view, and the other button is set passive.
        if(ShowChangeEnemyHero())
        {
            if(change==ChangeUnit.HERO)
            {
                butHero.State = "activ";
                butEnemy.State = "passiv";
            }
            else if(change==ChangeUnit.ENEMY)
            {
                butHero.State = "passiv";
                butEnemy.State = "activ";
            }
            else
            {
                butHero.State = "passiv";
                butEnemy.State = "passiv";
            }
        }

        if(showDescription)
        {
            desc.gameObject.transform.position = descPlace.transform.position;
            desc.StandartShow();
        }
        
        // showNow and isShow are updated last, so the branches above compare against the previous
        // view.
        showNow = change;
        isShow = true;
        
        // The extra objects are enabled only when the profile reports the named character as
        // installed.
        IgGUIManager.SetEnableEZGUI(valeryObjects,IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled("CHA_Scout_2"));
    }

    bool ShowChangeEnemyHero()
    {
        return true;
    }

    public void StandartHide()
    {
        if(!isShow)
            return;

        if(showDescription)
            desc.StandartHide();

        // Outside the tutorial, the title list reopens when the hero panel's dismissal ends; after
        // a tutorial, the parent hides with its label, which leads to its mainMenu callback.
        if(!afterTutorial)
        {
            panelHero.onDismissed += parent.StandartShow;
        }
        else
        {
            parent.StandartHide(true);
        }

        panelHero.Dismiss();
        panelEnemy.Dismiss();
        panelChange.Dismiss();
        textInfoPanel.Dismiss();

        isShow = false;
    }

    public void ImmediateHide()
    {
        isShow = false;
        panelHero.DismissImmediate();
        panelEnemy.DismissImmediate();
        panelChange.DismissImmediate();
        textInfoPanel.DismissImmediate();
    }

    void Start()
    {
        ImmediateHide();
    }

}
