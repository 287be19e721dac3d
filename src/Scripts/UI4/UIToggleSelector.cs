/*
 * Abstract base for a row of toggles, one per entry in indexes, built from toggle_prefab and
 * spread evenly across this RectTransform. The component keeps exactly numberOfActive selected
 * positions in actives; choosing a toggle that is not yet active puts it in the last slot after
 * the others are rearranged, then refreshes every toggle's state and raises OnChangeValue. Start
 * runs lazily: each public entry point calls it first, and the wasStarted flag keeps it to a
 * single run. Screen resizes only reposition toggles that already exist.
 */
using System;
using UnityEngine;

namespace UI4
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIToggleSelector<T> : ScreenResizeUpdater where T : UIToggleSelector<T>.SelectorToggle, new()
    {
        /// <summary>
        /// Per-toggle wrapper that a subclass T extends; the attributes decide which parts
        /// Initialization picks up from the instantiated prefab.
        /// </summary>
        [ComponentsAllToGet]
        public class SelectorToggle : IgPrefabClassConstructor
        {
            [ComponentJustGet]
            protected ButtonExtension toggle;
            [GameObjectToGet]
            protected GameObject _locked;

            [ComponentNotToGet]
            public RectTransform RTransform;

            protected string id = string.Empty;

            public override bool Initialization(GameObject parent)
            {
                return base.Initialization(parent);
            }

            //contorl visiblity
            public virtual void SetInfo(string _id, bool lk)
            {
                // The id is stored, and the _locked object is shown when lk is true and hidden
                // otherwise.
                id = _id;

                if (_locked != null)
                    Util.SetActiveSafe(_locked, lk, true);
            }

            public void SetActive(bool act) { toggle.ToggleValue = act; }
            public void SetAction(Action act) { toggle.Clicked = act; }
        }

        [SerializeField] private RectTransform toggle_prefab;
        [SerializeField] private string[] indexes = new string[0];
        [SerializeField] private float element_editor_size = 50f;
        [SerializeField] private float element_extra_spaces = 10f;
        //the current active
        [SerializeField, Range(1, 10)] private int numberOfActive = 1;
        /// <summary>
        /// Positions into indexes and toggles that are currently on; the length stays
        /// numberOfActive once Start has run.
        /// </summary>
        private int[] actives;
        public Action OnChangeValue;

        //the hide and show instances
        private T[] toggles;
        protected bool wasStarted = false;


        protected UIToggleSelector()
        {

        }

        /// <summary>
        /// Returns the active positions in ascending order, sorted on the result of
        /// IgUtils.ArrayClone.
        /// </summary>
        public int[] Actives()
        {
            if (!wasStarted)
                Start();

            int[] act = IgUtils.ArrayClone(actives);

            Array.Sort(act);

            return act;
        }

        public string[] ActivesToIndex()
        {
            if (!wasStarted)
                Start();

            return IgUtils.ArrayGetAt(indexes, Actives());
        }

        protected virtual void Start()
        {
            if (wasStarted)
                return;

            wasStarted = true;

            UpdatePosition(true);

            // The range is 1 to the number of indexes, with a floor of 1 when indexes is empty.
            numberOfActive = Mathf.Clamp(numberOfActive, 1, Mathf.Max(1, indexes.Length));

            actives = new int[numberOfActive];

            // The first numberOfActive toggles start active, for example positions 0 and 1 when
            // numberOfActive is 2.
            for (int k = 0; k < actives.Length; k++)
                actives[k] = k;

            // An empty selection and lock name match no entry unless indexes contains an empty
            // string.
            UpdateToggles(string.Empty, string.Empty);
        }

        protected override void OnScreenResize()
        {
            UpdatePosition(false);
        }

        private void UpdatePosition(bool onStart)
        {
            if (!onStart && toggles == null)
                return;

            // Without a prefab or any index, toggles stays null, and UpdateToggles and SetActive
            // return early.
            if (toggle_prefab != null && indexes != null && indexes.Length > 0)
            {
                if (onStart)
                    toggles = new T[indexes.Length];

                RectTransform rt = this.gameObject.transform as RectTransform;

                float totSize = rt.rect.width - (2 * element_extra_spaces);

                int n = indexes.Length;

                for (int k = 0; k < n; k++)
                {
                    if (onStart)
                    {
                        RectTransform toggleRT = UnityEngine.Object.Instantiate(toggle_prefab) as RectTransform;

                        float space = totSize - toggleRT.rect.width;

                        // Example: a width of 300 with extras of 10 gives totSize 280; a 40-wide
                        // toggle leaves space 240; with n = 3 the offsets are -120, 0 and 120 from
                        // the rect's horizontal center, and a single toggle sits at the center.
                        float f = ((n <= 1 ? 0 : ((-space / 2) + (space * k) / (n - 1f))) + (rt.rect.xMax + rt.rect.xMin) / 2);

                        toggleRT.SetParent(rt);
                        toggleRT.localPosition = new Vector3(f, 0, 0);
                        toggleRT.localScale = Vector3.one;

                        toggles[k] = new T();
                        toggles[k].Initialization(toggleRT.gameObject);

                        // Copying k gives each click handler its own position; capturing k
                        // directly would share the last value of the loop.
                        int p = k;
                        toggles[k].SetAction(() => SetActive(indexes[p]));

                        toggles[k].RTransform = toggleRT;
                    }
                    else
                    {
                        RectTransform toggleRT = toggles[k].RTransform;

                        if (toggleRT != null)
                        {
                            float space = totSize - toggleRT.rect.width;

                            float f = ((n <= 1 ? 0 : ((-space / 2) + (space * k) / (n - 1f))) + (rt.rect.xMax + rt.rect.xMin) / 2);

                            toggleRT.localPosition = new Vector3(f, 0, 0);
                        }
                    }
                }
            }
        }

        public virtual void UpdateToggles(string sel, string loc)
        {
            if (!wasStarted)
                Start();

            if (indexes == null || indexes.Length == 0)
                return;

            if (toggles == null || toggles.Length == 0)
                return;

            for (int k = 0; k < toggles.Length; k++)
                toggles[k].SetInfo(indexes[k], (loc == indexes[k]));

            SetActive(sel);
        }

        public virtual void SetActive(string sel)
        {
            if (!wasStarted)
                Start();

            if (indexes == null || indexes.Length == 0)
                return;

            if (toggles == null || toggles.Length == 0)
                return;

            if (actives == null || actives.Length == 0)
                return;

            // If indexes repeats a name, the last matching position wins.
            int selIndex = -1;

            //Find index
            for (int i = 0; i < indexes.Length; i++)
                if (indexes[i] == sel)
                    selIndex = i;

            bool changed = false;

            if (selIndex != -1)
            {
                int newSelIndex = Array.FindIndex(actives, (x) => x == selIndex);

                // A toggle that is already active leaves actives unchanged and does not raise
                // OnChangeValue.
                if (newSelIndex == -1)
                {
                    // IgUtils.ArraySwapInsert is applied from slot 0 to the last slot before that
                    // slot is overwritten, so the count of active entries stays fixed.
                    IgUtils.ArraySwapInsert(actives, 0, (actives.Length - 1));
                    actives[actives.Length - 1] = selIndex;

                    changed = true;
                }
            }

            // Every toggle is set on or off by whether its position appears in actives, including
            // when sel matched nothing.
            for (int i = 0; i < toggles.Length; i++)
                toggles[i].SetActive((Array.FindIndex(actives, (x) => x == i)) == -1 ? false : true);

            if (changed && OnChangeValue != null)
                OnChangeValue();
        }
    }
}
