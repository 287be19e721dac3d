/*
 * Runs the combat-screen user interface as a camera-bound singleton: Start spawns or adopts the UI
 * element prefabs, and InitHandlers subscribes to IgGame, IgCombat and IgInput events so that
 * later taps and key presses become unit selection, cell selection, movement and primary-skill
 * attacks. The shared combat state (active ally, target enemy, active cell) lives in IgCombat;
 * this class keeps the derived UI state: the active path, the focused unit, the cache of possible
 * targets, per-unit floating numbers and the tooltip choices. Each showable element has an
 * IgLocker keyed by a caller-supplied disabler object, and the Show/Hide pairs touch the element
 * only when Unlock or Lock returns true. Floating point changes can be held back with
 * LockPointsEvent and are then replayed from a queue, one per frame, in Update. OnDestroy removes
 * the achievement, challenge, camera and game-event subscriptions that Start and InitHandlers
 * added.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using QuataNor.UI;
using UI4;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

/// <summary>
/// The Camera on this object is the UI camera: the UI-space conversions read its orthographicSize,
/// aspect and pixel size, and every cloned element starts its sprites against it.
/// </summary>
[RequireComponent(typeof (Camera))]
public class IgCombatUI : IgSingletonMonoBehaviour<IgCombatUI>
{
    /// <summary>
    /// Created with the component and never replaced. It is shown and hidden together with the
    /// effect signs, updated through UpdateDeadBodyFX and executed in AfterCamera against this
    /// transform.
    /// </summary>
    private readonly IgDeadBodyFXManager DeadBodyFX = new IgDeadBodyFXManager();

    // user interface element prefabs
    public UIPanel MainPanel;
    /// <summary>
    /// Templates for per-unit state bars. CreateUnitUI clones the one whose GameObject name equals
    /// the unit's gui_state resource and falls back to index 0, so the array must hold at least one
    /// entry.
    /// </summary>
    public IgUnitStateUI[] UnitStates;
    public IgUnitActionsUI UnitActions;
    public IgUnitArrowsUI UnitArrows;
    /// <summary>
    /// Toggled together with UnitArrows in ShowUnitArrows and HideUnitArrows, so both sets of
    /// arrows share one locker.
    /// </summary>
    public IgUnitArrowsUI UnitArrowsOnSpawns;
    public IgUnitEffectSignsUI UnitEffectSigns;
    /// <summary>
    /// UnitActionPoints, MajorUnitActionPoints and MoneyActionPoints are the three flyout templates
    /// chosen by the ActionPoints mode in CreateUnitActionPointsAt.
    /// </summary>
    public IgUnitActionPointsUI UnitActionPoints;
    public IgUnitActionPointsUI MajorUnitActionPoints;
    public IgUnitActionPointsUI MoneyActionPoints;
    public IgUnitMoveCostUI UnitMoveCost;
    public IgDialogUI Dialog;
    public IgArtScreen ArtScreen;
    public IgTaskPanelUI TaskPanel;
    public IgTaskPanelUI CounterPanel;
    public IgGamePauseMenu IngameMenu;
    public IgOptionsMenu Options;
    public IgChallengeActiveList ChallengeActiveList;
    public IgGuideTitle HelpGuide;
    public IgNotificationUI Notification;
    public IgNextTurnNotificationUI NextTurnNotification;
    public UIPanel TutorialText;
    public UIPanel TutorialFinish;
    public UIPanel MissionEnd;
    public IgHotSeatEnd HotSeatEnd;
    public Transform NopSign;
    public IgIconsManager IconManager;
    /// <summary>
    /// Serialized privately but, like the other singleton fields, Start overwrites it with the live
    /// IgTooltipManager singleton through SpawnUISingleton.
    /// </summary>
    [SerializeField] private IgTooltipManager TooltipManager;
    public Ig_debugOptions DebugOptions;
    public GameObject switchButton;
    public IgItemGamePlay ItemsPanel;
    /// <summary>
    /// Set only when SpawnItemsPanel really spawns the panel. ShowShop, ShowItemsPanel,
    /// HideItemsPanel and CanOperateItemsPanel check it besides the null test.
    /// </summary>
    private bool itemsPanelSpawned;
    public IgShopListItem Shop;
    public IgDefeatBox DefeatBox;
    public GameObject specialReward;
    [SerializeField] private IgAdvertisingBanner advertisingBanner;

    #region UI Handlers

    /// <summary>
    /// Looked up from this GameObject in Start when it was not assigned earlier. The main panel and
    /// the single-player mission end panel are registered with it there.
    /// </summary>
    private UIPanelManager Panels;
    /// <summary>
    /// Dirty flag for unitPossibleTargets. IsPossibleTarget rebuilds the set only while this is
    /// true.
    /// </summary>
    private bool needUpdatePossibleTargets;
    /// <summary>
    /// Clones made by CreateUnitUI. The array starts empty and OnDeserialized compacts it to drop
    /// entries whose unit is gone.
    /// </summary>
    private IgUnitStateUI[] m_States = new IgUnitStateUI[0];

    #endregion

    #region User Interface design parameters

    /// <summary>
    /// Resolved in Start through ResolveUIElement, which throws if no live instance is registered
    /// for it. Its action is wired to OnEndTurn there.
    /// </summary>
    public IgNextTurnUI NextTurnButton;
    public IgIngameMenuButtonUI IngameMenuButton;
    /// <summary>
    /// HealthColor chooses among these three colours using thresholds of one third and two thirds.
    /// </summary>
    public Color HiHealthColor;
    public Color MidHealthColor;
    public Color LowHealthColor;

    // action points
    public Color APColor;

    /// <summary>
    /// OnChangeUnitPoints picks these colours by change type and sign. The four defaulted colours
    /// below keep their defaults unless set in the inspector.
    /// </summary>
    public Color ActionDecPointsColor;
    public Color ActionIncPointsColor;
    public Color HealthIncPointsColor;
    public Color HealthDecPointsColor;
    public Color ArmorIncPointsColor;
    public Color CooldownDecPointsColor = Color.white;
    public Color ReturnFireIncPointsColor = Color.white;
    public Color DamageIncPointsColor = Color.white;
    public Color DamageDecPointsColor = Color.yellow;
    public Color MoneyPointsColor = Color.yellow;

    #endregion

    public IgUnitStateUI[] unitStateUI
    {
        get { return m_States; }
    }

    /// <summary>
    /// Only units that have a State anchor get a bar. The clone starts visible only when the
    /// unitStatesDisabled locker converts to false, so a bar created while the states are hidden
    /// stays hidden until they are shown again.
    /// </summary>
    public void CreateUnitUI(IgUnit _unit)
    {
        if (_unit != null && _unit.GetAnchorTransform(IgUnitResources.Anchor.State) != null)
        {
            // find controller for unit
            int idx = Array.FindIndex(UnitStates, s => s.gameObject.name == _unit.parms.raw.resources.gui_state);
            // An unknown gui_state name falls back to the first template instead of failing.
            if (idx == -1)
                idx = 0;

            // clone and init controller
            var res = Radical.AddChild(gameObject, UnitStates[idx].transform).GetComponent<IgUnitStateUI>();
            // Sprites of the clone are started against this UI camera before the unit is bound and
            // visibility is set.
            IgUIUtils.StartSprites(res.gameObject, camera);
            res.SetUnit(_unit);
            res.Show(!(bool) unitStatesDisabled);

            // add new controller
            IgUtils.ArrayAppend(ref m_States, res);
        }
    }

    /// <summary>
    /// Shows or hides only the first controller found for the unit; a unit with no controller is
    /// ignored.
    /// </summary>
    public void ShowUnitUI(IgUnit _unit, bool show)
    {
        int idx = Array.FindIndex(m_States, obj => obj.unit == _unit);
        if (idx != -1)
            m_States[idx].Show(show);
    }

    /// <summary>
    /// Loops until no match is left, so every entry for the unit is taken out of m_States,
    /// duplicates included.
    /// </summary>
    public void DestroyUnitUI(IgUnit _unit)
    {
        int idx;
        while ((idx = Array.FindIndex(m_States, obj => obj.unit == _unit)) != -1)
            IgUtils.ArrayRemoveAt(ref m_States, idx);
    }

    /// <summary>
    /// The next-turn notification and button are enabled for this disabler whatever the panel
    /// locker says. The main panel is brought in only when unlocking mainPanelDisabled returns
    /// true.
    /// </summary>
    public void ShowMainPanel(object disabler)
    {
        NextTurnNotification.Enable(disabler);
        NextTurnButton.Enable(disabler);
        if (mainPanelDisabled.Unlock(disabler))
            BringInPanel(MainPanel);
    }

    /// <summary>
    /// Mirror of ShowMainPanel. The button's OnHide and the immediate dismissal of all managed
    /// panels happen only when locking returns true.
    /// </summary>
    public void HideMainPanel(object disabler)
    {
        NextTurnNotification.Disable(disabler);
        NextTurnButton.Disable(disabler);
        if (mainPanelDisabled.Lock(disabler))
        {
            NextTurnButton.OnHide();
            Panels.DismissImmediate();
        }
    }

    /// <summary>
    /// Same next-turn enabling as ShowMainPanel, without touching the main panel or its locker.
    /// </summary>
    public void EnableNextTurnButton(object disabler)
    {
        NextTurnNotification.Enable(disabler);
        NextTurnButton.Enable(disabler);
    }

    public void DisableNextTurnButton(object disabler)
    {
        NextTurnNotification.Disable(disabler);
        NextTurnButton.Disable(disabler);
    }

    /// <summary>
    /// Unlocks the four HUD parts with the same disabler. HideUnitHUD is its counterpart, and
    /// PauseGame and ResumeGame pair them with this object as the disabler.
    /// </summary>
    public void ShowUnitHUD(object disabler)
    {
        ShowUnitActions(disabler);
        ShowUnitArrows(disabler);
        ShowUnitStates(disabler);
        ShowUnitEffectSigns(disabler);
    }

    public void HideUnitHUD(object disabler)
    {
        HideUnitActions(disabler);
        HideUnitArrows(disabler);
        HideUnitStates(disabler);
        HideUnitEffectSigns(disabler);
    }

    public void ShowUnitActions(object disabler)
    {
        if (unitActionsDisabled.Unlock(disabler))
            UnitActions.Show(true);
    }

    public void HideUnitActions(object disabler)
    {
        if (unitActionsDisabled.Lock(disabler))
            UnitActions.Show(false);
    }

    /// <summary>
    /// Packs which HUD lockers this disabler holds into a bit mask: 1 actions, 2 arrows, 4 states,
    /// 8 effect signs, 16 items panel. Example: a disabler that locked only the arrows and the
    /// items panel gets 2 | 16 = 18.
    /// </summary>
    public int GetDisablerState(object disabler)
    {
        var mask = 0;
        if (unitActionsDisabled.IsLockedBy(disabler))
            mask |= 1;
        if (unitArrowsDisabled.IsLockedBy(disabler))
            mask |= 2;
        if (unitStatesDisabled.IsLockedBy(disabler))
            mask |= 4;
        if (unitEffectSignsDisabled.IsLockedBy(disabler))
            mask |= 8;
        if (itemsPanelDisabled.IsLockedBy(disabler))
            mask |= 16;
        return mask;
    }

    /// <summary>
    /// Reapplies a mask from GetDisablerState by hiding the parts whose bits are set. Clear bits
    /// show nothing, so 18 hides arrows and items panel and leaves the rest untouched.
    /// </summary>
    public void SetDisablerState(int state, object disabler)
    {
        if ((state & 1) != 0)
            HideUnitActions(disabler);
        if ((state & 2) != 0)
            HideUnitArrows(disabler);
        if ((state & 4) != 0)
            HideUnitStates(disabler);
        if ((state & 8) != 0)
            HideUnitEffectSigns(disabler);
        if ((state & 16) != 0)
            HideItemsPanel(disabler);
    }

    /// <summary>
    /// Even when showing, a bar stays hidden for a unit that IgGame.CheckHideUnit reports as
    /// hidden. The move-cost display follows the same flag.
    /// </summary>
    private void ShowStatesUI(bool show)
    {
        foreach (var state in m_States)
            state.Show(show && !IgGame.CheckHideUnit(state.unit));
        UnitMoveCost.Show(show);
    }

    /// <summary>
    /// Effect signs and dead-body effects are toggled as one group under the
    /// unitEffectSignsDisabled locker.
    /// </summary>
    private void ShowEffectSignsUI(bool show)
    {
        foreach (var signs in unitEffectSignsUI)
            signs.Show(show);
        DeadBodyFX.Show(show);
    }

    public void ShowUnitStates(object disabler)
    {
        if (unitStatesDisabled.Unlock(disabler))
            ShowStatesUI(true);
    }

    public void HideUnitStates(object disabler)
    {
        if (unitStatesDisabled.Lock(disabler))
            ShowStatesUI(false);
    }

    public void ShowUnitEffectSigns(object disabler)
    {
        if (unitEffectSignsDisabled.Unlock(disabler))
            ShowEffectSignsUI(true);
    }

    public void HideUnitEffectSigns(object disabler)
    {
        if (unitEffectSignsDisabled.Lock(disabler))
            ShowEffectSignsUI(false);
    }

    public void ShowUnitArrows(object disabler)
    {
        if (unitArrowsDisabled.Unlock(disabler))
        {
            UnitArrows.Show(true);
            UnitArrowsOnSpawns.Show(true);
        }
    }

    public void HideUnitArrows(object disabler)
    {
        if (unitArrowsDisabled.Lock(disabler))
        {
            UnitArrows.Show(false);
            UnitArrowsOnSpawns.Show(false);
        }
    }

    /// <summary>
    /// Effect-sign controllers created by CreateUnitEffectSignsUI. AfterCamera repositions them
    /// every camera pass.
    /// </summary>
    private readonly List<IgUnitEffectSignsUI> unitEffectSignsUI = new List<IgUnitEffectSignsUI>();
    /// <summary>
    /// Cache of enemies that the active ally's chosen skill can reach and see. It is rebuilt lazily
    /// by UpdatePossibleTargets.
    /// </summary>
    private readonly HashSet<IgUnit> unitPossibleTargets = new HashSet<IgUnit>();
    /// <summary>
    /// Modification tag of the active ally taken at the last rebuild. IsPossibleTarget compares it
    /// with the current one to notice changes in the ally that make the cache stale.
    /// </summary>
    private IgModTag needUpdatePossibleTargetsUnitTag = IgModTag.zero;

    private readonly MoveCellButtonProcess moveCellButtonProcessor = new MoveCellButtonProcess();

    /// <summary>
    /// Key-repeat helper for the four move keys: a fresh press yields a step at once, holding waits
    /// repeatWait seconds for the next step, and then repeats every repeatPeriod seconds while the
    /// key stays held.
    /// </summary>
    private class MoveCellButtonProcess
    {
        private static readonly float repeatWait = 0.5f;
        private static readonly float repeatPeriod = 0.2f;

        /// <summary>
        /// Parallel to moveDirections: the key at index i moves toward moveDirections[i], and
        /// CheckKey's scan order gives Left priority when several keys go down in one frame.
        /// </summary>
        private readonly static string[] moveKeys =
        {
            "Move Left", "Move Right", "Move Forward", "Move Backward"
        };

        private readonly static IgSide[] moveDirections =
        {
            IgSide.West, IgSide.East, IgSide.North, IgSide.South
        };

        /// <summary>
        /// Countdown in seconds until the next repeat of the held key.
        /// </summary>
        private float pressTime;
        /// <summary>
        /// Index of the held key, or -1 when none is held; Reset and a key release both return it
        /// to -1.
        /// </summary>
        private int pressedKey = -1;

        public void Reset()
        {
            pressedKey = -1;
        }

        /// <summary>
        /// Example: press at time 0 returns a step and sets 0.5; after 0.5 s of holding it returns
        /// again and sets 0.2, then once per 0.2 s. Frames with no step return IgCoord.invalid,
        /// which callers test with isValid.
        /// </summary>
        public IgCoord Update()
        {
            // A new press always wins over a held key, so switching keys restarts the 0.5 s wait
            // for the new one.
            int key = CheckKey(IgSingletonClassic<IgInputManager>.i.GetButtonDown);
            if (key >= 0)
            {
                pressedKey = key;
                pressTime = repeatWait;
                return MakeMoveDirection(moveDirections[pressedKey]);
            }
            if (pressedKey >= 0)
            {
                if (IgSingletonClassic<IgInputManager>.i.GetButton(moveKeys[pressedKey]))
                {
                    pressTime -= Time.deltaTime;
                    if (pressTime < 0)
                    {
                        pressTime = repeatPeriod;
                        return MakeMoveDirection(moveDirections[pressedKey]);
                    }
                }
                else
                {
                    pressedKey = -1;
                }
            }
            return IgCoord.invalid;
        }

        /// <summary>
        /// Returns the index of the first move key the checker accepts, or -1; the same scan serves
        /// for both GetButtonDown and GetButton style checks.
        /// </summary>
        private static int CheckKey(Func<string, bool> checker)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (checker(moveKeys[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Turns a screen-relative direction into a grid offset relative to the camera heading, so
        /// Forward always moves away from the viewer whichever way the camera faces.
        /// </summary>
        private static IgCoord MakeMoveDirection(IgSide dir)
        {
            // The camera's forward vector is flattened onto the ground plane and normalised so
            // that only the heading counts.
            Vector3 f = IgSingletonMonoBehaviour<IgCamera>.i.transform.forward;
            f.y = 0.0f;
            f.Normalize();
            IgSide p = IgSideDesc.NearestToDirection(f);
            // The nearest grid side to the heading and the requested side are added as enum values
            // and wrapped modulo 4. The four IgSide values are therefore treated as a cycle and
            // the rotation is done with integer arithmetic.
            return IgSideDesc.Get((IgSide) (((int) p + (int) dir) % 4)).GetCoordOffset();
        }
    }

    public bool isPaused
    {
        get { return paused; }
    }

    /// <summary>
    /// While true, OnChangeUnitPoints queues its events instead of handling them. Update replays
    /// them one per frame once this is false again.
    /// </summary>
    public bool LockPointsEvent { get; set; }

    /// <summary>
    /// Screen distance a touch must travel before it counts as a drag. The comparison squares it,
    /// so the default 40 tests against 1600.
    /// </summary>
    public float MoveThreshold = 40.0f;

    /// <summary>
    /// One PathDetails instance reused for the whole session: BuildPath refills it, Clear empties
    /// it, and HandleTap, MoveUnitToCell and OnFollowPath all read it.
    /// </summary>
    [HideInInspector]
    public readonly IgCombat.PathDetails activePath = new IgCombat.PathDetails();

    /// <summary>
    /// Per unit, the time until which the last flyout occupies its spot and where the unit stood
    /// then; CreateUnitActionPoints uses it to stagger flyouts that would overlap.
    /// </summary>
    private readonly Dictionary<IgUnit, LastUnitActionPoints> unitsActionPointsTime =
        new Dictionary<IgUnit, LastUnitActionPoints>();

    /// <summary>
    /// Events held back while LockPointsEvent was true, in arrival order.
    /// </summary>
    private readonly Queue<ChangePointsEvent> pointEvents = new Queue<ChangePointsEvent>();

    private struct ChangePointsEvent
    {
        public IgUnit unit;
        public int amount;
        public IgUnit.ChangePoints type;
    }

    private struct LastUnitActionPoints
    {
        public Vector3 position;
        public float time;
    }

    /// <summary>
    /// Queued events skip everything below, including the path refresh, until Update replays them.
    /// An unlocked call always refreshes the path first, even for a null unit or when spent points
    /// are not to be shown.
    /// </summary>
    private void OnChangeUnitPoints(IgUnit unit, int amount, IgUnit.ChangePoints type)
    {
        if (LockPointsEvent)
        {
            var e = new ChangePointsEvent();
            e.unit = unit;
            e.amount = amount;
            e.type = type;
            pointEvents.Enqueue(e);

            return;
        }
        UpdatePath(false);

        if (unit == null)
            return;

        // The game option showSpentAp turns all point flyouts off. The path was already refreshed
        // above.
        if (!IgSingletonClassic<IgGameOptions>.instance.showSpentAp)
            return;

        bool major;
        Color color;
        char symbol;
        string text;

        switch (type)
        {
            case IgUnit.ChangePoints.Action:
                // Action changes of zero and any action change on a maxi boss produce no flyout,
                // so the >= test below only tells positive amounts from negative ones.
                if (amount == 0 || unit.isMaxiBoss)
                    return;
                color = (amount >= 0 ? ActionIncPointsColor : ActionDecPointsColor);
                major = false;
                symbol = '<';
                break;
            case IgUnit.ChangePoints.Health:
                // A zero health change counts as an increase and uses the increase colour.
                color = (amount < 0 ? HealthDecPointsColor : HealthIncPointsColor);
                major = false;
                symbol = '>';
                break;
            case IgUnit.ChangePoints.ActionMajor:
                if (amount == 0 || unit.isMaxiBoss)
                    return;
                color = (amount >= 0 ? ActionIncPointsColor : ActionDecPointsColor);
                major = true;
                symbol = '<';
                break;
            case IgUnit.ChangePoints.HealthMajor:
                color = (amount < 0 ? HealthDecPointsColor : HealthIncPointsColor);
                major = true;
                symbol = '>';
                break;
            case IgUnit.ChangePoints.Armor:
                // Only armour gains are shown; losses and zero are dropped. Change types not
                // listed in this switch are ignored.
                if (amount <= 0)
                    return;
                color = ArmorIncPointsColor;
                major = false;
                symbol = '÷';
                break;
            case IgUnit.ChangePoints.Cooldown:
                color = CooldownDecPointsColor;
                major = true;
                symbol = '&';
                break;
            case IgUnit.ChangePoints.ReturnFire:
                color = ReturnFireIncPointsColor;
                major = true;
                symbol = 'Æ';
                break;
            case IgUnit.ChangePoints.Damage:
                color = (amount < 0 ? DamageDecPointsColor : DamageIncPointsColor);
                major = true;
                symbol = 'æ';
                break;
            default:
                return;
        }

        // The text is the type symbol followed by the absolute amount. Example: Health with amount
        // -3 becomes ">3" in HealthDecPointsColor, and the sign is conveyed only by the colour.
        text = symbol + Mathf.Abs(amount).ToString();

        CreateUnitActionPoints(unit, text, color, (major ? ActionPoints.MAJOR : ActionPoints.UNIT));
    }

    /// <summary>
    /// Staggers flyouts on one unit. Example: the first at time 10 is shown at once and the slot is
    /// booked until 10.5. A second at 10.2 on the same spot books 11.0 and waits 0.3 s. A third at
    /// 10.3 books 11.5 and waits 0.7 s. Units with showFlyouts false get none.
    /// </summary>
    private void CreateUnitActionPoints(IgUnit unit, string text, Color color, ActionPoints _mode)
    {
        if (!unit.showFlyouts)
            return;

        // actionDelay is the spacing between staggered flyouts; amplitude is how far the unit may
        // move before its old booking no longer applies.
        const float actionDelay = 0.5f;

        const float amplitude = 0.5f;

        float t = Time.time;

        LastUnitActionPoints p;
        if (unitsActionPointsTime.TryGetValue(unit, out p))
        {
            // The entry is removed before either Add below, because Dictionary.Add throws on a key
            // that is already present.
            unitsActionPointsTime.Remove(unit);

            // Delaying applies only while the previous booking lies in the future and the unit has
            // stayed within amplitude of it; otherwise the flyout is shown now and a new booking
            // starts.
            if (p.time > t && Vector3.Distance(p.position, unit.position) < amplitude)
            {
                LastUnitActionPoints p2;
                p2.position = unit.position;
                p2.time = p.time + actionDelay;
                unitsActionPointsTime.Add(unit, p2);

                StartCoroutine(CreateUnitActionPointsDelayed(unit, text, color, _mode, p.time - t));
                return;
            }
        }

        // When TryGetValue failed, p is the default struct, and both fields are overwritten here
        // before use.
        p.position = unit.position;
        p.time = t + actionDelay;
        unitsActionPointsTime.Add(unit, p);

        CreateUnitActionPointsNow(unit, text, color, _mode);
    }

    /// <summary>
    /// Coroutine started on this component, so pending flyouts stop if this object is destroyed or
    /// disabled.
    /// </summary>
    private IEnumerator CreateUnitActionPointsDelayed(IgUnit unit, string text, Color color, ActionPoints _mode,
        float wait)
    {
        yield return new WaitForSeconds(wait);

        CreateUnitActionPointsNow(unit, text, color, _mode);
    }

    /// <summary>
    /// Rechecks the unit because it can be gone after a delay, and needs an Interceptors anchor as
    /// the flyout origin; without one nothing is shown.
    /// </summary>
    private void CreateUnitActionPointsNow(IgUnit unit, string text, Color color, ActionPoints _mode)
    {
        if (unit == null)
            return;

        if (unit.resources.GetAnchor(IgUnitResources.Anchor.Interceptors) == null)
            return;

        CreateUnitActionPointsAt(unit.GetAnchorPosition(IgUnitResources.Anchor.Interceptors), text, color, _mode);
    }

    /// <summary>
    /// Money flyouts use a given point directly and bypass the per-unit staggering and the flyout
    /// option check.
    /// </summary>
    public void CreateMoneyActionPoints(Vector3 pt, string text)
    {
        CreateUnitActionPointsAt(pt, text, MoneyPointsColor, ActionPoints.MONEY);
    }

    /// <summary>
    /// Selects the flyout template: UNIT for ordinary changes, MAJOR for the larger style, MONEY
    /// for money. Any other value falls back to the UNIT template.
    /// </summary>
    public enum ActionPoints
    {
        UNIT,
        MAJOR,
        MONEY,
    }

    public void CreateUnitActionPointsAt(Vector3 pt, string text, Color color, ActionPoints _mode)
    {
        Transform tr;

        switch (_mode)
        {
            case ActionPoints.MAJOR:
                tr = MajorUnitActionPoints.transform;
                break;
            case ActionPoints.MONEY:
                tr = MoneyActionPoints.transform;
                break;
            default:
                tr = UnitActionPoints.transform;
                break;
        }

        // Each flyout is a fresh clone parented under this object. Setup receives the world point,
        // the text and the colour.
        IgUnitActionPointsUI p = Radical.AddChild(gameObject, tr).GetComponent<IgUnitActionPointsUI>();
        IgUIUtils.StartSprites(p.gameObject, camera);
        p.Setup(pt, text, color);
    }

    // mouse handlers

    public void OnTouch(Vector2 point)
    {
        // Touch start: drop objects under the touch get their tap at once, before any tap or
        // long-tap decision, and the touch state is reset for long-tap and drag detection.
        Ray ray = IgCamera.getCamera.ScreenPointToRay(point);

        Vector2 uv;
        int cellIndex = IgSingletonMonoBehaviour<IgGrid>.i.TraceCell(ray, out uv);

        // Bonus pickups react on touch start, so they respond even if the touch later turns into a
        // drag.
        HandleDropObjects(ray, cellIndex);

        touchMoved = false;
        touchPoint = point;
        touchTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// touchPoint and touchTime record where and when the current touch began; touchMoved latches
    /// once the touch has travelled past MoveThreshold.
    /// </summary>
    private Vector2 touchPoint;
    private bool touchMoved;
    private float touchTime;

    /// <summary>
    /// Once set, touchMoved stays true until release, so moving back to the start point does not
    /// turn a drag into a tap.
    /// </summary>
    private void OnTouchMove(Vector2 point)
    {
        if ((touchPoint - point).sqrMagnitude > MoveThreshold*MoveThreshold)
        {
            touchMoved = true;
        }

        OnTouchIdle(point);
    }

    /// <summary>
    /// Long-press detection: once longTapPeriod passes without movement, the point is handled as a
    /// plain tap with all flags false.
    /// </summary>
    private void OnTouchIdle(Vector2 point)
    {
        if (!touchMoved && Time.realtimeSinceStartup - touchTime >= IgInput.longTapPeriod)
        {
            HandleTap(point, false, false, false);
            // Pushing the start time to float.MaxValue makes the elapsed time negative, so a
            // single held touch fires this only once.
            touchTime = float.MaxValue;
        }
    }

    private void OnTap(Vector2 point)
    {
        HandleTap(point, false, false, false);
    }

    /// <summary>
    /// A release that did not drag is handled as a tap with onRelease set, and HandleTap ignores it
    /// in most branches. The drag flag is cleared for the next touch.
    /// </summary>
    private void OnRelease(Vector2 point)
    {
        if (!touchMoved)
        {
            HandleTap(point, false, false, true);
        }
        touchMoved = false;
    }

    /// <summary>
    /// Double taps reach HandleTap with doubleTap set, which attacks a selected target or starts
    /// moving along a new path at once.
    /// </summary>
    private void OnDoubleTap(Vector2 point)
    {
        HandleTap(point, true, false, false);
    }

    /// <summary>
    /// Returns true whenever the active ally is busy and player-controllable, even when a tutorial
    /// block or a missing path unit stops the actual interruption. Callers treat true as 'this tap
    /// was spent stopping the unit'.
    /// </summary>
    public bool InterruptPath()
    {
        IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;

        if (combat.activeAlly != null && combat.activeAlly.IsBusy() && combat.activeAlly.canPlayerControl)
        {
            // The follow is interrupted through the path's unit rather than the active ally.
            if (!IgTutorialHacks.blockInterruptFollow && activePath.unit != null)
            {
                activePath.unit.InterruptFollowPath();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Central tap handler. It finds the unit and cell under the point, then either selects,
    /// focuses, attacks with the primary skill, buries a body, selects a destination cell or starts
    /// movement, depending on what was hit and on the tutorial blocks.
    /// </summary>
    private void HandleTap(Vector2 point, bool doubleTap, bool longTap, bool onRelease)
    {
        if (IgCamera.getCamera == null)
            return;

        if (IgCamera.getCamera.enabled == false)
            return;

        // Taps are ignored while IgGame reports attackers, while the camera is missing or
        // disabled, and while scene actions are locked.
        if (IgSingletonMonoBehaviour<IgGame>.i.HasAttackers())
            return;

        // DisableSceneActions locks this, which also makes IsCameraMoveEnabled return false.
        if (sceneActionsDisabled.locked)
            return;

        IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;
        IgGrid grid = IgSingletonMonoBehaviour<IgGame>.i.grid;

        // While the ally is busy moving, release events are dropped so that only explicit taps can
        // interrupt it.
        if (combat.activeAlly != null && combat.activeAlly.IsBusy())
        {
            if (onRelease)
                return;
        }

        var ray = IgCamera.getCamera.ScreenPointToRay(point);

        IgUnit unit = null;

        unit = IgSingletonMonoBehaviour<IgGame>.i.TraceUnit(ray, true);

        int cellIndex = -1;
        Vector2 uv;

        // The active ally and the target enemy do not shadow the grid: a tap on them is resolved
        // through the cell under the ray, so the cell and the unit standing on it win over the
        // model that was hit.
        if (unit == null || unit == combat.activeAlly
            || unit == combat.targetEnemy)
        {
            // If the grid trace misses but a unit was hit, the cell is taken from that unit's
            // position.
            cellIndex = grid.TraceCell(ray, out uv);
            if (cellIndex != -1)
                unit = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(grid[cellIndex].coord);
            else if (unit != null)
                cellIndex = grid.FindCellIndexAt(unit.position);
        }
        else
        {
            cellIndex = grid.FindCellIndexAt(unit.position);
        }

        // nothing was hit
        if (cellIndex == -1)
        {
            // Nothing under the point: releases do nothing, a busy ally is interrupted, otherwise
            // the refusal sign is shown at the tap.
            if (onRelease)
                return;

            if (InterruptPath())
                return;

            ShowNopSign(ScreenToUISpace(point));
            return;
        }

        // The cell's dead units are collected here for the burial check in the empty-cell branch
        // below.
        IgCoord coord = grid[cellIndex].coord;

        // add dead units in cell
        List<IgUnit> deadUnits = IgSingletonMonoBehaviour<IgGame>.i.FindDeadUnitsInCell(coord);

        // select unit or cell

        // there is unit
        if (unit != null)
        {
            // Any tap on a unit first tries to interrupt a moving ally and stops there if it did.
            if (InterruptPath())
                return;

            // True only for a tap on the current target when it is already the focused unit, i.e.
            // a second tap on a selected enemy; this doubles as an attack request below.
            bool focusTarget = (unit == combat.targetEnemy && unit == unitInFocus);

            // Own units and enemies can be selected unless the tutorial blocks that kind; the
            // tutorial's selectable unit is always allowed. Otherwise the tutorial is told a
            // blocked action was tried.
            if ((combat.IsTurnTeam(unit) && !IgTutorialHacks.blockAllySelect)
                || (IsTurnEnemy(unit) && !IgTutorialHacks.blockEnemySelect)
                || unit == IgTutorialHacks.selectableUnit)
            {
                // Tapping the active ally or an unfocused current target only refocuses and moves
                // the camera; any other unit is selected, which for an enemy makes it the new
                // target.
                if (unit == combat.activeAlly)
                {
                    FocusOnUnit(unit, true);
                }
                else if (unit == combat.targetEnemy && unit != unitInFocus)
                {
                    FocusOnUnit(unit, true);
                }
                else
                {
                    SelectUnit(unit);
                }
            }
            else
            {
                IgTutorialHacks.TryBlocked();
            }

            if (longTap)
            {
                if (!IgTutorialHacks.blockAllyUnitDoubleTapButton || !combat.IsTurnTeam(unit))
                {
                    if (!IgTutorialHacks.blockEnemyUnitDoubleTapButton || !IsTurnEnemy(unit))
                    {
                        IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitInfo(unit);
                    }
                    else
                    {
                        IgTutorialHacks.TryBlocked();
                    }
                }
                else
                {
                    IgTutorialHacks.TryBlocked();
                }
            }
            else if (combat.activeAlly != null && combat.activeAlly.canPlayerControl && combat.targetEnemy != null)
            {
                // Attack requires a double tap or a second tap on the focused target, a
                // controllable active ally and an existing target; it is skipped on release and
                // when the tutorial blocks that target or the primary skill.
                if (doubleTap || focusTarget)
                {
                    if (!onRelease && !IgTutorialHacks.IsUnitAttackBlocked(combat.targetEnemy)
                        && !IgTutorialHacks.IsSkillBlocked(combat.activeAlly.parms.primary)
                        && combat.activeAlly.parms.primary != null)
                    {
                        // The skill is checked and used on the tapped unit. A refusal is turned
                        // into a balloon over the ally, unless CantUseSkillTooltip returns no
                        // text.
                        var cus = combat.CanUseSkill(combat.activeAlly.parms.primary, unit, IgCoord.invalid);
                        if (cus == IgCombat.CantUseSkill.Ok)
                        {
                            combat.TryUseSkill(combat.activeAlly.parms.primary, unit);
                        }
                        else
                        {
                            IgLocString text = CantUseSkillTooltip(cus, combat.activeAlly.parms.primary);
                            if (text != null)
                                ShowUnitBalloon(combat.activeAlly, text);
                        }
                    }
                }
            }
        }
        // no unit, so select cell
        else
        {
            // Empty cell: releases do nothing. Burying a body that qualifies takes priority over
            // any movement.
            if (onRelease)
                return;

            // Burying interrupts the ally's path first; under the tutorial's burial block the tap
            // is consumed without doing anything.
            IgUnit deadBody = deadUnits.Find(CheckNeedBury);
            if (deadBody != null)
            {
                if (!IgTutorialHacks.blockBury)
                {
                    InterruptPath();
                    deadBody.BuryDeadBody(null);
                }
                return;
            }

            // Cell selection and movement need a live, controllable active ally; otherwise the tap
            // interrupts or shows the refusal sign.
            if (combat.activeAlly != null && combat.activeAlly.alive && combat.activeAlly.canPlayerControl)
            {
                if (IgTutorialHacks.blockCellSelect)
                {
                    IgTutorialHacks.TryBlocked();
                    InterruptPath();
                    return;
                }
                else if (IgTutorialHacks.selectableCell != null)
                {
                    // When the tutorial names a selectable cell, taps on any other cell only
                    // interrupt and are consumed.
                    int _id = IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(IgTutorialHacks.selectableCell.Value.id);
                    if (_id != cellIndex)
                    {
                        InterruptPath();
                        return;
                    }
                }

                // Cells that are not walkable, or whose path node combat has disabled, are refused
                // with the sign.
                if (grid[cellIndex].type != IgGrid.Cell.Type.Walkable
                    || combat.IsDisabledWalkableNode(
                        IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(coord)))
                {
                    if (InterruptPath())
                        return;

                    ShowNopSign(ScreenToUISpace(point));
                }
                else if (combat.activeCell != cellIndex)
                {
                    // A tap on a new cell selects it and builds the path. A single tap with a real
                    // path keeps the tapped point under the finger while the zoom is restored,
                    // then hands control back to the user.
                    if (InterruptPath())
                        return;

                    SelectCell(cellIndex, doubleTap);

                    if (activePath.path != null && activePath.path.Length > 1 && !doubleTap)
                    {
                        IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads()
                            .AddThread(new IgCameraRestoreZoom() | new IgCameraKeepPoint(point) | new IgCameraWaitUserControl())
                            .AddThread(new IgCameraUserControl());
                    }
                }
                else if (!longTap)
                {
                    // Tapping the already selected cell confirms the move: the path is rebuilt if
                    // empty, followed if it has more than one entry and steps available, or
                    // answered with the cannot-move balloon when no steps are left.
                    if (combat.activeAlly.IsBusy())
                        return;

                    if (IgTutorialHacks.blockUnitMove)
                    {
                        IgTutorialHacks.TryBlocked();
                        return;
                    }

                    if (activePath != null)
                    {
                        // An empty path is rebuilt with follow set to the double-tap flag, so a
                        // double tap can start the move inside UpdatePath as well.
                        if (activePath.path == null || activePath.path.Length == 0)
                            UpdatePath(doubleTap);

                        if (activePath.path != null && activePath.path.Length > 1)
                        {
                            if (activePath.stepsAvailable == 0)
                                CantMoveTooltip();
                            else
                                OnFollowPath(combat.activeAlly);
                        }
                        else
                        {
                            IgSingletonMonoBehaviour<IgSceneUI>.i.NeedUpdateDrawData();
                        }
                    }
                }
            }
            else
            {
                if (InterruptPath())
                    return;

                ShowNopSign(ScreenToUISpace(point));
            }
        }
    }

    /// <summary>
    /// The ray's drop object has priority; the cell's object is the fallback. Only objects whose
    /// model carries an IgBonusObject react, and only while scene actions are unlocked.
    /// </summary>
    private void HandleDropObjects(Ray ray, int cellIndex)
    {
        if (sceneActionsDisabled.locked)
            return;

        var dropObject = IgSingletonMonoBehaviour<IgCombat>.i.TraceDropObject(ray);
        if (dropObject == null)
            dropObject = IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjectAtCell(cellIndex);

        if (dropObject != null && dropObject.model != null)
        {
            var bonusObject = dropObject.model.GetComponent<IgBonusObject>();
            if (bonusObject != null)
                bonusObject.OnTap();
        }
    }

    /// <summary>
    /// Marks the target cache stale instead of rebuilding it, so several changes in one frame cost
    /// a single rebuild on the next IsPossibleTarget call.
    /// </summary>
    public void OnChangeActiveTargets()
    {
        needUpdatePossibleTargets = true;
        UpdateButtonSwitch();
    }

    /// <summary>
    /// Rebuilds unitPossibleTargets for the active ally. The set stays empty without an ally or a
    /// skill, or when the chosen skill is blocked.
    /// </summary>
    private void UpdatePossibleTargets()
    {
        needUpdatePossibleTargets = false;
        unitPossibleTargets.Clear();

        IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;
        IgUnit activeAlly = combat.activeAlly;
        int activeCell = combat.activeCell;

        if (activeAlly == null)
            return;

        // The ally's tag is recorded before the early returns, so a missing skill does not cause a
        // rebuild on every IsPossibleTarget call.
        needUpdatePossibleTargetsUnitTag = activeAlly.ModTag();

        IgCoord attackerCoord = activeAlly.coord;

        // With a destination cell selected and no live target, range and visibility are measured
        // from that cell, so the highlights preview what the ally could hit after moving.
        if (activeCell != -1)
        {
            if (!combat.targetEnemy || !combat.targetEnemy.alive)
                attackerCoord = IgSingletonMonoBehaviour<IgGame>.i.grid[activeCell].coord;
        }

        IgSkill skill = activeAlly.parms.primary;
        if (skill == null)
            return;

        // If the tutorial blocks the primary skill, the first unblocked secondary skill (A before
        // B) is used; if neither qualifies, the blocked primary stays and its own isBlocked
        // decides below.
        if (IgTutorialHacks.IsSkillBlocked(skill))
        {
            if (activeAlly.parms.secondaryA != null && !IgTutorialHacks.IsSkillBlocked(activeAlly.parms.secondaryA))
            {
                skill = activeAlly.parms.secondaryA;
            }
            else if (activeAlly.parms.secondaryB != null && !IgTutorialHacks.IsSkillBlocked(activeAlly.parms.secondaryB))
            {
                skill = activeAlly.parms.secondaryB;
            }
        }

        if (!skill.isBlocked)
        {
            var targets = IgUnit.FindEnemies(activeAlly);

            foreach (var target in targets)
            {
                // Non-player characters never count as targets; every other enemy must pass both
                // the range and the visibility check from attackerCoord.
                if (target.nonPlayerCharacter)
                    continue;

                if (!combat.CheckSkillRange(skill, attackerCoord, target))
                    continue;

                if (!IgCombat.CheckVisibility(attackerCoord, target))
                    continue;

                unitPossibleTargets.Add(target);
            }
        }
    }

    /// <summary>
    /// Rebuilds lazily when the cache is flagged or the ally's modification tag changed since the
    /// last rebuild, then answers with a set lookup.
    /// </summary>
    public bool IsPossibleTarget(IgUnit target)
    {
        IgUnit activeAlly = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;

        // Comparing tags catches changes to the ally that raised no event here, such as equipment
        // or effect changes reflected in ModTag.
        if (activeAlly != null && activeAlly.ModTag() != needUpdatePossibleTargetsUnitTag)
            needUpdatePossibleTargets = true;

        if (needUpdatePossibleTargets)
            UpdatePossibleTargets();

        return unitPossibleTargets.Contains(target);
    }

    /// <summary>
    /// Clones the effect-signs template for a unit. Like the state bars, it starts hidden if the
    /// effect-signs locker converts to true.
    /// </summary>
    public void CreateUnitEffectSignsUI(IgUnit unit)
    {
        var res = Radical.AddChild(gameObject, UnitEffectSigns.transform).GetComponent<IgUnitEffectSignsUI>();
        IgUIUtils.StartSprites(res.gameObject, camera);
        res.unit = unit;
        res.Show(!(bool) unitEffectSignsDisabled);

        unitEffectSignsUI.Add(res);
    }

    /// <summary>
    /// Removes only the first controller found for the unit from the list.
    /// </summary>
    public void DestroyUnitEffectSignsUI(IgUnit unit)
    {
        var sign = unitEffectSignsUI.Find(p => p.unit == unit);
        if (sign != null)
            unitEffectSignsUI.Remove(sign);
    }

    // handle game events

    private void OnChangeActiveAlly()
    {
        // set target by active ally
        if (IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != null)
            FocusOnUnit(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly, false);
        else
            FocusOnUnit(IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy, false);

        // Focus has moved to the new active ally, or to the target enemy when there is none,
        // without a camera move. The target cache is then flagged stale and the switch button
        // locator recomputed.
        OnChangeActiveTargets();
        UpdateButtonSwitch();
    }

    private void OnChangeTargetEnemy()
    {
        if (IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != null)
            FocusOnUnit(IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy, false);
        else
            FocusOnUnit(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly, false);

        // Mirror of OnChangeActiveAlly: the target enemy takes focus, or the active ally when no
        // target remains.
        OnChangeActiveTargets();
        UpdateButtonSwitch();
    }

    /***
     * Returns button tag must be shown if unit doesn't enough AP
     */

    public static IgLocalizationTag NotEnoughApTooltip(IgUnit unit)
    {
        // Returns the same tag for every unit; CantUseSkillTooltip and CantMoveTooltip call it as
        // their default not-enough-AP text.
        return IgLocTag.TLP_NOT_ENOUGH_AP_FULL;
    }

    /// <summary>
    /// cus is a flag set and only the first matching flag in this priority order produces text.
    /// Blocked, NotEnoughLevel and NoGrindZone are checked before the skill null test, so they
    /// still produce text for a null skill.
    /// </summary>
    public static IgLocString CantUseSkillTooltip(IgCombat.CantUseSkill cus, IgSkill skill)
    {
        if ((cus & IgCombat.CantUseSkill.Blocked) != 0)
            return new IgLocString(IgLocTag.TLP_ITEM_NOSKILL);

        if ((cus & IgCombat.CantUseSkill.NotEnoughLevel) != 0)
            return new IgLocString(IgLocTag.TLP_ITEM_NORANG);
        if ((cus & IgCombat.CantUseSkill.NoGrindZone) != 0)
            return new IgLocString(IgLocTag.TLP_ITEM_NOGRIND);

        // Every later message needs the skill or its owner, so a null skill with any other flag
        // yields no text.
        if (skill == null)
            return null;

        // Other yields the gunlayer text only when the owner is a gunlayer; otherwise the checks
        // continue with the flags below.
        if ((cus & IgCombat.CantUseSkill.Other) != 0 && skill.owner.IsGunlayer())
            return new IgLocString(IgLocTag.TLP_GUNLAYER_MODE);
        if ((cus & IgCombat.CantUseSkill.WrongTarget) != 0)
            return new IgLocString(IgLocTag.TLP_WRONG_TARGET);
        if ((cus & IgCombat.CantUseSkill.NoPlace) != 0)
            return new IgLocString(IgLocTag.TLP_NO_PLACE);
        if ((cus & IgCombat.CantUseSkill.OutOfRange) != 0)
            return new IgLocString(IgLocTag.TLP_NOT_IN_RANGE);
        if ((cus & IgCombat.CantUseSkill.OutOfVisibility) != 0)
            return new IgLocString(IgLocTag.TLP_NOT_VISIBLE);

        if ((cus & IgCombat.CantUseSkill.Cooldown) != 0)
        {
            int left = IgSingletonMonoBehaviour<IgCombat>.i.CooldownTurnsLeft(skill);

            // The numerator is the turns already waited. Example: actualCooldown 3 with 1 turn
            // left gives 2 of 3; Max keeps it from going below zero if more turns than the
            // cooldown were reported left.
            int count = Mathf.Max(skill.actualCooldown - left, 0);

            return new IgLocString(IgLocTag.TLP_COOLDOWN, new object[] { count, skill.actualCooldown });
        }

        if ((cus & IgCombat.CantUseSkill.NotEnoughAP) != 0)
            return new IgLocString(NotEnoughApTooltip(skill.owner));

        if ((cus & IgCombat.CantUseSkill.Useless) != 0)
            return new IgLocString(IgLocTag.TLP_USELESS);
        if ((cus & IgCombat.CantUseSkill.Immune) != 0)
            return new IgLocString(IgLocTag.TLP_IMMUNE);
        if ((cus & IgCombat.CantUseSkill.Deny) != 0)
            return new IgLocString(IgLocTag.TLP_DENY);

        return null;
    }

    /// <summary>
    /// Picks the reason shown over the active ally when a move has no steps available: the
    /// not-enough-AP default, the gunlayer text, or siege or trap text from the ally's skill
    /// effects.
    /// </summary>
    private void CantMoveTooltip()
    {
        IgUnit unit = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
        if (unit == null)
            return;

        IgLocalizationTag tag = NotEnoughApTooltip(unit);

        if (unit.IsGunlayer())
        {
            tag = IgLocTag.TLP_GUNLAYER_MODE;
        }
        else
        {
            // The first effect whose skill id is exactly "s_siege" or contains "trap" decides the
            // text; effects with no id are skipped.
            foreach (var e in IgSingletonMonoBehaviour<IgCombat>.i.GetSkillEffects(unit))
            {
                if (string.IsNullOrEmpty(e.skill.id))
                    continue;

                if (e.skill.id == "s_siege")
                {
                    tag = IgLocTag.TLP_SIEGE_MODE;
                    break;
                }

                if (e.skill.id.Contains("trap"))
                {
                    tag = IgLocTag.TLP_TRAPPED;
                    break;
                }
            }
        }

        ShowUnitBalloon(unit, new IgLocString(tag));
    }

    /// <summary>
    /// The achievement is marked shown through the callback passed to Notification.Add, which
    /// receives the achievement's index.
    /// </summary>
    private void AchievementNotification(IgAchievementInfo a)
    {
        Notification.Add(a, () => { IgAchievementsManager.i.SetShown(a.idx); });
    }

    /// <summary>
    /// Challenge notifications pass an empty callback, so nothing is recorded when they are
    /// dismissed.
    /// </summary>
    private void ChallengeNotification(IgChallengeInfo ch)
    {
        Notification.Add(ch, () => { });
    }

    /// <summary>
    /// The camera handler is removed only while the camera singleton still exists.
    /// </summary>
    public override void OnDestroy()
    {
        IgAchievementsManager.i.onAchievement -= AchievementNotification;
        IgSingletonClassic<IgChallengesManager>.i.onChallengeComplete -= ChallengeNotification;

        if (IgSingletonMonoBehaviour<IgCamera>.isInstantiated)
            IgSingletonMonoBehaviour<IgCamera>.i.afterProcess -= AfterCamera;

        IgGameEventDispatcher.RmHandler(OnGameEvent);

        base.OnDestroy();
    }

    #region Unity messages

    /// <summary>
    /// For singleton UI types the field first serves as the prefab: it is spawned only when no
    /// instance exists yet. Afterwards the field always holds the live singleton, even if an
    /// instance existed already.
    /// </summary>
    private void SpawnUISingleton<T>(ref T obj) where T : class
    {
        // If the field's object is not an IgSingletonMonoBehaviour<T>, the cast yields null and
        // SpawnUIElementPrefab spawns nothing, leaving the existing singleton lookup to fill the
        // field.
        if (!IgSingletonMonoBehaviour<T>.isInstantiated)
        {
            var prefab = obj as IgSingletonMonoBehaviour<T>;
            SpawnUIElementPrefab(out prefab, prefab);
        }
        // The spawned component is discarded; the field is filled from the singleton accessor.
        obj = IgSingletonMonoBehaviour<T>.i;
    }

    /// <summary>
    /// Non-singleton elements must not go through here; the assert keeps singleton types on
    /// SpawnUISingleton.
    /// </summary>
    private void SpawnUIElement<T>(ref T obj) where T : Component
    {
        IgUtils.Assert(!(obj is IgSingletonMonoBehaviour<T>));
        SpawnUIElementPrefab(out obj, obj);
    }

    /// <summary>
    /// Turns a prefab reference into a live child of this object: an existing registered instance
    /// is re-parented with its local position kept, otherwise the prefab is cloned under its own
    /// name. A null prefab yields null.
    /// </summary>
    private void SpawnUIElementPrefab<T>(out T obj, T prefab) where T : Component
    {
        if (prefab == null || prefab.gameObject == null)
        {
            obj = null;
            return;
        }
        // IgPrefabId.GetInstance looks for an already existing instance of the prefab, so loaded
        // or pre-placed elements are reused instead of duplicated.
        var instance = IgPrefabId.GetInstance<T>(prefab);
        if (instance == null)
        {
            instance = Radical.AddChild(gameObject, prefab.transform).GetComponent<T>();
            instance.gameObject.name = prefab.gameObject.name;
        }
        else
        {
            // Setting parent changes localPosition to keep the world position, so the old local
            // position is saved and written back after re-parenting.
            var cachedLocalPosition = instance.transform.localPosition;
            instance.transform.parent = transform;
            instance.transform.localPosition = cachedLocalPosition;
        }
        // The source object is destroyed after use, so from here on the field refers only to the
        // live instance.
        IgUtils.DestroyInstatiationSource(prefab.gameObject);
        obj = instance;
    }

    /// <summary>
    /// Elements that must already exist somewhere are looked up only; a missing instance throws a
    /// plain Exception with no message.
    /// </summary>
    private void ResolveUIElement<T>(ref T obj) where T : Component
    {
        var instance = IgPrefabId.GetInstance<T>(obj);
        if (instance == null)
            throw new Exception();
        obj = instance;
    }

    /// <summary>
    /// Frames left before a held item key may repeat; Update counts it down to zero and an item
    /// step sets it to 10.
    /// </summary>
    private int framesCount;

    /// <summary>
    /// Start order matters: every element is spawned or resolved before Panels registers them and
    /// before the event subscriptions that can use them.
    /// </summary>
    private void Start()
    {
        // Input is locked through UI4's event system with the system itself as the key while the
        // UI is built.
        if (UI4.EventSystemExtensions.isInstantiated)
            UI4.EventSystemExtensions.i.LockInput(UI4.EventSystemExtensions.i, string.Empty);

        IgDebug.Timer("combat_ui").Reset("Start Bgn");

        // Singleton elements keep the live singleton in their field; plain elements get their own
        // clone under this object.
        SpawnUISingleton(ref IconManager);
        SpawnUIElement(ref MainPanel);
        SpawnUIElement(ref UnitActions);
        SpawnUIElement(ref UnitArrows);
        SpawnUIElement(ref UnitArrowsOnSpawns);
        SpawnUIElement(ref UnitMoveCost);
        SpawnUISingleton(ref Dialog);
        SpawnUISingleton(ref ArtScreen);
        SpawnUIElement(ref TaskPanel);
        SpawnUIElement(ref CounterPanel);
        SpawnUISingleton(ref IngameMenu);
        SpawnUISingleton(ref Options);
        SpawnUISingleton(ref ChallengeActiveList);
        SpawnUISingleton(ref HelpGuide);
        SpawnUISingleton(ref Notification);
        SpawnUIElement(ref NextTurnNotification);
        SpawnUIElement(ref TutorialText);
        SpawnUIElement(ref TutorialFinish);
        SpawnUISingleton(ref TooltipManager);
        SpawnUIElement(ref NopSign);

        SpawnUISingleton(ref advertisingBanner);

        // While a level is being deserialized, the mission end panel and the items panel are
        // spawned later by OnDeserialized.
        if (!LevelSerializer.IsDeserializing)
            SpawnMissionEnd();
        SpawnUIElement(ref Shop);
        // The shop's Start is called by hand right after spawning and the shop is pushed to z 10
        // in UI space.
        Shop.Start();
        Shop.transform.localPosition = new Vector3(0, 0, 10);
        if (!LevelSerializer.IsDeserializing)
            SpawnItemsPanel();
        SpawnUISingleton(ref DefeatBox);
        if (DebugOptions != null)
        {
            IgUtils.DestroyInstatiationSource(DebugOptions.gameObject);
        }

        // NextTurnButton and IngameMenuButton are not spawned; they must already exist, and only
        // their callbacks are wired here.
        ResolveUIElement(ref NextTurnButton);
        NextTurnButton.action = OnEndTurn;
        ResolveUIElement(ref IngameMenuButton);
        IngameMenuButton.button.Clicked = OnMenu;

        // Panels from the inspector wins; otherwise the UIPanelManager on this object is used.
        if (Panels == null)
            Panels = GetComponent<UIPanelManager>();
        Panels.AddChild(MainPanel.gameObject);
        // The mission end panel is registered only in single-player games; multiplayer games end
        // through HotSeatEnd instead.
        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
            Panels.AddChild(MissionEnd.gameObject);
        // All managed panels start inactive and the main panel is dismissed at once; ShowMainPanel
        // brings it in later.
        foreach (UIPanelBase panel in Panels.panelsList)
            Util.SetActiveRecursivelySafe(panel.gameObject, false);
        MainPanel.DismissImmediate();
        IgUtilsExtensions.SetActiveRecursivelySafe(TutorialText, false);
        IgUtilsExtensions.SetActiveRecursivelySafe(TutorialFinish, false);
        // Input hit-testing is pointed at this UI camera when the input singleton exists.
        if (IgSingletonMonoBehaviour<IgInput>.isInstantiated)
            IgSingletonMonoBehaviour<IgInput>.i.activeCamera = camera;

        IgUIUtils.StartSprites(UnitActions.gameObject, camera);
        IgUIUtils.StartSprites(UnitMoveCost.gameObject, camera);
        IgUIUtils.StartSprites(MainPanel.gameObject, camera);

        IgAchievementsManager.i.onAchievement += AchievementNotification;
        // Achievements earned but not yet shown are queued as notifications, and new ones arrive
        // through the subscription above.
        IgAchievementsManager.i.ForeachUnshown(AchievementNotification);

        IgSingletonClassic<IgChallengesManager>.i.onChallengeComplete += ChallengeNotification;

        // AfterCamera runs after each camera update, so effect signs and dead-body effects follow
        // the camera in the same frame.
        IgSingletonMonoBehaviour<IgCamera>.i.afterProcess += AfterCamera;

        // The switch button wrapper is created once and calls OnButtonSwitch when pressed.
        if (uiButtonSwitch == null && switchButton != null)
        {
            uiButtonSwitch = new IgSwitchButton(switchButton, () =>
            {
                OnButtonSwitch();
            });
        }

        IgDebug.Timer("combat_ui").Checkpoint("Start End");

        // The game options object acts as the disabler for the unit bars, so the bar option and
        // other callers hold independent locks.
        if (IgSingletonClassic<IgGameOptions>.i.showUnitBars)
            unitStatesDisabled.Unlock(IgSingletonClassic<IgGameOptions>.i);
        else
            unitStatesDisabled.Lock(IgSingletonClassic<IgGameOptions>.i);
    }

    /// <summary>
    /// Keeps exactly one end-of-mission UI: MissionEnd in single-player games, HotSeatEnd
    /// otherwise, including when no IgGame exists. The other field is set to null.
    /// </summary>
    private void SpawnMissionEnd()
    {
        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
        {
            UIPanel p = MissionEnd;
            SpawnUIElementPrefab(out MissionEnd, p);
            HotSeatEnd = null;
        }
        else
        {
            IgHotSeatEnd p = HotSeatEnd;
            SpawnUIElementPrefab(out HotSeatEnd, p);
            MissionEnd = null;
        }
    }

    /// <summary>
    /// The items panel exists only when item slot mode is off and the game is not multiplayer;
    /// otherwise its prefab source is destroyed and the field cleared.
    /// </summary>
    private void SpawnItemsPanel()
    {
        var i = IgPlayerProfile.itemSlotsMode == false;
        i = i && (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer);

        if (i)
        {
            itemsPanelSpawned = true;
            SpawnUIElement(ref ItemsPanel);
            ItemsPanel.transform.localPosition = new Vector3(0, 0, 10);
            // If the panel was already locked before spawning, its current state is remembered for
            // ShowItemsPanel and the panel starts closed; otherwise the remembered state is
            // applied.
            if ((bool) itemsPanelDisabled)
            {
                itemsPanelState = ItemsPanel.GetCurrentShowState();
                ItemsPanel.StandartShowHide(IgItemGamePlay.PanelState.CLOSED, false, false);
            }
            else
                ItemsPanel.StandartShowHide(itemsPanelState, false, false);
        }
        else if (ItemsPanel != null)
        {
            IgUtils.DestroyInstatiationSource(ItemsPanel.gameObject);
            ItemsPanel = null;
        }
    }

    /// <summary>
    /// Must run after the IgGame, IgCombat and IgInput singletons exist. Several path-related
    /// events share OnNeedUpdatePath, and unit point changes arrive through OnChangeUnitPoints.
    /// </summary>
    public void InitHandlers()
    {
        // subscribe to in-game events
        IgSingletonMonoBehaviour<IgGame>.instance.TurnEndEvent += OnTurnEnd;
        IgSingletonMonoBehaviour<IgGame>.instance.TurnStartEvent += OnTurnStart;
        IgSingletonMonoBehaviour<IgGame>.instance.NeedUpdatePath += OnNeedUpdatePath;
        IgSingletonMonoBehaviour<IgGame>.instance.ChangeWorldEvent += OnNeedUpdatePath;
        IgSingletonMonoBehaviour<IgGame>.instance.TurnNextEvent += OnNeedUpdatePath;
        IgSingletonMonoBehaviour<IgCombat>.i.NeedClearPath += OnNeedClearPath;
        IgSingletonMonoBehaviour<IgCombat>.i.ChangeActiveAllyEvent += OnChangeActiveAlly;
        IgSingletonMonoBehaviour<IgCombat>.i.ChangeTargetEnemyEvent += OnChangeTargetEnemy;
        IgSingletonMonoBehaviour<IgCombat>.i.ChangeActiveCellEvent += OnChangeActiveTargets;
        IgSingletonMonoBehaviour<IgCombat>.i.ChangeUnitPointsEvent += OnChangeUnitPoints;
        // OnGameEvent is registered here and removed in OnDestroy.
        IgGameEventDispatcher.AddHandler(OnGameEvent);

        // subscribe to inputs
        IgSingletonMonoBehaviour<IgInput>.instance.onTap += OnTap;
        IgSingletonMonoBehaviour<IgInput>.instance.onRelease += OnRelease;
        IgSingletonMonoBehaviour<IgInput>.instance.onTouchStart += OnTouch;
        IgSingletonMonoBehaviour<IgInput>.instance.onDoubleTap += OnDoubleTap;
        IgSingletonMonoBehaviour<IgInput>.instance.onTouchIdle += OnTouchIdle;
        IgSingletonMonoBehaviour<IgInput>.instance.onTouchMove += OnTouchMove;
    }

    /// <summary>
    /// Drop objects can appear, change or vanish, so the switch button's anchor is recomputed on
    /// those events.
    /// </summary>
    private void OnGameEvent(IgGameEventDispatcher.GameEvent e)
    {
        if (e is IgGameEvent.DropObject)
            UpdateButtonSwitch();
    }

    /// <summary>
    /// Runs after deserialization and waits one frame first, then spawns the deferred panels, hides
    /// all managed panels and refreshes the action and move-cost displays.
    /// </summary>
    private IEnumerator OnDeserialized()
    {
        yield return 0;

        SpawnMissionEnd();
        SpawnItemsPanel();

        for (int i = 0; i < Panels.panelsList.Count; ++i)
            Util.SetActiveRecursivelySafe(Panels.panelsList[i].gameObject, false);

        UnitActions.UpdateRequired();
        UnitMoveCost.UpdateRequired();

        // Compacts m_States in place by swapping dead entries with the last live one, so order is
        // not kept. Example: [A, null, B] becomes [A, B, null] and is resized to [A, B].
        int count = m_States.Length;
        for (int i = 0; i < count; )
        {
            if (m_States[i].unit == null)
                IgUtils.Swap(ref m_States[i], ref m_States[--count]);
            else
                ++i;
        }
        Array.Resize(ref m_States, count);

        NextTurnNotification.StartWaitForEndTurnNotification();
    }

    #endregion

    #region Events

    /// <summary>
    /// Wired to the next-turn button in Start; the tutorial can block the turn end and is told of
    /// the attempt.
    /// </summary>
    public void OnEndTurn()
    {
        if (!IgTutorialHacks.blockNextTurn)
            IgSingletonMonoBehaviour<IgGame>.instance.OnNextTurn();
        else
            IgTutorialHacks.TryBlocked();
    }

    private void OnTurnEnd()
    {
        NextTurnButton.StartSandclock();
    }

    /// <summary>
    /// Each turn start drops the camera focus and the old path before the UI is adapted to whose
    /// turn it is.
    /// </summary>
    private void OnTurnStart()
    {
        // camera not following units
        unitInFocus = null;

        activePath.Clear();

        // On the player's turn the hourglass and the AI skip button go, and any pending delayed
        // Hide from an enemy turn is cancelled so it cannot hide a notice shown later.
        if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
        {
            NextTurnButton.StopSandclock();
            NextTurnButton.HideSkipAiButton();
            NextTurnNotification.Hide();
            NextTurnNotification.CancelInvoke("Hide");
        }
        else
        {
            NextTurnNotification.ShowNextTurnNotification(IgLocTag.MESS_ENEMY_TURN);
            // The enemy-turn notice hides itself after two seconds through Invoke, which is why
            // the player branch cancels the pending Hide.
            NextTurnNotification.Invoke("Hide", 2f);
        }

        // Targets are flagged stale before focusing the active ally, so highlights are recomputed
        // for the new turn.
        OnChangeActiveTargets();

        if (IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
        {
            FocusOnUnit(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly, false);
            NextTurnNotification.StartWaitForEndTurnNotification();
        }
    }

    /// <summary>
    /// Accepts a Component or a GameObject; anything else gives BringIn a null panel.
    /// </summary>
    private void BringInPanel(UnityEngine.Object o)
    {
        UIPanelBase p = null;
        if (o is Component)
        {
            p = (o as Component).GetComponent<UIPanelBase>();
        }
        else if (o is GameObject)
        {
            p = (o as GameObject).GetComponent<UIPanelBase>();
        }
        Panels.BringIn(p);
    }

    /// <summary>
    /// Pauses, then hides panels with this object as the disabler. The main panel uses the pause
    /// menu singleton as its disabler, and OnBackToPlay releases it through IngameMenu, which Start
    /// sets to that same singleton.
    /// </summary>
    public void OnMenu()
    {
        PauseGame();

        HideTaskPanel(this);
        HideCounterPanel(this);

        HideItemsPanel(this);

        HideMainPanel(IgSingletonMonoBehaviour<IgGamePauseMenu>.instance);
        Notification.Disable(this);
        NextTurnNotification.Disable(this);
        DefeatBox.LockPanel(this);

        // The menu callbacks are added on every opening of the menu.
        IngameMenu.onBackToPlay += OnBackToPlay;
        IngameMenu.onExitGame += OnAbortMission;

        IgSingletonMonoBehaviour<IgGamePauseMenu>.instance.ShowPauseMenu();
    }

    public void OnSkipDialogs()
    {
        Dialog.SkipAll();
    }

    /// <summary>
    /// paused guards against double pausing, so repeated calls add this object to the game's pause
    /// only once and hide the HUD once.
    /// </summary>
    public void PauseGame()
    {
        if (paused)
            return;
        paused = true;

        IgSingletonMonoBehaviour<IgInput>.instance.Disable(this);

        // The pause is keyed by this object; ResumeGame and OnAbortMission remove the same key.
        IgSingletonMonoBehaviour<IgGame>.i.pause += this;
        HideUnitHUD(this);
    }

    /// <summary>
    /// Undoes PauseGame in reverse: input, game pause, HUD. The flag is cleared last.
    /// </summary>
    public void ResumeGame()
    {
        if (!paused)
            return;

        IgSingletonMonoBehaviour<IgInput>.instance.Enable(this);

        IgSingletonMonoBehaviour<IgGame>.i.pause -= this;
        ShowUnitHUD(this);

        paused = false;
    }

    /// <summary>
    /// Reverses OnMenu with the same disablers it used, so each lock OnMenu took is released.
    /// </summary>
    public void OnBackToPlay()
    {
        ResumeGame();

        ShowMainPanel(IngameMenu);

        ShowTaskPanel(this);
        ShowCounterPanel(this);

        ShowItemsPanel(this);

        Notification.Enable(this);
        NextTurnNotification.Enable(this);
        DefeatBox.UnlockPanel(this);
    }

    /// <summary>
    /// Both choices close the panels first; confirming commits profile changes before restarting,
    /// declining reopens the pause menu.
    /// </summary>
    public void OnRestartMission()
    {
        Panels.Dismiss();
        IgSingletonMonoBehaviour<IgMessageBox>.i.ShowMessageBoxYesNo(IgLocTag.GUI_CONFIRM_RESTART_MISSION,
            IgLocTag.GUI_ATTENTION, delegate(bool yes)
            {
                IgSingletonMonoBehaviour<IgGame>.instance.CommitProfileChanges();
                IgSingletonMonoBehaviour<IgGame>.instance.RestartMission();
            }, delegate(bool no) { OnMenu(); });
    }

    /// <summary>
    /// Surrender ends the combat, panels are dismissed, and this object's pause key is removed from
    /// the game.
    /// </summary>
    public void OnAbortMission()
    {
        IgSingletonMonoBehaviour<IgGame>.i.StopCombat(IgGameState.SURRENDER);
        Panels.Dismiss();
        IgSingletonMonoBehaviour<IgGame>.i.pause -= this;
    }

    public void OnSelectMission()
    {
        Panels.Dismiss();
        IgSingletonMonoBehaviour<IgMessageBox>.i.ShowMessageBoxYesNo(IgLocTag.GUI_CONFIRM_ABORT_MISSION,
            IgLocTag.GUI_ATTENTION, delegate(bool yes)
            {
                IgSingletonMonoBehaviour<IgGame>.instance.CommitProfileChanges();
                IgSingletonMonoBehaviour<IgGame>.i.ExitToMissionsList();
            }, delegate(bool no) { OnMenu(); });
    }

    public void UpdateDeadBodyFX()
    {
        DeadBodyFX.Update();
    }

    #endregion

    #region Game to UI Space

    /// <summary>
    /// UI space is centred on the UI camera with half-height orthographicSize. World points go
    /// through the game camera's viewport first.
    /// </summary>
    public Vector2 WorldToUISpace(Vector3 _world_pt)
    {
        return ViewportToUISpace(IgCamera.getCamera.WorldToViewportPoint(_world_pt));
    }

    public Vector3 WorldToUISpace(Vector3 _world_pt, float _ui_z)
    {
        return ViewportToUISpace(IgCamera.getCamera.WorldToViewportPoint(_world_pt), _ui_z);
    }

    /// <summary>
    /// Viewport 0 to 1 maps to minus to plus half extents. Example: viewport (0.75, 0.5) with size
    /// 5 and aspect 1.6 gives (4, 0).
    /// </summary>
    public Vector2 ViewportToUISpace(Vector3 _vp_pt)
    {
        Vector2 pt;
        pt.x = (_vp_pt.x*2 - 1)*camera.orthographicSize*camera.aspect;
        pt.y = (_vp_pt.y*2 - 1)*camera.orthographicSize;
        // A negative viewport z means the point is behind the game camera; mirroring the result
        // keeps it on the side it lies relative to the view.
        if (_vp_pt.z < 0)
        {
            pt = -pt;
        }
        return pt;
    }

    /// <summary>
    /// Same mapping as the 2D overload, with a caller-chosen UI depth.
    /// </summary>
    public Vector3 ViewportToUISpace(Vector3 _vp_pt, float _ui_z)
    {
        Vector3 pt = new Vector3();
        pt.x = (_vp_pt.x*2 - 1)*camera.orthographicSize*camera.aspect;
        pt.y = (_vp_pt.y*2 - 1)*camera.orthographicSize;
        if (_vp_pt.z < 0)
        {
            pt.x = -pt.x;
            pt.y = -pt.y;
        }
        pt.z = _ui_z;
        return pt;
    }

    /// <summary>
    /// Screen points are converted with the UI camera itself, while the World overloads use the
    /// game camera.
    /// </summary>
    public Vector2 ScreenToUISpace(Vector2 _screen_pt)
    {
        return ViewportToUISpace(camera.ScreenToViewportPoint(_screen_pt));
    }

    public Vector3 ScreenToUISpace(Vector2 _screen_pt, float _ui_z)
    {
        return ViewportToUISpace(camera.ScreenToViewportPoint(_screen_pt), _ui_z);
    }

    public Vector2 UISpaceToScreen(Vector3 _ui_pt)
    {
        return camera.ViewportToScreenPoint(UISpaceToViewport(_ui_pt));
    }

    /// <summary>
    /// Inverse of the viewport mapping for points in front of the camera: (4, 0) with size 5 and
    /// aspect 1.6 gives (0.75, 0.5).
    /// </summary>
    public Vector2 UISpaceToViewport(Vector3 _ui_pt)
    {
        Vector2 vp;
        vp.x = (_ui_pt.x/(camera.orthographicSize*camera.aspect) + 1)*0.5f;
        vp.y = (_ui_pt.y/camera.orthographicSize + 1)*0.5f;
        return vp;
    }

    /// <summary>
    /// Scales pixel sizes to UI units. Example: 100 px across a 1000 px wide camera with size 5 and
    /// aspect 1.6 gives 100 * 5 * 1.6 * 2 / 1000 = 1.6.
    /// </summary>
    public Vector2 ScreenSizeToUISpaceSize(Vector2 _sz)
    {
        Vector2 pt;
        pt.x = _sz.x*camera.orthographicSize*camera.aspect*2 / camera.pixelWidth;
        pt.y = _sz.y*camera.orthographicSize*2 / camera.pixelHeight;
        return pt;
    }

    #endregion

    #region

    /// <summary>
    /// Ratios below 0.333 give the low colour, below 0.666 the middle colour, anything else
    /// (including exactly 0.666) the high colour.
    /// </summary>
    public Color HealthColor(float healthRatio)
    {
        if (healthRatio < 0.333f)
        {
            return LowHealthColor;
        }
        else if (healthRatio < 0.666f)
        {
            return MidHealthColor;
        }
        else
        {
            return HiHealthColor;
        }
    }

    #endregion

    /// <summary>
    /// The whole visible UI area in UI units. Tooltip code uses it to skip units whose balloon
    /// anchor would be off screen.
    /// </summary>
    public Rect ScreenRect()
    {
        float orthogonal_y = camera.orthographicSize;
        float orthogonal_x = orthogonal_y*camera.aspect;
        return Rect.MinMaxRect(-orthogonal_x, -orthogonal_y, orthogonal_x, orthogonal_y);
    }

    /// <summary>
    /// IgGame is told about the new cell before combat records it, and the path is rebuilt
    /// afterwards against that cell.
    /// </summary>
    public void SelectCell(int cellId, bool doubleTap)
    {
        IgSingletonMonoBehaviour<IgGame>.i.OnNewCellSelect();
        IgSingletonMonoBehaviour<IgCombat>.i.SelectActiveCell(cellId);
        UpdatePath(doubleTap);
    }

    /// <summary>
    /// Rebuilds activePath for a live, controllable active ally and, when follow is set and the
    /// path has more than one entry, starts moving or explains why it cannot. Without such an ally
    /// the path is cleared.
    /// </summary>
    public void UpdatePath(bool follow)
    {
        IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;

        if (combat.activeAlly && combat.activeAlly.alive && combat.activeAlly.canPlayerControl)
        {
            // update active path
            if (combat.BuildPath(combat.activeAlly, combat.activeCell, activePath))
            {
                // path is the same instance as activePath, which BuildPath has just refilled.
                IgCombat.PathDetails path = activePath;

                // perform follow path
                if (follow && path.path.Length > 1)
                {
                    // if unit movement blocked
                    if (IgTutorialHacks.blockUnitMove)
                    {
                        IgTutorialHacks.TryBlocked();
                    }
                    else if (activePath.stepsAvailable == 0)
                    {
                        CantMoveTooltip();
                    }
                    else
                    {
                        OnFollowPath(combat.activeAlly);
                    }
                }
            }
        }
        else
        {
            // Clearing here keeps a path from lingering on screen after the ally dies or loses
            // player control.
            activePath.Clear();
        }

        // The scene UI redraws the path on the next update whether the path was rebuilt or
        // cleared.
        if (IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated)
            IgSingletonMonoBehaviour<IgSceneUI>.instance.NeedUpdateDrawData();
    }

    /// <summary>
    /// The camera tracks the unit only when the follow actually started and the unit is not in
    /// turbo mode.
    /// </summary>
    private void OnFollowPath(IgUnit unit)
    {
        if (IgSingletonMonoBehaviour<IgCombat>.i.TryFollowPath(unit, activePath))
        {
            if (unit.turboMode == false)
                IgSingletonMonoBehaviour<IgGame>.i.TrackUnitWhileFollowPath(unit);
        }
    }

    /// <summary>
    /// Master switch for the keyboard and gamepad controls in Update and NeedCheckButtons; as
    /// written it returns false.
    /// </summary>
    public static bool UseButtonsToControl()
    {
        return false;
    }

    /// <summary>
    /// Buttons are read only when enabled above, when input exists and is enabled, and during a
    /// player-controlled turn.
    /// </summary>
    public static bool NeedCheckButtons()
    {
        if (!UseButtonsToControl())
            return false;
        if (!IgSingletonMonoBehaviour<IgInput>.isInstantiated || !IgSingletonMonoBehaviour<IgInput>.i.IsEnabled
            || !IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
            return false;
        return true;
    }

    /// <summary>
    /// Unit and item keys are ignored while the next-turn button is not in its normal state, and
    /// while the long unit info is open unless it is the kind closed by a button.
    /// </summary>
    public bool NeedCheckControlButtons()
    {
        if (NextTurnButton.CurrentState != IgControlButtonBase.State.Normal)
            return false;

        if (IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated
            && IgSingletonMonoBehaviour<IgUnitInfoLong>.i.IsShow
            && !IgSingletonMonoBehaviour<IgUnitInfoLong>.i.IsCloseByButton)
            return false;
        return true;
    }

    /// <summary>
    /// Every frame the switch button follows its locator. The button block runs only when button
    /// control is on, and one queued point event is replayed at the end.
    /// </summary>
    private void Update()
    {
        if (uiButtonSwitch != null)
            uiButtonSwitch.Update(uiButtonSwitchLocator, true, false, false);

        if (UseButtonsToControl())
        {
            // Counts down the item-key repeat delay without going below zero.
            framesCount = Mathf.Max(framesCount-1, 0);

            if (NeedCheckButtons())
            {
                // start use buttons
                if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("End Turn"))
                    NextTurnButton.Tap();

                if (NeedCheckControlButtons())
                {
                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Unit 1"))
                        SelectUnitWithCheckBlocks(0);

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Unit 2"))
                        SelectUnitWithCheckBlocks(1);

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Unit 3"))
                        SelectUnitWithCheckBlocks(2);

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Switch Unit"))
                        AllyCyclicSwitch();

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Next Enemy"))
                        EnemyCyclicSwitch(true);

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Prev Enemy"))
                        EnemyCyclicSwitch(false);

                    if (IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != null
                        && IgSingletonClassic<IgInputManager>.i.GetButtonDown("Unit Info"))
                    {
                        if (!IgTutorialHacks.blockAllyUnitDoubleTapButton)
                            IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitInfo(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly);
                        else
                            IgTutorialHacks.TryBlocked();
                    }

                    if (IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != null
                        && IgSingletonClassic<IgInputManager>.i.GetButtonDown("Shop"))
                    {
                        if (!IgTutorialHacks.blockAllyUnitDoubleTapButton)
                            IgSingletonMonoBehaviour<IgCombatUI>.i.ShowShop(IgSingletonMonoBehaviour<IgCombat>.i.activeAlly);
                        else
                            IgTutorialHacks.TryBlocked();
                    }

                    if (IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != null
                        && IgSingletonClassic<IgInputManager>.i.GetButtonDown("Enemy Info"))
                    {
                        if (!IgTutorialHacks.blockEnemyUnitDoubleTapButton)
                            IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitInfo(IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy);
                        else
                            IgTutorialHacks.TryBlocked();
                    }

                    // The move keys shift the selected cell relative to the camera; Move then
                    // walks the active ally to it.
                    IgCoord shift = moveCellButtonProcessor.Update();
                    if (shift.isValid)
                        MoveSelectedCell(shift);

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Move"))
                        MoveUnitToCell();

                    // Items gameplay

                    if (ItemsPanel != null)
                    {
                        // A fresh press always acts; a held key repeats every 10 frames through
                        // framesCount.
                        if ((IgSingletonClassic<IgInputManager>.i.GetButton("Next Item") && framesCount == 0)
                            || IgSingletonClassic<IgInputManager>.i.GetButtonDown("Next Item"))
                        {
                            ChangeItemsPanelSelection(false);
                            framesCount = 10;
                        }

                        if ((IgSingletonClassic<IgInputManager>.i.GetButton("Prev Item") && framesCount == 0)
                            || IgSingletonClassic<IgInputManager>.i.GetButtonDown("Prev Item"))
                        {
                            ChangeItemsPanelSelection(true);
                            framesCount = 10;
                        }

                        if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Show_Hide Items Panel"))
                            SwitchItemsPanelByKey();

                        if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Use Item"))
                            ClickSelectedItem();
                    }

                    if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("Interaction"))
                        ButtonInteraction();
                }
            }
            else
            {
                // The return also skips the queued point-event replay for this frame, so queued
                // events wait until buttons are checked again or button control is off.
                moveCellButtonProcessor.Reset();
                return;
            }
        }

        // Only one event is replayed per frame, and only while the lock is off.
        if (!LockPointsEvent && pointEvents.Count > 0)
        {
            var e = pointEvents.Dequeue();
            OnChangeUnitPoints(e.unit, e.amount, e.type);
        }
    }

    /// <summary>
    /// Keyboard counterpart of confirming a move by tapping the selected cell. It needs a free
    /// controllable ally, a selected cell, no target enemy, and, in tutorials, the allowed cell.
    /// </summary>
    private void MoveUnitToCell()
    {
        IgUnit ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;

        if (ally == null || ally.IsBusy() || !ally.canPlayerControl)
            return;

        // A negative activeCell means no cell is selected.
        if (IgSingletonMonoBehaviour<IgCombat>.i.activeCell < 0)
            return;

        if (IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != null)
            return;

        if (IgTutorialHacks.blockUnitMove)
        {
            IgTutorialHacks.TryBlocked();
            return;
        }

        IgCoord coord = IgSingletonMonoBehaviour<IgGrid>.i[IgSingletonMonoBehaviour<IgCombat>.i.activeCell].coord;

        // A cell other than the tutorial's selectable cell is ignored without feedback.
        if (IgTutorialHacks.selectableCell != null && coord != IgTutorialHacks.selectableCell.Value)
            return;

        if (InterruptPath())
            return;

        if (ally.coord == coord)
            return;

        if (IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(coord) != null)
            return;

        if (activePath != null)
        {
            // update active path
            if (activePath.path == null || activePath.path.Length == 0)
                UpdatePath(true);

            // perform follow path
            if (activePath.path != null && activePath.path.Length > 1)
            {
                if (activePath.stepsAvailable == 0)
                    CantMoveTooltip();
                else
                    OnFollowPath(ally);
            }
            else
            {
                // With no usable path, the balloon says whether the ally could at least attack the
                // selected cell.
                IgLocalizationTag tag = !ally.CanAttackTargetCellSkill(IgSingletonMonoBehaviour<IgCombat>.i.activeCellCoord)
                    ? IgLocTag.TLP_CANT_MOVE_AND_ATTACK : IgLocTag.TLP_CANT_MOVE_CAN_ATTACK;
                ShowUnitBalloon(ally, new IgLocString(tag));
            }
        }
    }

    /// <summary>
    /// Steps the selection from the current target, else the selected cell, else the ally,
    /// repeatedly by shift, skipping cells that cannot be chosen, until a usable cell is found or
    /// the step leaves the grid.
    /// </summary>
    private void MoveSelectedCell(IgCoord shift)
    {
        if (IgTutorialHacks.blockMoveByButtons)
            return;

        IgUnit ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
        if (ally == null)
            return;

        if (InterruptPath())
            return;

        // The start point decides what a shift means: with a target it moves away from the enemy,
        // with a selected cell it moves from that cell.
        IgCoord newCoord = ally.coord;
        if (IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != null)
            newCoord = IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy.coord;
        else if (IgSingletonMonoBehaviour<IgCombat>.i.activeCell >= 0)
            newCoord = IgSingletonMonoBehaviour<IgGrid>.i[IgSingletonMonoBehaviour<IgCombat>.i.activeCell].coord;

        IgGrid.Cell cell;
        IgUnit enemy;
        // Cells holding a non-enemy unit, a tutorial-blocked enemy or the current target are
        // skipped, so the loop lands on an empty usable cell or a new enemy.
        for (;;)
        {
            newCoord += shift;
            if (!IgSingletonMonoBehaviour<IgGrid>.i.IsInsideBounds(newCoord))
                return;
            cell = IgSingletonMonoBehaviour<IgGrid>.i.getCell(newCoord);
            if (cell == null)
                continue;
            if (cell.type != IgGrid.Cell.Type.Walkable)
                continue;
            // Cells whose graph node combat has disabled are skipped like unwalkable ones.
            if (IgSingletonMonoBehaviour<IgCombat>.i.IsDisabledWalkableNode(
                        IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(newCoord)))
                continue;
            if (IgTutorialHacks.buttonSelectableCells != null && !IgUtils.ArrayContains(IgTutorialHacks.buttonSelectableCells, newCoord))
                continue;
            enemy = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(newCoord);
            // Because enemy is reassigned on every pass, it is looked up again after the loop.
            if (enemy != null)
            {
                if (!IsTurnEnemy(enemy) || (IgTutorialHacks.blockEnemySelect && enemy != IgTutorialHacks.selectableUnit))
                    continue;
                if (enemy == IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy)
                    continue;
            }
            break;
        }

        // Landing on an enemy focuses it if it is the unfocused current target, otherwise selects
        // it; either way no cell is selected.
        enemy = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(newCoord);
        if (enemy != null && IsTurnEnemy(enemy) && (!IgTutorialHacks.blockEnemySelect || enemy == IgTutorialHacks.selectableUnit))
        {
            if (enemy == IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy && enemy != unitInFocus)
                FocusOnUnit(enemy, true);
            else
                SelectUnit(enemy);
            return;
        }

        // With cell selection allowed, a new cell first offers a burial, then is selected, and the
        // camera pans if the cell lies outside the camera bounds.
        if (!IgTutorialHacks.blockCellSelect)
        {
            int newCell = IgSingletonMonoBehaviour<IgGrid>.i.FindCellIndexById(newCoord.id);
            if (IgSingletonMonoBehaviour<IgCombat>.i.activeCell != newCell)
            {
                List<IgUnit> deadUnits = IgSingletonMonoBehaviour<IgGame>.i.FindDeadUnitsInCell(newCoord);
                IgUnit deadBody = deadUnits.Find(CheckNeedBury);
                if (deadBody != null && !IgTutorialHacks.blockBury)
                {
                    deadBody.BuryDeadBody(null);
                    return;
                }

                SelectCell(newCell, false);

                // Ground-level cell centres are checked against the camera bounds; limit returns
                // the bound used to map the target to a screen point.
                Vector3 currentTarget = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(newCoord);
                Vector3 limit;
                // A single smooth-look task is reused while running, so repeated key presses
                // retarget it instead of restarting the camera threads.
                if (!IgCameraUtils.IsPointInsideBounds(currentTarget, out limit))
                {
                    if (cellMoveCamera == null || cellMoveCamera.finished)
                    {
                        cellMoveCamera = new IgCameraSmoothLook();
                        IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads()
                            .AddThread(cellMoveCamera,
                                new IgCameraUserControl());
                    }
                    Vector3 screenTarget;
                    if (!IgCameraUtils.TargetToScreenPoint(currentTarget, limit, out screenTarget))
                        screenTarget = currentTarget;
                    Vector3 shiftedScreenTarget = screenTarget - IgSingletonMonoBehaviour<IgCamera>.i.state.target;
                    float distance = IgUtils.To2D(shiftedScreenTarget).magnitude;
                    float speed = IgSingletonMonoBehaviour<IgCamera>.i.userControl.keyMoveSpeed;
                    // Pan time is distance over key move speed, clamped to 0.2 to 1 second.
                    // Example: 6 units at speed 10 gives 0.6 s; 1 unit gives 0.1 and is raised to
                    // 0.2.
                    float duration = speed > 0 ? distance / speed : 0.0f;
                    cellMoveCamera.SetTarget(screenTarget, Mathf.Clamp(duration, 0.2f, 1.0f));
                }
            }
        }
    }

    /// <summary>
    /// A body qualifies while unburied or still carrying loot, and only if its original team was AI
    /// or the game is multiplayer.
    /// </summary>
    private static bool CheckNeedBury(IgUnit u)
    {
        return (!u.isBuried || u.loot != null)
            && ((IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
             || u.originalTeam.isAITeam);
    }

    /// <summary>
    /// The switch button on the selected cell has priority; otherwise every visible switch whose
    /// trigger accepts the active ally is toggled.
    /// </summary>
    private void ButtonInteraction()
    {
        if (OnButtonSwitch())
            return;

        IgUnit ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
        if (ally == null)
            return;

        List<IgSwitch> switches = IgSwitch.GetVisibleSwitches();
        foreach (IgSwitch s in switches)
        {
            // A null entry in the list ends the whole scan.
            if (s == null)
                return;
            if (s.trigger == null)
                continue;
            if (!s.trigger.CheckUnit(ally))
                continue;
            s.OnToggle();
        }
    }

    /// <summary>
    /// Maps the Unit 1, 2 and 3 keys to the turn team's units shown in the command bar, in uuid
    /// order, skipping completely dead units and respecting the tutorial's ally block.
    /// </summary>
    private void SelectUnitWithCheckBlocks(int idx)
    {
        if (idx < 0)
            return;
        if (!IgSingletonMonoBehaviour<IgCombat>.isInstantiated || !IgSingletonMonoBehaviour<IgGame>.isInstantiated)
            return;
        IgTeam team = IgSingletonMonoBehaviour<IgCombat>.i.turnTeam;
        if (team == null)
            return;
        IgUnit[] units = IgUnit.units;
        if (units == null || units.Length == 0)
            return;
        // Units are filtered by original team here, while GetUnitsForActionsUI filters by current
        // team.
        units = IgUtils.ArraySlice(units, u => u != null && ReferenceEquals(u.originalTeam, team) && u.showInCommand);
        if (units == null || units.Length == 0)
            return;
        // Sorting by uuid gives each unit a stable slot, so the same key selects the same unit
        // every turn.
        Array.Sort(units, (x, y) => string.Compare(x.uuid, y.uuid));
        if (idx >= units.Length)
            return;
        IgUnit unit = units[idx];
        if (unit.completelyDead)
            return;
        if (!IgTutorialHacks.blockAllySelect || ReferenceEquals(IgTutorialHacks.selectableUnit, unit))
            IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(unit, true);
        else
            IgTutorialHacks.TryBlocked();
    }

    /// <summary>
    /// The tutorial's selectable ally, if on the turn team, always wins; otherwise cycling forward
    /// through the action bar order is allowed unless ally selection is blocked.
    /// </summary>
    private void AllyCyclicSwitch()
    {
        if (IgTutorialHacks.selectableUnit != null && IgSingletonMonoBehaviour<IgCombat>.i.IsTurnTeam(IgTutorialHacks.selectableUnit))
        {
            IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(IgTutorialHacks.selectableUnit, true);
            return;
        }

        if (IgTutorialHacks.blockAllySelect)
        {
            IgTutorialHacks.TryBlocked();
            return;
        }

        SwipeUnits(true);
    }

    /// <summary>
    /// Cycles the target enemy forward or backward. Reachable targets come first, nearest first; if
    /// none is reachable, all living non-turn-team units are chained into a short route.
    /// </summary>
    private void EnemyCyclicSwitch(bool next)
    {
        if (IgTutorialHacks.selectableUnit != null && IsTurnEnemy(IgTutorialHacks.selectableUnit))
        {
            SelectEnemy(IgTutorialHacks.selectableUnit, true);
            return;
        }

        if (IgTutorialHacks.blockEnemySelect)
        {
            IgTutorialHacks.TryBlocked();
            return;
        }

        IgUnit ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
        if (ally == null)
            return;

        // Every living unit not on the turn team counts here, whatever its relation to it.
        var enemies = Array.FindAll(IgUnit.units,
            u => !ReferenceEquals(u.team, IgSingletonMonoBehaviour<IgCombat>.i.turnTeam) && u.alive);
        int eCount = enemies.Length;
        if (eCount > 0)
        {        
            // sort enemies
            List<IgUnit> enemiesToAttack = new List<IgUnit>(enemies.Length);
            // IsPossibleTarget is called through the singleton and may rebuild the target cache on
            // its first call.
            foreach (IgUnit enemy in enemies)
            {
                if (IgSingletonMonoBehaviour<IgCombatUI>.i.IsPossibleTarget(enemy))
                    enemiesToAttack.Add(enemy);
            }
            if (enemiesToAttack.Count > 0)
            {
                // Sorts by squared distance to the ally, so the nearest reachable enemy is first.
                enemiesToAttack.Sort((a, b) => IgMath.Sign((ally.position - a.position).sqrMagnitude
                    - (ally.position - b.position).sqrMagnitude));
            }
            else
            {
                // The list is already empty here; clearing makes that explicit before the route is
                // built.
                enemiesToAttack.Clear();
                float maxDistance;
                IgUnit prevEnemy = null;
                // Greedy route: each step picks the remaining enemy with the lowest distance from
                // the previous pick plus half its distance from the ally, so the order neither
                // jumps far nor drifts from the ally.
                for (int i = 0; i < eCount; ++i)
                {
                    Vector3 fromPt = prevEnemy == null ? ally.position : prevEnemy.position;
                    int found = -1;
                    float foundDistance = float.MaxValue;
                    for (int j = 0; j < enemies.Length; ++j)
                    {
                        Vector3 diff = fromPt - enemies[j].position;
                        // maxDistance holds the score of one candidate. Example: 4 units from the
                        // previous pick and 6 from the ally scores 4 + 3 = 7.
                        maxDistance = diff.magnitude + (ally.position - enemies[j].position).magnitude * 0.5f;
                        if (IgMath.UpdateMin(ref foundDistance, maxDistance))
                        {
                            found = j;
                        }
                    }

                    // The pool holds eCount - i enemies on pass i, so it is never empty here and
                    // found is set. Removing the pick shrinks the pool for the next pass.
                    prevEnemy = enemies[found];
                    enemiesToAttack.Add(prevEnemy);
                    IgUtils.ArrayRemoveAt(ref enemies, found);
                }
            }

            // start action
            if (enemiesToAttack.Count > 0)
            {
                // If the current target is in the list the index moves by one with wraparound;
                // otherwise selection starts at the first entry.
                int selectedIndex = IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy != null
                    ? enemiesToAttack.IndexOf(IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy) : -1;
                if (selectedIndex >= 0)
                {
                    // Adding the count keeps the sum non-negative before the modulo. Example: 4
                    // entries, current 0, backward gives (0 + 4 - 1) % 4 = 3.
                    selectedIndex = (selectedIndex + enemiesToAttack.Count + (!next ? -1 : 1)) % enemiesToAttack.Count;
                }
                else
                {
                    selectedIndex = 0; // first element is nearest to reduce distance
                }

                SelectEnemy(enemiesToAttack[selectedIndex], true);
            }
        }
    }

    /// <summary>
    /// Returns the turn team's command-bar units in uuid order, or null when combat, the team or
    /// the units are missing or none qualify.
    /// </summary>
    public static IgUnit[] GetUnitsForActionsUI()
    {
        if (!IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
            return null;
        IgTeam ct = IgSingletonMonoBehaviour<IgCombat>.i.turnTeam;
        if (ct == null)
            return null;
        IgUnit[] units = IgUnit.units;
        if (units == null)
            return null;
        // Dead units stay in the bar only for a player team, and only until completely dead.
        IgUnit[] res = IgUtils.ArraySlice(units, x => x != null && ReferenceEquals(x.team, ct) && x.showInCommand
            && (x.alive || (ct.isPlayerTeam && !x.completelyDead)));
        if (res == null || res.Length == 0)
            return null;
        Array.Sort(res, (x, y) => string.Compare(x.uuid, y.uuid));
        return res;
    }

    /// <summary>
    /// Selects the neighbour of the active ally in the action bar order, wrapping at both ends, and
    /// respects the tutorial's ally block.
    /// </summary>
    public static void SwipeUnits(bool forward)
    {
        IgUnit[] units = GetUnitsForActionsUI();
        if (units == null || units.Length == 0)
            return;
        // Without an active ally in the list, forward starts at the first unit and backward at the
        // last.
        int curr = Array.FindIndex(units, x => ReferenceEquals(x, IgSingletonMonoBehaviour<IgGame>.i.combat.activeAlly));
        if (curr < 0)
        {
            curr = !forward ? units.Length - 1 : 0;
        }
        else
        {
            // Adding Length before the modulo avoids a negative index. Example with 3 units:
            // backward from 0 gives 2, forward from 2 gives 3 % 3 = 0.
            curr = !forward ? curr + units.Length - 1 : curr + 1;
        }
        IgUnit unit = units[curr % units.Length];
        if (unit != null)
        {
            if (!IgTutorialHacks.blockAllySelect || ReferenceEquals(unit, IgTutorialHacks.selectableUnit))
                IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(unit, true);
            else
                IgTutorialHacks.TryBlocked();
        }
    }

    /// <summary>
    /// Runs after camera processing, so effect signs and dead-body effects are placed for the final
    /// camera pose of the frame.
    /// </summary>
    private void AfterCamera()
    {
        foreach (var signs in unitEffectSignsUI)
            signs.UpdateEffectsPosition();

        DeadBodyFX.Execute(transform);
    }

    /// <summary>
    /// Shared by the path, world and next-turn events: the switch anchor is recomputed before the
    /// path is rebuilt.
    /// </summary>
    private void OnNeedUpdatePath()
    {
        UpdateButtonSwitch();
        UpdatePath(false);
    }

    /// <summary>
    /// The path is cleared before UpdatePath, so the rebuild starts from empty; the redraw request
    /// needs the scene UI singleton to exist.
    /// </summary>
    private void OnNeedClearPath()
    {
        activePath.Clear();
        UpdatePath(false);
        IgSingletonMonoBehaviour<IgSceneUI>.instance.NeedUpdateDrawData();
    }

    public IgUnit GetUnitInFocus()
    {
        return unitInFocus;
    }

    /// <summary>
    /// The unit the scene UI highlights, and what the button switch logic falls back to when no
    /// cell is selected.
    /// </summary>
    private IgUnit unitInFocus;

    /// <summary>
    /// The equality early-out means refocusing the same unit neither moves the camera nor notifies
    /// the scene UI again.
    /// </summary>
    public void FocusOnUnit(IgUnit unit, bool focusCamera)
    {
        if (unitInFocus == unit)
            return;

        unitInFocus = unit;

        IgSingletonMonoBehaviour<IgSceneUI>.i.FocusOnUnit(unit);

        UpdateButtonSwitch();

        // Without focusCamera only the highlight and the switch anchor change; a null unit clears
        // focus but never moves the camera.
        if (!focusCamera)
            return;

        if (unit == null)
            return;

        // start camera transition to focus on unit
        IgCameraTask task = new IgCameraFocusOnUnit(unit);
        IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(task, new IgCameraUserControl());
    }

    /// <summary>
    /// Turn-team units are selected as allies without moving the camera; any other unit goes to
    /// SelectEnemy with a camera move. Only a null unit returns false.
    /// </summary>
    public bool SelectUnit(IgUnit _unit)
    {
        if (_unit == null)
            return false;

        // Own units can be selected at any time, independent of tutorial checks made by callers.
        if (IgSingletonMonoBehaviour<IgCombat>.i.IsTurnTeam(_unit))
        {
            // select our guys anytime
            IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(_unit, false);
            return true;
        }

        return SelectEnemy(_unit, true);
    }

    /// <summary>
    /// Always returns true. A dead or null unit clears the target.
    /// </summary>
    public bool SelectEnemy(IgUnit _unit, bool changeCamera)
    {
        // Dead units are turned into null, so selecting a corpse clears the target instead of
        // aiming at it.
        if (_unit != null && !_unit.alive)
            _unit = null;

        // select non-player unit as active target
        IgCombat combat = IgSingletonMonoBehaviour<IgCombat>.i;

        // When IgGame confirms the ally can aim at the unit, the camera frames both; otherwise it
        // focuses the unit alone.
        if (IgSingletonMonoBehaviour<IgGame>.i.CheckAllyAim(combat.activeAlly, _unit))
        {
            if (changeCamera && _unit != null)
                IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(
                    new IgCameraFocusOnEnemy(combat.activeAlly, _unit), new IgCameraUserControl());
        }
        else
        {
            if (changeCamera && _unit != null)
                IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(
                    new IgCameraFocusOnUnit(_unit), new IgCameraUserControl());
        }

        // IgGame hears only about real target changes, but combat's SelectTargetEnemy runs every
        // time.
        if (_unit != combat.targetEnemy)
        {
            IgSingletonMonoBehaviour<IgGame>.i.OnNewEnemySelect(_unit);
        }

        combat.SelectTargetEnemy(_unit);

        return true;
    }

    /// <summary>
    /// Balloons are skipped for units without parameters or with tooltips disabled, while scene GUI
    /// is locked, and in tooltip mode 1.
    /// </summary>
    public void ShowUnitBalloon(IgUnit unit, IgLocString text)
    {
        if (unit.parms == null)
            return;

        if (unit.parms.raw.no_tooltips)
            return;

        if ((bool) sceneGUIDisabled)
            return;

        if (IgSingletonClassic<IgGameOptions>.i.tooltipsMode == 1)
            return;

        IgSingletonMonoBehaviour<IgTooltipManager>.i.ShowPlayer(unit.TooltipAnchor, text, unit);
    }

    /// <summary>
    /// Death comments appear only in tooltip mode 3 and while scene GUI is unlocked: an AI unit's
    /// death goes to its witnesses, other deaths to a living killer.
    /// </summary>
    public void DeathCommentTooltips(IgUnit unit, IgUnit killer)
    {
        if ((bool) sceneGUIDisabled)
            return;

        if (IgSingletonClassic<IgGameOptions>.i.tooltipsMode != 3)
            return;

        if (unit.originalTeam.isAITeam)
        {
            EnemyDeathCommentTooltips(unit);
        }
        else if (killer != null && killer.alive)
        {
            AllyDeathCommentTooltips(unit, killer);
        }
    }

    /// <summary>
    /// Pairs a witness with the comment tag it would show.
    /// </summary>
    private struct UnitTooltip
    {
        public IgUnit unit;
        public IgLocalizationTag tag;
    }

    /// <summary>
    /// Picks up to three AI witnesses to comment on an AI unit's death, counting enemy tooltips
    /// already showing, and shows at most one mini-boss among them.
    /// </summary>
    private void EnemyDeathCommentTooltips(IgUnit unit)
    {
        if (!unit.team.isAITeam)
            return;

        IgUnit[] enemies = IgSingletonMonoBehaviour<IgTooltipManager>.i.GetEnemies();
        // With three or more enemy tooltips already showing, no room is left.
        if (enemies.Length >= 3)
            return;

        // beholders
        List<IgUnit> beholders = IgSingletonMonoBehaviour<IgAi>.i.GetBeholders(unit);
        if (beholders == null)
            return;

        var regular = new UnitTooltip[0];
        var mini = new UnitTooltip[0];

        foreach (IgUnit x in beholders)
        {
            if (!x.alive) continue;
            if (!x.team.isAITeam) continue;
            if (x.parms == null) continue;
            if (x.parms.raw.no_tooltips) continue;
            if (IgUtils.ArrayContains(enemies, x)) continue;
            // The tag is looked up for the dead unit, so every witness gets the same tag;
            // witnesses are only filtered for visibility, state and free slots.
            IgLocalizationTag tag = GetEnemyDeathComment(unit);
            if (tag.IsEmpty()) continue;
            Vector3 tooltipAnchor = x.GetAnchorPosition(IgUnitResources.Anchor.Balloon);
            if (!ScreenRect().Contains(WorldToUISpace(tooltipAnchor))) continue;
            var tt = new UnitTooltip() { unit = x, tag = tag };
            // Mini-bosses are kept apart so at most one of them is added below.
            if (x.isMiniBoss)
                IgUtils.ArrayAppend(ref mini, tt);
            else
                IgUtils.ArrayAppend(ref regular, tt);
        }

        // shuffle
        int begin = 0;
        // end is the number of free slots: one showing tooltip leaves 2.
        int end = 3 - enemies.Length;
        // If no mini-boss is already commenting, a random one is moved to the front and takes the
        // first slot.
        if (mini.Length > 0 && Array.Find(enemies, i => i.isMiniBoss) == null)
        {
            IgUtils.ArrayAppend(ref regular, mini[Random.Range(0, mini.Length)]);
            IgUtils.Swap(ref regular[begin], ref regular[regular.Length - 1]);
            ++begin;
        }
        // Partial Fisher-Yates shuffle filling slots begin..end-1 with random picks. Example: 2
        // free slots and 5 candidates fill slots 0 and 1, so begin ends at 2.
        for (; begin < end && begin < regular.Length; ++begin)
        {
            int ridx = Random.Range(begin, regular.Length);
            IgUtils.Swap(ref regular[begin], ref regular[ridx]);
        }

        // Walks back from the last filled slot to 0 and shows each. With no candidates begin is 0,
        // the loop starts at -1, and nothing is shown.
        for (--begin; begin >= 0; --begin)
        {
            IgSingletonMonoBehaviour<IgTooltipManager>.i.ShowEnemy(regular[begin].unit.TooltipAnchor,
                new IgLocString(regular[begin].tag), regular[begin].unit);
        }
    }

    private void AllyDeathCommentTooltips(IgUnit unit, IgUnit killer)
    {
        if (killer.parms.raw.no_tooltips)
            return;

        var tag = GetAllyDeathComment(unit);
        if (tag.IsEmpty())
            return;

        IgSingletonMonoBehaviour<IgTooltipManager>.i.ShowEnemy(killer.TooltipAnchor, new IgLocString(tag), killer);
    }

    /// <summary>
    /// Null when any link from IgGame to the mission pack is missing; callers treat null or empty
    /// as no pack.
    /// </summary>
    static private string MissionPackID()
    {
        if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || IgSingletonMonoBehaviour<IgGame>.i.missionParams == null
            || IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission == null
            || IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.pack == null)
            return null;
        return IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.pack.ident.ToString();
    }

    /// <summary>
    /// Tags are built from a fixed prefix and the upper-cased suffix. Example: "abc" gives
    /// "TLP_KILL_ENEMY_ABC".
    /// </summary>
    private static IgLocalizationTag MakeEnemyDeathCommentTag(string suffix)
    {
        return new IgLocalizationTag("TLP_KILL_ENEMY_" + suffix.ToUpper());
    }

    private static IgLocalizationTag MakeAllyDeathCommentTag(string suffix)
    {
        return new IgLocalizationTag("TLP_KILL_ENEMY_YES_" + suffix.ToUpper());
    }

    /// <summary>
    /// A tag specific to the unit's statId wins. Otherwise a pack tag with the unit's tooltip level
    /// is tried, e.g. pack "p1" and level 2 give "TLP_KILL_ENEMY_P1_2". Empty if neither exists in
    /// the localization.
    /// </summary>
    private static IgLocalizationTag GetEnemyDeathComment(IgUnit unit)
    {
        IgLocalizationTag tag = MakeEnemyDeathCommentTag(unit.statId);
        if (IgSingletonClassic<IgLocalization>.i.IsString(tag))
            return tag;
        string missionID = MissionPackID();
        // Units with tooltip level 0 or below, or missions without a pack, get no fallback
        // comment.
        if (unit.parms.raw.tooltip_level <= 0
            || string.IsNullOrEmpty(missionID))
            return IgLocalizationTag.empty;
        tag = MakeEnemyDeathCommentTag(missionID + "_" + unit.parms.raw.tooltip_level);
        if (IgSingletonClassic<IgLocalization>.i.IsString(tag))
            return tag;
        return IgLocalizationTag.empty;
    }

    /// <summary>
    /// Same lookup as the enemy version with the YES prefix, but the fallback is one tag per
    /// mission pack without a level.
    /// </summary>
    private static IgLocalizationTag GetAllyDeathComment(IgUnit unit)
    {
        IgLocalizationTag tag = MakeAllyDeathCommentTag(unit.statId);
        if (IgSingletonClassic<IgLocalization>.i.IsString(tag))
            return tag;
        string missionID = MissionPackID();
        if (string.IsNullOrEmpty(missionID))
            return IgLocalizationTag.empty;
        tag = MakeAllyDeathCommentTag(missionID);
        if (IgSingletonClassic<IgLocalization>.i.IsString(tag))
            return tag;
        return IgLocalizationTag.empty;
    }

    /// <summary>
    /// Shows the skill's target tooltip over one affected unit in tooltip mode 3. The mode decides
    /// whether the given units are used or recomputed from the smoke area, and whether the tooltip
    /// is certain or a coin flip.
    /// </summary>
    public void ShowTargetTooltip(IgSkill skill, IgUnit[] affectedUnits, IgCoord[] targetCells)
    {
        if ((bool) sceneGUIDisabled)
            return;

        if (IgSingletonClassic<IgGameOptions>.i.tooltipsMode != 3)
            return;

        if (string.IsNullOrEmpty(skill.raw.target_tooltip))
            return;

        if (skill.raw.target_tooltip_mode == IgDatabase.Skill.TargetTooltipMode.None)
            return;

        var units = affectedUnits;

        // Smoke mode ignores affectedUnits and collects unique units standing in square zone cells
        // of the visibility grid around the target cells, leaving out Suicide-class units.
        if (skill.raw.target_tooltip_mode == IgDatabase.Skill.TargetTooltipMode.Smoke)
        {
            int[] cells =
                IgSingletonMonoBehaviour<IgCombat>.i.FindZoneCells(targetCells, IgSkill.Zone.Square,
                    IgSingletonMonoBehaviour<IgGame>.instance.visibility, false);
            units = new IgUnit[0];
            foreach (int ci in cells)
            {
                IgCoord coord = IgSingletonMonoBehaviour<IgGame>.instance.visibility[ci].coord;
                IgUnit u = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(coord);
                if (u == null)
                    continue;
                if (u.parms.clas == IgUnit.Class.Suicide)
                    continue;
                IgUtils.ArrayAppendUnique(ref units, u);
            }
        }

        var list = new List<IgUnit>();

        foreach (IgUnit u in units)
        {
            if (!CheckEffectTooltip(u))
                continue;
            list.Add(u);
        }

        if (list.Count == 0)
            return;

        IgUnit target;
        // One and Smoke pick a random eligible unit; other modes show nothing.
        switch (skill.raw.target_tooltip_mode)
        {
            case IgDatabase.Skill.TargetTooltipMode.One:
            case IgDatabase.Skill.TargetTooltipMode.Smoke:
                target = list[Random.Range(0, list.Count)];
                break;

            // Percent shows only when exactly one unit is eligible, and then only half the time,
            // since Random.Range(0, 2) returns 0 or 1.
            case IgDatabase.Skill.TargetTooltipMode.Percent:
                if (list.Count != 1)
                    return;
                // A roll of 0 skips the tooltip.
                if (Random.Range(0, 2) == 0)
                    return;
                target = list[0];
                break;

            default:
                return;
        }

        IgSingletonMonoBehaviour<IgTooltipManager>.i.ShowEnemy(target.TooltipAnchor,
            new IgLocString(new IgLocalizationTag(skill.raw.target_tooltip)), target);
    }

    /// <summary>
    /// A unit may carry an effect tooltip when alive, of the AI team in single-player (any team in
    /// multiplayer), with parameters, tooltips allowed, not a boss, and with its balloon anchor on
    /// screen.
    /// </summary>
    private bool CheckEffectTooltip(IgUnit unit)
    {
        if (!unit.alive)
            return false;

        // Single-player games restrict effect tooltips to AI units; multiplayer games allow both
        // sides.
        if (!unit.originalTeam.isAITeam && IgSingletonMonoBehaviour<IgGame>.isInstantiated
            && !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
            return false;

        if (unit.parms == null)
            return false;

        if (unit.parms.raw.no_tooltips)
            return false;

        // Bosses never carry these tooltips.
        if (unit.isBoss)
            return false;

        Vector3 tooltipAnchor = unit.GetAnchorPosition(IgUnitResources.Anchor.Balloon);
        if (!ScreenRect().Contains(WorldToUISpace(tooltipAnchor)))
            return false;

        return true;
    }

    /// <summary>
    /// Returns whether the burning tooltip was shown, using the same mode-3 and eligibility checks
    /// as the other effect tooltips.
    /// </summary>
    public bool ShowBurningTooltip(IgUnit unit)
    {
        if ((bool) sceneGUIDisabled)
            return false;

        if (IgSingletonClassic<IgGameOptions>.i.tooltipsMode != 3)
            return false;

        if (!CheckEffectTooltip(unit))
            return false;

        IgSingletonMonoBehaviour<IgTooltipManager>.i.ShowEnemy(unit.TooltipAnchor,
            new IgLocString(IgLocTag.TLP_ENEMY_BURN), unit);

        return true;
    }

    // interface element control

    public void ShowMissionEnd()
    {
        // Multiplayer games end through HotSeatEnd, others through the MissionEnd panel. Each
        // branch hides the HUD with its end UI as the disabler and hides the shop first.
        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
        {
            HideUnitHUD(HotSeatEnd);
            if (Shop != null)
                Shop.StandartHide(false, true);
            HotSeatEnd.ShowMissionEnd();
        }
        else
        {
            HideUnitHUD(MissionEnd);
            if (Shop != null)
                Shop.StandartHide(false, true);
            BringInPanel(MissionEnd);
        }
    }

    /// <summary>
    /// Does nothing when IgGame refuses unit info or the info scene is missing.
    /// </summary>
    public void ShowUnitInfo(IgUnit unit)
    {
        if (!IgSingletonMonoBehaviour<IgGame>.i.CanShowUnitInfo())
            return;
        if (!IgSingletonMonoBehaviour<IgUnitInfoScene>.isInstantiated)
            return;
        IgSingletonMonoBehaviour<IgUnitInfoScene>.instance.ShowInfo(unit, IgInfoArc.GUImenu.INFO);
    }

    /// <summary>
    /// Opens the shop through the items panel, and only when unit info may be shown, the items
    /// panel is unlocked and the panel was spawned.
    /// </summary>
    public void ShowShop(IgUnit unit)
    {
        if (!IgSingletonMonoBehaviour<IgGame>.i.CanShowUnitInfo())
            return;

        if ((bool) itemsPanelDisabled)
            return;

        if (ItemsPanel == null || !itemsPanelSpawned)
            return;

        ItemsPanel.OpenShop(null);
    }

    /// <summary>
    /// False when the info scene does not exist.
    /// </summary>
    public bool IsUnitInfoOpen()
    {
        if (!IgSingletonMonoBehaviour<IgUnitInfoScene>.isInstantiated)
            return false;

        return IgSingletonMonoBehaviour<IgUnitInfoScene>.i.isActive;
    }

    public void CloseUnitInfo()
    {
        if (IgSingletonMonoBehaviour<IgUnitInfoScene>.isInstantiated)
            IgSingletonMonoBehaviour<IgUnitInfoScene>.i.HideInfo();
    }

    /// <summary>
    /// Each locker gathers the disablers that currently hide its part; the matching Show method
    /// unlocks for one disabler and acts only when Unlock returns true.
    /// </summary>
    private IgLocker unitStatesDisabled = new IgLocker();
    private IgLocker unitEffectSignsDisabled = new IgLocker();
    private IgLocker unitArrowsDisabled = new IgLocker();
    private IgLocker unitActionsDisabled = new IgLocker();
    private IgLocker mainPanelDisabled = new IgLocker();
    private IgLocker taskPanelDisabled = new IgLocker();
    /// <summary>
    /// Not tied to a visible element: it gates taps and drop-object handling, and
    /// IsCameraMoveEnabled reports its state.
    /// </summary>
    private IgLocker sceneActionsDisabled = new IgLocker();
    /// <summary>
    /// Gates balloons and tooltips; HideSceneGUI also hides tooltips already open.
    /// </summary>
    private IgLocker sceneGUIDisabled = new IgLocker();
    private IgLocker itemsPanelDisabled = new IgLocker();
    /// <summary>
    /// Panel state saved when the items panel is hidden and restored when it is shown again.
    /// </summary>
    private IgItemGamePlay.PanelState itemsPanelState = IgItemGamePlay.PanelState.READY_TO_OPEN;
    private IgLocker counterPanelDisabled = new IgLocker();

    /// <summary>
    /// Read through isPaused and kept by PauseGame and ResumeGame.
    /// </summary>
    private bool paused;

    /// <summary>
    /// The sign is moved to the UI point, keeping its own depth.
    /// </summary>
    public void ShowNopSign(Vector2 _ui_pt)
    {
        NopSign.transform.localPosition = new Vector3(_ui_pt.x, _ui_pt.y, NopSign.transform.localPosition.z);
        // Stopping first restarts the fade, so rapid repeated refusals replay it from the start.
        NopSign.animation.Stop();
        NopSign.animation.Play("AlphaFadeIn");
    }

    /// <summary>
    /// Taps on the task panel call onTap with false. The same callback is handed to UnitActions,
    /// which receives it as given.
    /// </summary>
    public void SetNewTask(IgLocalizationTag strid, Func<bool, bool> onTap)
    {
        Action a = null;
        // Without a callback the panel gets a null action.
        if (onTap != null)
            a = () => onTap(false);
        TaskPanel.BringIn(strid, a);

        UnitActions.SetTaskByEnemyUnit(onTap);
    }

    public void SetTaskComplete()
    {
        TaskPanel.TaskComplete(0, false);
    }

    public void SetTaskChallenges(IgLocalizationTag[] strids, Func<bool, bool> onTap)
    {
        Action a = null;
        if (onTap != null)
            a = () => onTap(false);
        TaskPanel.BringInChallenges(strids, a);

        UnitActions.SetTaskByEnemyUnit(onTap);
    }

    /// <summary>
    /// The panel is pulled out before the task line is struck.
    /// </summary>
    public void SetTaskChallengeComplete(int id, bool immediately)
    {
        TaskPanel.PullOut(false);
        TaskPanel.StrikeTask(id, immediately);
    }

    /// <summary>
    /// Yields once per frame while the panel reports a strike animation in progress.
    /// </summary>
    public IEnumerator WaitPerformStrikeTask()
    {
        while (TaskPanel.ProcessPerformStrikeTask())
            yield return null;
    }

    public void SetTaskChallengeFailed(int id)
    {
        TaskPanel.HideTextLine(id);
    }

    // show and hide panels
    public void ShowTaskPanel(object disabler)
    {
        if (taskPanelDisabled.Unlock(disabler))
            TaskPanel.Show(true);
    }

    public void HideTaskPanel(object disabler)
    {
        if (taskPanelDisabled.Lock(disabler))
            TaskPanel.Show(false);
    }

    /// <summary>
    /// The skirmish counter is pulled out and its collider disabled so it ignores taps, then shown
    /// under the given disabler.
    /// </summary>
    public void ShowCounterPanelSkirmish(object disabler)
    {
        CounterPanel.PullOut(false);

        // The collider is looked up on the counter panel's control object.
        var box = CounterPanel.control.GetComponent<BoxCollider>();
        if (box != null)
            box.enabled = false;

        ShowCounterPanel(disabler);
    }

    /// <summary>
    /// Pads the number so the counter text keeps a similar width: 7 gives "7" plus four spaces, 42
    /// gives "42" plus two spaces, 150 gives " 150 ".
    /// </summary>
    public void SetCounterPanelSkirmish(int n)
    {
        string txt;
        if (n < 10)
            txt = n + "    ";
        else if (n < 100)
            txt = n + "  ";
        else
            txt = " " + n + " ";
        SetNewCounterText(txt, null);
    }

    /// <summary>
    /// The panel receives the text with a null action, whatever onTap is.
    /// </summary>
    public void SetNewCounterText(string txt, Action onTap = null)
    {
        CounterPanel.BringInText(txt, null);
    }

    public void SetCounterComplete()
    {
        CounterPanel.TaskComplete(0, false);
    }

    public void ShowCounterPanel(object disabler)
    {
        if (counterPanelDisabled.Unlock(disabler))
            CounterPanel.Show(true);
    }

    public void HideCounterPanel(object disabler)
    {
        if (counterPanelDisabled.Lock(disabler))
            CounterPanel.Show(false);
    }

    /// <summary>
    /// The text is localised only if the panel has an IgLocalized child.
    /// </summary>
    public void ShowTutorialText([LocalizationTag("MiniTutorialText")]IgLocalizationTag strid)
    {
        TutorialText.BringIn();
        IgLocalized txt = TutorialText.GetComponentInChildren<IgLocalized>();
        if (txt != null)
            txt.Localize(strid);
    }

    public void HideTutorialText()
    {
        TutorialText.Dismiss();
    }

    /// <summary>
    /// The background is shown with this object as owner before the finish panel comes in, when a
    /// background singleton exists.
    /// </summary>
    public void ShowTutorialFinish()
    {
        if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
            IgSingletonMonoBehaviour<IgBackground>.i.Show(this, null, false);
        TutorialFinish.BringIn();
    }

    /// <summary>
    /// Only unlocks; balloons and tooltips simply become possible again.
    /// </summary>
    public void ShowSceneGUI(object disabler)
    {
        sceneGUIDisabled.Unlock(disabler);
    }

    /// <summary>
    /// Closing open tooltips happens only when the lock call returns true.
    /// </summary>
    public void HideSceneGUI(object disabler)
    {
        if (sceneGUIDisabled.Lock(disabler))
            IgSingletonMonoBehaviour<IgTooltipManager>.i.Hide();
    }

    // cell actions

    private IgCameraSmoothLook cellMoveCamera = null;

    /// <summary>
    /// Returns the first drop object that occupies the cell and is activated remotely, or null.
    /// </summary>
    private static IgCombat.DropObject FindButtonSwitchObject(IgCoord cell)
    {
        var dropObjects = IgSingletonMonoBehaviour<IgCombat>.i.GetDropObjects();
        foreach (var o in dropObjects)
        {
            // Only remote-target drop objects get the switch button; objects on the cell with
            // other targets are passed over.
            if (o != null && o.OccupyCell(cell))
            if (o.desc.raw.target == IgDatabase.DropObject.Target.Remote)
                return o;
        }
        return null;
    }

    /// <summary>
    /// Scene object the switch button follows each frame; UpdateButtonSwitch resets it to null
    /// before searching again.
    /// </summary>
    private GameObject uiButtonSwitchLocator = null;
    /// <summary>
    /// Created once in Start, and only when switchButton is assigned.
    /// </summary>
    private IgSwitchButton uiButtonSwitch = null;

    /// <summary>
    /// Yields the cell the switch button refers to: the selected cell first, else the focused
    /// unit's cell. Only during a player team's turn, and not when a player-team unit stands there.
    /// </summary>
    bool GetButtonSwitchCell(out IgCoord cell, out IgUnit unit)
    {
        cell = IgCoord.invalid;
        unit = null;
        if (!IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerTeam)
            return false;
        // The unit returned is whatever stands on the selected cell and may be null.
        if (IgSingletonMonoBehaviour<IgCombat>.i.activeCell >= 0)
        {
            cell = IgSingletonMonoBehaviour<IgGrid>.i[IgSingletonMonoBehaviour<IgCombat>.i.activeCell].coord;
            unit = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(cell);
        }
        else if (unitInFocus != null)
        {
            cell = unitInFocus.coord;
            unit = unitInFocus;
        }
        else
        {
            return false;
        }
        // Cells held by the player's own team never get the button.
        if (unit != null && unit.team.isPlayerTeam)
            return false;
        return true;
    }

    /// <summary>
    /// Recomputes where the switch button appears: on the unit's Interceptors anchor when a unit
    /// stands on the cell, else on a "locator" child of the drop object's model.
    /// </summary>
    void UpdateButtonSwitch()
    {
        // Clearing first means every failed check leaves the button without a locator.
        uiButtonSwitchLocator = null;

        IgCoord cell;
        IgUnit unit;
        if (!GetButtonSwitchCell(out cell, out unit))
            return;
        IgCombat.DropObject dropObject = FindButtonSwitchObject(cell);
        if (dropObject == null)
            return;

        if (unit != null)
        {
            // A unit standing on the object takes priority as the anchor.
            Transform unitLocator = unit.GetAnchorTransform(IgUnitResources.Anchor.Interceptors);
            if (unitLocator != null)
            {
                uiButtonSwitchLocator = unitLocator.gameObject;
                return;
            }
        }

        // The fallback searches the drop object's model by the child name "locator".
        uiButtonSwitchLocator = IgUtils.FindGameObject("locator", dropObject.model.transform);
    }

    /// <summary>
    /// Activates the remote drop object on the switch cell. Returns false when switches are
    /// disabled or no such object or cell exists, and true otherwise.
    /// </summary>
    bool OnButtonSwitch()
    {
        // IgSwitch.disableSwitches is converted to bool here and blocks all activation.
        if ((bool) IgSwitch.disableSwitches)
            return false;

        IgCoord cell;
        IgUnit unit;
        if (!GetButtonSwitchCell(out cell, out unit))
            return false;

        IgCombat.DropObject dropObject = FindButtonSwitchObject(cell);
        if (dropObject == null)
            return false;

        // With a unit on the cell the object's activation skill is tried on it; on success the
        // effects are processed, the object is marked processed, and the button state is left as
        // it is.
        if (unit != null && IgSingletonMonoBehaviour<IgCombat>.i.UseSkillDropObject(dropObject.skill.dropObject.onActivate, unit, false, false))
        {
            IgSingletonMonoBehaviour<IgCombat>.i.ProcessDropObjectEffects(dropObject);
            dropObject.processed = true;
            return true;
        }
        else
        {
            // Without a unit, or when the skill could not be used, the object is processed on the
            // cell instead and the button state flips below.
            IgSingletonMonoBehaviour<IgCombat>.i.ProcessDropObjectOnCells(dropObject, new IgCoord[] { cell }, 0);
        }

        // The button wrapper may be missing when no switchButton was assigned.
        if (uiButtonSwitch != null)
            uiButtonSwitch.SwitchState(true);

        return true;
    }

    // item

    public void ShowItemsPanel(object disabler)
    {
        // Restores the state saved when the panel was hidden, but only when this unlock returns
        // true and the panel really exists.
        if (itemsPanelDisabled.Unlock(disabler))
        {
            if (ItemsPanel == null || !itemsPanelSpawned)
                return;
            // Flags of false and false are passed whenever the panel is shown or hidden from this
            // class.
            ItemsPanel.StandartShowHide(itemsPanelState, false, false);
        }
    }

    public void HideItemsPanel(object disabler)
    {
        HideItemsPanel(disabler, false);
    }

    /// <summary>
    /// With checkDefeat set and the defeat box shown, the lock is still taken but the panel is not
    /// closed, because Lock runs before the defeat check.
    /// </summary>
    public void HideItemsPanel(object disabler, bool checkDefeat)
    {
        // The && order matters: Lock always runs, and the defeat box singleton is consulted only
        // when checkDefeat is true.
        if (itemsPanelDisabled.Lock(disabler) && !(checkDefeat && IgSingletonMonoBehaviour<IgDefeatBox>.i.IsShow))
        {
            if (ItemsPanel == null || !itemsPanelSpawned)
                return;
            // Saving the state before closing lets ShowItemsPanel reopen the panel as the user
            // left it.
            itemsPanelState = ItemsPanel.GetCurrentShowState();
            ItemsPanel.StandartShowHide(IgItemGamePlay.PanelState.CLOSED, false, false);
        }
    }

    /// <summary>
    /// Item keys work only when the UI manager exists and is not blocking input, the panel is
    /// spawned and unlocked, and its scroll view is not mid-scroll.
    /// </summary>
    private bool CanOperateItemsPanel()
    {
        if (!UIManager.IsInstantiated || UIManager.instance.blockInput)
            return false;
        if (ItemsPanel == null || !itemsPanelSpawned)
            return false;
        if (itemsPanelDisabled.locked == true)
            return false;
        // A scroll view that is scrolling blocks item keys only while its GameObject is active.
        if (ItemsPanel.scroll.IsScrolling && Util.IsActiveSafe(ItemsPanel.scroll.gameObject))
            return false;

        return true;
    }

    /// <summary>
    /// Toggles between open and ready-to-open; any other state, such as closed, is left alone.
    /// </summary>
    private void SwitchItemsPanelByKey()
    {
        if (!CanOperateItemsPanel())
            return;

        IgItemGamePlay.PanelState curState = ItemsPanel.GetCurrentShowState();

        // Here the third flag is true, unlike the silent show and hide calls elsewhere in this
        // class.
        if (curState == IgItemGamePlay.PanelState.OPENED)
        {
            ItemsPanel.StandartShowHide(IgItemGamePlay.PanelState.READY_TO_OPEN, false, true);
        }
        else
        if (curState == IgItemGamePlay.PanelState.READY_TO_OPEN)
        {
            ItemsPanel.StandartShowHide(IgItemGamePlay.PanelState.OPENED, false, true);
        }
    }

    /// <summary>
    /// Moves the selection only while the panel is fully open; Next Item passes false and Prev Item
    /// true.
    /// </summary>
    private void ChangeItemsPanelSelection(bool isLeft)
    {
        if (!CanOperateItemsPanel())
            return;

        IgItemGamePlay.PanelState curState = ItemsPanel.GetCurrentShowState();

        if (curState != IgItemGamePlay.PanelState.OPENED)
            return;
        
        // Click receives isLeft as given.
        ItemsPanel.Click(isLeft);
    }

    private void ClickSelectedItem()
    {
        if (!CanOperateItemsPanel())
            return;

        IgItemGamePlay.PanelState curState = ItemsPanel.GetCurrentShowState();

        if (curState != IgItemGamePlay.PanelState.OPENED)
            return;

        ItemsPanel.ClickSelected();
    }

    /// <summary>
    /// Reapplies a lock that is already held: the state is saved and the panel closed. Unlike the
    /// show and hide methods it does not check itemsPanelSpawned.
    /// </summary>
    public void CheckHideItemsPanel()
    {
        if (ItemsPanel == null)
            return;
        if ((bool)itemsPanelDisabled)
        {
            itemsPanelState = ItemsPanel.GetCurrentShowState();
            ItemsPanel.StandartShowHide(IgItemGamePlay.PanelState.CLOSED, false, false);
        }
    }

    public void ShowDefeatBox()
    {
        DefeatBox.Show();
    }

    public void HideDefeatBox()
    {
        DefeatBox.Hide();
    }

    public bool IsShownDefeatBox()
    {
        return DefeatBox.IsShow;
    }

    /// <summary>
    /// Scene actions cover taps, drop-object pickups and camera movement; several disablers can
    /// hold them off at once.
    /// </summary>
    public void EnableSceneActions(object disabler)
    {
        sceneActionsDisabled.Unlock(disabler);
    }

    public void DisableSceneActions(object disabler)
    {
        sceneActionsDisabled.Lock(disabler);
    }

    /// <summary>
    /// Reports the scene-actions locker, so camera control stops whenever taps are disabled.
    /// </summary>
    public bool IsCameraMoveEnabled()
    {
        return !sceneActionsDisabled.locked;
    }

    public void ShowDebugOptions(bool show, object locker)
    {
    }

    /// <summary>
    /// Number of special rewards currently on screen; the game pauses with the first and resumes
    /// when the last one closes.
    /// </summary>
    private int rewardCounter = 0;

    public void ShowSpecialReward(string type, int count, Action onShow = null)
    {
        ShowSpecialReward(type, count, onShow, null);
    }

    /// <summary>
    /// Example: two rewards in a row pause at count 1 and raise it to 2; closing one gives 1,
    /// closing the other gives 0 and resumes.
    /// </summary>
    public void ShowSpecialReward(string type, int count, Action onShow, bool? addImmediate)
    {
        // Only the first open reward pauses; PauseGame would ignore repeats anyway, but counting
        // keeps the resume for the last close.
        ++rewardCounter;
        if (rewardCounter == 1)
            PauseGame();

        // Each reward gets its own blocker string, so notifications come back only after every
        // open reward has released its lock.
        string blocker = "ShowSpecialReward_" + rewardCounter;

        Notification.Disable(blocker);

        // The closing callback decrements the counter, resumes at zero and releases this reward's
        // notification lock.
        IgSpecialReward.ShowSpecialReward(specialReward, type, count, () =>
            { --rewardCounter;
              if (rewardCounter == 0)
                  ResumeGame();
              Notification.Enable(blocker); }, onShow,
            IgSpecialReward.combatpos, addImmediate);
    }

    /// <summary>
    /// A null unit is never an enemy; otherwise the unit's team must report an Enemy relation to
    /// the team whose turn it is.
    /// </summary>
    static bool IsTurnEnemy(IgUnit unit)
    {
        return unit != null
            && unit.team.RelationTo(IgSingletonMonoBehaviour<IgCombat>.i.turnTeam) == IgTeam.Relation.Enemy;
    }
}
