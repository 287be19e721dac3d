/*
 * Builds and drives a unit information panel. The panel holds a scroll list of stat rows, one
 * group per InfoButtonType; the DAMAGE, SA and SB rows can expand into per-skill sub-rows. Around
 * the list sit a description area, level and upgrade readouts, and a price with a hire/upgrade
 * button. Show stores the unit, a new upgrade helper and the in-game flag, then runs
 * UpdateInfoButtons as a coroutine: it builds fresh InfoTypeButtonState arrays for every type,
 * fills the description and price, and resizes the rows to match those states. Clicking a row
 * selects it through storedButton and refreshes the text; the upgrade button passes currency
 * checks, then OnUnitUpgradeCoroutine rebuilds the unit and every state while input is locked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scene component; the serialized fields are wired in the inspector, and Start must run before the
/// panel is used because it hooks the upgrade button and registers the scroll list.
/// </summary>
public class IgUnitInfo : MonoBehaviour
{
	#region Variables
	/// <summary>
	/// Main list that holds every type row and, directly after an expanded row, its sub-rows.
	/// </summary>
	[SerializeField] UIScrollList scrollList = null;
	/// <summary>
	/// Prefab for the top-level type rows, and also used when collecting localization tags.
	/// </summary>
	[SerializeField] GameObject prefabButtonBig = null;
	/// <summary>
	/// Prefab for the sub-rows inserted under an expanded type row.
	/// </summary>
	[SerializeField] GameObject prefabButtonSmall = null;
	/// <summary>
	/// Shown for missing currency and for gem confirmation; SetNoMoneyMessage can replace it at run
	/// time.
	/// </summary>
	[SerializeField] IgNoMoneyMessage message = null;
	/// <summary>
	/// Shown and hidden together by Show and Hide.
	/// </summary>
	[SerializeField] UIPanel[] generalPanels = null;
	[SerializeField] IgLocalized desc_title = null;
	[SerializeField] IgListText desc_text = null;
	/// <summary>
	/// Only switched on directly when UpdateInfoPanel runs in UpdateMode.Show; other modes leave
	/// its state alone.
	/// </summary>
	[SerializeField] UIPanel updateInfoPanel = null;
	/// <summary>
	/// Faded out while the rows are rebuilt and faded back in afterwards, so the list never shows
	/// half-built rows.
	/// </summary>
	[SerializeField] UIPanel updateButtonsPanel = null;
	/// <summary>
	/// Hidden when the big background is used, shown for the small one; see UpdateBackground.
	/// </summary>
	[SerializeField] SimpleSprite backCenterSprite = null;
	[SerializeField] SimpleSprite backUpSprite = null;
	/// <summary>
	/// Heights that UpdateBackground gives backUpSprite: the big one for no selection, dead units
	/// and equipment, the small one otherwise.
	/// </summary>
	[SerializeField] int backHeightBig = 352;
	[SerializeField] int backHeightSmall = 288;
	[SerializeField] SpriteText priceCount = null;
	[SerializeField] IgAutoSetupIcon priceIcon = null;
	[SerializeField] UIPanel downPanel = null;
	/// <summary>
	/// Together with downPanel, hidden while a currency message is open and shown again when it
	/// closes.
	/// </summary>
	[SerializeField] UIPanel button_upgrade_panel = null;
	/// <summary>
	/// Public, and Start subscribes OnUpgradeButtonClick to its Clicked event; UpdatePrice toggles
	/// its visibility.
	/// </summary>
	public IgGUIInputHelper button_upgrade = null;
	[SerializeField] IgLocalized button_upgrade_text = null;
	/// <summary>
	/// Level readout "cur / max" with an arrow cap, filled by UpdateLevels only for upgradable
	/// states.
	/// </summary>
	[SerializeField] PackedSprite levels_arrowCap = null;
	[SerializeField] SpriteText levels_count = null;
	/// <summary>
	/// Shown only for an EFFECT state whose effect still has a positive useCount.
	/// </summary>
	[SerializeField] GameObject effect_duration = null;
	[SerializeField] SpriteText effect_duration_count = null;
	/// <summary>
	/// Icon and two "+value" text pairs for the next upgrade step, filled by UpdateIcon and
	/// UpdateUpgradeText.
	/// </summary>
	[SerializeField] IgAutoSetupIcon upgradeIcon = null;
	[SerializeField] SpriteText upgradeText0 = null;
	[SerializeField] SpriteText upgradeText1 = null;
	[SerializeField] SpriteText upgradeValuePlus0 = null;
	[SerializeField] SpriteText upgradeValuePlus1 = null;
	[SerializeField] SpriteText upgradeValueMain = null;
	/// <summary>
	/// Separate list of equipment cards, shown only when the EQUIPMENT row is selected.
	/// </summary>
	[SerializeField] UIScrollList equipScroll = null;
	[SerializeField] GameObject equipPrefab = null;

	/// <summary>
	/// Values whose magnitude is above this limit are not shown as numbers: the DAMAGE row goes
	/// blank, MOVECOST shows "-", a move cost change becomes S_TEMPORARILY_IMMOBILE and a non-self
	/// AP change becomes S_APCHANGE_STUN. A range sub-row is shown only below it.
	/// </summary>
	public static readonly int miracle_constant = 600; // check against abs target damage and move cost, if less or equal

	/// <summary>
	/// Values 0 to 10 are indexes into the buttons array and the state list, so their order is the
	/// order of the row groups in the scroll list. Their names, through ToString, also build
	/// localization tags, icon tags and blockUnitInfoTypes keys.
	/// </summary>
	public enum InfoButtonType
	{
		UNIT = -1, // inner, not showing in list
		EFFECT = 0,
		EQUIPMENT = 1,
		HEALTH = 2,
		ARMOR = 3,
		DAMAGE = 4,
		RANGE = 5,
		AP = 6,
		MOVECOST = 7,
		SA = 8, // secondaries
		SB = 9,
		DEAD = 10, // dead state in game
		NUMBER = 11, // max index
	};

	/// <summary>
	/// CreateElements sorts sub-row states by this numeric value, so this order is the display
	/// order of the sub-rows. Each name also becomes the sub-row id and the suffix of its NAME_ and
	/// DESC_ localization tags.
	/// </summary>
	public enum InfoButtonSkill
	{
		// main skills
		S_CHILDSKILL = 0,
		S_USECOST = 1,
		S_USECOST_PRIMARY = 2,
		S_HEAL = 3,
		S_DAMAGECHANGE = 4,
		S_DAMAGE = 5,
		S_SPLASHDAMAGE = 6,
		S_RANGE = 7,
		S_COOLDOWN = 8,
		S_DURATION = 9,
		S_IGNOREARMOR = 10,
		S_PIERCE = 11,
		S_ARMORADD = 12,
		S_IGNORESMOKE = 13,
		S_IGNORESMOKE_RESURRECT = 14,
		S_DAMAGEUSECOSTCHANGE = 15,
		S_MOVECOSTCHANGE = 16,
		S_TEMPORARILY_IMMOBILE = 17,
		S_APCHANGE = 18,
		S_APCHANGE_SELF = 19,
		S_APCHANGE_STUN = 20,
	};

	/// <summary>
	/// Base for one list row. Create instantiates a prefab, runs the inherited Initialization on
	/// it, hooks the click and returns the list container for insertion.
	/// </summary>
	[ComponentsAllToGet]
	public abstract class InfoButton : IgPrefabClassConstructor
	{
		protected IgAutoSetupIcon icon = null;
		public IgLocalized text = null;
		protected PackedSprite corner = null;
		protected SimpleSprite green = null;
		/// <summary>
		/// Height of the green bar read from the prefab in Create, so SetGreen can restore it after
		/// collapsing the bar to zero.
		/// </summary>
		protected float greenHeight = 0;
		protected PackedSprite arrowcap = null;
		protected SpriteText count = null;
		protected SpriteText count_up = null;
		protected IgGUIInputHelper button = null;
		/// <summary>
		/// Not filled with the other components; Create assigns it from the instantiated object
		/// instead.
		/// </summary>
		[ComponentNotToGet]
		public UIListItemContainer container = null;
		/// <summary>
		/// The state last passed to SetInfo. Lookups such as FindSubButtonByState and
		/// SetPressedButtonByState compare it by reference.
		/// </summary>
		public InfoButtonState state { get; protected set; }

		public int Index
		{
			// Position in the scroll list, or -1 while the row belongs to no list.
			get { return container != null && container.GetScrollList() != null ? container.Index : -1; }
		}

		public IgGUIInputHelper Button { get { return button; } }
		public SimpleSprite Green { get { return green; } }
		public bool isVisible
		{
			get { return Util.IsActiveSafe(button.gameObject) && button.renderer != null  && button.renderer.enabled;}
		}

		private System.Action<InfoButton> onClick = null;

		/// <summary>
		/// Pressed look of the row, used as the selection highlight by SetStoredButton.
		/// </summary>
		public bool Tap { get { return button.Tap; } set { button.Tap = value; } }

		/// <summary>
		/// Returns null, without hooking anything, when Initialization fails on the new object.
		/// Otherwise the row starts unpressed and clicks go to _onClick with this row as argument.
		/// </summary>
		public UIListItemContainer Create(GameObject prefab, System.Action<InfoButton> _onClick)
		{
			GameObject go = Util.InstantiateGameObject(prefab);
			if (!Initialization(go))
				return null;
			button.Clicked += OnClick;
			button.Tap = false;
			onClick = _onClick;
			// Must be read after Initialization has filled the green field, and before any
			// SetGreen call collapses it.
			greenHeight = green.height;
			container = go.GetComponentIfExist<UIListItemContainer>();
			return container;
		}

		private void OnClick()
		{
			if (onClick != null)
				onClick(this);
		}

		/// <summary>
		/// Collapses the bar to zero height instead of deactivating it, so the layout keeps its
		/// place.
		/// </summary>
		protected void SetGreen(bool hide)
		{
			if (hide)
				green.SetSize(green.width, 0);
			else
				green.SetSize(green.width, greenHeight);
		}

		/// <summary>
		/// 0 shows the empty cap, 1 an up arrow, and -1 reuses the "up" sprite mirrored vertically
		/// as a down arrow. Other values leave the cap unchanged. UpdateUVs is needed after
		/// changing mirrorY so the flip shows.
		/// </summary>
		protected void SetArrowCap(int s)
		{
			switch(s)
			{
			case 0: // empty
				arrowcap.SetState("empty");
				break;
			case 1: // up
				arrowcap.SetState("up");
				arrowcap.mirrorY = false;
				arrowcap.UpdateUVs();
				break;
			case -1: // down
				arrowcap.SetState("up");
				arrowcap.mirrorY = true;
				arrowcap.UpdateUVs();
				break;
			}
		}
	}

	/// <summary>
	/// Top-level row for one InfoTypeButtonState. Its sub-rows are separate list items inserted
	/// right after it in the same scroll list and tracked in buttons.
	/// </summary>
	[ComponentsAllToGet]
	public class InfoTypeButton : InfoButton
	{
		private List<InfoSkillButton> buttons = null;
		public bool isShowSubButtons { get; private set; }
		private UnityEngine.GameObject  prefabSubButton = null;
		private System.Action<InfoButton> onClickSubButton = null;

		/// <summary>
		/// Renders the new state, then rebuilds the sub-rows if they were open, because the new
		/// state may have different elements.
		/// </summary>
		public void SetInfo(InfoTypeButtonState newState, UnityEngine.GameObject _prefab, System.Action<InfoButton> _onClick)
		{
			state = newState;
			icon.SetupIcon(newState.GetIconTag());
			text.Localize(state.tag);
			SetArrowCap(newState.arrowCap);
			SetGreen(newState.hideGreen);
			count.Text = newState.count;
			count_up.Text = newState.countUp;
			corner.SetState(newState.countElements != 0 ? "enabled" : "disabled");

			bool saveShow = isShowSubButtons; // hide and show repeatedly, because items may have changed

			if (saveShow)
				HideSubButtons();

			// Cleared before showing again so the early return in ShowSubButtons does not skip the
			// rebuild.
			isShowSubButtons = false;
			prefabSubButton = _prefab;
			onClickSubButton = _onClick;

			if (saveShow)
				ShowSubButtons();
		}

		/// <summary>
		/// Does nothing when the state has no elements or the rows are already open. New sub-rows
		/// go in at the parent index + 1, which then moves on. For example, with the parent at 3
		/// and three elements, the sub-rows end up at 4, 5 and 6, in element order. The list is not
		/// repositioned here; OnButtonClick and SetInfoButtons do that when the item count changed.
		/// </summary>
		public void ShowSubButtons()
		{
			List<InfoSkillButtonState> inputStates =
				(state as InfoTypeButtonState).elements;
			if (inputStates == null || inputStates.Count == 0)
				return;

			if (isShowSubButtons)
				return;

			isShowSubButtons = true;
			UIScrollList list = container.GetScrollList();
			int index = Index;

			if (buttons == null)
				buttons = new List<InfoSkillButton>();

			// resize sub button list
			if (buttons.Count > inputStates.Count)
			{
				// remove
				for (int i = buttons.Count - 1; i >= inputStates.Count; i--)
				{
					InfoSkillButton button = buttons[i];
					buttons.RemoveAt(i);
					list.RemoveItem(button.container, false);
					IgGUIManager.i.DestroyGameObject(button.container.gameObject);
				}
			}
			else // buttons.Count < inputStates.Count
			{
				// add
				for (int i = buttons.Count; i < inputStates.Count; i++)
				{
					InfoSkillButton button = new InfoSkillButton();
					UIListItemContainer instance = button.Create(prefabSubButton, onClickSubButton);
					list.InsertItem(instance, index + 1);
					index++;
					buttons.Add(button);
				}
			}

			// setup sub buttons states
			for (int i = 0; i < buttons.Count; i++)
				buttons[i].SetInfo(inputStates[i]);
		}

		/// <summary>
		/// Removes the sub-rows from the scroll list in reverse order, destroys their objects and
		/// empties the list, so the next ShowSubButtons creates them anew.
		/// </summary>
		public void HideSubButtons()
		{
			if (buttons == null || buttons.Count == 0)
				return;

			if (!isShowSubButtons)
				return;

			isShowSubButtons = false;
			UIScrollList list = container.GetScrollList();
			for (int i = buttons.Count - 1; i >= 0; i--)
			{
				InfoSkillButton button =  buttons[i];
				list.RemoveItem(button.container, false);
				IgGUIManager.i.DestroyGameObject(button.container.gameObject);
			}
			buttons.Clear();
		}

		/// <summary>
		/// Reference match among this row's sub-rows; a null argument, which is what "as
		/// InfoSkillButton" yields for a type row, gives false.
		/// </summary>
		public bool ContainsSubButton(InfoSkillButton b)
		{
			if (buttons == null || b == null)
				return false;

			for (int i = 0; i < buttons.Count; i++)
				if (buttons[i] == b)
					return true;

			return false;
		}

		/// <summary>
		/// Returns the first sub-row whose state id matches.
		/// </summary>
		public InfoSkillButton FindSubButtonById(string findId)
		{
			if (buttons == null || findId == null)
				return null;

			for (int i = 0; i < buttons.Count; i++)
				if (buttons[i].state.id == findId)
					return buttons[i];
	
			return null;
		}

		public InfoSkillButton FindSubButtonByState(InfoButtonState findState)
		{
			if (buttons == null || findState == null)
				return null;

			for (int i = 0; i < buttons.Count; i++)
				if (buttons[i].state == findState)
					return buttons[i];
					
			return null;
		}
	}

	/// <summary>
	/// Row for one InfoSkillButtonState, shown under an expanded type row.
	/// </summary>
	[ComponentsAllToGet]
	public class InfoSkillButton : InfoButton
	{
		/// <summary>
		/// Example: count 5 and count_up 7 show "5" and "7" with the green bar and an up arrow,
		/// while 7 and 5 give a down arrow. Equal values or a null count_up hide the bar and the
		/// arrow. A 0 and 1 pair, used for a property gained at the next level, shows both texts
		/// empty but keeps the bar with an up arrow.
		/// </summary>
		public void SetInfo(InfoSkillButtonState newState)
		{
			state = newState;
			// A zero count is shown as empty text, just like a missing one.
			if (newState.count != null && newState.count != 0)
				count.Text = newState.count.Value.ToString();
			else
				count.Text = string.Empty;

			if (newState.count_up != null)
			{
				if (newState.count == null || newState.count != 0 || newState.count_up != 1)
					count_up.Text = newState.count_up.Value.ToString();
				else
					count_up.Text = string.Empty;
			}
			else
				count_up.Text = string.Empty;

			// The arrow compares the two values only when the bar is shown, so the equal case
			// never reaches the down arrow.
			bool hideGreen = newState.count_up == null ||(newState.count == newState.count_up);
			SetGreen(hideGreen);
			if (hideGreen || newState.count == null)
				SetArrowCap(0);
			else
				SetArrowCap(newState.count.Value >= newState.count_up.Value ? -1 : 1);

			text.Localize(newState.tag);
			icon.SetupIcon(newState.GetIconTag());
		}
	}

	/// <summary>
	/// Common data for type and skill states. canUpgrade is false while both levels are 0, the
	/// default when levels were never calculated.
	/// </summary>
	public abstract class InfoButtonState
	{
		public IgLocalizationTag tag { get; protected set; }
		public string id { get; protected set; }
		public int maxLevel { get; protected set; }
		public int curLevel { get; protected set; }
		public bool canUpgrade { get { return curLevel < maxLevel; } }

		public abstract string GetIconTag();
		public abstract string GetDesc(IgUnit unit);
		/// <summary>
		/// In levels upgrade mode no state shows the upgrade icon.
		/// </summary>
		public virtual bool ShowIconInfo()
		{
			if (IgUnitUpgradeHelper.levelsUpgradeMode)
				return false;
			else
				return true;
		}
		public virtual bool ShowBigBackground()
		{
			return false;
		}
	}

	/// <summary>
	/// Computed once in its constructor from the unit, the upgrade helper and the next-level
	/// upgrades; the fields have private setters and are read by InfoTypeButton.SetInfo.
	/// </summary>
	public class InfoTypeButtonState : InfoButtonState
	{
		public InfoButtonType type { get; private set; }
		public int arrowCap { get; private set; }
		public bool hideGreen { get; private set; }
		/// <summary>
		/// Display strings for the main number and the value after the next upgrade; empty when
		/// nothing is shown.
		/// </summary>
		public string count { get; private set; }
		public string countUp { get; private set; }
		/// <summary>
		/// Set only for EFFECT rows built from a combat effect; null otherwise.
		/// </summary>
		public IgCombat.SkillEffect effect { get; private set; }

		/// <summary>
		/// Filled only for DAMAGE, SA and SB when the matching skill exists; otherwise null, so
		/// countElements is 0 and the row cannot expand.
		/// </summary>
		public List<InfoSkillButtonState> elements { get; private set; }
		public int countElements { get { return elements != null ? elements.Count : 0; } }

		public InfoTypeButtonState(IgUnit unit, IgUnitUpgradeHelper helper, IgUnitUpgrades nextUpgrades, InfoButtonType t, string _id, bool inGame)
		{
			Init(unit, helper, nextUpgrades, t, _id, null, inGame);
		}

		/// <summary>
		/// Takes its id from the effect's skill id, so GetTextTag and GetIconTag produce tags for
		/// that effect.
		/// </summary>
		public InfoTypeButtonState(IgUnit unit, IgUnitUpgradeHelper helper, IgUnitUpgrades nextUpgrades, InfoButtonType t, IgCombat.SkillEffect _effect, bool inGame)
		{
			Init(unit, helper, nextUpgrades, t, _effect.skill.id, _effect, inGame);
		}

		/// <summary>
		/// Order matters: CreateElements must run before SetCount because it returns damageUpgrade,
		/// which SetCount needs for DAMAGE, and SetLevels needs the elements it produced.
		/// </summary>
		void Init(IgUnit unit, IgUnitUpgradeHelper helper, IgUnitUpgrades nextUpgrades, InfoButtonType t, string _id, IgCombat.SkillEffect _effect, bool inGame)
		{
			id = _id;
			effect = _effect;
			type = t;
			this.tag = GetTextTag(t, unit, id);
			CalculateLevels(unit, helper, t, inGame);
			int? damageUpgrade = null;
			if (type == InfoButtonType.DAMAGE
				|| type == InfoButtonType.SA
				|| type == InfoButtonType.SB)
			{
				IgSkill skill = unit.parms.primary;
				if (type == InfoButtonType.SA)
					skill = unit.parms.secondaryA;
				if (type == InfoButtonType.SB)
					skill = unit.parms.secondaryB;
				if (skill != null)
				{
					elements = CreateElements(unit, helper, nextUpgrades, skill, inGame, false, this, out damageUpgrade);
					SetLevels(unit, helper, skill, inGame);
				}
			}
			SetCount(unit, helper, type, id, inGame, damageUpgrade);
		}

		/// <summary>
		/// Skill rows take the skill's own name tag and effects a NAME_EFFECT_ tag; every other
		/// type uses NAME_ plus its enum name.
		/// </summary>
		public static IgLocalizationTag GetTextTag(InfoButtonType t, IgUnit unit, string id)
		{
			switch (t)
			{
				case InfoButtonType.DAMAGE:
					return IgSkillDescription.GetSkillNameTag(unit.parms.primary);
				case InfoButtonType.SA:
					return IgSkillDescription.GetSkillNameTag(unit.parms.secondaryA);
				case InfoButtonType.SB:
					return IgSkillDescription.GetSkillNameTag(unit.parms.secondaryB);
				case InfoButtonType.EFFECT:
					return IgUnitInfo.GetButtonNameEffectTag(id);
			}
			return IgUnitInfo.GetButtonNameTag(t.ToString());
		}

		/// <summary>
		/// Levels are filled only out of game, for an allied bought unit with a helper and a type
		/// that maps to a ParamType. Otherwise both stay 0 and canUpgrade is false.
		/// </summary>
		private void CalculateLevels(IgUnit unit, IgUnitUpgradeHelper helper, InfoButtonType t, bool inGame)
		{
			maxLevel = curLevel = 0;
			if (helper == null)
				return;
			
			bool ally = IgDatabase.IsUnitAlly(unit.statId);
			bool bought = IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId);
			if (inGame || !ally || !bought)
				return;
			
			IgUnitUpgrades.ParamType paramType = IgUnitInfo.ButtonTypeToParamType(t);
			if (paramType != IgUnitUpgrades.ParamType.None)
			{
				curLevel = helper.GetParamUpgradeLevel(paramType);
				maxLevel = helper.GetParamUpgradeMaxLevel(paramType);
			}
		}

		/// <summary>
		/// purchase is the base or maximum value and param is either the current value (in game,
		/// enemy, or not bought) or the upgrade bonus (owned, out of game). For an owned unit out
		/// of game, health 20 with bonus 5 gives count "20", countUp "25", the green bar and an up
		/// arrow. In game, AP 3 of 5 shows "3 / 5".
		/// </summary>
		private void SetCount(IgUnit unit, IgUnitUpgradeHelper helper, InfoButtonType t, string id, bool inGame, int? damageUpgrade)
		{
			bool ally = IgDatabase.IsUnitAlly(unit.statId);
			bool bought = IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId);
			int param = 0;
			int purchase = 0;
			// used in InfoButtonType.SA, InfoButtonType.SB
			IgUnitUpgrades.ParamType paramType;
			int upgrade_max;
			switch (t)
			{
				case InfoButtonType.AP:
					if (inGame || !ally || !bought)
						param = unit.ap;
					else
					{
						if (helper != null && helper.IsParamUpgadable(IgUnitUpgrades.ParamType.Ap))
							param = helper.GetPrimaryBonus(IgUnitUpgrades.ParamType.Ap);
						else
							param = 0;
					}
					purchase = unit.maxAp;
					break;
				case InfoButtonType.ARMOR:
					if (inGame || !ally || !bought)
						param = unit.actualArmor;
					else
					{
						if (helper != null && helper.IsParamUpgadable(IgUnitUpgrades.ParamType.Armor))
							param = helper.GetPrimaryBonus(IgUnitUpgrades.ParamType.Armor);
						else
							param = 0;
					}
					purchase = unit.maxArmor;
					break;
				case InfoButtonType.DAMAGE:
					// A primary skill with no target damage leaves the DAMAGE row without numbers.
					if (unit.parms.primary == null || unit.parms.primary.actualTargetDamage == 0)
					{
						HideGreenAndCount();
						return;
					}
					purchase = unit.parms.primary.actualTargetDamage;
					if (Mathf.Abs(purchase) > miracle_constant)
					{
						HideGreenAndCount();
						return;
					}
					if (inGame || !ally || !bought)
						param = purchase;
					else
					{
						// The bonus is the next-level damage minus the current one, e.g. 10 now
						// and 12 next gives param 2.
						if (helper != null && helper.IsParamUpgadable(IgUnitUpgrades.ParamType.Damage)
						    && damageUpgrade != null && damageUpgrade > purchase)
							param = damageUpgrade.Value - purchase;
						else
							param = 0;
					}
					break;
				case InfoButtonType.HEALTH:
					if (inGame || !ally || !bought)
						param = unit.health;
					else
					{
						if (helper != null && helper.IsParamUpgadable(IgUnitUpgrades.ParamType.Health))
							param = helper.GetPrimaryBonus(IgUnitUpgrades.ParamType.Health);
						else
							param = 0;
					}
					purchase = unit.maxHealth;
					break;
				case InfoButtonType.MOVECOST:
					// Stationary units and units with zero move cost show 0.
					purchase = unit.moveCost != 0 && !unit.parms.raw.stationary ? unit.moveCost : 0;
					if (inGame || !ally || !bought)
						param = purchase;
					else
						param = 0;
					if (Mathf.Abs(purchase) > miracle_constant)
					{
						HideGreenAndCount();
						count = "-";
						return;
					}
					break;
				case InfoButtonType.RANGE:
					purchase = unit.parms.primary.range;
					if (inGame || !ally || !bought)
						param = purchase;
					else
						param = 0;
					break;
				case InfoButtonType.SA:
				case InfoButtonType.SB:
					// SA and SB show levels instead of values, and only for an owned unit out of
					// game with a helper.
					if (inGame || !ally || !bought || helper == null)
					{
						HideGreenAndCount();
						return;
					}
					// SA and SB map to distinct ParamType values through these casts; the same
					// values are passed to the helper's level queries below.
					paramType = (t == InfoButtonType.SA) ? (IgUnitUpgrades.ParamType)(-2) : (IgUnitUpgrades.ParamType)(-3);
					purchase = helper.GetParamUpgradeLevel(paramType);
					upgrade_max = helper.GetParamUpgradeMaxLevel(paramType);
					// At the maximum level the row shows no numbers.
					if (purchase == upgrade_max)
					{
						HideGreenAndCount();
						return;
					}
					param = helper.IsParamUpgadable(paramType) ? 1 : 0;
					// Shown 1-based: level 0 of 3 gives count "1" and, when upgradable, countUp
					// "2".
					purchase++;
					break;
				// EFFECT, EQUIPMENT and DEAD rows show no numbers.
				default:
					HideGreenAndCount();
					return;
			}
			// Without upgrade data the row shows only the plain value; AP, ARMOR and HEALTH in
			// game also show the current value before the maximum.
			if (inGame || !ally || !bought)
			{
				countUp = string.Empty;
				hideGreen = true;
				arrowCap = 0;
				if (t == InfoButtonType.DAMAGE
					|| t == InfoButtonType.MOVECOST
					|| t == InfoButtonType.RANGE
					|| !inGame)
					count =  purchase.ToString();
				else
					count =  param.ToString() + " / " + purchase.ToString();
			}
			else
			{
				count = purchase.ToString();
				// Only a nonzero bonus shows a second value, and its sign picks the arrow
				// direction.
				countUp = (param != 0 ? (purchase + param).ToString() : string.Empty);
				hideGreen = param == 0;
				if (param == 0)
					arrowCap = 0;
				else
					arrowCap = param > 0 ? 1 : -1;
			}
		}

		private void HideGreenAndCount()
		{
			hideGreen = true;
			arrowCap = 0;
			countUp = string.Empty;
			count = string.Empty;
		}

		/// <summary>
		/// Public form used when collecting localization tags: it treats the skill as non-primary
		/// and sets no parent.
		/// </summary>
		public static List<InfoSkillButtonState> CreateElements(IgUnit unit, IgUnitUpgradeHelper helper, IgUnitUpgrades nextUpgrades, IgSkill skill, bool inGame)
		{
			int? unused;
			return CreateElements(unit, helper, nextUpgrades, skill, inGame, true, null, out unused);
		}

		/// <summary>
		/// Builds one sub-row state per child skill and per notable property of the skill, each
		/// pairing the current value with the next-level value when that differs. The results are
		/// sorted by InfoButtonSkill. For the primary skill the damageUpgrade output carries the
		/// next target damage, which the DAMAGE row shows instead of a sub-row.
		/// </summary>
		private static List<InfoSkillButtonState> CreateElements(IgUnit unit, IgUnitUpgradeHelper helper, IgUnitUpgrades nextUpgrades,
		                                         IgSkill skill, bool inGame, bool nonPrimary, InfoTypeButtonState parent, out int? damageUpgrade)
		{
			// With no unit, as when collecting localization tags, the skill is treated as allied
			// and bought.
			bool ally = unit == null || IgDatabase.IsUnitAlly(unit.statId);
			bool bought = unit == null || IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId);
		
			damageUpgrade = null;
		
			List<InfoSkillButtonState> states = new List<InfoSkillButtonState>();
			// The upgrade category is picked by matching the skill reference to the unit's
			// secondaries; anything else counts as Damage.
			IgUnitUpgrades.ParamType pType = IgUnitUpgrades.ParamType.Damage;
			if (unit != null)
			{
				if (unit.parms.secondaryA == skill)
					pType = IgUnitUpgrades.ParamType.SecondaryA;
				if (unit.parms.secondaryB == skill)
					pType = IgUnitUpgrades.ParamType.SecondaryB;
			}

			// Child skills come from onAttack, or from onKill only when onAttack is null.
			IgSkill[] childs = skill.onAttack != null ? skill.onAttack : skill.onKill;
			if (childs != null)
			{
				for (int i = 0; i < childs.Length; i++)
				{
					IgSkill child = childs[i];
					if (child.isBlocked || child.raw.blockUnitInfoSkill)
						continue;
					int? next_level = null;
					int? next_level_damage = null;
					
				// skill improvements
					if (!inGame)
						if (ally)
							if (bought && helper != null)
							{
								int cur_ch_level = helper.GetSecondaryUpgradeLevel(child.id);
								int max_ch_level = helper.GetSecondaryUpgradeMaxLevel(child.id);
								if (cur_ch_level < max_ch_level)
								{
									next_level = cur_ch_level + 1;
									if (helper.IsParamUpgadable(pType))
										next_level_damage = next_level + 1;
								}
							}
					InfoSkillButtonState addState =
						new InfoSkillButtonState(GetButtonNameTag(child.id), InfoButtonSkill.S_CHILDSKILL, child.id,
					                         next_level, next_level_damage, child.isContinuous, parent);
					states.Add(addState);
				}
			}

			// A fresh copy of the skill with the next-level upgrades applied. It exists only out
			// of game for an owned, allied unit whose category is upgradable, and every section
			// below compares against it.
			IgSkill nextSkill =
				!inGame && ally && helper != null && helper.IsParamUpgadable(pType) 
					&& bought && nextUpgrades != null && unit != null
						? IgSkill.CreateSkill(skill.raw, skill.type, skill.parent, skill.owner, false) : null;
			if (nextSkill != null)
			{
				IgUnitParams.UpdateSkill(nextSkill, nextUpgrades, unit.parms.specialUpgrades);
			}
			
			// When the skill drops an object with an onActivate skill, the damage rows read their
			// values from that skill instead.
			IgSkill dropObjectNow = skill.dropObject == null || skill.dropObject.onActivate == null
									? null : skill.dropObject.onActivate;
			IgSkill dropObjectNext = nextSkill == null || dropObjectNow == null
					 				? null : nextSkill.dropObject.onActivate;
			
			int? next_level_damage_local = null;
			int? next_level_local = null;
		// Use Cost
			int damage = 0;
			next_level_local = null;
			damage = skill.actualUseCost;
			if (damage != 0)
			{
				if (nextSkill != null)
				{
					next_level_local = nextSkill.actualUseCost;
					if (next_level_local.Value == damage)
						next_level_local = null;
				}
				else
					next_level_local = null;
				// The primary skill gets its own use-cost type, whose description adds ammunition
				// use-cost changes.
				InfoButtonSkill infoSkill = skill.type != IgSkill.Type.Primary ? InfoButtonSkill.S_USECOST : InfoButtonSkill.S_USECOST_PRIMARY;
				states.Add(new InfoSkillButtonState(infoSkill, damage, next_level_local, parent));
			}
			
		// Heal
			damage = skill.actualTargetDamage;
			if (nextSkill != null)
			{
				next_level_local = nextSkill.actualTargetDamage;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			else
				next_level_local = null;
			// Negative target damage means healing; both signs are flipped so -8 now and -10 next
			// show as 8 and 10.
			if (damage < 0 || (next_level_local != null && next_level_local.Value < 0))
			{
				if (next_level_local != null)
					next_level_local = -next_level_local.Value;
				states.Add(new InfoSkillButtonState(InfoButtonSkill.S_HEAL, -damage, next_level_local, parent));
			}
			
		// Target Damage
			IgSkill target_damage_source = dropObjectNow == null ? skill : dropObjectNow;
			IgSkill target_damage_source_next = dropObjectNext == null ? nextSkill : dropObjectNext;
			damage = target_damage_source.actualTargetDamage;
			if (target_damage_source_next != null)
			{
				next_level_local = target_damage_source_next.actualTargetDamage;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			else
				next_level_local = null;
			// Custom zones never get a damage row. For the primary skill, the DAMAGE type row
			// itself shows the number, so no sub-row is added.
			if (target_damage_source.zone != IgSkill.Zone.Custom)
			{
				if (pType != IgUnitUpgrades.ParamType.Damage || nonPrimary)
					if (damage > 0 || (next_level_local != null && next_level_local.Value > 0))
						states.Add(new InfoSkillButtonState(InfoButtonSkill.S_DAMAGE, damage, next_level_local, parent));
			}
			// Only a positive next value is passed back, so a primary without a damage upgrade
			// leaves the DAMAGE row without a second value.
			if (pType == IgUnitUpgrades.ParamType.Damage && !nonPrimary)
				if (next_level_local != null && next_level_local.Value > 0)
					damageUpgrade = next_level_local;
			
		// Splash Damage
			damage = target_damage_source.actualSplashDamage;
			if (target_damage_source_next != null)
			{
				next_level_local = target_damage_source_next.actualSplashDamage;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			// Area zones always get a splash row, even at zero damage. Only Area, Line, Square and
			// Custom zones produce a row; other zones with splash damage add nothing.
			if (damage > 0 || (next_level_local != null && next_level_local.Value > 0) || target_damage_source.zone == IgSkill.Zone.Area)
			{
				IgSkill.Zone zone = target_damage_source.zone;
				InfoSkillButtonState splashDamage = null;
				if (zone == IgSkill.Zone.Area
					|| zone == IgSkill.Zone.Line
					|| zone == IgSkill.Zone.Square
					|| zone == IgSkill.Zone.Custom)
				{
					next_level_damage_local = null;
					// For Area the count is left null so only the next value can show; other zones
					// show their current splash value.
					if (zone != IgSkill.Zone.Area)
						next_level_damage_local = damage;
					string localizationTagString = GetSplashDamageId(zone);
					splashDamage = new InfoSkillButtonState(GetButtonNameTag(localizationTagString), InfoButtonSkill.S_SPLASHDAMAGE, localizationTagString,
					                                        next_level_damage_local, next_level_local, false, parent);
				}
				if (splashDamage != null)
					states.Add(splashDamage);
			}
		// Target Damage Change
			damage = IgSkill.EvaluateSkillExpression(unit != null && unit.parms.primary != null ? unit.parms.primary : skill, skill.targetDamageChange, "target_damage_change");
			if (nextSkill != null)
			{
				next_level_local = IgSkill.EvaluateSkillExpression(unit != null && unit.parms.primary != null ? unit.parms.primary : nextSkill, nextSkill.targetDamageChange, "target_damage_change");
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			if (damage != 0 || (next_level_local != null && next_level_local.Value != 0))
				states.Add(new InfoSkillButtonState(InfoButtonSkill.S_DAMAGECHANGE, damage, next_level_local, parent));

		// Target Damage Use Cost Change
			if (unit != null && unit.parms.primary != null)
			{
				damage = IgSkill.EvaluateSkillExpression(unit.parms.primary, skill.raw.use_cost_change, "use_cost_change");
				if (nextSkill != null)
				{
					next_level_local = IgSkill.EvaluateSkillExpression(unit.parms.primary, nextSkill.raw.use_cost_change, "use_cost_change");
					if (next_level_local.Value == damage)
						next_level_local = null;
				}
				if (damage != 0 || (next_level_local != null && next_level_local.Value != 0))
					states.Add(new InfoSkillButtonState(InfoButtonSkill.S_DAMAGEUSECOSTCHANGE, damage, next_level_local, parent));
			}
			
		// Range
			if (pType != IgUnitUpgrades.ParamType.Damage
				&& skill.zone != IgSkill.Zone.Custom && skill.zone != IgSkill.Zone.Custom_Single)
			{
				damage = skill.range;
				if (nextSkill != null)
				{
					next_level_local = nextSkill.range;
					if (next_level_local.Value == damage)
						next_level_local = null;
				}
				// Ranges at or above the limit get no row.
				if (damage < miracle_constant)
					if (damage > 0 || (next_level_local != null && next_level_local.Value > 0))
						states.Add(new InfoSkillButtonState(InfoButtonSkill.S_RANGE, damage, next_level_local, parent));
			}
			
		// Cooldown
			damage = skill.actualCooldown;
			if (nextSkill != null)
			{
				next_level_local = nextSkill.actualCooldown;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			if (damage > 0 || (next_level_local != null && next_level_local.Value > 0))
				states.Add(new InfoSkillButtonState(InfoButtonSkill.S_COOLDOWN, damage, next_level_local, parent));
			
		// Duration
			damage = skill.limitedDuration;
			if (nextSkill != null)
			{
				next_level_local = nextSkill.limitedDuration;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			if (damage > 0 || (next_level_local != null && next_level_local.Value > 0))
				states.Add(new InfoSkillButtonState(InfoButtonSkill.S_DURATION, damage, next_level_local, parent));
			
		// Ignore Armor
			if (skill.ignore_armor || (nextSkill != null && nextSkill.ignore_armor))
			{
				if ((nextSkill == null && skill.actualTargetDamage != 0) || (nextSkill != null && nextSkill.actualTargetDamage != 0))
				{
					if (!skill.ignore_armor && nextSkill != null && nextSkill.ignore_armor)
						states.Add(new InfoSkillButtonState(InfoButtonSkill.S_IGNOREARMOR, 0, 1, parent));
					else
						states.Add(new InfoSkillButtonState(InfoButtonSkill.S_IGNOREARMOR, null, null, parent));
				}
			}
			
		// Pierce
			damage = skill.pierce;
			if (nextSkill != null)
			{
				next_level_local = nextSkill.pierce;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			// Pierce of 1 or less is not shown.
			if (damage > 1 || (next_level_local != null && next_level_local.Value > 1))
				states.Add(new InfoSkillButtonState(InfoButtonSkill.S_PIERCE, damage, next_level_local, parent));
			
		// Armor Add
			if (damage < 0 || (next_level_local != null && next_level_local.Value < 0))
			{
				if (next_level_local != null)
					next_level_local = -next_level_local.Value;
				damage = -damage;
				states.Add(new InfoSkillButtonState(InfoButtonSkill.S_ARMORADD, damage, next_level_local, parent));
			}
		// Ignore Smoke
			if (skill.targetIgnoreSmoke || (nextSkill != null ? nextSkill.targetIgnoreSmoke : false))
			{
				InfoButtonSkill index = skill.isResurrect ? InfoButtonSkill.S_IGNORESMOKE_RESURRECT : InfoButtonSkill.S_IGNORESMOKE;
				int? one = null, two = null;
				if (!skill.targetIgnoreSmoke && nextSkill != null && nextSkill.targetIgnoreSmoke)
				{
					one = 0;
					two = 1;
				}
				states.Add(new InfoSkillButtonState(index, one, two, parent));
			}
			
		// Move Cost Change
			damage = skill.moveChange;
			if (nextSkill != null)
			{
				next_level_local = nextSkill.moveChange;
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			if (damage != 0 || (next_level_local != null && next_level_local.Value != 0))
			{
				InfoButtonSkill index = InfoButtonSkill.S_MOVECOSTCHANGE;
				int? change_damage = damage;
				// Beyond the limit the row becomes a plain S_TEMPORARILY_IMMOBILE marker with no
				// numbers.
				if (Mathf.Abs(damage) > miracle_constant)
				{
					index = InfoButtonSkill.S_TEMPORARILY_IMMOBILE;
					change_damage = null;
					next_level_local = null;
				}
				states.Add(new InfoSkillButtonState(index, change_damage, next_level_local, parent));
			}
			
		// Ap Change
			IgUnit apTarget = null;
			// Skills that affect their user are evaluated against the unit; all others use a null
			// target and are shown as S_APCHANGE.
			if (skill.IsAffectSelf())
				apTarget = unit;
			// The change to maximum AP is preferred; the change to current AP is used only when
			// the maximum change is zero.
			damage = skill.ApChangeMax(apTarget);
			if (damage == 0)
				damage = skill.ApChangeCurrent(apTarget);
			if(nextSkill != null)
			{
				next_level_local = nextSkill.ApChangeMax(apTarget);
				if (next_level_local.Value == 0)
					next_level_local = nextSkill.ApChangeCurrent(apTarget);
				if (next_level_local.Value == damage)
					next_level_local = null;
			}
			if (damage != 0 || (next_level_local != null && next_level_local.Value != 0))
			{
				int? change_damage = damage;
				InfoButtonSkill index = InfoButtonSkill.S_APCHANGE_SELF;
				if (apTarget == null)
					index = InfoButtonSkill.S_APCHANGE;
				// Only a non-self AP change beyond the limit turns into the number-free stun
				// marker.
				if (index == InfoButtonSkill.S_APCHANGE && Mathf.Abs(damage) > miracle_constant)
				{
					index = InfoButtonSkill.S_APCHANGE_STUN;
					change_damage = null;
					next_level_local = null;
				}
				states.Add(new InfoSkillButtonState(index, change_damage, next_level_local, parent));
			}
			
			// List.Sort is not stable, so several child skills, which share S_CHILDSKILL, may not
			// keep their array order.
			states.Sort((x,y)=>((int)x.type - (int)y.type));
			return states;
		}

		/// <summary>
		/// Gives each element its own upgrade levels, but only out of game for an allied unit whose
		/// skill has a secondary upgrade record; otherwise every element is set to 0/0.
		/// </summary>
		private void SetLevels(IgUnit unit, IgUnitUpgradeHelper helper, IgSkill skill, bool inGame)
		{
			if (unit == null)
			{
				ClearElementsLevels();
				return;
			}
			bool ally = IgDatabase.IsUnitAlly(unit.statId);
			if (inGame || !ally)
			{
				ClearElementsLevels();
				return;
			}
			
			IgDatabase.SecondaryUpgrade su = IgSingletonClassic<IgDatabase>.i.GetSecondaryUpgrade(skill.id);
			if (su == null)
			{
				ClearElementsLevels();
				return;
			}
			for (int i = 0; i < elements.Count; i++)
			{
				IgSkill nsSkill = skill;
				IgDatabase.SecondaryUpgrade nsSu = su;
				// Damage and splash rows read their values from the drop object's activation
				// skill, so their levels come from that skill's upgrade record.
				if (elements[i].type == InfoButtonSkill.S_DAMAGE
					|| elements[i].type == InfoButtonSkill.S_SPLASHDAMAGE)
				{
					if (skill.dropObject != null && skill.dropObject.onActivate != null)
					{
						nsSkill = skill.dropObject.onActivate;
						nsSu = IgSingletonClassic<IgDatabase>.i.GetSecondaryUpgrade(nsSkill.id);
					}
				}
				SetLevelsForElement(elements[i], helper, nsSkill, nsSu);
			}
		}

		/// <summary>
		/// Child skills use their own upgrade levels. Other rows count only the upgrade steps that
		/// change their property: max counts those steps, cur counts those among the first
		/// curSkillUpeL. Example: 4 steps, cooldown changed in steps 0 and 2, current level 2 gives
		/// cur 1 and max 2.
		/// </summary>
		private static void SetLevelsForElement(InfoSkillButtonState element, IgUnitUpgradeHelper helper, IgSkill skill, IgDatabase.SecondaryUpgrade su)
		{
			if (su == null)
			{
				element.SetLevels(0, 0);
				return;
			}
			
			List<IgDatabase.SecondaryUpgrade.Content> contents = su.skillupgrades;
			if (contents == null || helper == null)
			{
				element.SetLevels(0, 0);
				return;
			}
			
			if (element.type == InfoButtonSkill.S_CHILDSKILL)
			{
				element.SetLevels(helper.GetSecondaryUpgradeLevel(element.id),
				                  helper.GetSecondaryUpgradeMaxLevel(element.id));
				return;
			}
			
			int cur = 0;
			int max = 0;
			int curSkillUpeL = helper.GetSecondaryUpgradeLevel(skill.id);
			for (int i = 0; i < contents.Count; i++)
			{
				if (!IsUpgradableProperty(element.type, contents[i]))
					continue;
				max++;
				if (i < curSkillUpeL)
					cur++;
			}
			element.SetLevels(cur, max);
		}

		/// <summary>
		/// Row types not listed here, such as heal or range, never count as upgraded, so their
		/// levels stay 0/0.
		/// </summary>
		private static bool IsUpgradableProperty(InfoButtonSkill t, IgDatabase.SecondaryUpgrade.Content content)
		{
			switch ((InfoButtonSkill)t)
			{
				case InfoButtonSkill.S_USECOST: return content.use_cost != 0;
				case InfoButtonSkill.S_COOLDOWN: return content.cooldown != 0;
				case InfoButtonSkill.S_DURATION: return content.duration != 0;
				case InfoButtonSkill.S_DAMAGE: return content.target_damage != 0;
				case InfoButtonSkill.S_SPLASHDAMAGE: return content.splash_damage != 0;
				case InfoButtonSkill.S_PIERCE: return content.pierce != 0;
				case InfoButtonSkill.S_IGNOREARMOR: return content.ignore_armor;
				case InfoButtonSkill.S_APCHANGE:
				case InfoButtonSkill.S_APCHANGE_SELF:
				case InfoButtonSkill.S_APCHANGE_STUN: 
					return !content.ap_change_current.IsBaseExpression() || !content.ap_change_max.IsBaseExpression();
				case InfoButtonSkill.S_DAMAGECHANGE: return !content.target_damage_change.IsBaseExpression();

			}
			return false;
		}

		private void ClearElementsLevels()
		{
			for (int i = 0; i < elements.Count; i++)
				elements[i].SetLevels(0, 0);
		}

		public InfoSkillButtonState FindElementById(string findId)
		{
			if (elements == null || findId == null)
				return null;
		
			for (int i = 0; i < elements.Count; i++)
				if (elements[i].id == findId)
					return elements[i];
			
			return null;
		}

		/// <summary>
		/// SA and SB use the skill id as icon tag and effects add an EFFECT_ prefix; UNIT and
		/// NUMBER fall through to "EMPTY".
		/// </summary>
		public override string GetIconTag()
		{
			switch (type)
			{
				case InfoButtonType.EQUIPMENT:
				case InfoButtonType.HEALTH:
				case InfoButtonType.ARMOR:
				case InfoButtonType.DAMAGE:
				case InfoButtonType.RANGE:
				case InfoButtonType.AP:
				case InfoButtonType.MOVECOST:
				case InfoButtonType.DEAD:
					return type.ToString();
				case IgUnitInfo.InfoButtonType.SA:
				case IgUnitInfo.InfoButtonType.SB:
					return id;
				case InfoButtonType.EFFECT:
					return "EFFECT_" + id;
			}
			return "EMPTY";
		}

		/// <summary>
		/// Several types add one line per equipped ammunition that changes the stat; ARMOR negates
		/// pierce so a pierce increase reads as an armor loss.
		/// </summary>
		public override string GetDesc(IgUnit unit)
		{
			switch (type)
			{
			case InfoButtonType.DAMAGE:
				return IgSkillDescription.GetSkillDescString(unit.parms.primary)
					+ IgUnitInfo.AdditionalParameterDesc(unit, IgLocTag.DESC_STAT_UP, IgLocTag.DESC_STAT_DOWN,
						(x) => { return IgSkillRawFormatter.EvaluateRawExpression(x.target_damage_change); });
			case InfoButtonType.SA:
				return IgSkillDescription.GetSkillDescString(unit.parms.secondaryA);
			case InfoButtonType.SB:
				return IgSkillDescription.GetSkillDescString(unit.parms.secondaryB);
			case InfoButtonType.EFFECT:
				if (effect == null)
					return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id));
				else
					return IgSkillDescription.GetSkillEffectDescString(effect.skill);
			case InfoButtonType.RANGE:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id))
					+ IgUnitInfo.AdditionalParameterDesc(unit, IgLocTag.DESC_STAT_UP, IgLocTag.DESC_STAT_DOWN,
					    (x) => { return x.range_change; });
			case InfoButtonType.ARMOR:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id))
					+ IgUnitInfo.AdditionalParameterDesc(unit, IgLocTag.DESC_STAT_UP, IgLocTag.DESC_STAT_DOWN,
						(x) => { return -IgSkillRawFormatter.EvaluateRawExpression(x.pierce); });
			case InfoButtonType.EQUIPMENT:
				return string.Empty;
			case InfoButtonType.HEALTH:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id))
					+ IgUnitInfo.AdditionalParameterDesc(unit, IgLocTag.DESC_STAT_UP, IgLocTag.DESC_STAT_DOWN,
						(x) => { return IgSkillRawFormatter.EvaluateRawExpression(x.health_change); });
			case InfoButtonType.AP:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id))
					+ IgUnitInfo.AdditionalParameterDesc(unit, IgLocTag.DESC_STAT_UP, IgLocTag.DESC_STAT_DOWN,
						(x) => { return IgSkillRawFormatter.EvaluateRawExpression(x.ap_change_max); });
			default:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id));
			}
		}

		public override bool ShowIconInfo()
		{
			if (!base.ShowIconInfo())
				return false;
			if (type == InfoButtonType.EQUIPMENT)
				return false;
			return true;
		}

		/// <summary>
		/// Equipment uses the big background to leave room for the equipment card list.
		/// </summary>
		public override bool ShowBigBackground()
		{
			return type == InfoButtonType.EQUIPMENT;
		}
	}

	/// <summary>
	/// State for one sub-row. count and count_up are public nullable fields read directly by
	/// InfoSkillButton.SetInfo.
	/// </summary>
	public class InfoSkillButtonState : InfoButtonState
	{
		public InfoButtonSkill type { get; private set; }
		public InfoTypeButtonState parentButton { get; private set; }
		public int? count = null, count_up = null;
		public bool effectIcon { get; private set; }

		/// <summary>
		/// Used where the id and tag differ from the enum name: child skills take the child's id,
		/// splash rows a zone-specific id.
		/// </summary>
		public InfoSkillButtonState(IgLocalizationTag _tag, InfoButtonSkill _type, string _id, int? _count, int? _count_up, bool _icon, InfoTypeButtonState parent)
		{
			id = _id;
			tag = _tag;
			type = _type;
			count = _count;
			count_up = _count_up;
			effectIcon = _icon;
			parentButton = parent;
		}

		/// <summary>
		/// The id is the enum name and the tag NAME_ plus that name, e.g. S_COOLDOWN gives
		/// NAME_S_COOLDOWN.
		/// </summary>
		public InfoSkillButtonState(InfoButtonSkill _type, int? _count, int? _count_up, InfoTypeButtonState parent)
		{
			id = _type.ToString();
			tag = GetButtonNameTag(id);
			type = _type;
			count = _count;
			count_up = _count_up;
			effectIcon = false;
			parentButton = parent;
		}

		/// <summary>
		/// Set after construction by InfoTypeButtonState.SetLevels, since levels need the skill's
		/// upgrade record.
		/// </summary>
		public void SetLevels(int cur, int max)
		{
			curLevel = cur;
			maxLevel = max;
		}

		/// <summary>
		/// Only child-skill rows have an icon; all other rows return "EMPTY".
		/// </summary>
		public override string GetIconTag()
		{
			switch (type)
			{
			case InfoButtonSkill.S_CHILDSKILL:
				if (effectIcon)
					return "EFFECT_" + id;
				return id;
			}
			return "EMPTY";
		}

		public override string GetDesc(IgUnit unit)
		{
			switch(type)
			{
			case InfoButtonSkill.S_CHILDSKILL:
				// The child skill is looked up on the current unit; when it is not found the plain
				// DESC_ string is used.
				IgSkill skill = FindChildSkillById(unit, id);
				if (skill != null)
					return IgSkillDescription.GetSkillDescString(skill);
				else
					return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id));
			case InfoButtonSkill.S_USECOST_PRIMARY:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id))
					+ IgUnitInfo.AdditionalParameterDesc(unit, IgLocTag.DESC_STAT_UP, IgLocTag.DESC_STAT_DOWN,
						(x) => { return IgSkillRawFormatter.EvaluateRawExpression(x.use_cost_change); });
			default:
				return IgSingletonClassic<IgLocalization>.i.GetString(IgUnitInfo.GetButtonDescTag(id));
			}
		}
	}

	/// <summary>
	/// One label and signed value pair for the upgrade preview; an empty tag gives empty text,
	/// which is how padding entries clear the labels.
	/// </summary>
	class UpgradeCharactersticsInfo{
		public IgLocalizationTag tag;
		public string value;
		
		public UpgradeCharactersticsInfo(IgLocalizationTag tag, string value)
		{
			this.tag = tag;
			this.value = value;
		}
		
		public string text{get{return tag.IsEmpty()?string.Empty:IgSingletonClassic<IgLocalization>.i.GetString(tag);}}
	}
	#endregion

	#region static functions
	/// <summary>
	/// Each function turns an upgrade step into a preview entry, or null when the step leaves that
	/// value unchanged.
	/// </summary>
	private static System.Func<IgDatabase.SecondaryUpgrade.Content, string, UpgradeCharactersticsInfo>[] addPlusCharacterFunctions = new System.Func<IgDatabase.SecondaryUpgrade.Content, string,UpgradeCharactersticsInfo>[]{};

	/// <summary>
	/// The first entry with a given tag wins; later entries with the same tag are skipped.
	/// </summary>
	private static void AddPlusCharacterAll(List<UpgradeCharactersticsInfo> info, IgDatabase.SecondaryUpgrade.Content cont, string idCont)
	{
		foreach (var func in addPlusCharacterFunctions)
		{
			UpgradeCharactersticsInfo add = func(cont, idCont);
			if (add == null)
				continue;
			if (info.Any((i)=>{return i.tag == add.tag;}))
				continue;
			info.Add(add);
		}
	}

	/// <summary>
	/// With real content a zero value returns null. With null content, as used when collecting
	/// localization tags, the entry always exists with an empty value string.
	/// </summary>
	private static System.Func<IgDatabase.SecondaryUpgrade.Content, string, UpgradeCharactersticsInfo> MakePlusCharacter(System.Func<IgDatabase.SecondaryUpgrade.Content, string, int> func, string tag)
	{
		return (cont, id)=>{
			int param = 0;
			if (cont != null)
			{
				param = func(cont, id);
				if (param == 0)
					return null;
			}
			return new UpgradeCharactersticsInfo(GetButtonNameTag(tag), PlusSgn(param));
		};
	}

	/// <summary>
	/// Count of listed type groups, the length of the buttons array and of each state list.
	/// </summary>
	public static readonly int ibtMax = (int)InfoButtonType.NUMBER;

	/// <summary>
	/// Types without an upgrade category map to None, which makes GetUpgradePrice return null.
	/// </summary>
	public static IgUnitUpgrades.ParamType ButtonTypeToParamType(InfoButtonType t)
	{
		switch (t)
		{
		case InfoButtonType.AP:
			return IgUnitUpgrades.ParamType.Ap;
		case InfoButtonType.ARMOR:
			return IgUnitUpgrades.ParamType.Armor;
		case InfoButtonType.DAMAGE:
			return IgUnitUpgrades.ParamType.Damage;
		case InfoButtonType.HEALTH:
			return IgUnitUpgrades.ParamType.Health;
		case InfoButtonType.SA:
			return IgUnitUpgrades.ParamType.SecondaryA;
		case InfoButtonType.SB:
			return IgUnitUpgrades.ParamType.SecondaryB;
		}
		return IgUnitUpgrades.ParamType.None;
	}

	static IgLocalizationTag confirmGemsTag = IgLocTag.GUI_GEMS_CONFIRMINFO;
	static IgLocalizationTag upgradeTag = IgLocTag.GUI_UPGRADE;
	static IgLocalizationTag hireTag = IgLocTag.GUI_HIRE;

	/// <summary>
	/// Case-insensitive substring test, so the keys "health,sb" block both HEALTH and SB. A key
	/// that is part of a longer listed name also matches.
	/// </summary>
	private static bool CheckKey(string keys, string key)
	{
		if (string.IsNullOrEmpty(keys) || string.IsNullOrEmpty(key))
			return false;
		return keys.ToUpper().Contains(key.ToUpper());
	}

	/// <summary>
	/// Clones the current upgrades and upgrades the clone through a throwaway helper: every
	/// category at once, or one unit level in levels mode. CreateElements compares against the
	/// result. Non-allies and units without upgrades get IgUnitUpgrades.zero.
	/// </summary>
	private static IgUnitUpgrades MakeNextUpgrades(IgUnit unit)
	{
		if (!IgDatabase.IsUnitAlly(unit.statId))
			return IgUnitUpgrades.zero;
		IgUnitUpgrades current = unit.GetUpgrades();
		if (current == null)
			return IgUnitUpgrades.zero;
		IgUnitUpgrades next = current.Clone();
		IgUnitUpgradeHelper nextHelper = new IgUnitUpgradeHelper(unit.parms.raw, next);
		if (IgUnitUpgradeHelper.levelsUpgradeMode)
			nextHelper.UpgradeUnitLevel();
		else
			nextHelper.UpgradeAll();
		return next;
	}

	#endregion

	#region Functions
	public void SetNoMoneyMessage(IgNoMoneyMessage m) {message = m;}

	/// <summary>
	/// External unit button, pressed while the unit overview is shown and released when an info row
	/// is selected.
	/// </summary>
	public IgGUIInputHelper unitButton { get; set; }

	/// <summary>
	/// One list per InfoButtonType index, each matching allStates at the same index row by row.
	/// </summary>
	private List<InfoTypeButton>[] buttons = null;
	/// <summary>
	/// Called by OnUnitUpgradeCoroutine after the rows are rebuilt and before they fade back in.
	/// </summary>
	public System.Action onUnitUpgrade = null;

	private string storedUnitId { get { return storedDesc == null ? null : storedDesc.statId; } }
	/// <summary>
	/// The selected row, either a type row or a sub-row; null while the unit overview is shown.
	/// </summary>
	private IgUnitInfo.InfoButton storedButton = null;
	private IgUnit storedUnit = null;
	/// <summary>
	/// Clone of the shown unit's description, compared in Show to tell a repeat request for the
	/// same unit.
	/// </summary>
	private IgUnitDesc storedDesc = null;
	/// <summary>
	/// Built anew on each Show; the price, upgrade preview and upgrade actions all read it.
	/// </summary>
	private IgUnitUpgradeHelper storedUpgradeHelper = null;
	private bool storedInGame = false;
	public bool isUpgradeButtonVisible { get; private set;} 

	bool wasStarted = false;

	void Start()
	{
		// Guards against running the setup twice, which would subscribe the upgrade click a second
		// time.
		if (wasStarted)
			return;
		wasStarted = true;
		IgGUIManager.i.AddScroll(scrollList);
		button_upgrade.Clicked += OnUpgradeButtonClick;
		desc_text.SetString("1/br 2/br 3/br"); // 3 strings - 3 strings
		IsShow = false;
		// Starts hidden; the panels stay off until Show.
		Hide(true);
	}

	/// <summary>
	/// Shows the unit's own name and description, or the dead text in game. Clears the row
	/// selection and presses the external unit button.
	/// </summary>
	private void SetUnitInfo(IgUnit unit, bool inGame, UpdateMode mode)
	{
		IgLocalizationTag tag;
		string desc;
		if (inGame && unit.dead)
		{
			tag = IgLocTag.NAME_DEAD;
			desc = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.DESC_DEAD);
		}
		else
		{
			tag = IgUnit.GetNameTag(unit.statId);
			desc = IgSingletonClassic<IgLocalization>.i.GetString(IgUnit.GetDescriptionTag(unit.statId));
		}
		UpdateInfoPanel(tag, desc, unit, null, inGame, mode);
		SetStoredButton(null);
		// tips
		if (unitButton != null)
			unitButton.Tap = true;
	}

	/// <summary>
	/// Show mode first switches the info panel on. Fade mode passes "not immediate", which delays
	/// the text change by 0.3 s.
	/// </summary>
	private void UpdateInfoPanel(IgLocalizationTag t, string d, IgUnit unit, InfoButtonState b, bool inGame, UpdateMode mode)
	{
		if (mode == UpdateMode.Show)
			IgGUIManager.SetStatePanels(new UIPanel[]{ updateInfoPanel }, true, false);
		UpdateInformationAction(t, b, inGame, d, unit, (mode != UpdateMode.Fade));
	}

	/// <summary>
	/// Returns exactly ibtMax arrays, index i for type i; hidden types get empty arrays, never
	/// null, so later indexing is always valid.
	/// </summary>
	private List<InfoTypeButtonState[]> CreateAllButtonsStates(IgUnit unit, IgUnitUpgradeHelper helper, bool inGame)
	{
		List<InfoTypeButtonState[]> allStates = new List<InfoTypeButtonState[]>(ibtMax);
		// Next-level upgrades are only built out of game, where upgrade previews are shown.
		IgUnitUpgrades nextUpgrades = inGame ? null : MakeNextUpgrades(unit);
		for (int i = 0; i < ibtMax; i++)
			allStates.Add(GetInfoButtonStates(unit, helper, nextUpgrades, (InfoButtonType)i, inGame));
		return allStates;
	}

	/// <summary>
	/// The first call creates the per-type lists and clears whatever the scroll list held. Types
	/// are resized in index order, with ReassignIndexes after each, so the next type's insert
	/// position read from row indexes is current. Layout is redone only when the item count
	/// changed.
	/// </summary>
	private void SetInfoButtons(List<InfoTypeButtonState[]> states)
	{
		if (buttons == null)
		{
			buttons = new List<InfoTypeButton>[ibtMax];
			for (int i = 0; i < ibtMax; i++)
				buttons[i] = new List<InfoTypeButton>();
			IgGUIManager.i.DestroyListElements(scrollList);
		} 
		
		int prevCount = scrollList.Count;
		for (int i = 0; i < ibtMax; i++)
		{
			ResizeInfoButtonsList(i, states[i]);
			scrollList.ReassignIndexes();
		}

		if (prevCount != scrollList.Count)
		{
			scrollList.RepositionItemsImmediate();
			scrollList.ReScan();
		}
	}

	/// <summary>
	/// dontSerialize is set before Run on every routine started here.
	/// </summary>
	private static void StartRadicalRoutine(System.Collections.IEnumerator func)
	{
		RadicalRoutine r = RadicalRoutine.Create(func);
		r.dontSerialize = true;
		r.Run();
	}

	/// <summary>
	/// Selects the first state of the requested type, or the unit overview for UNIT or an empty
	/// type. Text and price change first; then the row panel fades out, unless force is set, the
	/// rows are rebuilt and the panel fades in. Show passes force on the first display and when the
	/// unit is unchanged.
	/// </summary>
	IEnumerator UpdateInfoButtons(IgUnit unit, IgUnitUpgradeHelper helper, bool inGame, InfoButtonType selection, UpdateMode updateMode, bool force)
	{
		List<InfoTypeButtonState[]> allStates = CreateAllButtonsStates(unit, helper, inGame);
		InfoButtonState selectedState = null;
		// UNIT is -1, so it must be checked before it is used as an index.
		if (selection != InfoButtonType.UNIT && allStates[(int)selection].Length > 0)
			selectedState = allStates[(int)selection][0];

		if (selectedState != null)
			UpdateInformation(unit, selectedState, inGame, updateMode);
		else
			SetUnitInfo(unit, inGame, updateMode);
		UpdatePrice(unit, inGame, updateMode, selectedState);
		UIPanel[] panels = new UIPanel[]{updateButtonsPanel};
		if (!force)
			yield return IgGUIManager.SetStatePanelsCoroutine(panels, false, false, false);
		SetInfoButtons(allStates);
		SetPressedButtonByState(selectedState); // if unit type != buttons type in buttons.
		IgGUIManager.SetStatePanels(panels, false, true);
		yield return IgGUIManager.SetStatePanelsCoroutine(panels, true, false, false);

		if (storedButton != null)
			scrollList.ScrollToItem(storedButton.container, scrollList.positionEaseDuration);
		IgGuideDialog.ShowUnitInfoUpgrade(this);
	}

	/// <summary>
	/// Returns the states one type contributes: empty when the unit data blocks the type, when it
	/// does not apply, or, for dead units, for every type but DEAD. Most types give at most one
	/// state; EFFECT gives one per visible effect.
	/// </summary>
	private static InfoTypeButtonState[] GetInfoButtonStates(IgUnit unit, IgUnitUpgradeHelper helper, IgUnitUpgrades nextUpgrades, InfoButtonType type, bool inGame)
	{
		if (CheckKey(unit.parms.raw.blockUnitInfoTypes, type.ToString()))
			return new InfoTypeButtonState[0];

		if (unit.dead)
		{
			if (type == InfoButtonType.DEAD)
				return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, type.ToString(), inGame)};
			else
				return new InfoTypeButtonState[0];
		}
	
		switch (type)
		{
		case InfoButtonType.HEALTH:
		case InfoButtonType.ARMOR:
		case InfoButtonType.AP:
		case InfoButtonType.MOVECOST:
			return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, type.ToString(), inGame)};
		case InfoButtonType.DAMAGE:
			if (unit.parms.primary == null || (inGame && unit.parms.primary.isBlocked))
				return new InfoTypeButtonState[0];
			return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, type.ToString(), inGame)};
		case InfoButtonType.RANGE:
			if (inGame)
			{
				// In game, RANGE shows when the primary is usable or a usable secondary has
				// range_upgrade. Out of game it only needs a primary.
				if (unit.parms.primary != null && !unit.parms.primary.isBlocked
					|| (unit.parms.secondaryA != null && !unit.parms.secondaryA.isBlocked && unit.parms.secondaryA.raw.range_upgrade)
					|| (unit.parms.secondaryB != null && !unit.parms.secondaryB.isBlocked && unit.parms.secondaryB.raw.range_upgrade))
					return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, type.ToString(), inGame)};
				else
					return new InfoTypeButtonState[0];
			} else
			{
				if (unit.parms.primary == null)
					return new InfoTypeButtonState[0];
				return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, type.ToString(), inGame)};
			}
		case InfoButtonType.SA:
			if (unit.parms.secondaryA == null || (inGame && unit.parms.secondaryA.isBlocked))
				return new InfoTypeButtonState[0];
			return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, unit.parms.secondaryA.id, inGame)};
		case InfoButtonType.SB:
			if (unit.parms.secondaryB == null || (inGame && unit.parms.secondaryB.isBlocked))
				return new InfoTypeButtonState[0];
			return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, unit.parms.secondaryB.id, inGame)};
		case InfoButtonType.EFFECT:
			if (!IgCombat.isInstantiated)
				return new InfoTypeButtonState[0];

			List<IgCombat.SkillEffect> list = IgCombat.i.GetSkillEffects(unit);
			if (list == null || list.Count == 0)
				return new InfoTypeButtonState[0];
			// Effects hidden from unit info are skipped and the array is shrunk to the count kept;
			// 3 effects with one hidden give length 2.
			int bs = 0;
			InfoTypeButtonState[] ret = new InfoTypeButtonState[list.Count];
			for (int i = 0; i < list.Count; i++)
				if (list[i].skill != null && !list[i].skill.raw.blockUnitInfoEffect)
				{
					ret[bs] = new InfoTypeButtonState(unit, helper, nextUpgrades, type, list[i], inGame);
					bs++;
				}
			if (ret.Length > bs)
				System.Array.Resize(ref ret, bs);
			return ret;
		// One EQUIPMENT row when the unit has any bonus ammunition; otherwise the switch falls
		// through to the empty result.
		case InfoButtonType.EQUIPMENT:
			IgDatabase.Ammunition[] ammos = null;
			IgShopInfo.FindBonusAmmunition(unit, true, out ammos);
			if (ammos != null && ammos.Length > 0)
				return new InfoTypeButtonState[]{new InfoTypeButtonState(unit, helper, nextUpgrades, type, type.ToString(), inGame)};
			break;
		}
		return new InfoTypeButtonState[0];
	}

	/// <summary>
	/// Maps the old selected row to its new state by position: a type row takes the state at its
	/// index in the same type. A sub-row takes the parent's new element with the same id, or the
	/// parent state itself. Must run before SetInfoButtons, while the rows still show the old
	/// layout.
	/// </summary>
	private InfoButtonState GetNewPressedButtonState(List<InfoTypeButtonState[]> allStates, InfoButton b)
	{
		if (buttons == null || b == null)
			return null;
		for (int it = 0; it < allStates.Count; it++)
		{
			InfoTypeButtonState[] states = allStates[it];
			List<InfoTypeButton> bl = buttons[it];
			for (int i = 0; i < bl.Count; i++)
			{
				if (b == bl[i])
				{
					if (i >= states.Length)
						return null;
					return states[i];
				}
				if (bl[i].ContainsSubButton(b as InfoSkillButton))
				{
					if (i >= states.Length)
						return null;
					InfoSkillButtonState r = states[i].FindElementById(b.state.id);
					if (r != null)
						return r;
					return states[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Releases the old row unless it is already being destroyed, which is marked by
	/// IgGUIManager.destroyTag. Pressing a new row releases the external unit button.
	/// </summary>
	private void SetStoredButton(InfoButton newButton)
	{
		if (storedButton == newButton)
			return;
		if (storedButton != null)
			if  (storedButton.container != null && storedButton.container.gameObject != null && storedButton.container.gameObject.tag != IgGUIManager.destroyTag)
				storedButton.Tap = false;
		storedButton = newButton;
		if (storedButton != null)
		{
			storedButton.Tap = true;
			if (unitButton != null)
				unitButton.Tap = false;
		}
	}

	/// <summary>
	/// Matches by reference, so it works only after SetInfoButtons has given the rows the same
	/// state objects. When nothing matches, the current selection is left as it is.
	/// </summary>
	private void SetPressedButtonByState(InfoButtonState state)
	{
		if (buttons == null || state == null)
		{
			SetStoredButton(null);
			return;
		}
		
		foreach (List<InfoTypeButton> bl in buttons)
		{
			foreach (InfoTypeButton b in bl)
			{
				if (state == b.state)
				{
					SetStoredButton(b);
					return;
				}
				InfoSkillButton sub = b.FindSubButtonByState(state);
				if (sub != null)
				{
					SetStoredButton(sub);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Removes extra rows of this type from the end, clearing the selection when it sat on one of
	/// them or on its sub-rows. Missing rows are inserted before the first row of the next
	/// non-empty type, or at the end of the list. Every kept row then gets its new state.
	/// </summary>
	private void ResizeInfoButtonsList(int it, InfoTypeButtonState[] states)
	{
		int newCount = states.Length;
		List<InfoTypeButton> bl = buttons[it];
		if (bl.Count > newCount)
		{
			for (int i = bl.Count - 1; i >= newCount; i--)
			{
				InfoTypeButton oldButton = bl[i];
				bl.RemoveAt(i);
				if (storedButton == oldButton || oldButton.ContainsSubButton(storedButton as InfoSkillButton))
					SetStoredButton(null);
				oldButton.HideSubButtons();
				IUIListObject obj = scrollList.GetItem(oldButton.Index);
				scrollList.RemoveItem(obj, false);
				IgGUIManager.i.DestroyGameObject(obj.gameObject);
			}
		}
		if (bl.Count < newCount)
		{
			// Example: if the next type with rows starts at index 4, the new rows go in at 4, 5
			// and so on, ahead of it.
			int daractersticsindex = scrollList.Count;
			for (int i = it + 1; i < buttons.Length; i ++)
			{
				if (buttons[i].Count == 0)
					continue;
				daractersticsindex = buttons[i][0].Index;
				break;
			}
			for (int i = bl.Count; i < newCount; i++)
			{
				InfoTypeButton button = new InfoTypeButton();
				UIListItemContainer instance = button.Create(prefabButtonBig, OnButtonClick);
				bl.Add(button);
				scrollList.InsertItem(instance, daractersticsindex);
				daractersticsindex++;
			}
			scrollList.NeedReScan();
		}
		for (int i = 0; i < newCount; i++)
		{
			InfoTypeButton button = bl[i];
			// SetInfo destroys and rebuilds open sub-rows, so a selection on one of them would
			// point at a destroyed row and is cleared first.
			if (button.ContainsSubButton(storedButton as InfoSkillButton))
				SetStoredButton(null);
			button.SetInfo(states[i], prefabButtonSmall, OnButtonClick);
		}
	}

	private void OnButtonClick(InfoButton button) { OnButtonClick(button, true); }

	/// <summary>
	/// Clicking the selected type row toggles its sub-rows. Any other click selects the row,
	/// expands it if it has elements and showSubButtons is set, collapsing every other row, and
	/// fades in its text and price. The list is repositioned only when the item count changed.
	/// </summary>
	public void OnButtonClick(InfoButton button, bool showSubButtons)
	{
		int prevCount = scrollList.Count;
		if (button == storedButton)
		{
			InfoTypeButton tb = button as InfoTypeButton;
			if (tb != null)
			{
				if (tb.isShowSubButtons)
					tb.HideSubButtons();
				else
				{
					HideMirrors(tb);
					tb.ShowSubButtons();
				}
			}
		} else
		{
			SetStoredButton(button);
			InfoTypeButton tb = storedButton as InfoTypeButton;
			if (tb != null && ((tb.state as InfoTypeButtonState).countElements != 0))
			{
				if (showSubButtons)
				{
					HideMirrors(tb);
					tb.ShowSubButtons();
				}
			}
			UpdateInformation(storedUnit, storedButton.state, storedInGame, UpdateMode.Fade);
			UpdatePrice(storedUnit, storedInGame, UpdateMode.Fade, storedButton.state);
		}
		
		if (prevCount != scrollList.Count)
		{
			scrollList.RepositionItemsImmediate();
			scrollList.NeedReScan();
		}

		ScrollToButton(button);
	}

	/// <summary>
	/// Returns the scroll duration so a caller can wait for the scroll to finish.
	/// </summary>
	public float ScrollToButton(InfoButton button)
	{
		scrollList.ScrollToItem(button.Index, scrollList.positionEaseDuration);
		return scrollList.positionEaseDuration;
	}

	/// <summary>
	/// Collapses every expanded row except exclude, so at most one row stays open.
	/// </summary>
	private void HideMirrors(InfoButton exclude)
	{
		if (buttons == null)
			return;
		for (int i = 0; i < buttons.Length; i++)
			for (int b = 0; b < buttons[i].Count; b++)
			{
				InfoTypeButton button = buttons[i][b];
				if (button != exclude && button.isShowSubButtons)
					button.HideSubButtons();
			}
	}

	/// <summary>
	/// A null state changes nothing; dead units in game always show the DEAD text instead of the
	/// state's own.
	/// </summary>
	private void UpdateInformation(IgUnit unit, InfoButtonState button, bool inGame, UpdateMode mode)
	{
		if (button == null)
			return;
		string desc = string.Empty;
		IgLocalizationTag tag;
		if (inGame && unit.dead)
		{
			tag = GetButtonNameTag(InfoButtonType.DEAD.ToString());
			desc = IgSingletonClassic<IgLocalization>.i.GetString(GetButtonDescTag(InfoButtonType.DEAD.ToString()));
		} else
		{
			tag = button.tag;
			desc = button.GetDesc(unit);
		}
		UpdateInfoPanel(tag, desc, unit, button, inGame, mode);
	}

	/// <summary>
	/// For each ammunition slot type, finds the unit's ammunition and adds one line per skill whose
	/// value is nonzero, picking the up or down tag by sign. Each line holds the ammunition name
	/// and the absolute value; a range_change of -2 gives the down tag with "2".
	/// </summary>
	private static string AdditionalParameterDesc(IgUnit unit, IgLocalizationTag tag_up, IgLocalizationTag tag_down, System.Func<IgDatabase.Skill, int> formater)
	{
		string ret = string.Empty;
		System.Array types = System.Enum.GetValues(typeof(IgDatabase.Ammunition.AmmunitionType));
		if (types == null || types.Length == 0)
			return string.Empty;

		foreach (var y in types)
		{
			IgDatabase.Ammunition am = IgSingletonClassic<IgDatabase>.i.FindAmmunitionById(unit.GetDescAmmunition((IgDatabase.Ammunition.AmmunitionType)(int)y));
			if (am == null || am.skill == null)
				continue;
			foreach (IgDatabase.Skill x in am.skill)
			{
				int param = formater(x);
				if (param == 0)
					continue;
				string chunk = IgSingletonClassic<IgLocalization>.instance.GetString(param > 0 ? tag_up : tag_down);
				chunk = string.Format(chunk, IgSingletonClassic<IgLocalization>.i.GetString(IgDatabase.GetAmmunitionNameTag(am.id)), Mathf.Abs(param).ToString());
				ret += '\n' + chunk;
			}
		}
		return ret;
	}

	/// <summary>
	/// Searches primary, then secondaryA, then secondaryB; inside each, onAttack before onKill. The
	/// first id match wins.
	/// </summary>
	public static IgSkill FindChildSkillById(IgUnit unit, string id)
	{
		if (unit == null || unit.parms == null || string.IsNullOrEmpty(id))
			return null;
		IgSkill skill = null;
		skill = FindChildSkillInSkill(unit.parms.primary, id);
		if (skill != null)
			return skill;
		skill = FindChildSkillInSkill(unit.parms.secondaryA, id);
		if (skill != null)
			return skill;
		skill = FindChildSkillInSkill(unit.parms.secondaryB, id);
		if (skill != null)
			return skill;
		return null;
	}
	private static IgSkill FindChildSkillInSkill(IgSkill parent, string id)
	{
		if (parent == null)
			return null;
		IgSkill skill = null;
		skill = FindSkillInArray(parent.onAttack, id);
		if (skill != null)
			return skill;
		skill = FindSkillInArray(parent.onKill, id);
		if (skill != null)
			return skill;
		return null;
	}
	private static IgSkill FindSkillInArray(IgSkill[] arr, string id)
	{
		if (arr == null || arr.Length == 0)
			return null;
		int i = System.Array.FindIndex(arr, (obj)=>obj.id == id);
		if (i != -1)
			return arr[i];
		return null;
	}

	/// <summary>
	/// Collects every change into one InfoUpdater and applies it at once, at once or after 0.3 s.
	/// notBuyUnit marks an allied unit that has not been bought yet.
	/// </summary>
	private void UpdateInformationAction(IgLocalizationTag t, InfoButtonState b, bool inGame, string d, IgUnit unit, bool immediately)
	{
		IgGUIManager.InfoUpdater iu = new IgGUIManager.InfoUpdater();
		bool notBuyUnit = IgDatabase.IsUnitAlly(unit.statId) && !IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId);
		UpdateDuration(b, iu);
		UpdateLevels(b, inGame, notBuyUnit, iu);
		UpdateIcon(b, inGame, notBuyUnit, iu);
		UpdateUpgradeText(b, inGame, iu);
		iu.AddElement(desc_title, t.tag);
		iu.AddElement(desc_text, d);
		// The big background is used for the unit overview, dead units in game and equipment.
		UpdateBackground(b == null || (inGame && unit.dead) || b.ShowBigBackground(), iu);
		UpdateEquipment(b as InfoTypeButtonState, unit, iu);
		iu.ProcessUpdate(immediately ? 0 : 0.3f);
	}

	private void UpdateDuration(InfoButtonState b, IgGUIManager.InfoUpdater updater)
	{
		bool act = false;
		string count = string.Empty;
		InfoTypeButtonState tbs = b as InfoTypeButtonState;
		if (tbs != null && tbs.type == InfoButtonType.EFFECT)
		{
			IgCombat.SkillEffect e = tbs.effect;
			if (e != null && e.useCount > 0)
			{
				act = true;
				count = e.useCount.ToString();
			}
		}
		updater.AddElement(effect_duration, act);
		updater.AddElement(effect_duration_count, count);
	}

	private void UpdateLevels(InfoButtonState b, bool inGame, bool notBuyUnit, IgGUIManager.InfoUpdater updater)
	{
		string count = string.Empty;
		string capState = @"empty";
		if (!inGame && b != null && b.canUpgrade && !notBuyUnit)
		{
			// Shown 1-based: level 0 of max 3 reads "1 / 4". It is shown only while canUpgrade
			// holds, so at max level the readout is empty.
			count = (b.curLevel + 1).ToString() + " / " + (b.maxLevel + 1).ToString();
			capState = "up";
		}
		updater.AddElement(levels_count, count);
		updater.AddElement(levels_arrowCap, capState);
	}

	private void UpdateIcon(InfoButtonState b, bool inGame, bool notBuyUnit, IgGUIManager.InfoUpdater updater)
	{
		string icon = "EMPTY";
		// A unit that is not bought yet shows CHAR_DEFSTATE instead of the state's icon.
		if (!inGame && b != null && b.ShowIconInfo())
			if (notBuyUnit)
				icon = "CHAR_DEFSTATE";
			else
				icon = b.GetIconTag();
		updater.AddElement(upgradeIcon, icon);
	}

	private void UpdateUpgradeText(InfoButtonState b, bool inGame, IgGUIManager.InfoUpdater updater)
	{
		List<UpgradeCharactersticsInfo> info = new List<UpgradeCharactersticsInfo>();
		InfoTypeButtonState tbs = b as InfoTypeButtonState;
		string countText = string.Empty;
		// Only DAMAGE, SA and SB show the upgrade preview, and only out of game, outside levels
		// mode, while an upgrade is left.
		if (!inGame && !IgUnitUpgradeHelper.levelsUpgradeMode && tbs != null && b.canUpgrade)
		{
			IgUnitUpgrades.ParamType p = ButtonTypeToParamType(tbs.type);
			switch (tbs.type)
			{
			case InfoButtonType.DAMAGE:
			case InfoButtonType.SA:
			case InfoButtonType.SB:
				MakeUpgradeCharactersticsInfo(p, info);
				break;
			}
		}
		updater.AddElement(upgradeValueMain, countText);
		// Padded to two entries so both label and value pairs are rewritten and older text is
		// cleared.
		while (info.Count < 2)
			info.Add(new UpgradeCharactersticsInfo(IgLocalizationTag.empty, string.Empty));
		updater.AddElement(upgradeText0, info[0].text);
		updater.AddElement(upgradeValuePlus0, info[0].value);
		updater.AddElement(upgradeText1, info[1].text);
		updater.AddElement(upgradeValuePlus1, info[1].value);
	}

	/// <summary>
	/// int.MaxValue and 0 give empty text; 3 gives "+3" and -3 gives "-3".
	/// </summary>
	private static string PlusSgn(int param)
	{
		if (param == int.MaxValue)
			return string.Empty;
		if (param > 0)
			return '+' + param.ToString();
		if (param < 0)
			return '-' + (-param).ToString();
		return string.Empty;
	}

	/// <summary>
	/// The step at the current level index is the next step to buy. Linked additional upgrades add
	/// their own next steps, each at its own level. Reads storedUpgradeHelper, so Show must have
	/// run.
	/// </summary>
	private void MakeUpgradeCharactersticsInfo(IgUnitUpgrades.ParamType type, List<UpgradeCharactersticsInfo> info)
	{
		int curLevel = storedUpgradeHelper.GetParamUpgradeLevel(type);
		List<IgDatabase.SecondaryUpgrade.Content> contents = storedUpgradeHelper.GetSecondaryContent(type);
		if (contents == null || curLevel >= contents.Count)
			return;

		IgDatabase.SecondaryUpgrade.Content content = contents[curLevel];
		AddPlusCharacterAll(info, content, string.Empty);

		if (content.additional == null)
			return;
		
		foreach (string s in content.additional)
		{
			// An id in additional is assumed to have an upgrade record, since the result is used
			// without a null check.
			List<IgDatabase.SecondaryUpgrade.Content> addContents = IgDatabase.instance.GetSecondaryUpgrade(s).skillupgrades;
			if (addContents == null)
				continue;
			int addCurLevel = storedUpgradeHelper.GetSecondaryUpgradeLevel(s);
			if (addCurLevel >= addContents.Count)
				continue;
			AddPlusCharacterAll(info, addContents[addCurLevel], s);
		}
	}

	/// <summary>
	/// Returns the hire price for an allied unit not yet bought, unless the team is fixed. An owned
	/// unit gets the upgrade price of the selected category. In game, enemies and a null unit get
	/// null, which hides the button.
	/// </summary>
	private IgCurrencyConverter.Price CheckUpgradeElements(IgUnit unit, bool inGame, InfoButtonState state)
	{
		if (inGame || unit == null  || !IgDatabase.IsUnitAlly(unit.statId))
			return null;
		bool isFixed = IgTeam_Logic.IsFixedTeamMode();
		bool wasBuy = IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId);
		if (!isFixed && !wasBuy)
			return IgCurrencyConverter.GetUnitBuyPrice(unit.statId);
		if (wasBuy)
			return GetUpgradePrice(GetUpgradeType(state));
		return null;
	}

	/// <summary>
	/// Price of the step after the current level; None gives null.
	/// </summary>
	private IgCurrencyConverter.Price GetUpgradePrice(IgUnitUpgrades.ParamType utype)
	{
		if (utype == IgUnitUpgrades.ParamType.None)
			return null;
		return storedUpgradeHelper.GetParamUpgradePrice(utype, storedUpgradeHelper.GetParamUpgradeLevel(utype));
	}

	/// <summary>
	/// The button and price show only for a positive price; the label is upgrade for owned units
	/// and hire otherwise. Fade delays by 0.3 s and fades over 0.3 s; SkipFade fades without delay.
	/// </summary>
	private void UpdatePrice(IgUnit unit, bool inGame, UpdateMode updateMode, InfoButtonState state)
	{
		IgCurrencyConverter.Price _price = CheckUpgradeElements(unit, inGame, state);
		string icon = "EMPTY";
		string count = string.Empty;
		IgLocalizationTag localizationTag = IgLocalizationTag.empty;
		bool isUpgradeButtonVisible = _price != null && _price.price > 0;
		if (isUpgradeButtonVisible)
		{
			icon = IgCurrencyConverter.IconTagByPrice(_price.curr);
			count = _price.price.ToString();
			if (IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId))
				localizationTag = upgradeTag;
			else
				localizationTag = hireTag;
		}

		IgGUIManager.InfoUpdater updater = new IgGUIManager.InfoUpdater();
		updater.AddElement(priceIcon, icon);
		updater.AddElement(priceCount, count);
		this.isUpgradeButtonVisible = isUpgradeButtonVisible;
		updater.AddElement(button_upgrade, isUpgradeButtonVisible);
		updater.AddElement(button_upgrade_text, localizationTag);
		updater.ProcessUpdate(updateMode == UpdateMode.Fade ? 0.3f : 0.0f,
		                      updateMode == UpdateMode.Fade || updateMode == UpdateMode.SkipFade ? 0.3f : 0.0f, false, false);
	}

	/// <summary>
	/// The small background shows the center sprite, the big one hides it.
	/// </summary>
	private void UpdateBackground(bool big, IgGUIManager.InfoUpdater updater)
	{
		updater.AddElement(backCenterSprite.gameObject, !big, false); // make small + and lower
		updater.AddElementResize(backUpSprite, new Vector2(backUpSprite.width, big ? backHeightBig : backHeightSmall), false);
	}

	/// <summary>
	/// Buying has priority while the unit has a positive buy price. Otherwise the selected category
	/// is upgraded, or a unit level in levels mode. A zero price does nothing.
	/// </summary>
	private void OnUpgradeButtonClick()
	{
		if (!IgDatabase.IsUnitAlly(storedUnit.statId) || storedUpgradeHelper == null)
			return;
		IgCurrencyConverter.Price _price = IgCurrencyConverter.GetUnitBuyPrice(storedUnit.statId);
		if (_price.price > 0)
		{
			CurrencyOperations(_price, ()=>BuyUnitAction(_price));
			return;
		}
		IgUnitUpgrades.ParamType utype = GetUpgradeType(storedButton == null ? null : storedButton.state);
		_price = GetUpgradePrice(utype);
		if (_price.price > 0)
		{
			CurrencyOperations(_price, ()=>UpgradeUnitAction(_price, utype));
			return;
		}
	}

	/// <summary>
	/// Levels mode always upgrades whole levels. A sub-row maps to its parent's category; no
	/// selection gives None.
	/// </summary>
	private IgUnitUpgrades.ParamType GetUpgradeType(InfoButtonState state)
	{
		if (IgUnitUpgradeHelper.levelsUpgradeMode)
			return IgUnitUpgrades.ParamType.Level;
		InfoTypeButtonState tstate = state as InfoTypeButtonState;
		if (tstate == null)
		{
			InfoSkillButtonState ststate = state as InfoSkillButtonState;
			if (ststate != null)
				tstate = ststate.parentButton;
		}
		return tstate == null ? IgUnitUpgrades.ParamType.None : ButtonTypeToParamType(tstate.type);
	}

	/// <summary>
	/// Lacking currency hides the bottom panels and shows the no-money message, which can open the
	/// currency panel when in-app purchases are on. Gems need a confirmation first; any other
	/// currency runs onDone at once. Each close path shows the panels again.
	/// </summary>
	private void CurrencyOperations(IgCurrencyConverter.Price _price, System.Action onDone)
	{
		if (!IgCurrencyConverter.CheckCurrency(_price))
		{
			DownPanelsSwitch(false);
			if (IgMainMenu_Logic_MoneyGemsPanel.isInstantiated && IgCurrencyConverter.enabledInApps)
				message.ShowMessage(_price.curr, ()=>{
					IgMainMenu_Logic_MoneyGemsPanel.i.OnCurrencyClick(_price.curr);
					IsShow = false;
				}, true, ()=>DownPanelsSwitch(true), true);
			else
				message.ShowMessage(_price.curr, null, true, ()=>DownPanelsSwitch(true), true);
			return;
		}
		if (_price.curr == IgCurrency.Gems)
		{
			DownPanelsSwitch(false);
			message.ShowMessage(confirmGemsTag, ()=>{onDone();DownPanelsSwitch(true);},
								true, ()=>DownPanelsSwitch(true), true);
		}
		else
			onDone();
	}

	private void DownPanelsSwitch(bool _show)
	{
		UIPanel[] buttonPanelArray = new UIPanel[]{downPanel, button_upgrade_panel};
		// Hiding passes a null unit, and CheckUpgradeElements returns null for it, which hides the
		// price and button while the message is open.
		UpdatePrice(_show ? storedUnit : null, storedInGame,
		      _show ? UpdateMode.SkipFade : UpdateMode.Fade,
		      storedButton == null ? null : storedButton.state);
		IgGUIManager.SetStatePanels(buttonPanelArray, _show, false);
	}

	/// <summary>
	/// A failed purchase in the profile stops here. Otherwise the coroutine spends the currency,
	/// fires the purchase event and saves the profile, one frame apart, then rebuilds the panel.
	/// </summary>
	private void BuyUnitAction(IgCurrencyConverter.Price _price)
	{
		if (!IgSingletonClassic<IgPlayerProfile>.i.BuyUnit(storedUnit.statId))
			return; // error!
		// The id and price are captured in locals so the callbacks report the unit bought now,
		// whatever the stored fields hold later.
		string unitStatId = storedUnit.statId;
		IgUnit unit = storedUnit;
		IgUnitUpgradeHelper helper = storedUpgradeHelper;
		bool inGame = storedInGame;
		StartRadicalRoutine(OnUnitUpgradeCoroutine(unit, helper, inGame,
		    ()=>
		{
			IgCurrencyConverter.SpentCurrency(_price, IgReasonForSpending.PurchaseUnit);
		},
		    ()=>
		{
			IgGameEvent.UnitPurchase ev = new IgGameEvent.UnitPurchase();
			ev.unit = unitStatId;
			ev.price = _price;
			IgGameEventDispatcher.Fire(ev);
		},
		    ()=>{IgSingletonClassic<IgPlayerProfile>.i.Save();}
		));
	}

	private void UpgradeUnitAction(IgCurrencyConverter.Price _price, IgUnitUpgrades.ParamType ptype)
	{
		if (ptype == IgUnitUpgrades.ParamType.Level)
		{
			if (!storedUpgradeHelper.UpgradeUnitLevel())
				return; // error!
		} else
		{
			if (!storedUpgradeHelper.ParamUpgrade(ptype))
				return; // error!
		}
		// Read after the upgrade, so the event and statistics report the new level.
		int newlevel = storedUpgradeHelper.GetParamUpgradeLevel(ptype);
		string unitStatId = storedUnit.statId;
		int unitUpgradeCap = storedUnit.GetUpgrades().UnitUpgradeCap;
		IgUnit unit = storedUnit;
		IgUnitUpgradeHelper helper = storedUpgradeHelper;
		bool inGame = storedInGame;
		StartRadicalRoutine(OnUnitUpgradeCoroutine(unit, helper, inGame,
		       ()=>
		{
			IgCurrencyConverter.SpentCurrency(_price, IgReasonForSpending.UpgradeUnit);
		},
		       ()=>
		{
			IgGameEvent.UnitUpgrade ev = new IgGameEvent.UnitUpgrade();
			ev.unit = unitStatId;
			ev.price = _price;
			ev.what = ptype.ToString();
			ev.level = newlevel;
			IgGameEventDispatcher.Fire(ev);
		},
		       ()=>
		{
			IgStatistics.UpgradeUnit(unitStatId, ptype.ToString(), newlevel, unitUpgradeCap, _price);
		},
		       ()=>{IgSingletonClassic<IgPlayerProfile>.i.Save();}
		));
	}

	/// <summary>
	/// Locks input, runs each action a frame apart, and rebuilds the unit's parameters. The
	/// selection is then mapped to the new states, text, price and rows are refreshed,
	/// onUnitUpgrade runs, and the rows fade back in before input is unlocked.
	/// </summary>
	private System.Collections.IEnumerator OnUnitUpgradeCoroutine(IgUnit unit, IgUnitUpgradeHelper helper, bool inGame, params System.Action[] act)
	{
		if (UIManager.IsInstantiated)
			UIManager.instance.LockInput(this);
		yield return null; // what if upgrade cheapest spell?
		yield return null;
		if (act != null)
		{
			foreach (var i in act)
			{
				if (i == null)
					continue;
				i();
				yield return null;
			}
		}
		// Ammunition is removed before the parameters are recomputed and applied again afterwards,
		// so its bonuses are not counted twice.
		storedUnit.RemoveAmmunition();
		storedUnit.UpdateParams();
		storedUnit.ApplyAmmunition();
		yield return null; // what if upgrade cheapest spell?
		// The new states are built before the rows change, so GetNewPressedButtonState can still
		// read the old row layout.
		List<InfoTypeButtonState[]> allStates = CreateAllButtonsStates(unit, helper, inGame);
		InfoButtonState selectedState = GetNewPressedButtonState(allStates, storedButton);
		yield return null;
		if (selectedState != null)
			UpdateInformation(unit, selectedState, inGame, UpdateMode.Fade);
		else
			SetUnitInfo(unit, inGame, UpdateMode.Fade);
		UpdatePrice(unit, inGame, UpdateMode.Fade, selectedState);
		UIPanel[] panels = new UIPanel[]{updateButtonsPanel};
		yield return IgGUIManager.SetStatePanelsCoroutine(panels, false, false, false);
		SetInfoButtons(allStates);
		SetPressedButtonByState(selectedState);
		IgGUIManager.SetStatePanel(updateButtonsPanel, false, true);
		yield return null;
		yield return null; // delay (hide panel + player spawn + panel with activation helper (body edit))
		if (onUnitUpgrade != null)
			onUnitUpgrade();
		yield return null; // coach can create new sample where need upgrade
		yield return IgGUIManager.SetStatePanelsCoroutine(panels, true, false, false);
		if (UIManager.IsInstantiated)
			UIManager.instance.UnlockInput(this);
	}

	/// <summary>
	/// Tags are upper-cased: "health" gives NAME_HEALTH.
	/// </summary>
	private static IgLocalizationTag GetButtonNameTag(string name)
	{
		return new IgLocalizationTag("NAME_"+name.ToUpper());
	}

	public static IgLocalizationTag GetButtonNameEffectTag(string id)
	{
		return new IgLocalizationTag("NAME_EFFECT_"+id.ToUpper());
	}

	public static IgLocalizationTag GetButtonDescTag(string name)
	{
		return new IgLocalizationTag("DESC_"+name.ToUpper());
	}

	/// <summary>
	/// Zones that get a splash row get a zone-specific id, e.g. Line gives
	/// S_SPLASHDAMAGE_ZONE_LINE; other zones use the plain S_SPLASHDAMAGE.
	/// </summary>
	public static string GetSplashDamageId(IgSkill.Zone zone)
	{
		if (zone == IgSkill.Zone.Area
			|| zone == IgSkill.Zone.Line
			|| zone == IgSkill.Zone.Custom || zone == IgSkill.Zone.Square)
			return InfoButtonSkill.S_SPLASHDAMAGE.ToString() + "_ZONE_" + zone.ToString().ToUpper();
		return InfoButtonSkill.S_SPLASHDAMAGE.ToString();
	}

	/// <summary>
	/// Reports every localization tag the panel may show, with the text component it appears in, by
	/// walking each listed unit both in and out of game and every skill that needs effect tags.
	/// Nested enumerators are yielded as they are; yields nothing unless usedUnits is set.
	/// </summary>
	[LocalizationTag]
	IEnumerator LocalizationTags()
	{
		if (LocalizationTag.usedUnits == null)
			yield break;

		yield return new IgLocalizationTagInfo(IgLocTag.NAME_DEAD, desc_title);
		yield return new IgLocalizationTagInfo(IgLocTag.DESC_DEAD);
		yield return new IgLocalizationTagInfo(GetButtonNameTag(InfoButtonType.DEAD.ToString()), desc_title);
		yield return new IgLocalizationTagInfo(GetButtonDescTag(InfoButtonType.DEAD.ToString()));

		yield return new IgLocalizationTagInfo(upgradeTag, button_upgrade_text);
		yield return new IgLocalizationTagInfo(hireTag, button_upgrade_text);

		// Throwaway rows are initialized straight from the prefabs so their text components can be
		// named as tag targets; nothing is instantiated.
		InfoTypeButton bigButton = new InfoTypeButton();
		bigButton.Initialization(prefabButtonBig);
		InfoSkillButton smallButton = new InfoSkillButton();
		smallButton.Initialization(prefabButtonSmall);

		foreach (var statId in LocalizationTag.usedUnits)
		{
			IgUnit u = IgUnit.CreateTempUnit(statId, null);
			yield return new IgLocalizationTagInfo(IgUnit.GetNameTag(statId), desc_title);
			yield return new IgLocalizationTagInfo(IgUnit.GetDescriptionTag(statId));
			yield return GetUnitLocalizationTags(u, false, bigButton, smallButton);
			yield return GetUnitLocalizationTags(u, true, bigButton, smallButton);
			// Each temporary unit is destroyed before the next one is created.
			Util.DestroyImmediateSafe(u.gameObject);
		}

		foreach (var skill in IgDatabase.instance.Skills())
		{
			if (!IgDatabase.instance.SkillNeedEffectTags(skill))
				continue;
			IgSkill skillInst = IgSkill.CreateSkill(skill, IgSkill.Type.World, null, null, false);
			skillInst.CalculateParametersFull();
			yield return GetButtonNameEffectTag(skill.id);
			yield return IgSkillDescription.GetEffectLocalizationTag(skillInst);
		}
		foreach (var func in addPlusCharacterFunctions)
		{
			UpgradeCharactersticsInfo add = func(null, null);
			if (add == null || add.tag.IsEmpty())
				continue;
			yield return new IgLocalizationTagInfo(add.tag, upgradeText0);
			yield return new IgLocalizationTagInfo(add.tag, upgradeText1);	
		}
	}

	/// <summary>
	/// Uses no helper and no next-level upgrades, so no levels or upgrade numbers are involved;
	/// only the tags matter.
	/// </summary>
	private IEnumerator GetUnitLocalizationTags(IgUnit u, bool inGame, InfoTypeButton bigButton, InfoSkillButton smallButton)
	{
		for (int i = 0; i < ibtMax; i++)
		{
			InfoTypeButtonState[] states = GetInfoButtonStates(u, null, null, (InfoButtonType)i, inGame);
			if (states == null)
				continue;
			foreach (InfoTypeButtonState state in states)
			{
				InfoButtonType btnType = (InfoButtonType)i;
				IgLocalizationTag tag = state.tag;
				yield return new IgLocalizationTagInfo(tag, bigButton.text);
				yield return new IgLocalizationTagInfo(tag, desc_title);
				if (btnType == InfoButtonType.RANGE)
				{
					// The RANGE description also gets one format table per weapon source that
					// changes range.
					IgLocalizationTag mainTag = GetButtonDescTag(state.id);
					yield return new IgLocalizationTagInfo(mainTag);
					IgDatabase.AmmunitionSource[] asos = IgDatabase.instance.FindAmmunitionSourcesToUnit(u.statId, IgDatabase.Ammunition.AmmunitionType.WEAPON);
					if (asos != null)
					{
						foreach (IgDatabase.AmmunitionSource ams in asos)
						{
							System.Collections.Hashtable mainHashtable = MakeAmmunitionRangeParameters(ams.id, mainTag.tag);
							if (mainHashtable != null)
								yield return new IgLocalizationTagInfo(mainTag, IgLocalizationTagMode.FormatTable, mainHashtable);
						}
					}
				} else
				{
					switch (btnType)
					{
					case InfoButtonType.DAMAGE:
						yield return GetSkillLocalizationTags(u, u.parms.primary, smallButton);
						break;
					case InfoButtonType.SA:
						yield return GetSkillLocalizationTags(u, u.parms.secondaryA, smallButton);
						break;
					case InfoButtonType.SB:
						yield return GetSkillLocalizationTags(u, u.parms.secondaryB, smallButton);
						break;
					default:
						yield return new IgLocalizationTagInfo(GetButtonDescTag(state.id));
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Recurses into child skills, so a child's own sub-rows are also reported.
	/// </summary>
	private static IEnumerator GetSkillLocalizationTags(IgUnit u, IgSkill skill, InfoSkillButton smallButton)
	{
		List<InfoSkillButtonState> tempSubButtons = InfoTypeButtonState.CreateElements(u, null, null, skill, false);
		foreach (InfoSkillButtonState state in tempSubButtons)
		{
			InfoButtonSkill btnType = (InfoButtonSkill)state.type;
			IgLocalizationTag tag = state.tag;
			yield return new IgLocalizationTagInfo(tag);
			// The splash tag is formatted with the owning skill's name tag as argument 0.
			if (btnType == InfoButtonSkill.S_SPLASHDAMAGE)
				yield return new IgLocalizationTagInfo(tag, IgLocalizationTagMode.FormatTable, new System.Collections.Hashtable { { "0", IgSkillDescription.GetSkillNameTag(skill).tag } });
			else
				yield return new IgLocalizationTagInfo(tag, smallButton.text);
			if (btnType == InfoButtonSkill.S_CHILDSKILL)
			{
				IgSkill child = FindChildSkillInSkill(skill, state.id);
				yield return GetSkillLocalizationTags(u, child, smallButton);
			} else
			{
				switch (btnType)
				{
				case InfoButtonSkill.S_USECOST:
				case InfoButtonSkill.S_USECOST_PRIMARY:
				case InfoButtonSkill.S_DAMAGECHANGE:
				case InfoButtonSkill.S_HEAL:
				case InfoButtonSkill.S_DAMAGE:
				case InfoButtonSkill.S_SPLASHDAMAGE:
				case InfoButtonSkill.S_RANGE:
				case InfoButtonSkill.S_COOLDOWN:
				case InfoButtonSkill.S_DURATION:
				case InfoButtonSkill.S_IGNOREARMOR:
				case InfoButtonSkill.S_PIERCE:
				case InfoButtonSkill.S_ARMORADD:
				case InfoButtonSkill.S_IGNORESMOKE:
				case InfoButtonSkill.S_IGNORESMOKE_RESURRECT:
				case InfoButtonSkill.S_DAMAGEUSECOSTCHANGE:
				case InfoButtonSkill.S_MOVECOSTCHANGE:
				case InfoButtonSkill.S_TEMPORARILY_IMMOBILE:
				case InfoButtonSkill.S_APCHANGE:
				case InfoButtonSkill.S_APCHANGE_SELF:
				case InfoButtonSkill.S_APCHANGE_STUN:
					yield return new IgLocalizationTagInfo(GetButtonDescTag(state.id), smallButton.text);
					break;
				default:
					yield return new IgLocalizationTagInfo(GetButtonDescTag(state.id));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds a format table for the range description: format "{0}" plus one line "{n}" per
	/// ammunition skill with a positive range_change. Two such skills give "{0}\n{1}\n{2}", with
	/// entries "1" and "2" using the up tag. Internal ammunition, or none with a range gain, gives
	/// null.
	/// </summary>
	private static System.Collections.Hashtable MakeAmmunitionRangeParameters(string id, string mainTag)
	{
		IgDatabase.Ammunition am = IgDatabase.instance.FindAmmunitionById(id);
		if (am == null || am.internal_use)
			return null;
		if (am.skill == null)
			return null;
		string format = "{0}";
		int args = 0;
		System.Collections.Hashtable ht = new System.Collections.Hashtable();
		foreach (IgDatabase.Skill skill in am.skill)
		{
			if (skill.range_change <= 0)
				continue;
			args++;
			format += ('\n' + ('{' + args.ToString() + '}'));
			System.Collections.Hashtable loc = new System.Collections.Hashtable();
			loc["f"] = IgLocTag.DESC_STAT_UP.tag;
			loc["0"] = IgDatabase.GetAmmunitionNameTag(am.id).tag;
			loc["1"] = '"' + skill.range_change.ToString() + '"';
			ht[args.ToString()] = loc;
		}
		if (args == 0)
			return null;
		ht["f"] = '"' + format + '"';
		ht["0"] = mainTag;
		return ht;
	}

	public void Hide(bool immediate)
	{
		IsShow = false;
		IgGUIManager.SetStatePanels(generalPanels, false, immediate);
	}

	public bool IsShow { get; private set; }

	/// <summary>
	/// True only out of game for an allied, bought unit that missions do not block, and only if the
	/// helper reports an upgrade left.
	/// </summary>
	public bool IsCurrentUnitUpgradable()
	{
		if (storedInGame || storedUnit == null || storedUpgradeHelper == null || !IgDatabase.IsUnitAlly(storedUnitId))
			return false;
		if (!IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(storedUnitId))
			return false;
		if (IgSingletonClassic<IgPlayerProfile>.i.IsUnitBlockedByMissions(storedUnitId))
			return false;
		return storedUpgradeHelper.IsUpgradable();
	}


	/// <summary>
	/// Show is the first display and also switches the info panel on. Fade delays changes by 0.3 s.
	/// SkipFade is used only for the price, which fades without delay. Immediately applies at once.
	/// </summary>
	private enum UpdateMode
	{
		Show,
		Immediately,
		Fade,
		SkipFade,
	}

	/// <summary>
	/// First row of the type, or null when the type has no rows or the index is out of range.
	/// </summary>
	public IgUnitInfo.InfoButton FindInfoButton(IgUnitInfo.InfoButtonType t)
	{
		int i = (int)t;
		if (buttons == null || buttons.Length <= i || i < 0)
			return null;
		if (buttons[i].Count == 0)
			return null;
		return buttons[i][0];
	}

	/// <summary>
	/// A selected sub-row gives its parent's type; no selection, or a row that cannot be traced,
	/// gives UNIT.
	/// </summary>
	public IgUnitInfo.InfoButtonType GetPreferedSelection()
	{
		if (buttons == null || buttons.Length == 0)
			return IgUnitInfo.InfoButtonType.UNIT;
		if (storedButton == null)
			return IgUnitInfo.InfoButtonType.UNIT;
		var ty = storedButton.state as IgUnitInfo.InfoTypeButtonState;
		if (ty != null)
			return ty.type;
		var st = storedButton.state as IgUnitInfo.InfoSkillButtonState;
		if (st == null)
			return IgUnitInfo.InfoButtonType.UNIT;
		for (int i = 0; i < buttons.Length; i++)
		{
			if (buttons[i] == null || buttons[i].Count == 0)
				continue;
			List<InfoTypeButton> bl = buttons[i];
			for (int b = 0; b < bl.Count; b++)
				if (bl[b].ContainsSubButton(storedButton as IgUnitInfo.InfoSkillButton))
					return (bl[b].state as IgUnitInfo.InfoTypeButtonState).type;
		}
		return IgUnitInfo.InfoButtonType.UNIT;
	}

	/// <summary>
	/// Skips the rebuild when the same unit, compared by description, is already shown in the same
	/// mode with the requested selection. Otherwise it stores the unit, builds a new helper and
	/// rebuilds. unit must not be null, since its parms are read to build the helper.
	/// </summary>
	public void Show(IgUnit unit, InfoButtonType selection, bool inGame)
	{
		bool wasShow = IsShow;
		IgUnitDesc desc = (unit == null) ? null : unit.CloneDesc();
		bool same = unit != null && IgUnitDesc.Compare(desc, storedDesc, true);
		if (wasShow)
		{
			if (same && inGame == storedInGame)
			{
				if (storedButton == null && selection == IgUnitInfo.InfoButtonType.UNIT)
					return;
				InfoTypeButtonState tstate = storedButton == null ? null : storedButton.state as InfoTypeButtonState;
				if (tstate != null && tstate.type == selection)
					return;
			}
		}
		IsShow = true;
		storedUnit = unit;
		storedDesc = desc;
		storedUpgradeHelper = new IgUnitUpgradeHelper(unit.parms.raw, unit.GetUpgrades());
		storedInGame = inGame;
		if (!wasShow)
			IgGUIManager.SetStatePanels(generalPanels, true, false);
		// A repeat on a shown panel fades; force is set on the first display and for the same
		// unit, skipping the wait for the rows to fade out.
		StartRadicalRoutine(UpdateInfoButtons(storedUnit, storedUpgradeHelper, storedInGame, selection, (wasShow ? UpdateMode.Fade : UpdateMode.Show), (wasShow ? same : true)));
	}

	#endregion

	#region Equipment

	/// <summary>
	/// One entry per card in equipScroll, in the same order.
	/// </summary>
	readonly List<UnitInfoNewEquipment> equipList = new List<UnitInfoNewEquipment>();

	private class UnitInfoNewEquipment{
		public IgAutoSetupIcon[] bonusIcons;
		public SpriteText[] bonusText;
		public IgAutoSetupIcon typeIcon;

		/// <summary>
		/// Looks up child components by name: "_typeIcon" and "0" to size-1 for the bonus icons and
		/// texts. Returns the card's list container.
		/// </summary>
		public UIListItemContainer Initial(GameObject go, int size)
		{
			bonusIcons = new IgAutoSetupIcon[size];
			bonusText = new SpriteText[size];
			typeIcon = IgGUIManager.GetComponent<IgAutoSetupIcon>(go, "_typeIcon");
			for (int i = 0; i < size; i++)
			{
				bonusIcons[i] = IgGUIManager.GetComponent<IgAutoSetupIcon>(go, i.ToString());
				bonusText[i] = IgGUIManager.GetComponent<SpriteText>(go, i.ToString());
			}
			return IgGUIManager.GetComponent<UIListItemContainer>(go);
		}
	}
	
	/// <summary>
	/// The cards are built in a deferred action, after the updater activates equipScroll.
	/// </summary>
	private void UpdateEquipment(InfoTypeButtonState bt, IgUnit unit, IgGUIManager.InfoUpdater updater)
	{
		if (bt == null || bt.type != InfoButtonType.EQUIPMENT)
		{
			updater.AddActivator(equipScroll.gameObject, false);
		} else
		{
			IgDatabase.Ammunition[] ammos = null;
			IgShopInfo.FindBonusAmmunition(unit, false, out ammos);
			updater.AddActivator(equipScroll.gameObject, true);
			updater.AddAction(equipScroll.gameObject, ()=>{UpdateEquipmentImpl(ammos);}, null);
		}
	}
	
	/// <summary>
	/// Grows or shrinks the cards to one per ammunition, removing from the end. A single card is
	/// centered with end spacing: a viewable height of 200 and a card of 60 give 100 - 30 = 70.
	/// Each card gets its bonuses and type icon and fades in, then the whole list fades in.
	/// </summary>
	private void UpdateEquipmentImpl(IgDatabase.Ammunition[] ammos)
	{
		int newCount = ammos != null ? ammos.Length : 0;
		int count = newCount;
		
		if (count > equipList.Count)
		{
			for (int i = equipList.Count; i < count; i++)
			{
				GameObject newbie = Radical.AddChild(equipScroll.gameObject, equipPrefab.transform);
				UnitInfoNewEquipment e = new UnitInfoNewEquipment();
				// Each card gets four bonus slots.
				equipScroll.AddItem(e.Initial(newbie, 4));
				equipList.Add(e);
			}
			equipScroll.ReScan();
		}
		if (count < equipList.Count)
		{
			for (int i = equipList.Count - 1; i >= count; i--)
			{
				GameObject go = equipScroll.GetItem(i).gameObject;
				equipList.RemoveAt(i);
				equipScroll.RemoveItem(i, false);
				IgGUIManager.i.DestroyGameObject(go);
			}
		}
		if (newCount == 0)
			return;
		if (newCount == 1)
		{
			float centerY = equipScroll.viewableArea.y / 2;
			equipScroll.SetupExtraEndSpacing(centerY - (equipScroll.GetItem(0) as UIListItemContainer).height / 2);
		}
		else
			equipScroll.SetupExtraEndSpacing(0);
		
		equipScroll.RepositionItems();
		for (int i = 0; i < newCount; i++)
		{
			IgShopInfo.GetBonusElementsDelegate del = (out IgAutoSetupIcon[] bi, out SpriteText[] bt)=>
			{
				bi = equipList[i].bonusIcons;
				bt = equipList[i].bonusText;
			};
			IgGUIManager.InfoUpdater iu = new IgGUIManager.InfoUpdater();
			IgShopInfo.SetupBonus(iu, ammos[i], del, true);
			equipList[i].typeIcon.SetupAmmunitionIcon(ammos[i].type);
			iu.UpdateImmediately(false);
			iu.Fade();
		}
		IgGUIManager.InfoUpdater iui = new IgGUIManager.InfoUpdater();
		iui.AddElement(equipScroll.gameObject, true);
		iui.Fade();
	}

	#endregion
}
