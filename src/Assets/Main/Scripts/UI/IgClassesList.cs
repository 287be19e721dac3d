/*
 * Lays out a fixed column of class slots inside this RectTransform and fills them with class,
 * rank, death and progress data. Start builds elements_max copies of the prefab once, spread
 * evenly from top to bottom. Every public entry point calls Start first if it hasn't run, so
 * callers can use the list before Unity starts it. SetTeam turns team data into ClasInfo entries
 * through the database and passes them to UpdateSet, which writes one entry per slot and clears
 * the rest. Progress bars are set up locked and move only after StartProgressAnimation unlocks
 * them; the static extensions map classes, ranks, packs and missions to icon ids.
 */
using UnityEngine;
using QuataNor.Multiplayer;
using QuataNor.UI;

namespace QuataNor.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class IgClassesList : MonoBehaviour
    {
        /// <summary>
        /// Animation length passed to the progress bars here and to the experience counter in
        /// IgHotSeatEnd.
        /// </summary>
        public const float progressTime = 3.0f;

        [SerializeField]
        private Vector2 element_editor_size = new Vector2(110, 40);

        [SerializeField]
        private bool show_dead;

        [SerializeField]
        private bool show_progress;

        [SerializeField]
        private int elements_max = 8;

        [SerializeField]
        private float element_extra_spaces = 10.0f;

        [SerializeField]
        private bool randomOnStart;

        [SerializeField]
        private RectTransform element_prefab;

        private Element[] elements;
        /// <summary>
        /// Guards Start so the slots are built once, even though public methods call Start directly
        /// before Unity does.
        /// </summary>
        private bool wasStarted;

        void Start()
        {
            if (wasStarted)
            {
                return;
            }

            wasStarted = true;

            // With no prefab or a non-positive count, no slots are built and elements stays null.
            if (elements_max > 0 && element_prefab != null)
            {
                elements = new Element[elements_max];

                RectTransform rect = transform as RectTransform;
                // Usable height is the rect's height minus the padding at top and bottom.
                float destH = rect.rect.height - 2.0f * element_extra_spaces;

                for (int i = 0; i < elements_max; i++)
                {
                    RectTransform t = Instantiate(element_prefab) as RectTransform;
                    t.SetParent(rect);

                    float dest = destH - t.rect.height;
                    // Slots are spaced evenly from +dest/2 down to -dest/2 around the rect's
                    // vertical centre. Example: height 400, spacing 10 and element height 40 give
                    // destH 380 and dest 340; with 8 slots, slot 0 sits at +170 and slot 7 at
                    // -170, in steps of about 48.6. A single slot sits at the centre.
                    float destY = ((elements_max > 1) ? (dest / 2.0f - dest * i / (elements_max - 1)) : 0.0f) + (rect.rect.yMax + rect.rect.yMin) / 2.0f;
                    t.localPosition = new Vector3(0.0f, destY, 0.0f);
                    // SetParent keeps the world transform by default, which can change the local
                    // scale, so the scale is reset here.
                    t.localScale = Vector3.one;

                    elements[i] = new Element();
                    elements[i].Initialization(t.gameObject);
                }
            }

            // Fills the slots with random sample data; SetTeam and UpdateSet turn this off when
            // they are the ones triggering Start.
            if (randomOnStart == true)
            {
                SetRandom();
            }
        }

        public void SetTeam(IgTeamData data, bool dark, bool progress)
        {
            if (wasStarted == false)
            {
                // Only real data suppresses the random fill; with null data Start may still
                // randomize, and the method then returns leaving that content.
                if (data != null)
                {
                    randomOnStart = false;
                }
                Start();
            }

            if (data == null)
            {
                return;
            }

            // A null team array gives an empty set, which clears every slot.
            int count = (data.team != null) ? data.team.Length : 0;
            ClasInfo[] infos = new ClasInfo[count];

            for (int i = 0; i < count; i++)
            {
                // A member that is missing, has no stat id, or whose stat isn't in the database
                // leaves a null entry, which UpdateSet shows as an empty slot at that position.
                if (data.team[i] == null || string.IsNullOrEmpty(data.team[i].statId))
                {
                    continue;
                }

                IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.i.GetStatById(data.team[i].statId);

                if (stat == null)
                {
                    continue;
                }

                infos[i] = new ClasInfo();
                infos[i].clas = stat.clas;
                infos[i].dead = data.team[i].allClonesDied;
                infos[i].rank = stat.rank;
            }

            UpdateSet(infos, dark, progress);
        }

        public void UpdateSet(ClasInfo[] infos, bool dark, bool progress)
        {
            if (wasStarted == false)
            {
                randomOnStart = false;
                Start();
            }

            // Entries beyond elements_max are ignored; slots beyond the data are cleared.
            int count = (infos != null) ? infos.Length : 0;

            for (int i = 0; i < count && i < elements_max; i++)
            {
                // Empty entries never get the dark background, so empty slots look the same in
                // dark and light sets.
                elements[i].SetInfo(infos[i], dark && infos[i] != null, progress);
            }

            for (int i = count; i < elements_max; i++)
            {
                elements[i].SetInfo(null, false, false);
            }
        }

        public void StartProgressAnimation()
        {
            if (wasStarted == false)
            {
                Start();
            }

            // Releases the progress animations that SetInfo left locked in every slot.
            for (int i = 0; i < elements_max; i++)
            {
                elements[i].StartProgressAnimation();
            }
        }

        #region Implementation

        private void SetRandom()
        {
            // Unity's integer Range excludes the max, so for elements_max above 1 this picks 1 to
            // elements_max - 1 entries; the built slot count stays the same.
            int count = Random.Range(1, elements_max);
            ClasInfo[] infos = new ClasInfo[count];

            for (int i = 0; i < count; i++)
            {
                infos[i] = new ClasInfo();
                // Class index 0 to 4 and rank 1 to 3, again with exclusive upper bounds.
                infos[i].clas = (IgUnit.Class)Random.Range(0, 5);
                infos[i].rank = Random.Range(1, 4);
                infos[i].dead = show_dead;
            }

            // The dark background is chosen by a coin flip.
            UpdateSet(infos, Random.Range(0, 2) == 0, show_progress);
        }

        #endregion

        #region Separate Items

        /// <summary>
        /// Per-slot display data; the two progress values are the start and target of the slot's
        /// progress bar.
        /// </summary>
        public class ClasInfo
        {
            public IgUnit.Class clas;
            public int rank;
            public bool dead;
            public float oldProgress;
            public float newProgress;
        }

        [ComponentsAllToGet]
        private class Element : IgPrefabClassConstructor
        {
            [GameObjectToGet]
            private GameObject _back;

            [GameObjectToGet]
            private GameObject _back_dark;

            private UI4.AutoSetupImage _icon;
            private UI4.AutoSetupImage _rank;

            [GameObjectToGet]
            private GameObject _back_red;

            private UI4.ProgressBar progress_bar;

            /// <summary>
            /// Each part is null-checked, so a prefab lacking any of them still works. A null inf
            /// shows empty icons and hides the red background and the progress bar.
            /// </summary>
            public void SetInfo(ClasInfo inf, bool dark, bool progress)
            {
                if (_back != null)
                {
                    _back.SetActiveSafe(!dark);
                }

                if (_back_dark != null)
                {
                    _back_dark.SetActiveSafe(dark);
                }

                if (_icon != null)
                {
                    if (inf == null)
                    {
                        _icon.SetupEmptyIcon();
                    }
                    else
                    {
                        _icon.SetClasIcon(inf.clas);
                    }
                }

                if (_rank != null)
                {
                    if (inf == null)
                    {
                        _rank.SetupEmptyIcon();
                    }
                    else
                    {
                        _rank.SetRankIcon(inf.rank);
                    }
                }

                if (_back_red != null)
                {
                    _back_red.SetActiveSafe(inf != null && inf.dead);
                }

                if (progress_bar != null)
                {
                    progress_bar.gameObject.SetActiveSafe(progress && inf != null);

                    if (inf != null)
                    {
                        // Dead units keep only the fractional part, so a progress of 2.7 shows as
                        // 0.7.
                        float op = (!inf.dead) ? inf.oldProgress : (inf.oldProgress - Mathf.Floor(inf.oldProgress));
                        float np = (!inf.dead) ? inf.newProgress : (inf.newProgress - Mathf.Floor(inf.newProgress));

                        // Stays locked until StartProgressAnimation sets it false, so the move
                        // from old to new value is held back until then.
                        progress_bar.LockAnimation = true;

                        // Dead units use the first value of SetValues and living units the second.
                        // In each case the bar first snaps to the old value with zero time, then
                        // targets the new value over progressTime.
                        if (inf.dead)
                        {
                            progress_bar.SetValues(op, 0.0f, 0.0f);
                            progress_bar.SetValues(np, 0.0f, progressTime);
                        }
                        else
                        {
                            progress_bar.SetValues(0.0f, op, 0.0f);
                            progress_bar.SetValues(0.0f, np, progressTime);
                        }
                    }
                }
            }

            public void StartProgressAnimation()
            {
                if (progress_bar != null)
                {
                    progress_bar.LockAnimation = false;
                }
            }
        }

        #endregion
    }

    public static class IgClassesExtensions
    {
        /// <summary>
        /// Icon ids are built from the enum name in upper case with the CLAS_ prefix.
        /// </summary>
        public static void SetClasIcon(this UI4.AutoSetupImage img, IgUnit.Class clas)
        {
            if (img == null)
            {
                return;
            }

            img.SetupIcon("CLAS_" + clas.ToString().ToUpper());
        }

        public static void SetRankIcon(this UI4.AutoSetupImage img, int rank)
        {
            if (img == null)
            {
                return;
            }

            // Rank 2 gives the id CLAS_LEVEL_2.
            img.SetupIcon("CLAS_LEVEL_" + rank.ToString());
        }

        public static void SetRaceIcon(this UI4.AutoSetupImage img, IgDatabase.MissionPack.Ident pack)
        {
            if (img == null)
            {
                return;
            }

            img.SetupIcon("MPACK_" + pack.ToString().ToUpper());
        }

        /// <summary>
        /// An empty or unknown mission id shows an empty icon. The mission's own iconId is used
        /// only when the icons manager exists and CheckIcon reports that id; otherwise the id falls
        /// back to MICON_ plus the upper-cased mission id.
        /// </summary>
        public static void SetMissionIcon(this UI4.AutoSetupImage img, string mid)
        {
            if (img == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(mid))
            {
                img.SetupEmptyIcon();
                return;
            }

            IgDatabase.Mission miss = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator(mid);

            if (miss == null)
            {
                img.SetupEmptyIcon();
                return;
            }

            IgIconsManager iconsManager = IgSingletonMonoBehaviour<IgIconsManager>.i;

            if (iconsManager != null && string.IsNullOrEmpty(miss.iconId) == false && iconsManager.CheckIcon(miss.iconId) == true)
            {
                img.SetupIcon(miss.iconId);
                return;
            }

            img.SetupIcon("MICON_" + mid.ToUpper());
        }
    }
}
