/*
 * Shows the player's current challenges in a fixed set of button slots, with a description line
 * for the selected one and a points bar. ShowChallengeActiveList runs Start on first use. Start
 * hands each slot ClickFunction as its click delegate and adds an IgChallengeBarClass component.
 * Show then fills the slots from the profile's current challenges and blanks any slots left over.
 * It reselects the remembered challenge or the first slot, and sets the bar to span the points
 * gained in the last mission changes. Hiding happens through HideChallengeActiveList, which the
 * pause menu's back callback also reaches when its state is CHALLENGES.
 */
using UnityEngine;

/// <summary>
/// Класс активного списка челленджей.
/// </summary>
public class IgChallengeActiveList : IgSingletonMonoBehaviour<IgChallengeActiveList>
{
    /// <summary>
    /// Receives a challenge id to select, or an empty string to clear the selection.
    /// </summary>
    public delegate void ClickChallengeButtonDelegate(string id);

    [System.Serializable]
    public class ChallengeBtn
    {
        public GameObject obj;
        public GameObject progr_obj;

        private IgGUIInputHelper btn;
        private IgLocalized loc;
        private SpriteText points;
        private SimpleSprite icon;
        private SimpleSprite diff;
        private SpriteText progress;
        private PackedSprite bullet;

        /// <summary>
        /// Set by Start to the list's ClickFunction, so every slot reports to the same handler.
        /// </summary>
        public ClickChallengeButtonDelegate del;
        private string id;

        /// <summary>
        /// Id челленджа.
        /// </summary>
        public string Id { get { return id; } }

        /// <summary>
        /// Инициализация элементов кнопки.
        /// </summary>
        public void Initial()
        {
            btn = IgGUIManager.GetComponent<IgGUIInputHelper>(obj);
            // A click on a slot whose input state is already "tap" sends an empty id, which clears
            // the selection. Otherwise the slot sends its own id, so clicking the selected slot
            // again deselects it.
            btn.Clicked += delegate { if (del != null) { if (btn.State == "tap") del(string.Empty); else del(id); } };
            points = IgGUIManager.GetComponent<SpriteText>(obj, "_points");
            diff = IgGUIManager.GetComponent<SimpleSprite>(obj, "_diff_icon");
            loc = IgGUIManager.GetComponent<IgLocalized>(obj);

            // The progress text and the status icon are looked up under progr_obj, not obj, so an
            // empty slot can hide its whole progress area at once.
            progress = IgGUIManager.GetComponent<SpriteText>(progr_obj);
            icon = IgGUIManager.GetComponent<SimpleSprite>(progr_obj, "_icon");

            bullet = IgGUIManager.GetComponent<PackedSprite>(obj);
        }

        /// <summary>
        /// Установка значения кнопки.
        /// </summary>
        /// <param name="_id">Id челленджа.</param>
        /// <param name="_p">Кол-во очков за челлендж.</param>
        /// <param name="now_prog">Прогресс челленджа. Если меньше 0, проигранный</param>
        /// <param name="max_progr">Всего прогресса в челлендже.</param>
        public void SetInfo(string _id, int _p, int now_prog, int max_progr)
        {
            // The id is stored before anything else because SetTap and the click handler read it.
            // A null or empty id turns the slot into a blank placeholder.
            id = _id;

            if (!string.IsNullOrEmpty(id))
            {
                btn.Tap = false;
                btn.Lock = false;
                btn.enableClick = true;

                // Both roots are made renderable again, since an earlier empty-slot call or an
                // empty challenge list may have hidden them.
                obj.SetRenderableRecursively(true);
                progr_obj.SetRenderableRecursively(true);

                loc.Localize(IgChallengeInfo.IdToName(id));
                points.Text = _p.ToString();
                // The difficulty icon tag comes from the score, so a score of 3 asks for
                // "CHALLENGE_DIFF_3".
                IgIconDesc iconDiff = IgIconsManager.instance.GetIcon("CHALLENGE_DIFF_" + _p.ToString());
                IgIconsTools.SetupIcon(diff, iconDiff);
                
                // The branches are checked in order: failed (negative), reached or passed the
                // target, a single-step target, and then a fraction. For example, 2 of 5 gives the
                // "EMPTY" icon with "2 / 5", and 5 of 5 gives the complete icon. 0 of 1 gives the
                // uncomplete icon with no text, and 0 of 0 counts as complete.
                if (now_prog < 0)
                {
                    IgIconDesc iconOld = IgIconsManager.instance.GetIcon("CHALLENGE_FAILD");
                    IgIconsTools.SetupIcon(icon, iconOld);
                    progress.Text = string.Empty;
                }
                else if (now_prog >= max_progr)
                {
                    IgIconDesc iconOld = IgIconsManager.instance.GetIcon("CHALLENGE_COMPLETE");
                    IgIconsTools.SetupIcon(icon, iconOld);
                    progress.Text = string.Empty;
                }
                else if (max_progr == 1)
                {
                    IgIconDesc iconOld = IgIconsManager.instance.GetIcon("CHALLENGE_UNCOMPLETE");
                    IgIconsTools.SetupIcon(icon, iconOld);
					progress.Text = string.Empty;
                }
                else
                {
                    IgIconDesc iconOld = IgIconsManager.instance.GetIcon("EMPTY");
                    IgIconsTools.SetupIcon(icon, iconOld);
					progress.Text = now_prog.ToString() + " / " + max_progr.ToString();
                }
            }
            else
            {
                // An empty slot is locked and not clickable. Its frame stays visible, but its
                // icons, bullet and progress area are hidden.
                btn.Lock = true;
                btn.enableClick = false;
                btn.Tap = false;

                obj.SetRenderableRecursively(true);
                icon.SetRenderableRecursively(false);
                diff.SetRenderableRecursively(false);
                progr_obj.SetRenderableRecursively(false);
                bullet.SetRenderableRecursively(false);

                loc.LocalizeSpace();
                points.Text = string.Empty;
            }
        }

        /// <summary>
        /// Установка активного состояния.
        /// </summary>
        /// <param name="tap">Если true, кнопка активна, иначе неактивна.</param>
        public void SetTap(bool tap)
        {
            // Empty slots can never show as tapped, whatever the caller asks.
            if (string.IsNullOrEmpty(id))
            {
                tap = false;
            }
            btn.Tap = tap;
        }
    }

    /// <summary>
    /// This is shown in place of all the slots when the profile has no current challenges.
    /// </summary>
    public GameObject complete_ch_elements;

    /// <summary>
    /// Start can run twice, once from Unity and once from ShowChallengeActiveList, and this flag
    /// makes the second call return early.
    /// </summary>
    private bool wasStarted = false;
    /// <summary>
    /// Ensures the pause menu's back callback is subscribed only once. The subscription is tried in
    /// both Start and Show because the pause menu may not be instantiated yet when Start runs.
    /// </summary>
    private bool backSet = false;

    /// <summary>
    /// Элемент описания текущего челленджа.
    /// </summary>
    public SpriteText desc;

    /// <summary>
    /// Панели списка.
    /// </summary>
    public UIPanel[] panels;
    private bool isShow = false;

    /// <summary>
    /// Все кнопки.
    /// </summary>
    public ChallengeBtn[] allbtns = new ChallengeBtn[0];

    /// <summary>
    /// Remembers the last non-empty selection across show calls. Deselecting clears the description
    /// but leaves this value as it is.
    /// </summary>
    private string lastChallengeId = string.Empty;

    /// <summary>
    /// Слайдер марок.
    /// </summary>
    public SimpleSprite slider_new, slider_old;

    /// <summary>
    /// Иконка награды.
    /// </summary>
    public IgAutoSetupIcon chalRewardIcon;
    
    /// <summary>
    /// Количество очков.
    /// </summary>
    public SpriteText chalRewardCount, pointCount;

    /// <summary>
    /// Слайдер очков, манипуляции с прогрессом
    /// </summary>
    public IgChallengeBarClass bar { get; private set; }

    private void Start()
    {
        if (wasStarted)
        {
            return;
        }
        wasStarted = true;

        for (int i = 0; i < allbtns.Length; i++)
        {
            allbtns[i].Initial();
            allbtns[i].del = ClickFunction;
        }

        // Panels start in the off state, with the same second argument that
        // HideChallengeActiveList passes.
        IgGUIManager.SetStatePanels(panels, false, true);

        if (IgGamePauseMenu.isInstantiated && !backSet)
        {
            IgGamePauseMenu.instance.BackClickCallBack += ChalengesChangeState;
            backSet = true;
        }
        // The bar is added at runtime and given this component's inspector references. Show relies
        // on it existing, which is why Show runs Start first.
        bar = gameObject.AddComponent<IgChallengeBarClass>();
        bar.SetBarElements(slider_new, slider_old, pointCount, chalRewardIcon, chalRewardCount);
    }

    /// <summary>
    /// Установка активного/пассивного состояния кнопки.
    /// </summary>
    private void ClickFunction(string id)
    {
        // Each slot is tapped only when its Id equals the clicked id, so an empty id untaps them
        // all.
        for (int i = 0; i < allbtns.Length; i++)
        {
            allbtns[i].SetTap(id == allbtns[i].Id);
        }

        if (string.IsNullOrEmpty(id))
        {
            desc.Text = string.Empty;
        }
        else
        {
            lastChallengeId = id;
            desc.Text = IgLocalization.instance.GetString(IgChallengeInfo.IdToDesc(id));
        }
    }

    /// <summary>
    /// Активен ли слайдер?
    /// </summary>
    public bool IsShow
    {
        get { return isShow; }
    }

    /// <summary>
    /// Включить список.
    /// </summary>
    public void ShowChallengeActiveList()
    {
        if (!wasStarted)
        {
            Start();
        }
        isShow = true;

        IgGUIManager.SetStatePanels(panels, true, false);

        //Челенджи
        {
            // Challenge slots are filled from the profile's current challenge array.
            IgPlayerProfile.Challenge[] curChals = IgPlayerProfile.instance.currentChallenges;

            if (IgUtils.IsArrayNone(curChals))
            {
                complete_ch_elements.SetRenderableRecursively(true);
                
                for (int i = 0; i < allbtns.Length; i++)
                {
                    allbtns[i].obj.SetRenderableRecursively(false);
                    allbtns[i].progr_obj.SetRenderableRecursively(false);
                }
            }
            else
            {
                complete_ch_elements.SetRenderableRecursively(false);

                int ind = 0;
                // ind advances only for shown challenges, so null entries and challenges that are
                // not currentManaged leave no gaps. With slots 3 and challenges [A, null, C], A
                // goes to slot 0, C to slot 1, and slot 2 is blanked. Challenges beyond the slot
                // count are not shown.
                for (int i = 0, ii = Mathf.Min(allbtns.Length, curChals.Length); i < ii; i++)
                {
                    if (curChals[i] != null)
                    {
                        IgChallengeInfo info = IgChallengesManager.instance.GetChallengeInfo(curChals[i].id);
                        if (info != null && info.currentManaged) allbtns[ind++].SetInfo(info.id, info.score, info.failed ? -1 : info.points, info.condition);
                    }
                }
                // Every slot not filled above becomes a blank placeholder.
                for (; ind < allbtns.Length; ind++)
                {
                    allbtns[ind].SetInfo(null, 0, 0, 0);
                }
            }
        }

        // The remembered challenge is reselected only if a slot still holds it. Otherwise the
        // first slot's Id is used, and an empty first slot clears the description. At least one
        // slot must exist.
        if (string.IsNullOrEmpty(lastChallengeId) || !System.Array.Exists(allbtns, b => b.Id == lastChallengeId))
        {
            ClickFunction(allbtns[0].Id);
        }
        else
        {
            ClickFunction(lastChallengeId);
        }

        // A missing result is replaced by a new MissionChanges instance so the subtraction below
        // still has a value.
        IgChallengesManager.MissionChanges changes = IgChallengesManager.instance.GetMissionChanges();
        if (changes == null)
            changes = new IgChallengesManager.MissionChanges();
        // The bar spans the points from the last mission. With 30 profile points and 10 gained, it
        // goes from 20 to 30.
        int from = IgPlayerProfile.instance.challengePoints - changes.challengePoints;
        int to = IgPlayerProfile.instance.challengePoints;

        bar.ShowSlider(from, to);

        // Subscribes here when the pause menu appeared after Start had already run.
        if (IgGamePauseMenu.isInstantiated && !backSet)
        {
            IgGamePauseMenu.instance.BackClickCallBack += ChalengesChangeState;
            backSet = true;
        }
    }

    /// <summary>
    /// Only the CHALLENGES state of the pause menu's back action closes this list.
    /// </summary>
    private void ChalengesChangeState(IgGamePauseMenu.StateEnum st)
    {
        if (st == IgGamePauseMenu.StateEnum.CHALLENGES)
        {
            HideChallengeActiveList();
        }
    }

    /// <summary>
    /// Скрыть список.
    /// </summary>
    public void HideChallengeActiveList()
    {
        isShow = false;
        
        // When panels exist, the pause menu's elements return after the first panel finishes
        // dismissing, otherwise right away. The handler is attached before the panels are told to
        // dismiss.
        if (IgGamePauseMenu.isInstantiated)
        {
            if (panels.Length > 0)
                panels[0].onDismissed += IgGamePauseMenu.instance.ShowElements;
            else
                IgGamePauseMenu.instance.ShowElements();
        }
        IgGUIManager.SetStatePanels(panels, false, false);
    }
}
