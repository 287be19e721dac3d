/*
 * Drives the hot-seat end-of-mission panel, which shows two teams side by side. ShowMissionEnd
 * builds the per-team views once through Start and brings the panel in. It then reads start and
 * end team data from the running game, or uses two default teams when no game runs, and fills each
 * TeamInfo. A coroutine plays the victory or defeat sound and, once the panel's transition ends,
 * releases the locked class-list and experience animations. Either button runs HideMissionEnd,
 * which dismisses the panel, reverses the input locks taken by ShowMissionEnd and, when a game
 * exists, waits on post-game advertising before calling PostMission.
 */
using System.Collections;
using QuataNor.Multiplayer;
using UI4;
using UnityEngine;

namespace QuataNor.UI
{
    public class IgHotSeatEnd : MonoBehaviour
    {
        [SerializeField] private GameObject team_left;
        [SerializeField] private GameObject team_right;

        [SerializeField] private ButtonExtension backgroundButton;
        [SerializeField] private ButtonExtension backButton;

        [SerializeField] private AudioSource soundDefeat;
        [SerializeField] private AudioSource soundVictory;
        [SerializeField] private UICanvasPanel panel;

        /// <summary>
        /// infos[0] is the left team and infos[1] the right; startData and endData are indexed the
        /// same way, so both need at least two entries.
        /// </summary>
        private TeamInfo[] infos;
        private IgTeamData[] startData;
        private IgTeamData[] endData;
        private bool wasStarted;

        private void Start()
        {
            if (wasStarted == true)
            {
                return;
            }

            wasStarted = true;

            infos = new TeamInfo[2];
            infos[0] = new TeamInfo();
            infos[1] = new TeamInfo();

            infos[0].Initialization(team_left);
            infos[1].Initialization(team_right);

            if (backButton != null)
            {
                // The back button starts hidden and the panel starts dismissed without a
                // transition.
                backButton.gameObject.SetActiveSafe(false);
            }

            panel.DismissImmediate();

            if (backButton != null)
            {
                backButton.Clicked = HideMissionEnd;
            }

            if (backgroundButton != null)
            {
                backgroundButton.Clicked = HideMissionEnd;
            }
        }

        private void StoreParameters()
        {
            if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
            {
                startData = IgSingletonMonoBehaviour<IgGame>.i.missionParams.teams;
                endData = IgSingletonMonoBehaviour<IgGame>.i.teamProgress;
            }
            else
            {
                startData = new IgTeamData[]
                {
                    IgTeamData.MakeDefaultTeam(IgDatabase.MissionPack.Ident.ELDEDEX), 
                    IgTeamData.MakeDefaultTeam(IgDatabase.MissionPack.Ident.KNDR)
                };

                // Without a game the end data equals the start data; SetParameters skips team data
                // in that case anyway.
                endData = startData;
            }
        }

        private void SetParameters()
        {
            if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
            {
                for (int i = 0; i < infos.Length; i++)
                {
                    infos[i].SetParameters(startData[i]);
                    // Kills are taken from all units and the mission's death entries, then
                    // filtered per team in SetKillData.
                    infos[i].SetKillData(startData[i], IgUnit.units, IgStats.i.mission.deaths);
                    infos[i].SetTeamData(startData[i], endData[i]);
                }
            }
            else
            {
                // Without a game, only names, icons and zero kill counts are set; the class list
                // and experience counter are left as they were.
                for (int i = 0; i < infos.Length; i++)
                {
                    infos[i].SetParameters(startData[i]);
                    infos[i].SetKillData(startData[i], null, null);
                }
            }
        }

        public void ShowMissionEnd()
        {
            if (wasStarted == false)
            {
                Start();
            }

            if (panel != null)
            {
                panel.BringIn();
            }

            // The data has to be stored before SetParameters reads it.
            StoreParameters();
            SetParameters();

            RadicalRoutine.CreateAndRunSimple(StartCalculation());

            // Takes the UI manager's input lock for this panel while unlocking the event-system
            // input; HideGameImplementation does the reverse.
            if (UIManager.IsInstantiated)
            {
                UIManager.instance.LockInput(this);
            }

            IgSingletonMonoBehaviour<UI4.EventSystemExtensions>.i.UnlockInput(IgSingletonMonoBehaviour<UI4.EventSystemExtensions>.i, string.Empty);
        }

        private IEnumerator StartCalculation()
        {
            // The victory sound plays only when a game exists and ended in VICTORY; every other
            // case, including no game, plays the defeat sound.
            if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.gameState == IgGameState.VICTORY)
            {
                IgGUIManager.PlayGUIAudioSource(soundVictory);
            }
            else
            {
                IgGUIManager.PlayGUIAudioSource(soundDefeat);
            }

            while (panel.InTransition) yield return null;

            // Animations start only after the panel's transition ends, so the values move on the
            // fully shown panel.
            for (int i = 0; i < infos.Length; i++)
            {
                infos[i].PlayAnimation();
            }
        }

        private void HideMissionEnd()
        {
            RadicalRoutine.CreateAndRunSimple(HideGameImplementation());
        }

        private IEnumerator HideGameImplementation()
        {
            // The input locks are swapped back only after the dismiss transition finishes.
            panel.Dismiss();

            while (panel.InTransition)
            {
                yield return null;
            }

            if (UIManager.IsInstantiated)
            {
                UIManager.instance.UnlockInput(this);
            }

            IgSingletonMonoBehaviour<UI4.EventSystemExtensions>.i.LockInput(IgSingletonMonoBehaviour<UI4.EventSystemExtensions>.i, string.Empty);

            if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
            {
                // PostMission runs only after the advertising routine completes.
                yield return IgGameAdvertising.ShowAfterGame(IgSingletonMonoBehaviour<IgGame>.i);
                IgSingletonMonoBehaviour<IgGame>.i.PostMission();
            }
        }

        #region Separate Commands

        /// <summary>
        /// One team's column: race icon, colour, name, kill totals, class list, experience counter
        /// and winner marker.
        /// </summary>
        [ComponentsAllToGet]
        private class TeamInfo : IgPrefabClassConstructor
        {
            [GameObjectToGet]
            private GameObject winner;

            private UnityEngine.UI.Text kill_score;
            private UnityEngine.UI.Text kill_count;
            private IgClassesList team_list;
            private AutoSetupImage clan_icon;
            private UnityEngine.UI.Image clan_color;
            private UICounter exp_counter;
            private UnityEngine.UI.Text team_name;

            public void SetParameters(IgTeamData data)
            {
                if (clan_icon != null)
                {
                    clan_icon.SetRaceIcon(data.CalculateRace());
                }

                if(IgSingletonMonoBehaviour<IgGame>.isInstantiated)
                {
                    IgTeam[] teams = IgSingletonMonoBehaviour<IgGame>.i.teamsList;

                    if(teams != null && teams.Length > 0)
                    {
                        for(int i = 0; i < teams.Length; ++i)
                        {
                            IgTeam t = teams[i];

                            // Colour and name come from the first live team whose uuid matches;
                            // with no match they keep their previous values.
                            if (t == null || t.uuid != data.uuid)
                            {
                                continue;
                            }

                            if (clan_color != null)
                            {
                                clan_color.color = t.InterfaceColor;
                            }

                            if (team_name != null)
                            {
                                team_name.text = t.InterfaceName;
                            }

                            break;
                        }
                    }
                }

                if (winner != null)
                {
                    // The winner marker is hidden here and shown again only by SetTeamData.
                    winner.SetActiveSafe(false, true);
                }
            }

            public void SetKillData(IgTeamData data, IgUnit[] units, IgStats.DeathCommonEntry[] deaths)
            {
                // No deaths or no units shows zero for both kill fields.
                if (deaths == null || deaths.Length == 0 || units == null || units.Length == 0)
                {
                    if (kill_score != null)
                    {
                        kill_score.text = "0";
                    }

                    if (kill_count != null)
                    {
                        kill_count.text = "0";
                    }

                    return;
                }

                int kills = 0;
                int score = 0;
                IgUnit unitReference;

                foreach (IgStats.DeathCommonEntry d in deaths)
                {
                    // Only deaths credited to this team count; entries with an empty killer-team
                    // id are skipped.
                    if (d.uuid_killer_team == string.Empty || d.uuid_killer_team != data.uuid)
                    {
                        continue;
                    }

                    kills += d.count;

                    // A victim not found among units still adds to kills but not to score.
                    // Example: an entry with count 3 whose victim scores 50 adds 3 kills and 150
                    // points.
                    unitReference = System.Array.Find<IgUnit>(units, (x) => x.uuid == d.uuid_victim);

                    if (unitReference != null)
                    {
                        score += d.count * IgMultiplayerHelper.CalculateKillScore(unitReference.statId, unitReference.exp);
                    }
                }

                if (kill_score != null)
                {
                    kill_score.text = score.ToString();
                }

                if (kill_count != null)
                {
                    kill_count.text = kills.ToString();
                }
            }

            public void SetTeamData(IgTeamData data, IgTeamData progress)
            {
                if (team_list != null)
                {
                    // Start and end members are paired by index, so progress.team must be at least
                    // as long as data.team. Members without a stat stay null and show as empty
                    // slots.
                    IgClassesList.ClasInfo[] infos = new IgClassesList.ClasInfo[data.team.Length];

                    for (int i = 0; i < infos.Length; i++)
                    {
                        if (data.team[i] == null)
                        {
                            continue;
                        }

                        IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.i.GetStatById(data.team[i].statId);

                        if (stat == null)
                        {
                            continue;
                        }

                        infos[i] = new IgClassesList.ClasInfo();
                        infos[i].clas = stat.clas;
                        infos[i].rank = stat.rank;
                        // Death comes from the end state; progress runs from start experience to
                        // end experience, both converted by ExpToProgress.
                        infos[i].dead = progress.team[i].allClonesDied;

                        infos[i].oldProgress = IgMultiplayerHelper.ExpToProgress(data.team[i].exp);
                        infos[i].newProgress = IgMultiplayerHelper.ExpToProgress(progress.team[i].exp);
                    }

                    // Always dark and with progress bars, which stay locked until PlayAnimation.
                    team_list.UpdateSet(infos, true, true);
                }

                if (exp_counter != null)
                {
                    // The counter snaps to the start experience, is locked, then is set to move to
                    // the end experience over progressTime once unlocked.
                    exp_counter.SetTimer(data.experience);
                    exp_counter.LockAnimation = true;
                    exp_counter.SetTimer(progress.experience, IgClassesList.progressTime);
                }

                if (winner != null)
                {
                    // The team is marked winner if any non-null member in the end data still has a
                    // clone alive; the loop stops at the first such member. A team with no
                    // non-null members is not marked winner.
                    bool dead = true;

                    for (int j = 0; j < progress.team.Length && dead != false; j++)
                    {
                        if (progress.team[j] == null)
                        {
                            continue;
                        }

                        if (progress.team[j].allClonesDied == false)
                        {
                            dead = false;
                        }
                    }

                    winner.SetActiveSafe(!dead, true);
                }
            }

            /// <summary>
            /// Releases the animations that SetTeamData left locked.
            /// </summary>
            public void PlayAnimation()
            {
                if (team_list != null)
                {
                    team_list.StartProgressAnimation();
                }

                if (exp_counter != null)
                {
                    exp_counter.LockAnimation = false;
                }
            }
        }
        #endregion
    }
}
