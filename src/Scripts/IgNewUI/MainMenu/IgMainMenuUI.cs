/*
 * Drives a menu with two screens, a mission selector and a team editor, plus shared back, next and
 * currency controls. Start, which Hide, ShowMissions and ShowTeam also run on demand, wires the
 * buttons and hides everything. ShowMissions and ShowTeam switch the panel selector and bring the
 * controls in, and teamIsActive records which screen is up so the back and next buttons behave
 * differently on each. The mission screen calls back into ShowTeam and UpdatNextButton, and a team
 * passed to ShowTeam is saved the next time ShowMissions runs. OnNextButton checks the mission and
 * teams, then saves the profile and loads the mission.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UI4;
using QuataNor.Multiplayer;

namespace QuataNor.UI
{
    public class IgMainMenuUI : MonoBehaviour
    {
        [SerializeField]
        protected UIPanelSelector panels;

        [ComponentToGet]
        [ComponentJustGet]
        IgMissionSelector missionScreen;

        [ComponentToGet]
        [ComponentJustGet]
        IgTeamCreater teamScreen;

        [ComponentToGet]
        [ComponentJustGet]
        UIMessage message;

        [ComponentToGet]
        [ComponentJustGet]
        UIColorMessage colorMessage;

        [ComponentToGet]
        [ReferenceName("UI_BACKBUTTON")]
        ButtonExtension backButton;
        [ReferenceName("UI_BACKBUTTON")]
        [ComponentToGet]
        UICanvasPanel backButtonPanel = null;

        [ComponentToGet]
        [ReferenceName("UI_NEXT_BUTTON")]
        ButtonExtension nextButton;
        [ReferenceName("UI_NEXT_BUTTON")]
        [ComponentToGet]
        UICanvasPanel nextButtonPanel = null;

        [ComponentToGet]
        [ReferenceName("UI_COINS_PANEL")]
        UICanvasPanel coinsPanel = null;
        IgCurrencyPanel currencyPanel = null;

        [GameObjectToGet]
        [ReferenceName("UI_PANEL_TOP")]
        GameObject panelTop = null;
        [GameObjectToGet]
        [ReferenceName("UI_PANEL_BOTTOM")]
        GameObject panelBottom = null;
        [GameObjectToGet]
        [ReferenceName("UI_BACKGROUND")]
        GameObject backGround = null;

        /// <summary>
        /// Invoked by the back button only while the mission screen is showing; on the team screen
        /// the back button returns to missions instead.
        /// </summary>
        public System.Action OnBackAction;

        /// <summary>
        /// These two are read when the currency panel is clicked, not when Start runs, so handlers
        /// assigned after Start still fire.
        /// </summary>
        public System.Action OnCoinsClick;
        public System.Action OnGemsClick;

        [SerializeField]
        bool startInEditor;

        /// <summary>
        /// True while the team editor is showing. It blocks a second ShowTeam, makes back return to
        /// missions, and disables the next button's action.
        /// </summary>
        bool teamIsActive;

        /// <summary>
        /// Guards Start so that the lazy calls from the public methods and Unity's own Start call
        /// set up only once.
        /// </summary>
        bool wasStarted = false;

        /// <summary>
        /// The team last passed to ShowTeam, held until ShowMissions saves it to the profile and
        /// clears it.
        /// </summary>
        IgTeamData currentTeamData;

        /// <summary>
        /// Leaves the whole menu hidden. Panels are dismissed without animation and the background,
        /// top and bottom objects are deactivated, so nothing shows until ShowMissions or ShowTeam
        /// runs.
        /// </summary>
        void Start()
        {
            if(wasStarted)
            {
                return;
            }
            Util.SetActiveSafe(gameObject, true);
            // Runs before any of the null checks below that read the attribute-tagged fields.
            IgPrefabClassConstructor.Initialization(this, gameObject);
            // Set before the wiring below, so a nested call into Start returns at once.
            wasStarted = true;

            if(backButton != null)
            {
                backButton.Clicked = OnBackButton;
            }
            if(nextButton != null)
            {
                nextButton.Clicked = OnNextButton;
            }
            if(panels != null)
            {
                panels.SetUnselected(true);
            }

            if(backButtonPanel != null)
            {
                backButtonPanel.DismissImmediate();
            }
            if(nextButtonPanel != null)
            {
                nextButtonPanel.DismissImmediate();
            }
            if(coinsPanel != null)
            {
                coinsPanel.DismissImmediate();
            }

            if(backGround != null)
            {
                Util.SetActiveSafe(backGround, false);
            }
            if(panelTop != null)
            {
                Util.SetActiveSafe(panelTop, false);
            }
            if(panelBottom != null)
            {
                Util.SetActiveSafe(panelBottom, false);
            }

            if(coinsPanel != null)
            {
                currencyPanel = coinsPanel.gameObject.GetComponent<IgCurrencyPanel>();
            }
            if(currencyPanel != null)
            {
                // The lambdas look up OnCoinsClick and OnGemsClick on each click, so reassigning
                // those fields later takes effect without rewiring.
                currencyPanel.OnCoinsClick = () =>
                {
                    if(OnCoinsClick != null)
                    {
                        OnCoinsClick();
                    }
                };
                currencyPanel.OnGemsClick = () =>
                {
                    if(OnGemsClick != null)
                    {
                        OnGemsClick();
                    }
                };
            }

            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Starts the dismiss animations first, then yields on DeactivateElements. The background
        /// and bars are switched off only after every panel has finished moving, so the fade-outs
        /// are not cut off.
        /// </summary>
        public System.Collections.IEnumerator Hide()
        {
            if(!wasStarted)
            {
                Start();
            }
            if(panels != null)
            {
                panels.SetUnselected(false);
            }

            if(backButtonPanel != null)
            {
                backButtonPanel.Dismiss();
            }
            if(nextButtonPanel != null)
            {
                nextButtonPanel.Dismiss();
            }
            if(coinsPanel != null)
            {
                coinsPanel.Dismiss();
            }

            yield return RadicalRoutine.CreateAndRunSimple(DeactivateElements());
        }

        /// <summary>
        /// Each loop polls one frame at a time until that panel's InTransition clears. The panels
        /// are waited on one after another, but because all were dismissed together, the total wait
        /// is about the longest single transition.
        /// </summary>
        System.Collections.IEnumerator DeactivateElements()
        {
            if(panels != null)
            {
                while(panels.InTransition)
                {
                    yield return null;
                }
            }
            if(backButtonPanel != null)
            {
                while(backButtonPanel.InTransition)
                {
                    yield return null;
                }
            }
            if(nextButtonPanel != null)
            {
                while(nextButtonPanel.InTransition)
                {
                    yield return null;
                }
            }
            if(coinsPanel != null)
            {
                while(coinsPanel.InTransition)
                {
                    yield return null;
                }
            }

            if(backGround != null)
            {
                Util.SetActiveSafe(backGround, false);
            }
            if(panelTop != null)
            {
                Util.SetActiveSafe(panelTop, false);
            }
            if(panelBottom != null)
            {
                Util.SetActiveSafe(panelBottom, false);
            }
        }

        /// <summary>
        /// Returns early without a mission screen, so the controls stay as they were. Any team
        /// edited on the team screen is saved before the switch.
        /// </summary>
        public void ShowMissions()
        {
            if(!wasStarted)
            {
                Start();
            }

            if(missionScreen == null)
            {
                return;
            }
            
            if(currentTeamData != null)
            {
                // Cleared after saving so that a later ShowMissions does not save the same team
                // again.
                IgPlayerProfile.i.SaveTeamData(currentTeamData);
                currentTeamData = null;
            }
            
            if(backGround != null)
            {
                Util.SetActiveSafe(backGround, true);
            }
            if(panelTop != null)
            {
                Util.SetActiveSafe(panelTop, true);
            }
            if(panelBottom != null)
            {
                Util.SetActiveSafe(panelBottom, true);
            }

            if(panels != null)
            {
                // UpdateMissions is passed as the action run for the "MISSION" selection, so the
                // mission list and teams are rebuilt each time this screen is shown.
                panels.UpdateSelection(missionScreen.UpdateMissions, "MISSION");
            }

            // Callbacks are reassigned on every call. Team buttons lead to ShowTeam, and mission
            // or team changes recompute the next button's lock.
            missionScreen.OnTeamButton = ShowTeam;
            missionScreen.OnSelectMission = UpdatNextButton;
            missionScreen.ColorMessage = colorMessage;
            teamIsActive = false;

            if(backButtonPanel != null)
            {
                backButtonPanel.BringIn();
            }
            if(nextButtonPanel != null)
            {
                nextButtonPanel.BringIn();
            }
            if(coinsPanel != null)
            {
                coinsPanel.BringIn();
            }
        }

        /// <summary>
        /// Records the team before the guard, so even when the switch is refused because the team
        /// screen is already up or data is null, the next ShowMissions saves whatever was passed
        /// here.
        /// </summary>
        public void ShowTeam(IgTeamData data)
        {
            currentTeamData = data;
            if(!wasStarted)
            {
                Start();
            }

            if(teamScreen == null || data == null || teamIsActive)
            {
                return;
            }

            if(backGround != null)
            {
                Util.SetActiveSafe(backGround, true);
            }
            if(panelTop != null)
            {
                Util.SetActiveSafe(panelTop, true);
            }
            if(panelBottom != null)
            {
                Util.SetActiveSafe(panelBottom, true);
            }

            if(panels != null)
            {
                panels.UpdateSelection(() => 
                {
                    teamScreen.SetTeam(data);
                }, "TEAM");
            }

            teamIsActive = true;

            if(backButtonPanel != null)
            {
                backButtonPanel.BringIn();
            }
            if(nextButtonPanel != null)
            {
                // The next button is dismissed on the team screen, and OnNextButton also ignores
                // clicks while teamIsActive is set.
                nextButtonPanel.Dismiss();
            }
            if(coinsPanel != null)
            {
                coinsPanel.BringIn();
            }
            teamScreen.Message = message;
        }

        /// <summary>
        /// Leaves the lock unchanged when there is no button, no mission screen or no selected
        /// mission. Otherwise it locks when the mission is unavailable, no teams are selected, or
        /// any selected team is empty or dead. For example, with an available mission and two teams
        /// where the second reports IsEmptyOrDead, locked ends up true.
        /// </summary>
        void UpdatNextButton()
        {
            if(nextButton == null)
            {
                return;
            }

            if(missionScreen == null)
            {
                return;
            }

            string mission = missionScreen.SelectedMission;
            if(string.IsNullOrEmpty(mission))
            {
                return;
            }

            bool locked = !IgPlayerProfile.i.IsMissionAvailable(mission);
            if(!locked)
            {
                var teams = missionScreen.SelectedTeams();
                if(teams == null || teams.Length == 0)
                {
                    locked = true;
                }
                else
                {
                    foreach(var team in teams)
                    {
                        if(team.IsEmptyOrDead())
                        {
                            locked = true;
                            break;
                        }
                    }
                }
            }
            nextButton.Locked = locked;
        }

        /// <summary>
        /// On the team screen this goes back through ShowMissions, which also saves the edited
        /// team; on the mission screen it hands control to OnBackAction.
        /// </summary>
        void OnBackButton()
        {
            if(teamIsActive)
            {
                ShowMissions();
            }
            else
            {
                if(OnBackAction != null)
                {
                    OnBackAction();
                }
            }
        }

        /// <summary>
        /// Repeats the checks from UpdatNextButton at click time and returns silently at the first
        /// failure, so a stale unlocked button cannot start an invalid mission.
        /// </summary>
        void OnNextButton()
        {
            if(teamIsActive)
            {
                return;
            }

            if(missionScreen == null)
            {
                return;
            }

            string missionId = missionScreen.SelectedMission;
            if(string.IsNullOrEmpty(missionId))
            {
                return;
            }

            if(!IgPlayerProfile.i.IsMissionAvailable(missionId))
            {
                return;
            }

            IgMissionParameters parameters = new IgMissionParameters();
            parameters.mission = IgDatabase.i.GetMissionByIdentificator(missionId);
            if(parameters.mission == null)
            {
                return;
            }

            var teams = missionScreen.SelectedTeams();
            if(teams == null || teams.Length == 0)
            {
                return;
            }
            foreach(var team in teams)
            {
                if(team.IsEmptyOrDead())
                {
                    return;
                }
            }

            // Locked before loading so that a second click cannot start the load twice.
            nextButton.Locked = true;
            // Teams are passed to RangeTeamData from last selected to first. The profile is
            // updated before SetupTeam and saved before the mission loads.
            for(int i = teams.Length - 1; i >= 0; i--)
            {
                IgTeamData team = teams[i];
                IgPlayerProfile.i.RangeTeamData(team.uuid);
            }

            parameters.SetupTeam();
            IgPlayerProfile.i.Save();
            IgMissionLoader.LoadMission(parameters);
        }
    }
}
