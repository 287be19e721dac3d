/*
 * Connects the mission list, the mission info panel and the team versus display into one mission
 * screen. UpdateMissions rebuilds the list, whose automatic selection flows through OnClickMission
 * into SelectedMission and the info panel, then refreshes the teams. Team slots come from the
 * active indices of the list's team selector, or slots 0 and 1 when there is none, and are mapped
 * into the profile's stored teams. OnSelectMission fires on every mission or team change so the
 * owner can recompute its state, and a color change runs as a coroutine that saves the team and
 * refreshes.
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
    public class IgMissionSelector : MonoBehaviour
    {
        [ComponentJustGet]
        [ComponentToGet]
        IgMissionList missionList;

        [ComponentJustGet]
        [ComponentToGet]
        IgMissionInfo missionInfo;

        public UIColorMessage ColorMessage { get; set; }

        [ComponentToGet]
        [ComponentJustGet]
        IgTeamVS teamVS;

        public string SelectedMission { get; private set; }

        public System.Action<IgTeamData> OnTeamButton;
        public System.Action OnSelectMission;

        bool wasStarted = false;

        void Start()
        {
            if(wasStarted)
            {
                return;
            }
            wasStarted = true;

            // Pack progress is refreshed before the list is built, and the list's icons read it.
            IgPlayerProfile.instance.UpdatePackProgress();
            IgPrefabClassConstructor.Initialization(this, gameObject);
        }

        public void UpdateMissions()
        {
            if(!wasStarted)
            {
                Start();
            }

            if(missionList != null)
            {
                // Assigned before UpdateMissionList, because the rebuild ends with a selection
                // that must reach OnClickMission.
                missionList.OnSelectMission = OnClickMission;
                missionList.UpdateMissionList();
                if(missionList.TeamSelector != null)
                {
                    missionList.TeamSelector.OnChangeValue = UpdateTeams;
                }
            }
            UpdateTeams();
        }

        void OnClickMission(string id)
        {
            if(missionInfo != null)
            {
                missionInfo.SetMissionInfo(id);
            }
            SelectedMission = id;
            if(OnSelectMission != null)
            {
                OnSelectMission();
            }
        }

        public void UpdateTeams()
        {
            if(!wasStarted)
            {
                Start();
            }

            if(teamVS != null)
            {
                // Without a team selector the first two stored teams are used. The check below
                // only requires at least as many stored teams as active slots.
                int[] actives = ((missionList == null) || (missionList.TeamSelector == null))?(new int[] {0, 1}):(missionList.TeamSelector.Actives());

                IgTeamData[] teams = IgPlayerProfile.i.teamsStored;
                if(teams == null || teams.Length < actives.Length)
                {
                    return;
                }

                IgTeamData[] currentTeams = IgUtils.ArrayGetAt(teams, actives);
                teamVS.SetTeams(currentTeams);
                teamVS.OnTeamButton = ClickTeamButton;
                teamVS.OnColorButton = ClickColorButton;
            }

            // Fires even when there is no teamVS, so a change of teams also triggers the owner's
            // recheck.
            if(OnSelectMission != null)
            {
                OnSelectMission();
            }
        }

        /// <summary>
        /// Returns null when there are fewer stored teams than active slots, which the callers
        /// treat as nothing selected.
        /// </summary>
        public IgTeamData[] SelectedTeams()
        {
            int[] actives = ((missionList == null) || (missionList.TeamSelector == null))?(new int[] {0, 1}):(missionList.TeamSelector.Actives());

            IgTeamData[] teams = IgPlayerProfile.i.teamsStored;
            if(teams == null || teams.Length < actives.Length)
            {
                return null;
            }
            return IgUtils.ArrayGetAt(teams, actives);
        }

        /// <summary>
        /// ind is a slot in the display, mapped through the active indices; with actives {2, 0},
        /// ind 0 opens stored team 2.
        /// </summary>
        void ClickTeamButton(int ind)
        {
            if(OnTeamButton == null)
            {
                return;
            }

            int[] actives = ((missionList == null) || (missionList.TeamSelector == null))?(new int[] {0, 1}):(missionList.TeamSelector.Actives());

            IgTeamData[] teams = IgPlayerProfile.i.teamsStored;
            if(teams == null || teams.Length < actives.Length)
            {
                return;
            }

            if(ind < 0 || ind >= actives.Length)
            {
                return;
            }

            OnTeamButton(teams[actives[ind]]);
        }

        void ClickColorButton(int ind)
        {
            if(ColorMessage == null)
            {
                return;
            }

            int[] actives = ((missionList == null) || (missionList.TeamSelector == null))?(new int[] {0, 1}):(missionList.TeamSelector.Actives());

            IgTeamData[] teams = IgPlayerProfile.i.teamsStored;
            if(teams == null || teams.Length < actives.Length)
            {
                return;
            }

            if(ind < 0 || ind >= actives.Length)
            {
                return;
            }

            RadicalRoutine.CreateAndRunSimple(OnChangeColor(teams[actives[ind]].uuid));
        }

        /// <summary>
        /// The team is found by uuid at the start, then the coroutine waits for the color dialog.
        /// Whatever CurrentColor holds afterwards is saved, and the display is rebuilt through
        /// UpdateTeams.
        /// </summary>
        System.Collections.IEnumerator OnChangeColor(string uuid)
        {
            IgTeamData[] ts = IgPlayerProfile.i.teamsStored;
            if(ts == null || ts.Length == 0)
            {
                yield break;
            }
            int ind = Array.FindIndex(ts, (x) => x.uuid == uuid);
            if(ind == -1)
            {
                yield break;
            }
            IgTeamData t = ts[ind];

            yield return ColorMessage.ShowColorMessage(t.color);
            t.color = ColorMessage.CurrentColor;

            IgPlayerProfile.i.SaveTeamData(t);
            UpdateTeams();
        }
    }
}
