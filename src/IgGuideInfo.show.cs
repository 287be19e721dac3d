using UnityEngine;

public partial class IgGuideInfo
{
    public void StandartShow(ChangeUnit change, bool isTutorial)
    {
        IgSingletonClassic<IgPlayerProfile>.i.SetHint(Hint(change));
        afterTutorial = isTutorial;

        if(isTutorial)
        {
            parent.ShowAfterTutorial();
        }

        if(!isShow)
        {
            if(ShowChangeEnemyHero())
            {
                butHero.SetClickedAction(OnHeroClicked);
                butEnemy.SetClickedAction(OnEnemyClicked);
                panelChange.BringIn();
            }

            textInfoPanel.BringIn();
            SetTextInfoInfo(new IgLocalizationTag("HELP_TITLE_INFO"));

            if(change == ChangeUnit.HERO)
            {
                panelHero.BringIn();
                panelHeroPoints.BringIn();
            }
            else if(change == ChangeUnit.ENEMY)
            {
                BringInEnemyPanels();
                panelEnemyPoints.BringIn();
            }
        }
        else
        {
            if(ShowChangeEnemyHero())
            {
                if(nowChange == change)
                {
                    return;
                }

                if(change == ChangeUnit.HERO && nowChange == ChangeUnit.ENEMY)
                {
                    panelEnemy.onDismissed += ()=> {panelHero.BringIn();};
                    panelEnemy.Dismiss();
                    panelBoss.Dismiss();
                    panelEnemyPoints.Dismiss();
                    panelHeroPoints.BringIn();
                }
                else if(change == ChangeUnit.ENEMY && nowChange == ChangeUnit.HERO)
                {
                    panelHero.onDismissed += BringInEnemyPanels;
                    panelHero.Dismiss();
                    panelHeroPoints.Dismiss();
                    panelEnemyPoints.BringIn();
                }
            }
        }

        if(ShowChangeEnemyHero())
        {
            butHero.State = change == ChangeUnit.HERO ? "activ" : "passiv";
            butEnemy.State = change == ChangeUnit.ENEMY ? "activ" : "passiv";
        }

        if(showDescription)
        {
            desc.gameObject.transform.position = descPlace.transform.position;
            desc.StandartShow();
        }

        nowChange = change;
        isShow = true;

        IgGUIManager.SetEnableEZGUI(somalyObjects, ShowOtherHeroElements());
        IgGUIManager.SetEnableEZGUI(firstTutorialHideObjects, IgSingletonClassic<IgPlayerProfile>.i.IsFirstTutorialComplete());
    }
}
