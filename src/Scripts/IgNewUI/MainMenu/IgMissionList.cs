/*
 * Builds a scrolling list with one button per multiplayer mission drawn from the hotseat lists of
 * every mission pack, reusing existing buttons and adding or removing list elements to match the
 * count. Each button shows a progress icon and a tinted name taken from the player profile.
 * Clicking a button, or rebuilding the list, goes through SelectMission, which highlights one
 * button and reports its mission id through OnSelectMission.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UI4;

namespace QuataNor.UI
{
    public class IgMissionList : MonoBehaviour
    {
        [SerializeField]
        ScroolList missionList;

        [SerializeField]
        GameObject missionElementPrefab;

        [SerializeField]
        UIStringSelector teamSelector;

        public System.Action<string> OnSelectMission;

        /// <summary>
        /// Kept index-aligned with the elements of missionList; a null slot means its list element
        /// still has to be created.
        /// </summary>
        MissionButton[] mission_buttons;

        /// <summary>
        /// Wraps one instantiated list element, with its button, name and icon fields filled by the
        /// base Initialization, and remembers which mission it shows.
        /// </summary>
        [ComponentsAllToGet]
        class MissionButton : IgPrefabClassConstructor
        {
            public override bool Initialization(GameObject parent)
            {
                return base.Initialization(parent);
            }

            public ButtonExtension _button;
            public IgLocalized _name;
            public AutoSetupImage _icon;

            string id = string.Empty;

            public string Id
            {
                get
                {
                    return id;
                }
            }

            /// <summary>
            /// Picks the icon from the mission's state. Unavailable missions get "CAP", available
            /// but unplayed ones "NEW_RED", and played but incomplete ones "EMPTY". Completed
            /// skirmish or multiplayer missions get "SHIELD_COMPL". Completed tutorials without
            /// lockDifficulty get "SHIELD_COMPL" when pack_progress is 0 and "BULLET" otherwise.
            /// Any other completed mission gets "BULLETS_" plus its difficulty, so difficulty 2
            /// gives "BULLETS_2".
            /// </summary>
            public void SetInfo(IgDatabase.Mission mis)
            {
                string icon = "CAP";

                if(IgPlayerProfile.i.IsMissionAvailable(mis.ident))
                {
                    icon = "NEW_RED";

                    if(IgPlayerProfile.i.IsMissionPlayed(mis.ident))
                    {
                        icon = "EMPTY";

                        if(IgPlayerProfile.i.IsMissionComplete(mis.ident))
                        {
                            if(mis.skirmish || mis.IsMultiPlayer)
                            {
                                icon = "SHIELD_COMPL";
                            }
                            else
                            {
                                if(mis.isTutorial && !mis.lockDifficulty)
                                {
                                    if(mis.pack_progress == 0)
                                    {
                                        icon = "SHIELD_COMPL";
                                    }
                                    else
                                    {
                                        icon = "BULLET";
                                    }
                                }
                                else
                                {
                                    icon = "BULLETS_" + IgPlayerProfile.instance.GetMissionDifficulty(mis.ident);
                                }
                            }
                        }
                    }
                }

                // The name is localized again only when the button shows a different mission than
                // before, so a reused button for the same mission keeps its text.
                if(_name != null && id != mis.ident)
                {
                    _name.Localize(mis.GetNameTag());
                }

                if(_icon != null)
                {
                    _icon.SetupIcon(icon);
                }

                if(_name != null)
                {
                    Text t = _name.component as Text;
                    if(t != null)
                    {
                        Color c;
                        // Only locked missions, those with the "CAP" icon, get a gray name; every
                        // other state is yellow.
                        if(icon == "CAP")
                        {
                            c = UICustomizer.i.Color("GRAY");
                        }
                        else
                        {
                            c = UICustomizer.i.Color("YELLOW");
                        }
                        t.color = t.color.ColorRGB(c);
                    }
                }

                id = mis.ident;
            }

            public void Tap(bool t)
            {
                if(_button != null)
                {
                    _button.Tap = t;
                }
            }

            public void SetOnClick(System.Action cl)
            {
                if(_button != null)
                {
                    _button.Clicked = cl;
                }
            }
        };

        /// <summary>
        /// Starts at -1. SelectMission clamps that to 0, so the first rebuild selects the first
        /// mission.
        /// </summary>
        int selected_button = -1;

        public UIStringSelector TeamSelector
        {
            get
            {
                return teamSelector;
            }
        }

        /// <summary>
        /// Gives up without changes when there is no prefab or no packs. Otherwise the buttons end
        /// up in the same order as the gathered missions.
        /// </summary>
        public void UpdateMissionList()
        {
            if(missionElementPrefab == null)
            {
                return;
            }

            var packs = IgDatabase.i.GetMissionPacks();
            if((packs == null) || (packs.Length == 0))
            {
                return;
            }

            List<IgDatabase.Mission> storedMissions = new List<IgDatabase.Mission>();

            foreach(var pack in packs)
            {
                if(pack == null || pack.missions_hotseat == null)
                {
                    continue;
                }
                foreach(var mis in pack.missions_hotseat)
                {
                    if(!mis.IsMultiPlayer)
                    {
                        continue;
                    }
                    storedMissions.Add(mis);
                }
            }

            int count = storedMissions.Count;

            // When shrinking, the extra slots are nulled and their elements removed before
            // Array.Resize, so list indices and button indices still match.
            if(count < missionList.Count)
            {
                if(mission_buttons != null)
                {
                    for(int i = count; i < mission_buttons.Length; i++)
                    {
                        mission_buttons[i] = null;
                    }
                }
                missionList.RemoveElements(count, missionList.Count - 1);
            }

            if(mission_buttons == null)
            {
                mission_buttons = new MissionButton[count];
            }
            else
            {
                Array.Resize<MissionButton>(ref mission_buttons, count);
            }

            // Holds only the elements created in this pass, which AddElements appends after the
            // reused ones.
            List<RectTransform> trs = new List<RectTransform>();

            for(int i = 0; i < count; i++)
            {
                GameObject g;
                if(mission_buttons[i] == null)
                {
                    g = Instantiate(missionElementPrefab) as GameObject;
                    MissionButton mb = new MissionButton();
                    mb.Initialization(g);

                    mission_buttons[i] = mb;
                    trs.Add(g.transform as RectTransform);
                }
                mission_buttons[i].SetInfo(storedMissions[i]);

                // Copies the loop index so that each click handler keeps its own position rather
                // than the final value of i.
                int ind = i;
                mission_buttons[i].SetOnClick(() => 
                {
                    SelectMission(ind);
                });
            }

            missionList.AddElements(trs);
            // Reselects the previous index so that a list rebuild always reports a selection. For
            // example, if button 4 was selected and the list shrinks to 3 buttons, the selection
            // clamps to index 2.
            SelectMission(selected_button);
        }

        void SelectMission(int ind)
        {
            if(mission_buttons == null || mission_buttons.Length == 0)
            {
                selected_button = -1;
                return;
            }

            selected_button = Mathf.Clamp(ind, 0, mission_buttons.Length - 1);
            string mis = mission_buttons[selected_button].Id;
            
            IgDatabase.Mission mission = IgDatabase.i.GetMissionByIdentificator(mis);
            // If the id does not resolve, the highlight and the listener are left as they were,
            // though selected_button has already moved.
            if(mission == null)
            {
                return;
            }

            for(int i = 0; i < mission_buttons.Length; i++)
            {
                mission_buttons[i].Tap(i == selected_button);
            }

            if(OnSelectMission != null)
            {
                OnSelectMission(mis);
            }
        }
    }
}
