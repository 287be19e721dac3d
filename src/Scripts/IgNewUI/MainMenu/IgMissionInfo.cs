/*
 * Shows the name, icon and description of one mission in a panel. SetMissionInfo skips repeats of
 * the same id and clears the stored id when the language changes, which forces a redraw. When a
 * mission was already shown, the change runs as a panel transition through a RadicalRoutine;
 * otherwise the panel snaps in and SetMissionInfoImpl fills it at once. OnDisable cancels a
 * pending transition.
 */
using UnityEngine;
using UnityEngine.UI;
using UI4;

namespace QuataNor.UI
{
    public class IgMissionInfo : MonoBehaviour
    {
        [SerializeField]
        UITextArea missionDesc;

        [SerializeField]
        IgLocalized missionName;

        [SerializeField]
        AutoSetupImage missionIcon;

        [SerializeField]
        UICanvasPanel panel = null;

        /// <summary>
        /// The running transition, if any, which is cancelled before a new one starts and when the
        /// object is disabled.
        /// </summary>
        RadicalRoutine routine = null;

        bool infoStored = false;

        /// <summary>
        /// An empty storedId means nothing valid is shown. That empty state selects the immediate
        /// path in SetMissionInfo.
        /// </summary>
        string storedId = string.Empty;
        string storedLang = string.Empty;

        public void SetMissionInfo(string mid)
        {
            if(IgLocalization.i.currentLanguage != storedLang)
            {
                storedId = string.Empty;
                storedLang = IgLocalization.i.currentLanguage;
            }
            // Skips only when something has been drawn and the same non-empty id is requested, so
            // an empty id is always redrawn.
            if(infoStored && !string.IsNullOrEmpty(mid) && storedId == mid)
            {
                return;
            }
            // True on the first call, after a language change, or after an unknown id was cleared,
            // so there is no earlier content to transition away from.
            bool after = string.IsNullOrEmpty(storedId);

            storedId = mid;
            if(panel != null && !after)
            {
                if(routine != null)
                {
                    routine.Cancel();
                    routine = null;
                }
                routine = RadicalRoutine.Create(panel.UpdateAction(SetMissionInfoImpl, this));
                routine.dontSerialize = true;
                routine.Run();
            }
            else
            {
                if(panel != null)
                {
                    panel.BringInImmediate();
                }
                SetMissionInfoImpl();
            }
        }

        void OnDisable()
        {
            if(routine != null)
            {
                routine.Cancel();
                routine = null;
                if(panel != null)
                {
                    panel.StopUpdate(this);
                }
            }
        }

        void SetMissionInfoImpl()
        {
            infoStored = true;
            IgDatabase.Mission mission = null;
            if(!string.IsNullOrEmpty(storedId))
            {
                mission = IgDatabase.i.GetMissionByIdentificator(storedId);
                if(mission == null)
                {
                    // Clearing the id makes the icon receive an empty id and sends the next
                    // SetMissionInfo call down the immediate path.
                    storedId = string.Empty;
                }
            }

            if(missionIcon != null)
            {
                missionIcon.SetMissionIcon(storedId);
            }
            if(missionName != null)
            {
                if(mission == null)
                {
                    missionName.LocalizeSpace();
                }
                else
                {
                    missionName.Localize(mission.GetNameTag());
                }
            }
            if(missionDesc != null)
            {
                if(mission == null)
                {
                    missionDesc.OriginalText = " ";
                }
                else
                {
                    // Missions without a pack always show their own description. Pack missions
                    // that are not yet available show a lock message, with the pack's localized
                    // name passed as the format argument.
                    if(IgPlayerProfile.i.IsMissionAvailable(storedId) || mission.pack == null)
                    {
                        IgLocalizationTag desc = mission.GetAboutTag();
                        missionDesc.OriginalText = IgLocalization.i.GetString(desc);
                    }
                    else
                    {
                        var aboutLock = IgLocTag.GUI_MISSION_PACK_HS_LOCK;
                        string str = IgLocalization.i.GetString(aboutLock);
                        string lname = IgLocalization.i.GetString(mission.pack.GetNameTag());

                        missionDesc.OriginalText = string.Format(str, lname);
                    }
                }
            }
        }
    }
}
