/*
 * Drives the mission-selection screen: a row of pack buttons, a scroll list of mission buttons for
 * the selected pack, and a lower info panel that shows either the pack description, a buy/unlock
 * offer or the selected mission's details. State lives in selectedPackId and selectedMissionId.
 * Pack and mission clicks update them, dismiss the animated panels and rebuild the content from
 * their onDismissed callbacks. GoOk checks the current selection and its result decides the info
 * text, the buy panel and whether Go works. Start must run before any other call, and ShowMissions
 * forces it if needed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// ShowMissions and HideMissions open and close the screen. Buttons, panels and singletons
/// (IgPlayerProfile, IgDatabase, IgGUIManager) are reached through inspector fields and instance
/// accessors.
/// </summary>
public class IgMissions_Logic : MonoBehaviour {

  // class button for mission pack
  [System.Serializable]
  public class PackButton {
    public GameObject obj = null;
    IgGUIInputHelper btn = null;
    IgAutoSetupIcon mod_l = null;
    IgAutoSetupIcon mod_r = null;
    public IgAutoSetupIcon mod_d { get; private set; } 
    SimpleSprite tap_back = null;
    public IgDatabase.MissionPack.Ident id;
    IgDatabase.MissionPack pack;
    SmallPackClickDelegate del;
    /// <summary>
    /// True while the pack is installed but not available. It mirrors btn.Lock and is exposed
    /// through Enabled.
    /// </summary>
    bool en = false;
    public bool Enabled {
      get { return en; }
    }

    /// <summary>
    /// Must run before SetState, SetTap or EmulateClick, since those use the components found here.
    /// The icon lookup returns them in the order of the name array.
    /// </summary>
    public void Initial() {
      IgAutoSetupIcon[] tmp = IgGUIManager.GetComponent<IgAutoSetupIcon>(obj, new string[]{"mod_l", "mod_r", "mod_d"});
      if (tmp != null) {
        mod_l = tmp[0];
        mod_r = tmp[1];
        mod_d = tmp[2];
      }
      
      btn = IgGUIManager.GetComponent<IgGUIInputHelper>(obj);

      // On click, the profile is updated for this pack first. If that call returns true, the
      // button redraws its badges before the screen's delegate runs.
      btn.Clicked += delegate() {
        if (IgSingletonClassic<IgPlayerProfile>.instance.SetMissionPackProgress(id, false, false, true)) SetState();
        if (del != null) del(id);
      };

      tap_back = IgGUIManager.GetComponent<SimpleSprite>(obj, "tap_back");
      SetTap(false);

      pack = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(id);
    }

    /// <summary>
    /// Recomputes visibility, lock and badges from the profile. Call it again whenever profile
    /// state changes, as UpdatePacksState does.
    /// </summary>
    public void SetState() {
      bool tmptap;
      // Change mission pack state. 
      en = false;
      // SetRenderableRecursively below also switches the tap highlight. Its current visibility is
      // saved here and restored once the pack is known to be installed, so a selected pack keeps
      // its highlight.
      tmptap = tap_back.gameObject.renderer.enabled;
      bool installed = IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalled(id);
      obj.SetRenderableRecursively(installed);
      btn.block = !installed;
      // A pack that is not installed stays invisible and blocked. It returns early with Lock
      // false, so none of its badges are touched.
      if (!installed) {
        btn.Lock = en;
        return;
      }
      tap_back.gameObject.renderer.enabled = tmptap;
      mod_l.renderer.enabled = false;
      if (IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackAvailable(id)) { 
        mod_d.renderer.enabled = false;
      } else { 
        mod_d.renderer.enabled = true;
        en = true;
        if (!IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackWasUnlocked(id))
          mod_d.SetupIcon("CAP"); 
        else
          mod_d.SetupIcon("SHOP"); 
      } 
      btn.Lock = en;
      // A pack the profile does not mark as old gets the green badge. An old pack gets the red
      // badge only if at least one of its missions is available but not yet played, and the scan
      // stops at the first such mission.
      if (!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackOld(id)) {
        mod_r.renderer.enabled = true;
        mod_r.SetupIcon("NEW_GREEN");
      } else {
        bool any_red = false;
        for (int i = 0; i < pack.missions_single.Length; i++) {
          if(!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPlayed(pack.missions_single[i].ident) &&
             IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(pack.missions_single[i].ident)) {
            any_red = true;
            break;
          }
        }
        mod_r.renderer.enabled = any_red;
        if (any_red)
          mod_r.SetupIcon("NEW_RED");
      }
    }

    public void SetDelegate(SmallPackClickDelegate d) {
      del = d;
    }

    public void SetTap(bool tap) {
      tap_back.gameObject.renderer.enabled = tap;
    }

    /// <summary>
    /// Fires the same Clicked handlers as a user tap. EldedexClick uses this to open a pack in
    /// code.
    /// </summary>
    public void EmulateClick() {
      btn.Click();
    }
  }

  // class button for mission 
  public class MissionButton {
    IgGUIInputHelper btn = null;
    SpriteText nam = null;
    public IgAutoSetupIcon mod { get; private set; } 
    string id;
    public string Id { get { return id; } }
    /// <summary>
    /// Name text colors passed to Initial: _cC is used for locked ("CAP") missions and _cUC for
    /// every other state.
    /// </summary>
    Color32 cUC, cC;
    UIPanel hideeffect = null;
    public ClickMissionButtonDelegate del;

    /// <summary>
    /// Takes the first IgGUIInputHelper, IgAutoSetupIcon and UIPanel found among the object's
    /// children, including inactive ones. It returns the list container so the caller can add it to
    /// the scroll list.
    /// </summary>
    public UIListItemContainer Initial(GameObject obj, Color32 _cUC, Color32 _cC) {
      cUC = _cUC;
      cC = _cC;
      btn = obj.GetComponentsInChildren<IgGUIInputHelper>(true)[0];
      btn.Clicked += delegate() {
        IgDatabase.Mission mis = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(id);
        // Reports a click only if the button is not already tapped, the mission exists and its
        // pack is available. That keeps a re-tap of the current mission from replaying the info
        // panel transition.
        if (del != null && !btn.Tap && mis != null && IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackAvailable(mis.pack.ident))
          del(id, true);
      };
      nam = IgGUIManager.GetComponent<SpriteText>(obj, "_name");

      mod = obj.GetComponentsInChildren<IgAutoSetupIcon>(true)[0];
      hideeffect = obj.GetComponentsInChildren<UIPanel>(true)[0];

      UIListItemContainer uiic = obj.GetComponent<UIListItemContainer>();
      return uiic;
    }

    /// <summary>
    /// Picks the icon state in steps. Not available gives "CAP". Available but unplayed gives
    /// "NEW_RED". Played but not complete gives "EMPTY". Complete gives "SHIELD_COMPL" for
    /// skirmish, "SHIELD_COMPL" or "BULLET" for an unlocked-difficulty tutorial depending on
    /// pack_progress, and otherwise "BULLETS_" plus the difficulty name, for example
    /// "BULLETS_NORMAL".
    /// </summary>
    public void SetInfo(string i) { 
      id = i;
      IgDatabase.Mission im = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(id);
      nam.Text = IgSingletonClassic<IgLocalization>.instance.GetString(im.GetNameTag());
      string st = "CAP";

      if (IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(im.ident)) {
        st = "NEW_RED";
        if (IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPlayed(id)) {
          st = "EMPTY";
          if (IgSingletonClassic<IgPlayerProfile>.instance.IsMissionComplete(id)) {
            if(im.skirmish) st = "SHIELD_COMPL";
            else if(im.isTutorial && !im.lockDifficulty) { if(im.pack_progress == 0) st = "SHIELD_COMPL"; else st = "BULLET"; }
            else st = "BULLETS_" + IgSingletonClassic<IgPlayerProfile>.instance.GetMissionDifficulty(id).ToString();
          }
        }
      }
      mod.SetupIcon(st);
      // Only the "CAP" state locks the button and uses the locked color. Every other state,
      // including "EMPTY", stays clickable.
      btn.Lock = (st == "CAP");
      nam.SetColorRGB((st == "CAP") ? cC : cUC);
    }

    public void SetTapped(bool tap) {
      btn.Tap = tap;
    }


    /// <summary>
    /// Dismisses the entry's panel without animation. PackClick calls it on every entry before
    /// refilling the list.
    /// </summary>
    public void Hide() {
      hideeffect.DismissImmediate();
    }
  }

  // panel for buying
  [System.Serializable]
  public class PackPriceInfo {
    public GameObject obj;
    public SpriteText count;
    public IgAutoSetupIcon icon;
    public IgLocalized label;
  }
  
  /// <summary>
  /// Inspector-assigned pack buttons. ArrangePackButtons centers the installed ones horizontally,
  /// spaced by packButtonsInterval.
  /// </summary>
  public PackButton[] packButtons;
  public float packButtonsInterval = 160;
  // Mission list. 
  public UIScrollList missionlist;
  /// <summary>
  /// Pool of mission entries that PackClick keeps the same length as missionlist. Code that indexes
  /// both by the same position depends on this.
  /// </summary>
  List<MissionButton> missionButtons;
  /// <summary>
  /// When the pack has more missions than this, the list can be drag-scrolled. With the default of
  /// 6, a pack of 8 scrolls and a pack of 5 does not.
  /// </summary>
  public int maxMissionListDragSize = 6;
  // prefab mission button. 
  public GameObject prefabMB;
	// The selected mission ID. 
	string selectedMissionId = string.Empty;
  /// <summary>
  /// Passed to each MissionButton as its color for missions in any state other than "CAP".
  /// </summary>
  public Color32 missionUnCapColor = new Color32(255, 225, 0, 255);
	/// <summary>
	/// Passed to each MissionButton as its color for missions in the "CAP" state.
	/// </summary>
	public Color32 missionCapColor = new Color32(128, 128, 128, 255);
  // antistart 
  bool wasStarted = false;
  //Control panels
  public UIPanel goPanel;
  public IgGUIInputHelper goButton;
  public IgGUIInputHelper backButton;
  public UIPanel listpanel;
  public UIPanel listUpdatePanel;
  public UIPanel updateInfoPanel;
  public UIPanel infoPanel;
  public UIPanel allpackspanel;
  public UIPanel allpacksEffectPanel;
  //Spritetext+button. bigpackbtn - !Not for ALL! Only for main pack. bigpackname - button in panel updateBigPackPanel.
  public IgGUIInputHelper bigpackbtn;
  public IgGUIInputHelper bigpacknamebtn;
  public SpriteText bigpackname;
  //imap - photo-preview mission; skirmishElement for skirmish elements
  public PackedSprite imaps = null;
  public GameObject skirmishElement = null;
  //idesc-description text, ititle - mission title to bottom panel(left-down)
  public IgListText idesc;
  public SpriteText ititle;
  public IgAutoSetupIcon[] characters;
  //Panels for animation 
  public UIPanel updateBigPackPanel;
  public UIPanel[] labelPanels;
  //Keep pack id. ! Dont keep in mind IgDatabase.MissionPack.Ident.MAIN to isMultiPlayer flag. This flag that for ALL pack 
  IgDatabase.MissionPack.Ident selectedPackId = IgDatabase.MissionPack.Ident.NONE;
  //buy panel.  
  public PackPriceInfo priceBuy;
  public PackPriceInfo priceUnlock;
  public PackPriceInfo priceUnlockSmall;
  //Hide-able panel for small info when open some mission pack. downFull - panel BigMission;downCompact - panel SmallMission;
  public GameObject downFull;
  public GameObject downCompact;

  public UIPanel buyPanel;
  public IgGUIInputHelper buyButton;
  public IgLocalized buyLocalize;

  // button confirm 
  bool confirmState = false;
  // arrows gameObj (3 if and level)
  public GameObject packs_arrowplace;
  public GameObject missionlist_arrowplace;
  public GameObject misdesc_arrowplace;
  public GameObject go_arrowplace;
  public GameObject diff_arrowplace;
  public MissionsNextClickDelegate MissionsNextClick;
  public MissionBackClickDelegate MissionBackClick;
  // show mission is visible. 
  bool isShow = false;
  /// <summary>
  /// Set once ShowMissions has picked the initial pack and mission, so later showings keep whatever
  /// the user last selected.
  /// </summary>
  bool wasDefolt = false;

  // anm noMoney button, not work during load mission 
  public IgNoMoneyMessage noMoneyMessage;

  public delegate void MissionsNextClickDelegate();
  public delegate void MissionBackClickDelegate();
  public delegate void ClickMissionButtonDelegate(string id, bool withUnUpdate);
  public delegate void SmallPackClickDelegate(IgDatabase.MissionPack.Ident pack);

  /// <summary>
  /// Builds the pack buttons, positions them and hides every panel, so the screen starts closed.
  /// The wasStarted guard makes a second call a no-op, which lets ShowMissions call it if Unity has
  /// not yet.
  /// </summary>
  void Start() {
    if (wasStarted) return;
    wasStarted = true;

    IgSingletonMonoBehaviour<IgGUIManager>.instance.AddScroll(missionlist);
    // Profile pack progress is refreshed before the pack buttons read it in SetState.
    IgSingletonClassic<IgPlayerProfile>.instance.UpdatePackProgress();

    for (int i = 0; i < packButtons.Length; i++) {
      packButtons[i].Initial();
      packButtons[i].SetDelegate(SmallPackClick);
      packButtons[i].SetState();
    }
    ArrangePackButtons();

    // TemporaryActivate keeps the object active only for the using block, so components on
    // inactive objects can still initialise.
    using (new TemporaryActivate(imaps.gameObject)) {
      imaps.Start();
    }

    foreach (IgAutoSetupIcon c in characters) {
      using (new TemporaryActivate(c.gameObject)) {
        c.SetupIcon((string)null);
      }
    }

    IgGUIManager.SetEnableEZGUI(priceBuy.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlock.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlockSmall.obj, false);

    missionButtons = new List<MissionButton>();

    listpanel.DismissImmediate();
    updateInfoPanel.DismissImmediate();
    infoPanel.DismissImmediate();
    updateBigPackPanel.DismissImmediate();
    allpackspanel.DismissImmediate();

    bigpacknamebtn.Clicked += PackButtonClick;
    bigpackbtn.Clicked += PackButtonClick;

    selectedPackId = IgDatabase.MissionPack.Ident.NONE;
    // Remembers the profile's last single-player mission. Multiplayer missions are never
    // preselected here.
    IgDatabase.Mission lastmission = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator(IgSingletonClassic<IgPlayerProfile>.i.lastMission);
    if (lastmission != null && !lastmission.IsMultiPlayer)
      selectedMissionId = IgSingletonClassic<IgPlayerProfile>.instance.lastMission;

    goPanel.DismissImmediate();
    buyButton.Clicked += BuyClick;
    buyPanel.DismissImmediate();
    noMoneyMessage.Hide();
  }

  /// <summary>
  /// Brings the screen in and picks what to show. On the first showing only, the mission from
  /// IgMissionLoader.Parameters is used if it is available. Failing that, the profile's last
  /// available single-player mission is used, and failing that, the first pack in the database.
  /// </summary>
  public void ShowMissions() {
    if (!wasStarted) Start();
    isShow = true;

    UpdatePacksState();

    backButton.SetClickedAction(delegate() { MissionBackClick(); });
    goButton.SetClickedAction(OnGOClick);

    if(IgSingletonMonoBehaviour<IgChallengePanel>.isInstantiated && IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState == IgChallengePanel.StateOther.SHOW)
      allpacksEffectPanel.gameObject.transform.localRotation = Quaternion.identity;

    allpackspanel.BringIn();
    listpanel.BringIn();

    if (!wasDefolt) { 
      if(IgMissionLoader.Parameters != null &&
         IgMissionLoader.Parameters.mission != null &&
         IgMissionLoader.Parameters.mission.pack != null &&
         IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(IgMissionLoader.Parameters.mission.ident)) {
        selectedPackId = IgMissionLoader.Parameters.mission.pack.ident;
        // A multiplayer mission only chooses the pack. The mission inside it comes from
        // GetMissionId.
        if(!IgMissionLoader.Parameters.mission.IsMultiPlayer) 
          selectedMissionId = IgMissionLoader.Parameters.mission.ident;
        else
          selectedMissionId = GetMissionId(selectedPackId);
      }

      if(selectedPackId == IgDatabase.MissionPack.Ident.NONE) {
        IgDatabase.Mission lastmission = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(IgSingletonClassic<IgPlayerProfile>.instance.lastMission);
        if(lastmission != null && 
           !lastmission.IsMultiPlayer && 
           IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(lastmission.ident))
          selectedPackId = lastmission.pack.ident;
        else if(IgSingletonClassic<IgDatabase>.i.GetMissionPacks() != null && 
                IgSingletonClassic<IgDatabase>.i.GetMissionPacks().Length > 0)
          selectedPackId = IgSingletonClassic<IgDatabase>.i.GetMissionPacks()[0].ident;

        selectedMissionId = GetMissionId(selectedPackId);
      }

      wasDefolt = true; 
    }

    // With a selected mission, the list is built without the pack overview and that mission is
    // highlighted. Without one, the pack overview panel is shown instead.
    if (!string.IsNullOrEmpty(selectedMissionId)) {
      PackClick(false);
      ClickMissionButton(selectedMissionId, false);
    } else {
      PackClick(true);
    }

    infoPanel.BringIn();
    goPanel.BringIn();
    IgGUIManager.SetStatePanels(labelPanels, true, false);

    IgStatistics.EventBgn("GUI Missions");

    IgGuideDialog.ShowMissionsAbout(packs_arrowplace, missionlist_arrowplace, misdesc_arrowplace);
    if(IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackAvailable(IgDatabase.MissionPack.Ident.ELDEDEX))
      IgGuideDialog.ShowMissionsEldedexPack(packs_arrowplace);
    IgGuideDialog.ShowChestsInfo();
  }

  /// <summary>
  /// Clicks the first pack button whose id is ELDEDEX, if there is one.
  /// </summary>
  void EldedexClick() {
    for(int i =0 ; i < packButtons.Length; i++)
      if(packButtons[i].id == IgDatabase.MissionPack.Ident.ELDEDEX) {
        packButtons[i].EmulateClick();
        return;
      }
  }

  /// <summary>
  /// EventEnd only fires when the screen was actually shown, matching the EventBgn in ShowMissions.
  /// </summary>
  public void HideMissions() {
    if(isShow) IgStatistics.EventEnd("GUI Missions");
    isShow = false;

    IgGUIManager.SetStatePanels(new UIPanel[] {allpackspanel, listpanel, updateInfoPanel, infoPanel, updateBigPackPanel, buyPanel}, false, false);
    IgGUIManager.SetStatePanels(labelPanels, false, false);
  }

  // mission button click
  void ClickMissionButton(string id, bool userclick) {
      if (string.IsNullOrEmpty(id)) return;
      selectedMissionId = id;
      int ind;

      // Loops over missionlist.Count and indexes missionButtons, which relies on PackClick keeping
      // both the same length.
      for (ind = 0; ind < missionlist.Count; ind++) {
        if (id == missionButtons[ind].Id) { 
          missionButtons[ind].SetTapped(true);
          missionlist.ScrollToItem(ind, missionlist.positionEaseDuration);
        } else {
          missionButtons[ind].SetTapped(false);
        }
      }
      bigpacknamebtn.Tap = false;

      if (userclick) {
        updateInfoPanel.onDismissed += delegate() { UpdateInfoForMission(true); };
        updateInfoPanel.Dismiss();
      }
      else
        UpdateInfoForMission(userclick);
  }

  /// <summary>
  /// Results of GoOk, checked in its order. The enum names also build localization tags through
  /// GetMissionClickExceptionTag.
  /// </summary>
  public enum MissionClickException { ALL_RIGHT, PREV_NO_COMPLITE, PACK_NO_BUY, PACK_CAP, NOT_SELECT_MISSION, BAD_TEAM, CONTENT_MISSION, MISSION_NO_BUY, NOT_AVAILABLE }
	// Update mission information when new mission selected. 
  void UpdateInfoForMission(bool userclick) {
    MissionClickException exc = GoOk();
    
    IgDatabase.Mission missInfo = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(selectedMissionId);

    // If the preview object is inactive, it is activated only for SetState. If it is already
    // active, the same state is set directly.
    if(!imaps.gameObject.IsActiveSafe())
      using (new TemporaryActivate(imaps.gameObject)) {
        imaps.SetState((missInfo != null && !String.IsNullOrEmpty(missInfo.iconId)) ? missInfo.iconId : "default"); 
      }
    else
      imaps.SetState((missInfo != null && !String.IsNullOrEmpty(missInfo.iconId)) ? missInfo.iconId : "default"); 
    
    IgSingletonMonoBehaviour<IgGUIManager>.instance.SetProporcionalSize(imaps);
    IgGUIManager.SetEnableEZGUI(imaps.gameObject, true);

    IgGUIManager.SetEnableEZGUI(skirmishElement, missInfo.skirmish);
    SetupCharactersIcons(missInfo);

    IgGUIManager.SetEnableEZGUI(priceBuy.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlock.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlockSmall.obj, false);

    IgGUIManager.SetEnableEZGUI(downFull, true);
    IgGUIManager.SetEnableEZGUI(downCompact, false);

    IgLocalizationTag descTag = missInfo.GetAboutTag();

    if (exc == MissionClickException.ALL_RIGHT) {
      idesc.SetTag(descTag);

      if(userclick && IgSingletonClassic<IgPlayerProfile>.instance.IsMissionComplete(selectedMissionId))
        IgGuideDialog.ShowMissionComplete(selectedMissionId);

      HideUnlockPackElements();
    }
    else if(exc == MissionClickException.MISSION_NO_BUY) {
      SetupBuyUnlockPanel(IgCurrencyConverter.GetMissionBuyPrice(missInfo), new IgCurrencyConverter.Price(), IgLocTag.GUI_MISSION_PRICE_BUY, IgLocTag.GUI_MP_PRICE_UNLOCK);
      SetupBuyPanel(descTag, IgLocTag.GUI_MP_BUY);

      IgGUIManager.SetStatePanel(buyPanel, true, false);
    } 
    else {
      idesc.SetTag(GetMissionClickExceptionTag(exc));
      HideUnlockPackElements();
    }

    ititle.Text = IgSingletonClassic<IgLocalization>.instance.GetString(missInfo.GetNameTag());

    updateInfoPanel.BringIn();

    // ACTIVE is the state OnGOClick refuses, so Go works only when GoOk returned ALL_RIGHT.
    if (exc != MissionClickException.ALL_RIGHT)
      goButton.BState = UIButton.CONTROL_STATE.ACTIVE;
    else
      goButton.BState = UIButton.CONTROL_STATE.NORMAL;
  }

  /// <summary>
  /// Builds the tag from the enum name, for example PACK_CAP gives "GUI_MISSION_EXC_PACK_CAP".
  /// </summary>
  static IgLocalizationTag GetMissionClickExceptionTag(MissionClickException exc) { return new IgLocalizationTag("GUI_MISSION_EXC_" + exc.ToString().ToUpper()); }

  //Localization prepare
  [LocalizationTag]
  IEnumerator LocalizationTags() {
    SpriteText nam = IgGUIManager.GetComponent<SpriteText>(prefabMB, "_name");

    for (int i = 0; i < IgSingletonClassic<IgDatabase>.i.GetMissionsCount(); i++) {
      IgDatabase.Mission mis = IgSingletonClassic<IgDatabase>.i.GetMissionByIndex(i);
      yield return new IgLocalizationTagInfo(mis.GetNameTag(), nam);
      yield return new IgLocalizationTagInfo(mis.GetNameTag(), ititle);
      yield return mis.GetAboutTag();
    }

    foreach (IgDatabase.MissionPack pack in IgSingletonClassic<IgDatabase>.i.GetMissionPacks()) {
      yield return new IgLocalizationTagInfo(pack.GetNameTag(), bigpackname);
      yield return new IgLocalizationTagInfo(pack.GetNameTag(), ititle);
      yield return pack.GetCountryTags();
    }

    yield return GetMissionClickExceptionTag(MissionClickException.CONTENT_MISSION);
    yield return GetMissionClickExceptionTag(MissionClickException.NOT_SELECT_MISSION);
    yield return GetMissionClickExceptionTag(MissionClickException.PACK_CAP);
    yield return GetMissionClickExceptionTag(MissionClickException.PACK_NO_BUY);
    yield return GetMissionClickExceptionTag(MissionClickException.PREV_NO_COMPLITE);

    yield return new IgLocalizationTagInfo(IgLocTag.GUI_MP_PRICE_BUY, priceBuy.label);  
    yield return new IgLocalizationTagInfo(IgLocTag.GUI_MISSION_PRICE_BUY, priceBuy.label);
    yield return new IgLocalizationTagInfo(IgLocTag.GUI_MP_PRICE_UNLOCK, priceUnlock.label);

    yield break;
  }

  // Select mission pack click handler
  public void UpdateInfo(IgDatabase.MissionPack.Ident ipack) {
    selectedPackId = ipack;
    listUpdatePanel.onDismissed += PackClick;
    selectedMissionId = string.Empty;

    listUpdatePanel.Dismiss();
    updateInfoPanel.Dismiss();
    updateBigPackPanel.Dismiss();
  }

  /// <summary>
  /// Handles a pack button click and ignores a click on the pack already selected. An available
  /// pack with a mission to open rebuilds the list and selects that mission. An available pack
  /// without one goes to its overview through UpdateInfo. An unavailable pack shows its overview,
  /// and the ClickMissionButton call that follows returns at once because the id is empty.
  /// </summary>
  void SmallPackClick(IgDatabase.MissionPack.Ident ipack) {
    if (selectedPackId == ipack) return;

    selectedPackId = ipack;
    for (int i = 0; i < packButtons.Length; i++)
      packButtons[i].SetTap(packButtons[i].id == selectedPackId);

    if (IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackAvailable(selectedPackId)) {
        selectedMissionId = GetMissionId(selectedPackId);
        if (!string.IsNullOrEmpty(selectedMissionId)) {
          listUpdatePanel.onDismissed += delegate() {
            PackClick(false);
            ClickMissionButton(selectedMissionId, false); };

          listUpdatePanel.Dismiss();
          updateInfoPanel.Dismiss();
          updateBigPackPanel.Dismiss();
        }
        else
          UpdateInfo(ipack);

    } else {
      selectedMissionId = string.Empty;
      listUpdatePanel.onDismissed += delegate() {
        PackClick(true);
        ClickMissionButton(selectedMissionId, false); };

      listUpdatePanel.Dismiss();
      updateInfoPanel.Dismiss();
      updateBigPackPanel.Dismiss();
    }
  }

  /// <summary>
  /// Returns from a mission to its pack's overview by clearing the mission selection and
  /// highlights. It does nothing if no mission is selected.
  /// </summary>
  void PackButtonClick() {
    if(string.IsNullOrEmpty(selectedMissionId)) return;

    for (int i = 0; i < missionButtons.Count; i++)
      missionButtons[i].SetTapped(false);

    selectedMissionId = string.Empty;
    bigpacknamebtn.Tap = true;
    updateInfoPanel.onDismissed += UpdateInfoPanel;
    updateInfoPanel.Dismiss();
  }

  void PackClick() {
    PackClick(true);
  }

  /// <summary>
  /// Rebuilds the mission list for selectedPackId. It grows or shrinks the button pool to the
  /// pack's mission count, so for 10 existing buttons and a 7-mission pack the last three are
  /// removed from both the pool and the scroll list and destroyed. It then labels each entry and
  /// brings the panels in. It returns early if the pack id is not in the database.
  /// </summary>
  void PackClick(bool updateinfo) {
    IgDatabase.MissionPack mp = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(selectedPackId);
    if(mp == null) return;
    int count = mp.missions_single.Length;

    if (missionButtons.Count > count) {
      for (int i = missionButtons.Count, j = count; j < i; j++) {
        missionButtons.RemoveAt(missionButtons.Count - 1);
        GameObject go = missionlist.GetItem(missionlist.Count - 1).gameObject;
        missionlist.RemoveItem(missionlist.Count - 1, false);
        IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(go);
      }
    }

    if (missionButtons.Count < count) {
      for (int i = missionButtons.Count; i < count; i++) {
        missionButtons.Add(new MissionButton());
        // New entries are instantiated from prefabMB as children of this object and added to the
        // scroll list. Click delegates are wired further down.
        missionlist.AddItem(missionButtons[i].Initial(Radical.AddChild(this.gameObject, prefabMB.transform), missionUnCapColor, missionCapColor));
      }
    }

    missionlist.TouchScroll = count > maxMissionListDragSize;

    bigpackbtn.State = mp.ident.ToString();
    bigpackname.Text = IgSingletonClassic<IgLocalization>.instance.GetString(mp.GetNameTag());
    bigpacknamebtn.Tap = true;

    int ind;
    for (ind = 0; ind < missionlist.Count; ind++) {
      missionButtons[ind].SetTapped(false);
      missionButtons[ind].del = ClickMissionButton;
      missionButtons[ind].Hide();
    }

    UpdateMissionsInfo(mp);

    updateBigPackPanel.BringIn();

    // With updateinfo, the pack overview is shown and the list scrolls back to the top once it has
    // been brought in. Otherwise only the pack buttons' highlight is updated, and the caller
    // selects a mission next.
    if(updateinfo) {
      UpdateInfoPanel();
      listUpdatePanel.onBroughtIn += delegate() { missionlist.ScrollToItem(0, missionlist.positionEaseDuration); };
    }
    else {
      for (int i = 0; i < packButtons.Length; i++)
        packButtons[i].SetTap(packButtons[i].id == selectedPackId);
    }

    listUpdatePanel.BringIn();
  }

  // Description for are missions pack. 
  void UpdateMissionsInfo(IgDatabase.MissionPack pack) {
    for (int i = 0; i < missionlist.Count; i++) {
      missionButtons[i].SetInfo(pack.missions_single[i].ident);
    }
  }
  
  //Screen for info about mission pack
  void UpdateInfoPanel() {
    IgDatabase.MissionPack mp = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(selectedPackId);
    if(mp == null) return;

    int i;
    for (i = 0; i < packButtons.Length; i++)
      packButtons[i].SetTap(packButtons[i].id == selectedPackId);
    if(mp.missions_single.Length > 0)
      imaps.SetState(mp.missions_single[0].iconId);
    IgSingletonMonoBehaviour<IgGUIManager>.instance.SetProporcionalSize(imaps);

    IgGUIManager.SetEnableEZGUI(skirmishElement, false);
    SetupCharactersIcons(null);

    MissionClickException exc = GoOk();
    
    bool panelMode = (exc == MissionClickException.PACK_NO_BUY);
    IgCurrencyConverter.Price unlockPrice = IgCurrencyConverter.GetMissionPackUnlockPrice(mp);
    bool capMode = (exc == MissionClickException.PACK_CAP && unlockPrice.price > 0);

    if(capMode || panelMode) {
      if(!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackGeneralCompleted(IgDatabase.MissionPack.Ident.TUTOR)) {
        HideUnlockPackElements();

        if(panelMode)
          idesc.SetTag(mp.GetCountryTag());
        else if(capMode) {
          // The localized PACK_CAP text is formatted with the profile's progress toward the pack
          // condition and the total it requires as {0} and {1}. For 3 of 10, those placeholders
          // become 3 and 10.
          string s = IgSingletonClassic<IgLocalization>.instance.GetString(GetMissionClickExceptionTag(exc));
          int a = IgSingletonClassic<IgPlayerProfile>.instance.GetMissionPackCondition(mp.condition);
          int b = IgSingletonClassic<IgPlayerProfile>.instance.GetMissionPackEntirety(mp.condition);

          s = String.Format(s, a, b);
          idesc.SetString(s);
        }
      }
      else {
        SetupBuyUnlockPanel(IgCurrencyConverter.GetMissionPackBuyPrice(mp), unlockPrice, IgLocTag.GUI_MP_PRICE_BUY, IgLocTag.GUI_MP_PRICE_UNLOCK);

        if(panelMode)
          SetupBuyPanel(mp.GetCountryTag(), IgLocTag.GUI_MP_BUY);
        else if(capMode) {
          string s = IgSingletonClassic<IgLocalization>.instance.GetString(GetMissionClickExceptionTag(exc));
          int a = IgSingletonClassic<IgPlayerProfile>.instance.GetMissionPackCondition(mp.condition);
          int b = IgSingletonClassic<IgPlayerProfile>.instance.GetMissionPackEntirety(mp.condition);

          s = String.Format(s, a, b);
          s = s + '\n' + IgSingletonClassic<IgLocalization>.instance.GetString(IgLocTag.GUI_MISSION_PACK_UNL_MESS);
          idesc.SetString(s);

          // For a locked pack, only the unlock price is shown and the button is relabeled for
          // unlocking, in place of the buy price.
          IgGUIManager.SetEnableEZGUI(priceBuy.obj, false);
          IgGUIManager.SetEnableEZGUI(priceUnlock.obj, true);

          buyLocalize.Localize(IgLocTag.GUI_MP_UNLOCK);
        }

        IgGUIManager.SetStatePanel(buyPanel, true, false);
      }
    } else {
      IgGUIManager.SetEnableEZGUI(imaps.gameObject, true);
      idesc.SetTag(mp.GetCountryTag());

      HideUnlockPackElements();
    }

    ititle.Text = IgSingletonClassic<IgLocalization>.instance.GetString(mp.GetNameTag());

    updateInfoPanel.BringIn();
    goButton.BState = UIButton.CONTROL_STATE.ACTIVE;
  }

  /// <summary>
  /// Fills both price displays and swaps the info area to its compact layout without the preview
  /// image. Callers choose which price display to enable afterwards.
  /// </summary>
  void SetupBuyUnlockPanel(IgCurrencyConverter.Price buyPrice, IgCurrencyConverter.Price unlockPrice, IgLocalizationTag buyLabelTag, IgLocalizationTag unlockLabelTag) {
    SetPackPriceElement(priceBuy, buyPrice, buyLabelTag);
    SetPackPriceElement(priceUnlock, unlockPrice, unlockLabelTag);

    IgGUIManager.SetEnableEZGUI(imaps.gameObject, false);

    IgGUIManager.SetEnableEZGUI(downFull, false);
    IgGUIManager.SetEnableEZGUI(downCompact, true);
  }

  void SetupBuyPanel(IgLocalizationTag descTag, IgLocalizationTag buyTag) {
    idesc.SetTag(descTag);

    IgGUIManager.SetEnableEZGUI(priceBuy.obj, true);
    IgGUIManager.SetEnableEZGUI(priceUnlock.obj, false);
    buyLocalize.Localize(buyTag);
  }
  
  // setup characters 
  void SetupCharactersIcons(IgDatabase.Mission mission) {
    for(int i = 0; i < characters.Length; i++) {
      string id = null;
      if(mission != null && i < mission.teamList.Length && !mission.skirmish)
        id = mission.teamList[i];

      IgGUIManager.SetEnableEZGUI(characters[i].gameObject, !String.IsNullOrEmpty(id));

      if(!String.IsNullOrEmpty(id))
        characters[i].SetupIcon(id);
    }
  }

  /// <summary>
  /// Restores the full info layout and hides all price displays and the buy panel.
  /// </summary>
  void HideUnlockPackElements() {
    IgGUIManager.SetEnableEZGUI(priceBuy.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlock.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlockSmall.obj, false);

    IgGUIManager.SetEnableEZGUI(downFull, true);
    IgGUIManager.SetEnableEZGUI(downCompact, false);

    IgGUIManager.SetStatePanel(buyPanel, false, false);
  }

  /// <summary>
  /// The amount is shown as its plain numeric text, and the icon comes from the price's currency.
  /// </summary>
  void SetPackPriceElement(PackPriceInfo ppi, IgCurrencyConverter.Price price, IgLocalizationTag labelTag) {
    ppi.count.Text = "" + price.price;
    ppi.icon.SetupIcon(IgCurrencyConverter.IconTagByPrice(price.curr));
    ppi.label.Localize(labelTag);
  }

  // click button buy. 
  void BuyClick() {
    IgDatabase.MissionPack mp = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(selectedPackId);
    if(mp == null) return;

    MissionClickException exc = GoOk();
    switch(exc) {
      case MissionClickException.PACK_NO_BUY:
        //Buy pack
        IgCurrencyConverter.Price buyPrice = IgCurrencyConverter.GetMissionPackBuyPrice(mp);
        OnClickBuyWithConfirm(buyPrice, true, () => { 
          IgCurrencyConverter.SpentCurrency(buyPrice, IgReasonForSpending.BuyMissionPack);
          IgSingletonClassic<IgPlayerProfile>.instance.SetMissionPackProgress(mp.ident, true, false, false); 
          UpdatePacksState();
          // After a pack purchase, if the pack is now available and has missions, its first
          // mission is opened. Otherwise the pack overview is redrawn.
          if(IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackAvailable(mp.ident) && mp.missions_single != null && mp.missions_single.Length > 0) {
            selectedMissionId = mp.missions_single[0].ident;
            PackClick(false);
            ClickMissionButton(selectedMissionId, false);
          } else {
            UpdateInfoPanel();
          }
          });

        break;

      case MissionClickException.MISSION_NO_BUY:
        //Buy mission
        IgDatabase.Mission im = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(selectedMissionId);
        if(im == null) return;
        IgCurrencyConverter.Price imBuyPrice = IgCurrencyConverter.GetMissionBuyPrice(im);
        OnClickBuyWithConfirm(imBuyPrice, false, () => { 
          IgCurrencyConverter.SpentCurrency(imBuyPrice, IgReasonForSpending.BuyMission);
          IgSingletonClassic<IgPlayerProfile>.instance.SetMissionBuyed(selectedMissionId);
          UpdatePacksState();
          UpdateMissionsInfo(mp);
          ClickMissionButton(selectedMissionId, false);
          UpdateInfoForMission(false);
        });
        break;

      case MissionClickException.PACK_CAP:
        //Unlock pack by money
        IgCurrencyConverter.Price ct = IgCurrencyConverter.GetMissionPackUnlockPrice(mp);
        if(!CheckCurrencyActions(ct, UpdateInfoPanel))
          return;
        IgCurrencyConverter.SpentCurrency(ct, IgReasonForSpending.UnlockMissionPack);
        IgSingletonClassic<IgPlayerProfile>.instance.SetMissionPackProgress(mp.ident, false, true, false);
        IgStatistics.ItemPurchase(mp.ident.ToString(), 1, ct, IgStatistics.Purchase.Pack);
        UpdatePacksState();
        if(IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackAvailable(mp.ident) && mp.missions_single != null && mp.missions_single.Length > 0) {
          selectedMissionId = mp.missions_single[0].ident;
          PackClick(false);
          ClickMissionButton(selectedMissionId, false);
        } else {
          UpdateInfoPanel();
        }
        break;

      default:
        break;
    }
  }
    
  /// <summary>
  /// Two-click purchase. The first click checks funds, shows the background with onNo as its cancel
  /// action, sets confirmState and relabels the buy button to confirm. The next click clears the
  /// state, hides the background and runs onConfirm. Cancelling restores the pack or mission view,
  /// depending on packPanelMode.
  /// </summary>
  void OnClickBuyWithConfirm(IgCurrencyConverter.Price price, bool packPanelMode, Action onConfirm) {
    if(confirmState) {
      confirmState = false;
      IgSingletonMonoBehaviour<IgBackground>.instance.Hide(buyButton);
      onConfirm();
    } else {
    
      Action onNo = delegate() { 
        confirmState = false;
        IgSingletonMonoBehaviour<IgBackground>.instance.Hide(buyButton);
        
        if(packPanelMode)
          UpdateInfoPanel();
        else 
          UpdateInfoForMission(false);
      };

      if(!CheckCurrencyActions(price, onNo))
        return;

      if(IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
        IgSingletonMonoBehaviour<IgBackground>.instance.Show(buyButton, onNo, false);

      confirmState = true;

      buyLocalize.Localize(IgLocTag.GUI_MP_CONFIRM);
    }
  }

  /// <summary>
  /// Returns true when the price can be paid. If it cannot, every price and info section and the
  /// buy panel are hidden, and the no-money message is shown with onNo as its callback.
  /// </summary>
  bool CheckCurrencyActions(IgCurrencyConverter.Price price, Action onNo) {
    if(IgCurrencyConverter.CheckCurrency(price))
      return true;

    IgGUIManager.SetEnableEZGUI(downFull, false);
    IgGUIManager.SetEnableEZGUI(downCompact, false);
    IgGUIManager.SetEnableEZGUI(priceBuy.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlock.obj, false);
    IgGUIManager.SetEnableEZGUI(priceUnlockSmall.obj, false);
    IgSingletonMonoBehaviour<IgBackground>.instance.Hide(buyButton);
    IgGUIManager.SetStatePanel(buyPanel, false, false);

    noMoneyMessage.ShowMessage(price.curr, null, true, onNo, true);
    return false;
  }

	// click button go. 
  void OnGOClick() {
    if (loadMissionMode || goButton.BState == UIButton.CONTROL_STATE.ACTIVE) return;

    IgMissionParameters pars = new IgMissionParameters();
    pars.mission = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(selectedMissionId);
    if(pars.mission.pack.ident == IgDatabase.MissionPack.Ident.TUTOR) pars.SetupTeam();

    if (pars.mission.auto_load) {
      if(pars.mission.energy && IgSingletonMonoBehaviour<IgEnergyPanel>.isInstantiated)
        if(!IgSingletonMonoBehaviour<IgEnergyPanel>.i.OnStartMission(pars.mission)) return;

      pars.SetupTeam();
      goButton.Control.controlIsEnabled = false;
      loadMissionMode = true;
      IgMissionLoader.LoadMission(pars);

    } else {
      if (IgSingletonClassic<IgPlayerProfile>.instance.IsTeamEmpty()) {
        IgSingletonClassic<IgPlayerProfile>.instance.team = new string[] { "CHA_Grenade_1", "CHA_Assault_1", "CHA_Sniper_1" };
        pars.SetupTeam();
      }
        
      if (pars.IsTeamEmpty()) pars.SetupDefaultTeam();
      IgMissionLoader.Parameters = pars;

      if (MissionsNextClick != null) MissionsNextClick();
    }
  }

  /// <summary>
  /// Checks run in a fixed order, so the first failing rule wins. A locked pack reports PACK_CAP
  /// even if it is also unbought. A mission that is not available reports MISSION_NO_BUY if the
  /// false overload still allows it, CONTENT_MISSION if it is the pack's first mission
  /// (pack_progress 0) in an available pack, and PREV_NO_COMPLITE otherwise.
  /// </summary>
  MissionClickException GoOk() {
    if(!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackWasUnlocked(selectedPackId))
      return MissionClickException.PACK_CAP;
    if(!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackWasBuy(selectedPackId))
      return MissionClickException.PACK_NO_BUY;

    if(!IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackAvailable(selectedPackId))
      return MissionClickException.NOT_AVAILABLE;

    if (string.IsNullOrEmpty(selectedMissionId))
      return MissionClickException.NOT_SELECT_MISSION;

    if (!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(selectedMissionId)) {
      if(IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(selectedMissionId, false))
        return MissionClickException.MISSION_NO_BUY;
        
      IgDatabase.Mission sm = IgSingletonClassic<IgDatabase>.instance.GetMissionByIdentificator(selectedMissionId);
      if(sm != null && sm.pack_progress == 0 && IgSingletonClassic<IgPlayerProfile>.instance.IsMissionPackAvailable(sm.pack.ident))
        return MissionClickException.CONTENT_MISSION;

      return MissionClickException.PREV_NO_COMPLITE;
    }

    if (!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionTeamAvailable(selectedMissionId))
      return MissionClickException.BAD_TEAM;

    return MissionClickException.ALL_RIGHT;
  }

  void OnBackClick() {
    if (MissionBackClick != null) MissionBackClick();
  }

  /// <summary>
  /// Toggles the all-packs effect panel against the challenge panel's state: it comes in while the
  /// challenge panel is hidden and goes out while it is shown.
  /// </summary>
  public void ChallengeClick() {
    switch(IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState) {
    case IgChallengePanel.StateOther.HIDE:
      allpacksEffectPanel.BringIn();
      break;
    case IgChallengePanel.StateOther.SHOW:
      allpacksEffectPanel.Dismiss();
      break;
    }
  }

  /// <summary>
  /// Same switch as ChallengeClick, but without animation, and it also moves the all-packs panel
  /// itself.
  /// </summary>
  void ChallengeClickOver() {
      switch(IgSingletonMonoBehaviour<IgChallengePanel>.instance.CurrentState) {
      case IgChallengePanel.StateOther.HIDE:
        allpackspanel.BringInImmediate();
        allpacksEffectPanel.BringInImmediate();
        break;
      case IgChallengePanel.StateOther.SHOW:
        allpacksEffectPanel.DismissImmediate();
        allpackspanel.DismissImmediate();
        break;
      }
    }
  
  /// <summary>
  /// Picks the mission to open for a pack, or empty for NONE, an unknown pack or a pack with no
  /// missions. If the last mission is not complete, the first available incomplete mission is
  /// returned. Otherwise it looks at the difficulties the missions were played on. If the lowest
  /// one is NORMAL or higher, the latest mission with pack_progress above 0 is returned; if it is
  /// lower, the mission where it was found.
  /// </summary>
  string GetMissionId(IgDatabase.MissionPack.Ident pi) {
    if(pi == IgDatabase.MissionPack.Ident.NONE) return string.Empty;

    IgDatabase.MissionPack mp = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(pi);
    if(mp == null || mp.missions_single == null || mp.missions_single.Length == 0) return string.Empty;
    int i;
    if(!IgSingletonClassic<IgPlayerProfile>.instance.IsMissionComplete(mp.missions_single[mp.missions_single.Length-1].ident)) {
      for(i = 0; i < mp.missions_single.Length; i++) {
        if(IgSingletonClassic<IgPlayerProfile>.instance.IsMissionAvailable(mp.missions_single[i].ident) && !IgSingletonClassic<IgPlayerProfile>.instance.IsMissionComplete(mp.missions_single[i].ident))
          return mp.missions_single[i].ident;
      }
    }

    IgMissionDifficulty di = IgSingletonClassic<IgPlayerProfile>.instance.GetMissionDifficulty(mp.missions_single[0].ident);
    int min_dif_i = 0;
    int max = 0;
    // The scan stops as soon as di reaches CASUAL. In that case max only covers the missions
    // checked so far, but the lower-difficulty branch is then used anyway.
    for(i = 1; i < mp.missions_single.Length && di > IgMissionDifficulty.CASUAL; i++) {
      if(IgSingletonClassic<IgPlayerProfile>.instance.GetMissionDifficulty(mp.missions_single[i].ident) < di && mp.missions_single[i].pack_progress > 0) { di = IgSingletonClassic<IgPlayerProfile>.instance.GetMissionDifficulty(mp.missions_single[i].ident); min_dif_i = i; }
      if(mp.missions_single[i].pack_progress > 0) max = i;
    }

    if(di >= IgMissionDifficulty.NORMAL) {
      return mp.missions_single[max].ident;
    } else {
      return mp.missions_single[min_dif_i].ident;
    }
  }

	// Is it safe to launch mission? 
  public bool isIdle { get { return !loadMissionMode; } }
	// Mission launch mode
  bool loadMissionMode = false;

  //Change state of pack button if something is change
  void UpdatePacksState() {
    if(!isShow) return;
    for(int i = 0; i < packButtons.Length; i++) {
      packButtons[i].SetState();
    }

    ArrangePackButtons();
  }

  /// <summary>
  /// Centers the installed pack buttons on x = 0 and leaves uninstalled ones where they are. For an
  /// interval of 160 and three installed packs, the offset starts at -160 * 2 * 0.5 = -160, giving
  /// x = -160, 0 and 160.
  /// </summary>
  void ArrangePackButtons(){
    if(packButtons == null)
      return;

    List<PackButton> installedPackButtons = new List<PackButton>();
    foreach(var pb in packButtons)
      if(IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalled(pb.id))
        installedPackButtons.Add(pb);

    if(installedPackButtons.Count == 0)
      return;

    float offset = -packButtonsInterval * (installedPackButtons.Count -1) * 0.5f;
    foreach(var pb in installedPackButtons) {
      Vector3 localPos = pb.obj.transform.localPosition;
      localPos.x = offset;            
      pb.obj.transform.localPosition = localPos;
      offset += packButtonsInterval;
    }
  }


  void Awake() {
  }
  void OnDestroy() {
  }

  /// <summary>
  /// Refreshes pack visibility and layout, since an install changes what IsMissionPackInstalled
  /// reports.
  /// </summary>
  void OnInstallDLC() {
    UpdatePacksState();
  }
}
