/*
 * Runs a chest storage dialog: it lists the chests held in the player profile as slot buttons,
 * lets the player select one, and then open it or throw it away, showing the reward or the loss
 * afterwards. currentChestState is a small state machine. STORAGE leads to OPENCONF, NOMONEY,
 * RANDOM (then OPENEND) or REMCONF (then REMEND), and OnBackClick takes every state back to
 * STORAGE or closes the dialog. Each change hides the visible panel group, then fills the shared
 * title, description, icon and text widgets through SetInformation inside the SetStatePanels
 * callback and shows the next group. Start must build the buttons before anything else uses them,
 * and ShowStorage calls it if Unity has not yet. Rewards are written to the profile by
 * AddChestItemToProfile before any result is displayed.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class IgChestStorage : MonoBehaviour
{
    /// <summary>
    /// Names the screen the dialog is on. OnOpenChest, OnRemoveChest and OnBackClick check it
    /// before acting, so a click that does not fit the current screen is ignored.
    /// </summary>
    public enum ChestState
    {
        STORAGE,
        RANDOM,
        OPENCONF,
        OPENEND,
        REMCONF,
        REMEND,
        NOMONEY,
    }

    /// <summary>
    /// Localization tags for the NOMONEY description: GEMS_tag when the missing currency is gems,
    /// COINS_tag otherwise.
    /// </summary>
    public string COINS_tag;
    public string GEMS_tag;
    public string COINS_BANK_tag;
    public string GEMS_BANK_tag;

    /// <summary>
    /// Called once when HideStorage finishes hiding basePanels, then cleared, so a caller has to
    /// set it again for each showing.
    /// </summary>
    public Action onCloseAction;

    /// <summary>
    /// While false, ShowStorage proceeds, and UpdateChestInfo, UpdateTap and OnBackClick return
    /// without doing anything.
    /// </summary>
    private bool _isShow = false;

    public bool IsShow
    {
        get { return _isShow; }
        private set { _isShow = value; }
    }

    /// <summary>
    /// Lets the body of Start run only once, whether Unity calls it first or ShowStorage does.
    /// </summary>
    private bool wasStarted;

    /// <summary>
    /// basePanels stay visible for the whole time the dialog is shown; each of the other groups
    /// belongs to one ChestState and is shown or hidden as a unit through
    /// IgGUIManager.SetStatePanels.
    /// </summary>
    public UIPanel[] basePanels;

    public UIPanel[] chestStoragePanels;
    public UIPanel[] chestOpenResultPanels;
    public UIPanel[] chestOpenConfirmPanels;
    public UIPanel[] chestRemoveResultPanels;
    public UIPanel[] chestRemoveConfirmPanels;
    public UIPanel[] chestRandomPanels;
    public UIPanel[] noMoneyPanels;

    public GameObject chestButtonPrefab;
    public UIPanel chestButtonsContainer;

    /// <summary>
    /// One entry per profile loot slot: button i always displays IgPlayerProfile.loot(i).
    /// </summary>
    public ChestButton[] chestButtons;

    /// <summary>
    /// One chest slot in the storage grid. Initialization runs the base setup on the spawned prefab
    /// instance and only then subscribes to the button, so the button field must be assigned by
    /// base.Initialization. SetInfo is expected only after that.
    /// </summary>
    [Serializable]
    [ComponentsAllToGet]
    public class ChestButton : IgPrefabClassConstructor
    {
        public GameObject placement;
        [HideInInspector]
        public IgCurrencyConverter.Price price;
        [HideInInspector]
        public IgDatabase.Loot loot;

        IgGUIInputHelper button;
        [HideInInspector]
        public IgLocalized chestName;
        IgAutoSetupIcon chestIcon;
        IgAutoSetupIcon currIcon;
        SpriteText priseText;

        [GameObjectToGet]
        private GameObject noChestObject;

        /// <summary>
        /// Receives _ind, which stays -1 until SetInfo runs; UpdateTap rejects -1, so a click
        /// before SetInfo changes nothing.
        /// </summary>
        public Action<int> onClick;
        int _ind = -1;

        public override bool Initialization(GameObject parent)
        {
            var res = base.Initialization(parent);
            button.Clicked += OnClick;
            return res;
        }

        void OnClick()
        {
            if (onClick != null)
            {
                onClick(_ind);
            }
        }

        /// <summary>
        /// An empty chest id marks an empty slot. It blocks the button, shows noChestObject and an
        /// empty icon, and leaves loot and price null. Otherwise loot comes from the database and
        /// price from the chest open price.
        /// </summary>
        public void SetInfo(int ind)
        {
            _ind = ind;
            string chest = IgSingletonClassic<IgPlayerProfile>.i.loot(ind);
            bool acceptable = !string.IsNullOrEmpty(chest);
            
            button.block = !acceptable;   
            chestName.Localize(!acceptable ? IgLocalizationTag.space : IgDatabase.GetChestNameTag(chest));
            IgGUIManager.SetEnableEZGUI(noChestObject, !acceptable);
            chestIcon.SetupChestIcon(!acceptable ? IgAutoSetupIconAbstract<SpriteRoot>.empty_tag : chest);
            loot = !acceptable ? null : IgSingletonClassic<IgDatabase>.i.GetLootByIndex(chest);
            price = !acceptable ? null : IgCurrencyConverter.GetChestOpenPrice(loot);
            // Both a missing price and a zero price hide the currency icon and amount, so a free
            // chest shows no price at all.
            if (price == null || price.price == 0)
            {
                currIcon.SetupEmptyIcon();
                priseText.Text = string.Empty;
            }
            else
            {
                currIcon.SetupCurrencyIcon(price.curr);
                priseText.Text = price.price.ToString();
            }
        }

        /// <summary>
        /// Highlights or un-highlights this slot; UpdateTap calls it so that only the selected slot
        /// is tapped.
        /// </summary>
        public void SetTap(bool tap)
        {
            button.Tap = tap;
        }
    }

    public IgGUIInputHelper openChestButton;
    public IgGUIInputHelper openChestConfirmButton;
    public IgGUIInputHelper removeChestButton;
    public IgGUIInputHelper removeChestButtonConfirm;
    public IgGUIInputHelper closeButton;
    public IgGUIInputHelper stopButton;

    public IgGUIInputHelper toshopButton;

    public IgChestSlotsDialog slots;

    public AudioSource soundOpenChest;
    public AudioSource soundLoseChest;

    public IgLocalized title;
    public IgLocalized description;

    public IgAutoSetupIcon iconCenter;

    public IgAutoSetupIcon iconCenterSmall;

    public SpriteText coinsTextCenter;

    public IgAutoSetupIcon iconLeft;
    public SpriteText coinsTextLeft;

    public IgAutoSetupIcon iconRight;
    public SpriteText coinsTextRight;

    public ChestState currentChestState;

    /// <summary>
    /// Callbacks added by ShowStorage; HideStorage invokes them after basePanels are hidden and
    /// then clears the field.
    /// </summary>
    Action onHide;
    /// <summary>
    /// Selected slot index, or -1 when nothing is selected.
    /// </summary>
    int currentChestIndex = -1;
    /// <summary>
    /// Rank badges bound to the centre and left icons. -1 is passed wherever no item rank should
    /// appear.
    /// </summary>
    readonly IgShopListItem.RankInfo rankInfoCenter = new IgShopListItem.RankInfo();
    readonly IgShopListItem.RankInfo rankInfoLeft = new IgShopListItem.RankInfo();

    /// <summary>
    /// Builds the dialog once. It spawns a slot button per placement and routes each click to
    /// UpdateTap, wires the action buttons, destroys toshopButton, and puts every panel group into
    /// its hidden state.
    /// </summary>
    void Start()
    {
        if (wasStarted)
        {
            return;
        }

        wasStarted = true;
        for (int i = 0; i < chestButtons.Length; i++)
        {
            // Each prefab instance is added to chestButtonsContainer before
            // ChestButton.Initialization hooks its input.
            GameObject so = Radical.AddChild(chestButtons[i].placement, chestButtonPrefab.transform);
            chestButtonsContainer.AddSubjects(so);
            chestButtons[i].Initialization(so);
            chestButtons[i].onClick += UpdateTap;
        }

        rankInfoCenter.Initialization(iconCenter.gameObject);
        rankInfoCenter.Setup(-1);

        rankInfoLeft.Initialization(iconLeft.gameObject);
        rankInfoLeft.Setup(-1);

        // The plain and confirm buttons of each pair share one handler. The handler decides from
        // currentChestState whether the click asks for confirmation or commits the action.
        stopButton.Clicked += OnBackClick;
        closeButton.Clicked += OnBackClick;
        openChestButton.Clicked += OnOpenChest;
        openChestConfirmButton.Clicked += OnOpenChest;
        removeChestButton.Clicked += OnRemoveChest;
        removeChestButtonConfirm.Clicked += OnRemoveChest;
        IgSingletonMonoBehaviour<IgGUIManager>.i.DestroyGameObject(toshopButton.gameObject);

        IgGUIManager.SetStatePanels(basePanels, false, true);
        IgGUIManager.SetStatePanels(chestStoragePanels, false, true);
        IgGUIManager.SetStatePanels(chestOpenResultPanels, false, true);
        IgGUIManager.SetStatePanels(chestOpenConfirmPanels, false, true);
        IgGUIManager.SetStatePanels(chestRemoveResultPanels, false, true);
        IgGUIManager.SetStatePanels(chestRemoveConfirmPanels, false, true);
        IgGUIManager.SetStatePanels(chestRandomPanels, false, true);
        IgGUIManager.SetStatePanels(noMoneyPanels, false, true);
    }

    /// <summary>
    /// Refreshes every slot from the profile. It does nothing while the dialog is hidden.
    /// </summary>
    void UpdateChestInfo()
    {
        if (!IsShow)
        {
            return;
        }

        for (int i = 0; i < chestButtons.Length; i++)
        {
            chestButtons[i].SetInfo(i);
        }
    }

    /// <summary>
    /// Selects slot indx and highlights only that button. Out-of-range indices and reselecting the
    /// current slot are ignored. With four buttons and indx 2, currentChestIndex becomes 2 and
    /// buttons 0, 1 and 3 are untapped.
    /// </summary>
    void UpdateTap(int indx)
    {
        if (!IsShow)
        {
            return;
        }

        if ((indx < 0) || (indx >= chestButtons.Length))
        {
            return;
        }

        // Because of this early return, a caller that wants the highlight redone has to reset
        // currentChestIndex to -1 first, as ShowStorage and OnBackClick do.
        if (indx == currentChestIndex)
        {
            return;
        }

        currentChestIndex = indx;
        for (int a = 0; a < chestButtons.Length; a++)
        {
            chestButtons[a].SetTap(a == currentChestIndex);
        }
    }

    /// <summary>
    /// Opens the dialog on the STORAGE screen. Repeated calls while it is shown are ignored.
    /// </summary>
    public void ShowStorage(Action _onHide)
    {
        if (IsShow)
        {
            return;
        }
        if (!wasStarted)
        {
            Start();
        }
        onHide += _onHide;

        // IsShow must be true before UpdateChestInfo and UpdateTap, because both return early
        // while the dialog is hidden.
        IsShow = true;
        currentChestState = ChestState.STORAGE;
        UpdateChestInfo();
        // Reset so UpdateTap cannot skip the preferred slot as already selected when it equals the
        // index from the previous showing.
        currentChestIndex = -1;
        UpdateTap(IgChestStorageButton.GetBetterLootIndex());

        if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
        {
            // The background receives OnFadeAction, so its fade action runs the same path as the
            // back button.
            IgSingletonMonoBehaviour<IgBackground>.i.Show(this, OnFadeAction, false);
        }

        IgGUIManager.SetStatePanels(basePanels, true, false);
        IgGUIManager.SetStatePanels(chestStoragePanels, true, false);

        // Notifications are disabled while the storage is open; HideStorage enables them again.
        if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgNotificationUI>.i.Disable(this);
        }
    }

    /// <summary>
    /// Closes the dialog. IsShow turns false at once, so clicks that arrive during the hide
    /// transition are dropped.
    /// </summary>
    public void HideStorage()
    {
        if (!IsShow)
        {
            return;
        }

        IsShow = false;

        if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgBackground>.i.Hide(this);
        }

        // Runs the close callbacks inside the basePanels callback. Then, if the main menu is on
        // the items shop screen and the shop item button exists, the shop is told the chest dialog
        // has closed.
        IgGUIManager.SetStatePanels(basePanels, false, false, () =>
        {
            if (onHide != null)
            {
                onHide();
            }
            onHide = null;

            if (onCloseAction != null)
            {
                onCloseAction();
            }
            onCloseAction = null;

            if (IgSingletonMonoBehaviour<IgMainMenu_Logic>.isInstantiated &&
                IgSingletonMonoBehaviour<IgMainMenu_Logic>.i.state == IgMainMenu_Logic.SCREEN.ITEMS_SHOP &&
                IgSingletonMonoBehaviour<IgShopItemButton>.isInstantiated)
            {
                IgSingletonMonoBehaviour<IgShopItemButton>.i.shop.AfterCloseChest();
            }
        });

        IgGUIManager.SetStatePanels(chestStoragePanels, false, false);
        IgGUIManager.SetStatePanels(chestOpenResultPanels, false, false);
        IgGUIManager.SetStatePanels(chestOpenConfirmPanels, false, false);
        IgGUIManager.SetStatePanels(chestRemoveResultPanels, false, false);
        IgGUIManager.SetStatePanels(chestRemoveConfirmPanels, false, false);
        IgGUIManager.SetStatePanels(noMoneyPanels, false, false);

        if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgNotificationUI>.i.Enable(this);
        }
    }

    /// <summary>
    /// Opens the selected chest. It runs only from STORAGE or from the OPENCONF confirmation. A
    /// price the player cannot afford leads to NOMONEY. From STORAGE, a price not in
    /// IgCurrency.Money leads to OPENCONF first. Any other case spends the price, rolls and awards
    /// an item, and starts the RANDOM display.
    /// </summary>
    void OnOpenChest()
    {
        if (currentChestIndex < 0 || currentChestIndex >= chestButtons.Length)
        {
            return;
        }
        if (currentChestState != ChestState.STORAGE && currentChestState != ChestState.OPENCONF)
        {
            return;
        }
        var price = chestButtons[currentChestIndex].price;
        var loot = chestButtons[currentChestIndex].loot;

        // The group that is visible right now, which has to be hidden before the next one is
        // shown.
        UIPanel[] oldPalnels = currentChestState == ChestState.STORAGE ? chestStoragePanels : chestOpenConfirmPanels;
        bool moneyOk = IgCurrencyConverter.CheckCurrency(price);

        if (!moneyOk)
        {
            // The state is changed before the hide transition, so a second click during it fails
            // the state check above.
            currentChestState = ChestState.NOMONEY;
            IgGUIManager.SetStatePanels(oldPalnels, false, false, () =>
            {
                SetInformation(ChestState.NOMONEY, null, loot, price);
                IgGUIManager.SetStatePanels(noMoneyPanels, true, false);
            });
        }
        else
        {
            // Chests priced in IgCurrency.Money open on the first click. Other currencies need a
            // second click on openChestConfirmButton, which arrives here in OPENCONF.
            if (currentChestState == ChestState.STORAGE && price.curr != IgCurrency.Money)
            {
                currentChestState = ChestState.OPENCONF;
                IgGUIManager.SetStatePanels(chestStoragePanels, false, false, () =>
                {
                    SetInformation(ChestState.OPENCONF, null, loot, price);
                    IgGUIManager.SetStatePanels(chestOpenConfirmPanels, true, false);
                });
            }
            else
            {
                IgCurrencyConverter.SpentCurrency(price, IgReasonForSpending.OpenChest);
                currentChestState = ChestState.RANDOM;

                // Int32.MaxValue is passed as the rank unless the tutorial hint applies.
                int rank = Int32.MaxValue;
                bool isTutor = false;

                // The first opening while the OPEN_CHEST_AFTER_DEFEAT hint is set passes the
                // player's maximum available unit level and the tutorial flag to GetRandomItem.
                // The hint is then cleared, so this happens once.
                if (IgSingletonClassic<IgPlayerProfile>.i.GetHint(IgPlayerProfile.TutorialHint.OPEN_CHEST_AFTER_DEFEAT))
                {
                    IgSingletonClassic<IgPlayerProfile>.i.SetHint(IgPlayerProfile.TutorialHint.OPEN_CHEST_AFTER_DEFEAT, false);
                    rank = IgSingletonClassic<IgPlayerProfile>.i.MaxAvailableUnitLevel();
                    isTutor = true;
                }

                var idd = String.Empty;

                // idd is set only when the chest's recent history has at least two entries, all
                // equal to a non-empty first one. For example, ["a","a","a"] gives "a", ["a","b"]
                // gives empty, and ["a"] gives empty because of the Length > 1 test.
                var lastItemsArr = IgStats.i.GetLastItemsFromChest(loot.id);

                if (lastItemsArr != null && lastItemsArr.Length > 1 &&
                    !String.IsNullOrEmpty(lastItemsArr[0]))
                {
                    idd = lastItemsArr[0];

                    for (int i = 1; i < lastItemsArr.Length; i++)
                    {
                        if (idd != lastItemsArr[i])
                        {
                            idd = String.Empty;
                            
                            break;
                        }
                    }
                }

                var item = loot.GetRandomItem(rank, isTutor, idd, false);
                // The item goes in by ref, so what is awarded and shown is whatever
                // CheckFirstOpenChest leaves in it.
                IgCurrencyConverter.CheckFirstOpenChest(loot, ref item);
                // The reward is written and the slot removed before any animation, so closing
                // during the animation does not undo the opening.
                AddChestItemToProfile(item, loot, currentChestIndex);
                IgGUIManager.SetStatePanels(oldPalnels, false, false, () =>
                {
                    // The slots object is activated, then StandartShow plays the roll for the
                    // chosen item and chest. closeButton stays disabled until OnBackClick leaves
                    // RANDOM, so the roll can only be ended through stopButton or the background.
                    slots.gameObject.SetActiveSafe(true, true);
                    SetInformation(ChestState.OPENEND, item, loot, price);
                    IgGUIManager.SetStatePanels(chestRandomPanels, true, false);
                    slots.StandartShow(item.id, loot.id);
                    IgGUIManager.SetEnableEZGUI(closeButton.gameObject, false);
                });
            }
        }
    }

    /// <summary>
    /// Ends the roll display. If the award set gotRarItem, the rare item guide is shown once and
    /// the flag is reset.
    /// </summary>
    void StopRandom()
    {
        slots.StandartHide();
        if (gotRarItem)
        {
            gotRarItem = false;
            IgGuideDialog.ShowRarItem();
        }
    }

    /// <summary>
    /// Discards the selected chest in two clicks. From STORAGE it only shows the REMCONF
    /// confirmation. In REMCONF it rolls an item purely to show what is lost (it is not added to
    /// the profile), removes the chest and shows REMEND.
    /// </summary>
    void OnRemoveChest()
    {
        if (currentChestIndex < 0 || currentChestIndex >= chestButtons.Length)
        {
            return;
        }
        if (currentChestState != ChestState.STORAGE && currentChestState != ChestState.REMCONF)
        {
            return;
        }
        var loot = chestButtons[currentChestIndex].loot;
        var price = chestButtons[currentChestIndex].price;

        if (currentChestState == ChestState.STORAGE)
        {
            currentChestState = ChestState.REMCONF;
            IgGUIManager.SetStatePanels(chestStoragePanels, false, false, () =>
            {
                SetInformation(ChestState.REMCONF, null, loot, price);
                IgGUIManager.SetStatePanels(chestRemoveConfirmPanels, true, false);
            });
        }
        else
        {
            // Uses Int32.MaxValue as the rank, with no tutorial flag and no repeated-item id,
            // unlike the open path.
            var item = loot.GetRandomItem(Int32.MaxValue, false, string.Empty, false);
            IgCurrencyConverter.CheckFirstRemoveChest(loot.id, ref item);

            RemoveLootFromProfile(currentChestIndex);
            currentChestState = ChestState.REMEND;
            IgGUIManager.SetStatePanels(chestRemoveConfirmPanels, false, false, () =>
            {
                SetInformation(ChestState.REMEND, item, loot, price);
                IgGUIManager.SetStatePanels(chestRemoveResultPanels, true, false);
                IgGUIManager.PlayGUIAudioSource(soundLoseChest);
            });
        }
    }

    /// <summary>
    /// Back, stop, close and background all come here. RANDOM moves on to the OPENEND result with
    /// its sound. STORAGE, or a profile with no loot left, closes the dialog. Every other screen
    /// returns to STORAGE.
    /// </summary>
    void OnBackClick()
    {
        if (!IsShow)
        {
            return;
        }

        if (currentChestState == ChestState.RANDOM)
        {
            StopRandom();
            currentChestState = ChestState.OPENEND;
            IgGUIManager.SetStatePanels(chestRandomPanels, false, false, () =>
            {
                IgGUIManager.SetEnableEZGUI(closeButton.gameObject, true);
                IgGUIManager.SetStatePanels(chestOpenResultPanels, true, false);
                IgGUIManager.PlayGUIAudioSource(soundOpenChest);
            });
            return;
        }

        UIPanel[] panels = null;
        // Opening or discarding the last chest leaves lootCount at 0, so backing out of that
        // result closes the dialog instead of showing an empty storage.
        int lootCount = IgSingletonClassic<IgPlayerProfile>.i.GetLootCount();
        if (lootCount == 0 || currentChestState == ChestState.STORAGE)
        {
            HideStorage();
            return;
        }
        switch (currentChestState)
        {
            case ChestState.NOMONEY:
                panels = noMoneyPanels;
                break;
            case ChestState.OPENCONF:
                panels = chestOpenConfirmPanels;
                break;
            case ChestState.OPENEND:
                panels = chestOpenResultPanels;
                break;
            case ChestState.REMCONF:
                panels = chestRemoveConfirmPanels;
                break;
            case ChestState.REMEND:
                panels = chestRemoveResultPanels;
                break;
            case ChestState.RANDOM:
                StopRandom();
                panels = chestRandomPanels;
                break;
        }
        // The state is set before the transition, so a repeated back click goes straight to
        // HideStorage through the STORAGE check.
        currentChestState = ChestState.STORAGE;
        IgGUIManager.SetStatePanels(panels, false, false, () =>
        {
            SetInformation(ChestState.STORAGE, null, null, null);
            UpdateChestInfo();
            // After a chest was opened or removed, its slot is usually empty. The selection is
            // then reset and moved to IgChestStorageButton.GetBetterLootIndex; an untouched slot
            // stays selected.
            if (currentChestIndex < 0 || currentChestIndex >= chestButtons.Length || String.IsNullOrEmpty(IgSingletonClassic<IgPlayerProfile>.i.loot(currentChestIndex)))
            {
                currentChestIndex = -1;
                UpdateTap(IgChestStorageButton.GetBetterLootIndex());
            }
            IgGUIManager.SetStatePanels(chestStoragePanels, true, false);
        });
    }

    /// <summary>
    /// Background fade callback registered in ShowStorage; it behaves exactly like a back click.
    /// </summary>
    void OnFadeAction()
    {
        OnBackClick();
    }

    /// <summary>
    /// Rank shown on an item badge: item_level + 1, so level 0 shows 1. An unknown id gives 0.
    /// </summary>
    static int GetItemRank(string itemId)
    {
        IgDatabase.ShopItem shitem = IgSingletonClassic<IgDatabase>.i.FindShopItemById(itemId);
        if (shitem == null)
        {
            return 0;
        }
        return shitem.item_level + 1;
    }

    /// <summary>
    /// Fills the title, description, three icons, three amount texts and two rank badges for screen
    /// st. Each branch also resets the widgets it does not use, so nothing from the previous screen
    /// stays visible. OPENCONF and REMCONF read lo and pr; NOMONEY reads pr; OPENEND and REMEND
    /// read ci and lo.
    /// </summary>
    void SetInformation(ChestState st, IgDatabase.ChestItem ci, IgDatabase.Loot lo, IgCurrencyConverter.Price pr)
    {
        switch (st)
        {
            case ChestState.STORAGE:
            case ChestState.RANDOM:
                //title
                title.LocalizeSpace();
                //description
                description.LocalizeSpace();
                //icons
                //left
                iconLeft.SetupEmptyIcon();
                iconRight.SetupEmptyIcon();
                iconCenter.SetupEmptyIcon();

                rankInfoLeft.Setup(-1);
                rankInfoCenter.Setup(-1);

                //small icon
                iconCenterSmall.SetupEmptyIcon();

                //coins
                coinsTextLeft.Text = string.Empty;
                coinsTextRight.Text = string.Empty;
                coinsTextCenter.Text = string.Empty;
                break;
            case ChestState.OPENCONF: 
            case ChestState.REMCONF:
                {
                    //title
                    bool openConf = st == ChestState.OPENCONF;
                    title.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST : IgLocTag.GUI_OPEN_CHEST);
                    
                    //description
                    description.Localize(IgDatabase.GetChestDescTag(lo.id));
                    //icons
                    //left
                    iconLeft.SetupEmptyIcon();
                    iconRight.SetupEmptyIcon();
                    
                    iconCenter.SetupChestIcon(lo.id);

                    rankInfoLeft.Setup(-1);
                    rankInfoCenter.Setup(-1);

                    //coin in center small icon
                    if (pr.price == 0)
                    {
                        iconCenterSmall.SetupEmptyIcon();
                        coinsTextCenter.Text = string.Empty;
                    }
                    else
                    {
                        iconCenterSmall.SetupCurrencyIcon(pr.curr);
                        coinsTextCenter.Text = pr.price.ToString();
                    }

                    //coins
                    coinsTextLeft.Text = string.Empty;
                    coinsTextRight.Text = string.Empty;
                }
                break;
            case ChestState.NOMONEY:
                //title
                title.LocalizeSpace();
                
                //icons
                //left
                iconLeft.SetupEmptyIcon();
                iconRight.SetupEmptyIcon();
                //small icon
                iconCenterSmall.SetupEmptyIcon();
                //coins
                coinsTextLeft.Text = string.Empty;
                coinsTextRight.Text = string.Empty;
                
                //description
                if (pr.curr == IgCurrency.Gems)
                {
                    description.Localize(new IgLocalizationTag(GEMS_tag));
                }
                else
                {
                    description.Localize(new IgLocalizationTag(COINS_tag));
                }
                if (pr.curr == IgCurrency.Gems)
                {
                    iconCenter.SetupIcon("GEMS_SMALL");
                }
                else
                {
                    iconCenter.SetupIcon(GetCoinsTag(pr.price));
                }

                rankInfoLeft.Setup(-1);
                rankInfoCenter.Setup(-1);

                // Shows how much is missing: for a price of 500 and a balance of 320, the text is
                // "180".
                coinsTextCenter.Text = (pr.price - IgSingletonClassic<IgPlayerProfile>.i.GetCurrency(pr.curr)).ToString();
                break;
            case ChestState.OPENEND:
            case ChestState.REMEND:
                {
                    // Here true means the chest was opened, so amounts get a "+ " prefix. When it
                    // was removed, titles and descriptions switch to the removal tags.
                    bool openConf = st == ChestState.OPENEND;

                    // Coins and item come from the same GetChestCoins and GetChestItem calls that
                    // AddChestItemToProfile uses to award them.
                    int coins = IgSingletonClassic<IgDatabase>.i.GetChestCoins(ci, lo);
                    string item = IgSingletonClassic<IgDatabase>.i.GetChestItem(ci, lo);

                    // The layout follows the item's loot type: coins or gems in the centre, an
                    // item in the centre with its rank, or an item on the left with coins on the
                    // right.
                    IgDatabase.LootChestType lootVar = IgSingletonClassic<IgDatabase>.instance.CalculateLootChestType(ci.id);

                    switch (lootVar)
                    {
                        //монетки много монет
                        case IgDatabase.LootChestType.COINS:
                        case IgDatabase.LootChestType.COINS_SPEC:
                            iconCenter.SetupIcon(GetCoinsTag(coins));
                            coinsTextCenter.Text = (openConf ? "+ " : string.Empty) + coins;
                            title.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST : IgLocTag.GUI_OPENCHEST_COINS_TITLE);
                            description.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST_COINS : IgLocTag.GUI_OPENCHEST_COINS);

                            //icons
                            //left
                            iconLeft.SetupEmptyIcon();
                            iconRight.SetupEmptyIcon();
                            //small icon
                            iconCenterSmall.SetupEmptyIcon();
                            //coins
                            coinsTextLeft.Text = string.Empty;
                            coinsTextRight.Text = string.Empty;

                            rankInfoLeft.Setup(-1);
                            rankInfoCenter.Setup(-1);
                            break;
                        //гемы
                        case IgDatabase.LootChestType.GEMS:
                            iconCenter.SetupIcon("GEMS_SMALL");
                            int gems = lo.getChestGems;
                            coinsTextCenter.Text = (openConf ? "+ " : string.Empty) + gems;
                            title.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST : IgLocTag.GUI_OPENCHEST_GEMS_TITLE);
                            description.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST_GEMS : IgLocTag.GUI_OPENCHEST_GEMS);

                            //icons
                            //left
                            iconLeft.SetupEmptyIcon();
                            iconRight.SetupEmptyIcon();
                            //small icon
                            iconCenterSmall.SetupEmptyIcon();
                            //coins
                            coinsTextLeft.Text = string.Empty;
                            coinsTextRight.Text = string.Empty;

                            rankInfoLeft.Setup(-1);
                            rankInfoCenter.Setup(-1);
                            break;
                        //предмет
                        case IgDatabase.LootChestType.ITEM:
                            iconCenter.SetupIcon(item);

                            rankInfoCenter.Setup(GetItemRank(item));
                            rankInfoLeft.Setup(-1);

                            coinsTextCenter.Text = string.Empty;
                            title.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST : IgDatabase.GetItemNameTag(item));
                            if (openConf)
                            {
                                description.SetText(IgSkillDescription.GetSkillRawDescString(item));
                            }
                            else
                            {
                                // The localized removal text is used as a format string, with the
                                // item's localized name as its one argument.
                                var desc = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_REMOVECHEST_ITEM);
                                desc = string.Format(desc, IgSingletonClassic<IgLocalization>.i.GetString(IgDatabase.GetItemNameTag(item)));
                                description.SetText(desc);
                            }

                            //icons
                            //left
                            iconLeft.SetupEmptyIcon();
                            iconRight.SetupEmptyIcon();
                            //small icon
                            iconCenterSmall.SetupEmptyIcon();
                            //coins
                            coinsTextLeft.Text = string.Empty;
                            coinsTextRight.Text = string.Empty;
                            break;
                        //предмет + монеты
                        case IgDatabase.LootChestType.C_ITEM:
                            // Item and coins share the screen, so the item rank goes on the left
                            // badge and the centre icon is cleared.
                            iconLeft.SetupIcon(item);
                            coinsTextLeft.Text = string.Empty;
                            iconRight.SetupIcon(GetCoinsTag(coins));
                            coinsTextRight.Text = (openConf ? "+ " : string.Empty) + coins;
                            title.Localize(!openConf ? IgLocTag.GUI_REMOVECHEST : IgDatabase.GetItemNameTag(item));
                            if (openConf)
                            {
                                description.Localize(IgLocTag.GUI_OPENCHEST_C_ITEM);
                            }
                            else
                            {
                                var desc = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_REMOVECHEST_C_ITEM);
                                desc = string.Format(desc, IgSingletonClassic<IgLocalization>.i.GetString(IgDatabase.GetItemNameTag(item)));
                                description.SetText(desc);
                            }

                            iconCenter.SetupEmptyIcon();

                            rankInfoLeft.Setup(GetItemRank(item));
                            rankInfoCenter.Setup(-1);

                            coinsTextCenter.Text = string.Empty;
                            iconCenterSmall.SetupEmptyIcon();
                            break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Maps a coin amount to an icon tag by upper bounds: 10000 or less gives COINS_SMALL
    /// (including zero and negatives), 15000 gives COINS_MED, 25000 gives COINS_LARGE, and anything
    /// above 30000 gives COINS_XL.
    /// </summary>
    public static string GetCoinsTag(int count)
    {
        if (count <= 10000)
        {
            return "COINS_SMALL";
        }
        if (count <= 20000)
        {
            return "COINS_MED";
        }
        if (count <= 30000)
        {
            return "COINS_LARGE";
        }
        if (count <= 60000)
        {
            return "COINS_XL";
        }
        //if a coins count more than 60000
        return "COINS_XL";
    }

    /// <summary>
    /// Awards an opened chest, records whether the item is a shop item with buy false (read later
    /// by StopRandom), fires a ChestOpen event, and only then removes the chest from slot indx.
    /// </summary>
    public void AddChestItemToProfile(IgDatabase.ChestItem ci, IgDatabase.Loot lo, int indx)
    {
        IgCurrencyConverter.Price price;
        string item;


        AddChestItemToProfile(ci, lo, out price, out item);

        if (!String.IsNullOrEmpty(item))
        {
           var unit = IgSingletonClassic<IgDatabase>.i.FindShopItemById(item);

           if (unit != null && !unit.buy)
               gotRarItem = true;
        }

        var sayZone = new IgGameEvent.ChestOpen();
        // Read before RemoveLoot below changes the slot, so the event carries the opened chest's
        // id.
        sayZone.id = IgSingletonClassic<IgPlayerProfile>.i.loot(indx);
        sayZone.lootId = lo.id;
        // Only coin rewards are reported as money; every other currency reports 0.
        sayZone.money = price.curr == IgCurrency.Money ? price.price : 0;
        sayZone.item = item;
        IgGameEventDispatcher.Fire(sayZone);

        IgSingletonClassic<IgPlayerProfile>.i.RemoveLoot(indx);
    }

    /// <summary>
    /// Set by the instance AddChestItemToProfile; consumed and reset by StopRandom after the roll
    /// display ends.
    /// </summary>
    bool gotRarItem;
    
    /// <summary>
    /// Applies the reward for ci from chest lo to the profile and reports it. price holds coins or
    /// gems, and item holds the item id for ITEM and C_ITEM. It does not touch the loot slots.
    /// </summary>
    public static void AddChestItemToProfile(IgDatabase.ChestItem ci, IgDatabase.Loot lo, out IgCurrencyConverter.Price price, out string item)
    {
        price = new IgCurrencyConverter.Price();
        item = String.Empty;

        int coins = IgSingletonClassic<IgDatabase>.i.GetChestCoins(ci, lo);
        string itemName = IgSingletonClassic<IgDatabase>.i.GetChestItem(ci, lo);
        IgDatabase.LootChestType lootVar = IgSingletonClassic<IgDatabase>.i.CalculateLootChestType(ci.id);

        switch (lootVar)
        {
            //монетки много монет
            case IgDatabase.LootChestType.COINS:
            case IgDatabase.LootChestType.COINS_SPEC:
                price.curr = IgCurrency.Money;
                price.price = coins;
                IgSingletonClassic<IgPlayerProfile>.i.AddMoney(coins);
                break;
            //гемы
            case IgDatabase.LootChestType.GEMS:
                // Gems are at least 1: a null lo or a getChestGems of 0 or less still awards 1.
                int gems = 1;
                if (lo != null)
                {
                    gems = lo.getChestGems;
                }
                if (gems < 1)
                {
                    gems = 1;
                }

                price.curr = IgCurrency.Gems;
                price.price = gems;
                IgSingletonClassic<IgPlayerProfile>.instance.AddGems(gems);
                break;
            //предмет
            case IgDatabase.LootChestType.ITEM:
                item = itemName;
                // The item id is returned even when the shop database has no such item, but it is
                // added to the profile only when the lookup finds it.
                if (IgSingletonClassic<IgDatabase>.i.FindShopItemById(itemName) != null)
                {
                    IgSingletonClassic<IgPlayerProfile>.instance.AddShopItem(item);
                }
                break;
            //предмет + монеты
            case IgDatabase.LootChestType.C_ITEM:
                item = itemName;
                if (IgSingletonClassic<IgDatabase>.i.FindShopItemById(itemName) != null)
                {
                    IgSingletonClassic<IgPlayerProfile>.instance.AddShopItem(item);
                }
                price.curr = IgCurrency.Money;
                price.price = coins;
                IgSingletonClassic<IgPlayerProfile>.instance.AddMoney(coins);
                break;
        }
    }

    /// <summary>
    /// Discards the chest in slot indx. The ChestLoss event is fired first so it carries the chest
    /// id still stored in that slot.
    /// </summary>
    public static void RemoveLootFromProfile(int indx)
    {
        var sayZone = new IgGameEvent.ChestLoss();
        sayZone.id = IgSingletonClassic<IgPlayerProfile>.i.loot(indx);
        sayZone.removed = true;
        IgGameEventDispatcher.Fire(sayZone);

        IgSingletonClassic<IgPlayerProfile>.instance.RemoveLoot(indx);
    }

    /// <summary>
    /// Yields the localization tags this dialog can display: the name tag of every shop item, a
    /// description tag for shop items that have a description, and the name tag of every chest-type
    /// loot.
    /// </summary>
    [LocalizationTag]
    IEnumerator LocalizationTags()
    {
        foreach (var v in IgSingletonClassic<IgDatabase>.i.AllShopItems)
        {
            yield return IgDatabase.GetItemNameTag(v.id);

            if(!string.IsNullOrEmpty(v.desc))
                yield return IgDatabase.GetAmmunitionDescTag(v.id);
        }

        foreach (var v in IgSingletonClassic<IgDatabase>.i.GetLootByType(IgDatabase.LootType.Chest))
        {
            yield return IgDatabase.GetChestNameTag(v.id);
        }
    }
}
