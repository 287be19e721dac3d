/*
 * Runs the end-of-mission screen for a victory, defeat, surrender or restart. OnBringIn picks the
 * result and ShowMissionEndMenu fills in the title, hints, reward, chests and challenge buttons,
 * and may first show a winshot picture. After that, the animationPart stage counter drives
 * everything. Invoke chains and LateUpdate count the money lines one at a time, then the new chest
 * moves into a slot or is lost, then the challenge progress bar appears. Each Continue call, from
 * backButton or the background, skips the running stage or moves to the next one. Close then
 * dismisses the panel, shows advertising and calls PostMission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Close fetches a UIPanel from this GameObject, so the component must sit on the panel that it
/// dismisses.
/// </summary>
public class IgMissionEndMenu : MonoBehaviour
{
	/// <summary>
	/// parentPanels and smallSizePanels are shown and hidden together. When parentPanels finish
	/// showing, their callback starts the counting (CalcAll) or, on restart, calls Continue.
	/// </summary>
	public UIPanel[] parentPanels;
	public UIPanel[] smallSizePanels;
	public IgSimpleSpriteResizer backsprite;

	public UIPanel backButtonPanel;
	public IgGUIInputHelper backButton;

	public SimpleSprite packIconLeft;
	public SimpleSprite packIconRight;

	public UIPanel chestPanel;
	public SimpleSprite chest0;
	public SimpleSprite chest1;
	public SimpleSprite chest2;

	public SimpleSprite newChest;
	public GameObject reward_place;
	public SimpleSprite reward_icon;
	public UIPanel reward_animation;

	public UIPanel moveChestAnimation;
	public UIPanel loseChestAnimation;

	public UIPanel victory_elements;
	public UIPanel defeat_elements;
	/// <summary>
	/// These panels hold the money lines. They stay hidden on restart and are hidden again when the
	/// progress bar takes over.
	/// </summary>
	public UIPanel[] missionEndPanels;
	public UIPanel winshot_elements;
	public SpriteText allLoot;
	public SpriteText bonus;
	public SpriteText total;
	public SpriteText modif;
	public IgLocalized specialConditionLabel;
	public SpriteText specialConditionValue;
	public IgAutoSetupIcon modNotDead;
	public IgAutoSetupIcon modNotBlood;
	public IgAutoSetupIcon modSpecialCondition;
	public SpriteText title;
	public SpriteText mission_name;
	public SpriteText loot_type_title;
	[SerializeField] private UIPanel shareButtonPanel;
	[SerializeField] private IgGUIInputHelper shareButton;

	public GameObject hintBackground;
	public GameObject hintText;
	public GameObject hintItems;
	public GameObject hintCharacter;
	public IgAutoSetupIcon hintCharacterIcon;

	/// <summary>
	/// time_to_calculate is the length in seconds of each counting run. delay_to_calculate makes
	/// now_time start negative, and because Interpolate clamps t to zero, the value holds at its
	/// start for that long.
	/// </summary>
	public float time_to_calculate = 3.0f;
	public float delay_to_calculate = 0.5f;
	public float delay_to_begin_calculate = 1.5f;
	public float delay_to_move_chest = 1.0f;

	/// <summary>
	/// The stage counter: -1 before the first show, 1 while money counts, 2 when money is done and
	/// the chest move is pending, 3 when the chest animation is running or on restart, 4 when the
	/// chest is finished, and 5 once the progress bar is shown.
	/// </summary>
	int animationPart = -1;

	public enum ClickType
	{
		CHALLENGE,
		ACHIEVEMENT
	}

	/// <summary>
	/// Called by a challenge button with the click kind and an id; an empty id means the button
	/// should be deselected.
	/// </summary>
	public delegate void ClickButtonDelegate(ClickType t, string id);

	[Serializable]
	public class ChallengeBtn
	{
		public GameObject obj;

		IgGUIInputHelper btn;
		IgLocalized      loc;
		SpriteText       points;
		SimpleSprite     icon;
		SimpleSprite     diff;

		public ClickButtonDelegate del;

		string id = null;

		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Takes the first IgGUIInputHelper and IgLocalized found under obj. It takes the
		/// SpriteText and SimpleSprite children whose GameObject names match "_points",
		/// "_progress_icon" and "_diff_icon"; if several share a name, the last one wins.
		/// </summary>
		public void Initial()
		{
			btn = obj.GetComponentsInChildren<IgGUIInputHelper>(true)[0];
			// A click on a button that has no id, or that has no delegate yet, is ignored.
			// Otherwise the id is sent only when State equals "untap"; any other state sends an
			// empty id, and ClickFunction then untaps every button.
			btn.Clicked += () =>
			{
				if (string.IsNullOrEmpty(id))
					return;
				if (del == null)
					return;
				del.Invoke(ClickType.CHALLENGE, (btn.State == "untap") ? id : string.Empty);
			};

			var tmp = obj.GetComponentsInChildren<SpriteText>(true);
			for (int i = 0; i < tmp.Length; i++)
				if (tmp[i].gameObject.name == "_points")
					points = tmp[i];

			loc = obj.GetComponentsInChildren<IgLocalized>(true)[0];

			var tmp2 = obj.GetComponentsInChildren<SimpleSprite>(true);
			for (int i = 0; i < tmp2.Length; i++)
				if (tmp2[i].gameObject.name == "_progress_icon")
					icon = tmp2[i];
				else if (tmp2[i].gameObject.name == "_diff_icon")
					diff = tmp2[i];
		}

		/// <summary>
		/// Clears the tap state and fills in the button. The difficulty icon key comes from the
		/// points, so 20 points looks up "CHALLENGE_DIFF_20". A null or empty id blanks the label
		/// and points and hides everything under the button except the button's own renderer.
		/// </summary>
		public void SetInfo(string _id, int _p, bool _complete)
		{
			id = _id;
			btn.Tap = false;
			if (!string.IsNullOrEmpty(id))
			{
				loc.Localize(IgChallengeInfo.IdToName(id));
				points.Text = _p.ToString();
				IgIconsTools.SetupIcon(diff, IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("CHALLENGE_DIFF_" + _p.ToString()));
				IgIconsTools.SetupIcon(icon,
					_complete
					? IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("CHALLENGE_COMPLETE")
					: IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("CHALLENGE_FAILD"));
			}
			else
			{
				loc.LocalizeSpace();
				points.Text = string.Empty;
				btn.gameObject.SetRenderableRecursively(false);

				btn.renderer.enabled = true;
			}
		}

		public void SetTap(bool tap)
		{
			btn.Tap = tap;
		}
	}

	/// <summary>
	/// ShowMissionEndMenu reads challBtns[0], so the inspector must assign at least one entry.
	/// </summary>
	public ChallengeBtn[] challBtns = new ChallengeBtn[0];

	/// <summary>
	/// ShowMissionEndMenu can run before Unity calls Start and then calls Start itself; this flag
	/// keeps the setup from running twice and adding the click handlers twice.
	/// </summary>
	bool wasStarted = false;
	/// <summary>
	/// Set in ShowMissionEndMenu when challenges are enabled and the mission gave challenge points,
	/// or when no mission-changes record exists. It decides whether a restart closes at once and
	/// whether Continue shows the progress bar.
	/// </summary>
	bool wasChallengeComplite = false;

	//------------------------------------------------------------------------

	void Start()
	{
		if (wasStarted) return;
		wasStarted = true;

		shareButton.Clicked += OnShare; //_because clickactions lost after prefab bake

		// Clears the money texts and resets the modifier icons, so that an earlier result does not
		// show while the panels fade in.
		allLoot.Text = String.Empty;
		bonus.Text = String.Empty;
		modif.Text = String.Empty;
		total.Text = String.Empty;
		specialConditionValue.Text = String.Empty;
		modNotBlood.SetupIcon("CHALLENGE_UNCOMPLETE");
		modNotDead.SetupIcon("CHALLENGE_UNCOMPLETE");

		// The true/true arguments hide every panel immediately, so the menu starts invisible until
		// ShowMissionEndMenu brings things in.
		IgGUIManager.SetStatePanels(parentPanels, false, true);
		IgGUIManager.SetStatePanels(smallSizePanels, false, true);

		defeat_elements.DismissImmediate();
		victory_elements.DismissImmediate();
		winshot_elements.DismissImmediate();
		shareButtonPanel.DismissImmediate();

		IgGUIManager.SetStatePanels(missionEndPanels, false, true);
		IgGUIManager.SetStatePanel(chestPanel, false, true);

		backButton.Clicked += Continue;

		// Each button gets ClickFunction as its delegate, so every selection change goes through
		// one place that also updates desc.
		for (int i = 0; i < challBtns.Length; i++)
		{
			challBtns[i].Initial();
			challBtns[i].del = ClickFunction;
		}

		// The progress bar helper is created at runtime. Hide stops its animation and
		// GoToProgressDelay and ShowProgressElements drive it.
		bar = gameObject.AddComponent<IgChallengeBarClass>();

		bar.SetBarElements(slider_new, slider_old, pointsCount, chalRewardIcon, chalRewardText);

		IgGUIManager.SetStatePanels(progressPanels, false, true);

		reward_place.SetRenderableRecursively(false);

		// With no IgGame in the scene, a victory preview is shown after 1.5 seconds, using the
		// stub reward that GetReward builds.
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			Invoke("TestShow", 1.5f);
	}

	void TestShow()
	{
		ShowMissionEndMenu(ProgressState.VICTORY);
	}

	/// <summary>
	/// Maps the game state to a ProgressState. Any other state fails the assert and shows nothing.
	/// </summary>
	public void OnBringIn()
	{
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
		{
			switch (IgSingletonMonoBehaviour<IgGame>.i.gameState)
			{
			case IgGameState.VICTORY: ShowMissionEndMenu(ProgressState.VICTORY); break;
			case IgGameState.DEFEAT: ShowMissionEndMenu(ProgressState.DEFEAT); break;
			case IgGameState.RESTART: ShowMissionEndMenu(ProgressState.RESTART); break;
			case IgGameState.SURRENDER: ShowMissionEndMenu(ProgressState.SURRENDER); break;
			default: IgUtils.Assert(false); break;
			}
		}
	}

	//------------------------------------------------------------------------

	public enum ProgressState
	{
		VICTORY,
		DEFEAT,
		SURRENDER,
		RESTART
	}

	/// <summary>
	/// Builds the title tag from the enum name; DEFEAT, for example, gives "GUI_ME_DEFEAT".
	/// </summary>
	static IgLocalizationTag GetStateTag(ProgressState state)
	{
		return new IgLocalizationTag("GUI_ME_" + state);
	}

	/// <summary>
	/// Yields every localization tag this menu can ask for: one title per ProgressState, each
	/// mission name, each challenge name and description, and the fixed GUI tags below.
	/// </summary>
	[LocalizationTag]
	IEnumerator LocalizationTags()
	{
		foreach (ProgressState s in Enum.GetValues(typeof(ProgressState)))
			yield return new IgLocalizationTag(GetStateTag(s).tag);

		for (int n = 0; n < IgSingletonClassic<IgDatabase>.i.GetMissionsCount(); n++)
		{
			yield return IgSingletonClassic<IgDatabase>.i.GetMissionByIndex(n).GetNameTag();
		}

		var challenges = new List<IgChallengeInfo>();
		// Collects the challenges into a list first, because an iterator cannot yield from inside
		// the ForeachChallenge callback.
		IgSingletonClassic<IgChallengesManager>.i.ForeachChallenge(challenges.Add);
		foreach (IgChallengeInfo c in challenges)
		{
			yield return c.name;
			yield return c.desc;
		}

		yield return IgLocTag.GUI_MENU_PLAY;
		yield return IgLocTag.GUI_STUDIMISSION;
		yield return IgLocTag.GUI_RESTART;
		yield return IgLocTag.GUI_CONTINUE;
		yield return IgLocTag.GUI_ME_TARGET;
		yield return IgLocTag.GUI_LOOTFIX;
		yield return IgLocTag.GUI_LOOTKILL;
		yield return IgLocTag.GUI_CUSTOM;
		yield return IgLocTag.GUI_SPESH_CUSTOM;
		yield return IgLocTag.GUI_BACK_CAPS;
		yield return IgLocTag.GUI_SHARE_MEDAL;
	}

	//------------------------------------------------------------------------
	//------------------------------------------------------------------------

	void ShowMissionEndMenu(ProgressState _state)
	{
		if (!wasStarted) Start();

		// Sound effects still playing from the battle are stopped before the result sounds from
		// ShowResultPanel play.
		IgSingletonMonoBehaviourAuto<IgAudioManager>.i.StopSfxSounds();

		state = _state;
		title.Text = IgSingletonClassic<IgLocalization>.instance.GetString(GetStateTag(state));

		IgDatabase.Mission mis = null;

		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			mis = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission;

		// A restart skips the whole result block: no result panel, no hints, no mission name, no
		// reward and no chests.
		if (state != ProgressState.RESTART)
		{
			if (state == ProgressState.VICTORY)
				ShowResultPanel(victory_elements);
			else
				ShowResultPanel(defeat_elements);

			SetupHints();
			if (mis != null)
				mission_name.Text = IgSingletonClassic<IgLocalization>.instance.GetString(mis.GetNameTag());
			else
				mission_name.Text = "UNKNOWN MISSION";

			IgIconDesc ic;
			if (mis != null)
			{
				// The pack icon key comes from the pack ident; a mission with no pack counts as
				// TUTOR, so it looks up "EMPTY_TUTOR_DEF".
				string pak = mis.pack != null ? mis.pack.ident.ToString() : IgDatabase.MissionPack.Ident.TUTOR.ToString();
				ic = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("EMPTY_" + pak + "_DEF");
			}
			else
			{
				ic = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("EMPTY_TUTOR_DEF");
			}
			IgIconsTools.SetupIcon(packIconLeft, ic);
			packIconLeft.InitUVs();
			packIconLeft.UpdateUVs();
			IgIconsTools.SetupIcon(packIconRight, ic);
			packIconRight.InitUVs();
			packIconRight.UpdateUVs();

			// GetReward must run before ShowChests, which reads reward.place and reward.lootChest.
			GetReward();
			ShowChests();
		}

		// Fills the buttons in profile order with challenges that have currentManaged set, and
		// stops when the buttons run out. With three buttons and two such challenges, the third
		// button is blanked by the loop that follows.
		var chs = IgSingletonClassic<IgPlayerProfile>.i.currentChallenges;
		int ind = 0;
		for (int i = 0; i < chs.Length && ind < challBtns.Length; i++)
		{
			IgChallengeInfo chi = IgSingletonClassic<IgChallengesManager>.instance.GetChallengeInfo(chs[i]);
			if (chi != null && chi.currentManaged)
			{
				challBtns[ind++].SetInfo(chi.id, chi.score, chi.complete);
			}
		}
		for (; ind < challBtns.Length; ind++)
			challBtns[ind].SetInfo(null, 0, false);

		// Selects the first button. If it is blank, its empty Id clears desc and untaps every
		// button.
		ClickFunction(ClickType.CHALLENGE, challBtns[0].Id);

		wasChallengeComplite = false;
		if (IgSingletonMonoBehaviour<IgGame>.i.IsChallengesEnabled())
		{
			var ii = IgSingletonClassic<IgChallengesManager>.instance.GetMissionChanges();
			if (ii == null)
				wasChallengeComplite = true;
			else
				wasChallengeComplite = ii.challengePoints > 0;
		}

		// A restart with nothing for the progress bar to show closes the menu straight away.
		if (state == ProgressState.RESTART && !wasChallengeComplite)
		{
			Close();
			return;
		}

		gems_c = 0;
		gems_count.Text = gems_c.ToString();

		IgGUIManager.SetStatePanels(progressPanels, false, true);

		if (state != ProgressState.RESTART)
		{
			// current_winshot decides below whether the winshot picture is shown before the money
			// lines.
			current_winshot = null;
			// On winning the last tutorial, a picture prefab is placed under this object.
			// parentPanels are shown, the picture is brought in, Start is sent to every object
			// under it so it can set itself up, a UI shot is taken, and then the picture and
			// panels are hidden again. current_winshot keeps the picture, so it is brought in
			// again below.
			if (state == ProgressState.VICTORY && mis != null && mis.IsLastTutorial())
			{
				IgGUIManager.SetStatePanels(parentPanels, true, true);
				var go = IgUtils.InstantiatePrefab("Prefabs/Winshot/CactusSavedPicture", "picscreen", this.gameObject, false);
				if (go != null)
				{
					current_winshot = go.GetComponent<UIPanel>();
					current_winshot.BringInImmediate();
					current_winshot.ForeachRecursively((obj) =>
					{
						obj.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
					});

					if (IgSingletonMonoBehaviour<IgWinshotMaker>.isInstantiated)
						IgSingletonMonoBehaviour<IgWinshotMaker>.i.MakeUIShot(this.gameObject,
							new Vector3(0, -8f, -10f), 250, 500);
					current_winshot.DismissImmediate();

					IgGUIManager.SetStatePanels(parentPanels, false, true);
				}
			}
			else if (IgSingletonMonoBehaviour<IgGame>.isInstantiated
				&& !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer
				&& state == ProgressState.VICTORY
				&& IgSingletonMonoBehaviour<IgWinshotMaker>.isInstantiated)
			{
				// In single player, a victory with a successful battle shot uses winshot_elements
				// as the picture.
				if (IgSingletonMonoBehaviour<IgWinshotMaker>.i.MakeShot(
					IgUnit.FindAliveUnits(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam(), true, true),
					IgSingletonMonoBehaviour<IgGame>.i.missionParams))
					current_winshot = winshot_elements;
			}
		}

		// The winshot path leaves animationPart as it is. While it is below 1, Continue dismisses
		// the picture and only then shows the money panels and starts counting.
		if (current_winshot != null && state != ProgressState.RESTART)
		{
			current_winshot.BringIn();
			IgGUIManager.SetStatePanels(parentPanels, true, false);
			IgGUIManager.SetStatePanels(smallSizePanels, true, false);

			shareButtonPanel.BringIn();
		}
		else
		{
			// A restart gets stage 3 and calls Continue once the panels are shown. Because
			// wasChallengeComplite must be true to reach this point, that call goes straight to
			// the progress bar.
			if (state != ProgressState.RESTART)
				animationPart = 1;
			else animationPart = 3;

			System.Action onShow = null;
			if (state == ProgressState.RESTART)
				onShow = Continue;
			else onShow = CalcAll;

			IgGUIManager.SetStatePanels(parentPanels, true, false, onShow);

			IgGUIManager.SetStatePanels(smallSizePanels, true, false);

			if (state != ProgressState.RESTART)
				IgGUIManager.SetStatePanels(missionEndPanels, true, false);

			shareButtonPanel.DismissImmediate();

			if (state == ProgressState.VICTORY)
				IgGUIManager.SetStatePanel(chestPanel, true, false);
		}

		// Continue is registered with the background as well as with backButton, so both drive the
		// same stage machine.
		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
			IgSingletonMonoBehaviour<IgBackground>.i.Show(backsprite, Continue, false);

		// Input is disabled while the menu is open; Hide enables it again.
		if (IgSingletonMonoBehaviour<IgInput>.isInstantiated)
			IgSingletonMonoBehaviour<IgInput>.instance.Disable(this);
	}

	//------------------------------------------------------------------------

	void OnDismiss()
	{
		Hide();
	}

	//------------------------------------------------------------------------
	//calc money animation
	//------------------------------------------------------------------------

	void CalcAll()
	{
		if (animationPart != 1)
			return;
		Invoke("CalcBullets", delay_to_begin_calculate);
	}

	void CalcBullets()
	{
		if (animationPart != 1)
			return;
		CalcLoot();
	}

	void CalcLoot()
	{
		if (animationPart != 1)
			return;
		// A loot amount of zero or less is not counted; the line shows "0" and the next step
		// starts at once.
		if (reward.lootMoney <= 0)
		{
			allLoot.Text = "0";
			CalcBonus();
		}
		else
		{
			onEndCalculate = CalcBonus;
			// onEndCalculate is set before StartCalculate so that LateUpdate calls CalcBonus when
			// this run ends. The line and the total both count from 0 to lootMoney.
			StartCalculate(allLoot, 0, reward.lootMoney, 0, reward.lootMoney, String.Empty, String.Empty);
		}
	}

	void CalcBonus()
	{
		if (animationPart != 1)
			return;
		if (reward.bonusMoney <= 0)
		{
			bonus.Text = "0";
			CalcModif();
		}
		else
		{
			onEndCalculate = CalcModif;
			// The bonus line counts 0 to bonusMoney while the total runs from lootMoney to
			// subtotalMoney.
			StartCalculate(bonus, 0, reward.bonusMoney, reward.lootMoney, reward.subtotalMoney, "+ ", String.Empty);
		}
	}

	void CalcModif()
	{
		if (animationPart != 1)
			return;
		if (reward.modMoney == 0)
		{
			modif.Text = "0";
			// With no modifier to count, all three condition icons are set at once; the counting
			// path sets them one by one from LateUpdate instead.
			SetupModChecks();
			CalcConstReward();
		}
		else
		{
			onEndCalculate = CalcConstReward;
			// The line counts the absolute value with a sign prefix. A modMoney of -3000 shows "-
			// 3000" while the total falls from subtotalMoney to subtotalMoney - 3000.
			StartCalculate(modif, 0, Mathf.Abs(reward.modMoney), 
				reward.subtotalMoney, reward.subtotalMoney + reward.modMoney, 
				reward.modMoney < 0 ? "- " : "+ ", String.Empty);
		}
	}

	void CalcConstReward()
	{
		if (animationPart != 1)
			return;
		// The constant reward line is counted only in Skirmish mode; every other mode goes
		// straight to the final total.
		if (reward.mode != IgGame.Reward.Mode.Skirmish)
			CalcAllMoney();
		else if (reward.constMoney == 0)
		{
			specialConditionValue.Text = "0";
			CalcAllMoney();
		}
		else
		{
			onEndCalculate = CalcAllMoney;
			StartCalculate(specialConditionValue, 0, reward.constMoney, 
				reward.subtotalMoney + reward.modMoney, reward.totalMoney, 
				"+ ", String.Empty);
		}
	}

	void SetupModChecks()
	{
		SetupModChecks(0);
	}

	/// <summary>
	/// stad 0 sets every icon. Values 1, 2 and 3 set only fullHealth, allAlive or the special
	/// condition; LateUpdate passes them in turn during the modifier count. The special icon
	/// changes only when the mission has a special condition.
	/// </summary>
	void SetupModChecks(int stad)
	{
		String fail = "CHALLENGE_FAILD";
		String comp = "CHALLENGE_COMPLETE";
		if (stad == 0 || stad == 1)
		{
			modNotBlood.SetupIcon(!fullHealth ? fail : comp);
			if (modNotBlood.animation != null)
				modNotBlood.animation.Play();
		}

		if (stad == 0 || stad == 2)
		{
			modNotDead.SetupIcon(!allAlive ? fail : comp);
			if (modNotDead.animation != null)
				modNotDead.animation.Play();
		}

		if (stad == 0 || stad == 3)
		{
			if (hasSpecialCondition)
			{
				modSpecialCondition.SetupIcon(!specialCondition ? fail : comp);
				if (modSpecialCondition.animation != null)
					modSpecialCondition.animation.Play();
			}
		}
	}

	/// <summary>
	/// Moves to stage 2 and writes the final total. Continue also calls this after filling in the
	/// values, which is why stage 1 is checked first.
	/// </summary>
	void CalcAllMoney()
	{
		if (animationPart != 1)
			return;
		animationPart = 2;
		total.Text = reward.totalMoney.ToString();
		ChestAnimDelay();
	}

	//------------------------------------------------------------------------

	void Hide()
	{
		HideEndMissionElements();
		HideProgressElements();
		bar.StopAnimation();
		IgGUIManager.SetStatePanels(parentPanels, false, false);
		IgGUIManager.SetStatePanels(smallSizePanels, false, false);

		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
			IgSingletonMonoBehaviour<IgBackground>.i.Hide(backsprite);
		if (IgSingletonMonoBehaviour<IgInput>.isInstantiated)
			IgSingletonMonoBehaviour<IgInput>.instance.Enable(this);
	}

	#region MONEY & POINTS ANIMATION CALCULATIONS

	/// <summary>
	/// Resets the condition flags, so that a defeat, surrender or missing IgGame shows the
	/// conditions as failed. Only a victory computes them. Without IgGame, a fixed stub reward with
	/// a gold chest and place -1 is used.
	/// </summary>
	void GetReward()
	{
		allAlive = false;
		fullHealth = false;
		specialCondition = false;
		hasSpecialCondition = false;

		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
		{
			reward = IgSingletonMonoBehaviour<IgGame>.instance.reward;

			hasSpecialCondition = IgSingletonMonoBehaviour<IgGame>.i.HasSpecialCondition();

			if (state == ProgressState.VICTORY)
				IgSingletonMonoBehaviour<IgGame>.i.CalculateVictoryResults(out allAlive, out fullHealth, out specialCondition,
					IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam());
		}
		else
		{
			reward = new IgGame.Reward();
			reward.lootMoney = 65000;
			reward.bonusMoney = 25000;
			reward.modFactor = 0.1f;
			reward.place = (-1);
			reward.lootChest = "chest_gold";
			reward.RoundMoney();
		}

		IgLocalizationTag locTag;

		// An unknown mode is labeled like Loot. Skirmish clears hasSpecialCondition, so its
		// special row shows the constant-reward label with an empty icon.
		switch (reward.mode)
		{
		default:
		case IgGame.Reward.Mode.Loot: locTag = IgLocTag.GUI_ME_LOOTKILL; break;
		case IgGame.Reward.Mode.Constant: locTag = IgLocTag.GUI_ME_LOOTFIX; break;
		case IgGame.Reward.Mode.Skirmish: locTag = IgLocTag.GUI_ME_LOOTKILL; hasSpecialCondition = false; break;
		}

		loot_type_title.Text = IgSingletonClassic<IgLocalization>.i.GetString(locTag);

		// The row is visible when there is a special condition or in Skirmish. It is labeled
		// custom only for a special condition and otherwise shows the fixed-loot label.
		specialConditionLabel.gameObject.SetRenderableRecursively(hasSpecialCondition || reward.mode == IgGame.Reward.Mode.Skirmish);
		specialConditionLabel.Localize(!hasSpecialCondition ? IgLocTag.GUI_ME_LOOTFIX : IgLocTag.GUI_ME_CUSTOM);
		modSpecialCondition.SetupIcon(!hasSpecialCondition ? "EMPTY" : "CHALLENGE_UNCOMPLETE");
	}
	#endregion

	/// <summary>
	/// reward.place is the slot (0 to 2) the new chest goes into. ShowChestAnimation treats -1 and
	/// any other value as a lost chest.
	/// </summary>
	int GetEmptySlot()
	{
		return reward.place;
	}

	#region LOOT ANIMATION CALCULATIONS

	/// <summary>
	/// Each of the three slots shows the profile's loot icon, with the key uppercased, unless the
	/// slot is empty or is the slot the new chest is headed for. With place 1, chest1 shows EMPTY
	/// and the new chest later slides into it.
	/// </summary>
	void ShowChests()
	{
		if (!HasChestPanel())
			return;
		IgIconDesc icon;

		var str = IgSingletonClassic<IgPlayerProfile>.instance.loot(0);

		if (String.IsNullOrEmpty(str) || reward.place == 0)
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("EMPTY");
			IgIconsTools.SetupIcon(chest0, icon);
		}
		else
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(str.ToUpper());
			IgIconsTools.SetupIcon(chest0, icon);
		}

		str = IgSingletonClassic<IgPlayerProfile>.instance.loot(1);

		if (String.IsNullOrEmpty(str) || reward.place == 1)
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("EMPTY");
			IgIconsTools.SetupIcon(chest1, icon);
		}
		else
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(str.ToUpper());
			IgIconsTools.SetupIcon(chest1, icon);
		}

		str = IgSingletonClassic<IgPlayerProfile>.instance.loot(2);

		if (String.IsNullOrEmpty(str) || reward.place == 2)
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("EMPTY");
			IgIconsTools.SetupIcon(chest2, icon);
		}
		else
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(str.ToUpper());
			IgIconsTools.SetupIcon(chest2, icon);
		}

		if (String.IsNullOrEmpty(reward.lootChest))
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon("EMPTY");
			IgIconsTools.SetupIcon(newChest, icon);
		}
		else
		{
			icon = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(reward.lootChest.ToUpper());
			IgIconsTools.SetupIcon(newChest, icon);
		}
	}

	/// <summary>
	/// With no chest to award, the chest stage is skipped and the next Continue goes on to the
	/// progress bar.
	/// </summary>
	void ChestAnimDelay()
	{
		if (String.IsNullOrEmpty(reward.lootChest))
			animationPart = 4;
		else
			Invoke("ShowChestAnimation", delay_to_move_chest);
	}

	/// <summary>
	/// Only runs the hint dialog while IgCombat exists. When the phrase finishes, it releases
	/// BacketBlock and moves to stage 4 so that Continue can move on.
	/// </summary>
	IEnumerator LoseChestDialog()
	{
		if (IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
		{
			IgLocString msg = new IgLocString(IgLocTag.HINT_BOX);
			IgSingletonMonoBehaviour<IgCombatUI>.instance.Dialog.ReplaceCamera(IgSingletonMonoBehaviour<IgCombatUI>.instance.camera, -0.01f);
			yield return IgSingletonMonoBehaviour<IgCombatUI>.instance.Dialog.AddPhrase("CHA_Grenade_1", msg.text, true);
			BacketBlock = false;
			animationPart = 4;
		}
		else
		{
			yield break;
		}
	}

	bool HasChestPanel()
	{
		if (moveChestAnimation == null || loseChestAnimation == null)
			return false;
		if (chest0 == null || chest1 == null || chest2 == null)
			return false;
		if (newChest == null)
			return false;
		return true;
	}

	/// <summary>
	/// Runs only in stage 2. Without the chest objects it moves to stage 3 and fires the loss event
	/// if the slot is negative. If a chest transition is still running, it ends that transition and
	/// returns while staying in stage 2.
	/// </summary>
	void ShowChestAnimation()
	{
		if (animationPart != 2)
			return;

		if (!HasChestPanel())
		{
			animationPart = 3;
			if (GetEmptySlot() < 0)
			{
				var e = new IgGameEvent.ChestLoss();
				e.id = reward.lootChest;
				IgGameEventDispatcher.Fire(e);
			}
			return;
		}

		if (loseChestAnimation.IsTransitioning)
		{
			loseChestAnimation.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).End();
			return;
		}
		if (moveChestAnimation.IsTransitioning)
		{
			moveChestAnimation.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).End();
			return;
		}

		animationPart = 3;

		var part = GetEmptySlot();
		Vector3 posto;
		switch (part)
		{
		default:
		case -1:
			// The loss animation moves to stage 4 when shown. The first loss ever also sets the
			// LOST_CHEST hint and blocks Continue until the hint dialog started by onBroughtIn is
			// done.
			loseChestAnimation.CheckActive = false;
			loseChestAnimation.onBroughtIn += () =>
			{
				animationPart = 4;
			};
			if (!IgSingletonClassic<IgPlayerProfile>.instance.GetHint(IgPlayerProfile.TutorialHint.LOST_CHEST))
			{
				IgSingletonClassic<IgPlayerProfile>.instance.SetHint(IgPlayerProfile.TutorialHint.LOST_CHEST);
				BacketBlock = true;
				loseChestAnimation.onBroughtIn += () =>
				{
					this.StartExtendedCoroutine(LoseChestDialog());
				};
			}
			IgGUIManager.SetStatePanel(loseChestAnimation, true, false);
			var e = new IgGameEvent.ChestLoss();
			e.id = reward.lootChest;
			IgGameEventDispatcher.Fire(e);
			return;
		case 0:
			posto = chest0.gameObject.transform.position;
			break;
		case 1:
			posto = chest1.gameObject.transform.position;
			break;
		case 2:
			posto = chest2.gameObject.transform.position;
			break;
		}

		// Sets the transition's first vector to the offset from the new chest to the target slot.
		// A slot at (10,0,0) and a new chest at (2,0,0) give (8,0,0).
		moveChestAnimation.GetTransition(UIPanelManager.SHOW_MODE.BringInForward)
			.animParams[0].vec = posto - newChest.gameObject.transform.position;
		moveChestAnimation.onBroughtIn += () =>
		{
			animationPart = 4;
		};
		// chestImmediate is set by Continue during stage 2; the automatic call after counting uses
		// its current value.
		IgGUIManager.SetStatePanel(moveChestAnimation, true, chestImmediate);
	}
	#endregion
	#region SETUP PROGRESS ELEMENTS

	/// <summary>
	/// Runs only from stage 4 and moves to stage 5, so repeated calls show the guide dialog and the
	/// progress panels once.
	/// </summary>
	void GoToProgressDelay()
	{
		if (animationPart != 4)
			return;
		animationPart = 5;
		HideEndMissionElements();
		Camera useCam = null;
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
			useCam = IgSingletonMonoBehaviour<IgCombatUI>.instance.camera;
		IgGuideDialog.ShowChallengesInfo(bar, useCam);
		ShowProgressElements();
	}

	/// <summary>
	/// Picks a curve by the size of the range. A gap under 3000 is linear: 0 to 2000 at t 0.5 gives
	/// 1000. A larger gap is quadratic up to t 0.3, so 0 to 65000 at t 0.2 gives 2600. Past 0.3 a
	/// log curve is used, giving about 58483 at t 0.5. The log branch tests calc_start and
	/// calc_end, not a and b, so the total follows the current line's range.
	/// </summary>
	float Interpolate(float a, float b, float t)
	{
		t = Mathf.Clamp01(t);
		if (Mathf.Abs(b - a) < 3000)
		{
			return a + (b - a) * t;
		}
		else if (t > 0.3f && calc_end - calc_start > 10000)
		{
			return a + (b - a) * Mathf.Log10(1 + 999 * t) / 3;
		}
		else
		{
			return a + (b - a) * t * t;
		}
	}

	/// <summary>
	/// A run that is still going is finished by writing its end value, without calling its
	/// onEndCalculate. a and b are the line's range, c and d the total's range, and sb and se the
	/// text placed around the number.
	/// </summary>
	void StartCalculate(SpriteText _calcText, int a, int b, int c, int d, String sb, String se)
	{
		if (isCalculate)
		{
			isCalculate = false;
			calcText.Text = calc_end.ToString();
		}

		calc_start = a;
		calc_end = b;
		calc_start_total = c;
		calc_end_total = d;
		calcText = _calcText;
		now_time = (-delay_to_calculate);
		str_beg = sb;
		str_end = se;
		isCalculate = true;
	}

	/// <summary>
	/// Advances the current counting run once per frame while isCalculate is set.
	/// </summary>
	void LateUpdate()
	{
		if (isCalculate)
		{
			// Аниматор монет
			float alpha = Interpolate(calc_start, calc_end, now_time / time_to_calculate);
			int val = Mathf.RoundToInt(alpha);
			// Shown values are cut down to hundreds, so 58483.4 shows as 58400. A range under 100
			// shows exact values.
			val = Mathf.RoundToInt(alpha) / 100 * 100;

			if (Mathf.Abs(calc_start - calc_end) < 100)
				val = Mathf.RoundToInt(alpha);


			// When the run counts total itself, only the total update below writes it.
			if (calcText != total)
			{
				calcText.Text = str_beg + val.ToString() + str_end;
			}

			//Change total
			alpha = Interpolate(calc_start_total, calc_end_total, now_time / time_to_calculate);
			int ttlval = Mathf.RoundToInt(alpha);
			ttlval = Mathf.RoundToInt(alpha) / 100 * 100;
			total.Text = ttlval.ToString();


			// Бип биндер или счеккер модификаторов
			float tm = now_time + Time.deltaTime;
			// During the modifier count, the three condition icons are set as time crosses each
			// third. With time_to_calculate 3, stad 1, 2 and 3 fire at 1, 2 and 3 seconds.
			if (calcText == modif)
				for (int denom = 3, i = 1; i <= denom; i++)
				{
					if (now_time < time_to_calculate * i / denom && tm >= time_to_calculate * i / denom)
					{
						SetupModChecks(i);
						break;
					}
				}
			now_time = tm;
			// The run ends one frame after time_to_calculate. It writes the exact end values and
			// then calls onEndCalculate, which usually starts the next line.
			if (now_time >= time_to_calculate + Time.deltaTime)
			{
				isCalculate = false;
				calcText.Text = str_beg + calc_end.ToString() + str_end;
				total.Text = calc_end_total.ToString();
				if (onEndCalculate != null)
					onEndCalculate();
			}
			// The counting sound plays again only when the shown value has changed and the source
			// is not already playing.
			if (SoundToCalculate != null && SoundToCalculate.clip != null && !SoundToCalculate.isPlaying && val != oldcalcl)
			{
				IgGUIManager.PlayGUIAudioSource(SoundToCalculate);
				oldcalcl = val;
			}
		}
	}
	#endregion

	bool isCalculate = false;

	String str_beg = "";
	String str_end = "";

	SpriteText calcText;
	int calc_start = 0;
	int calc_end = 0;

	int calc_start_total = 0;
	int calc_end_total = 0;

	float now_time = 0.0f;

	System.Action onEndCalculate;

	public AudioSource SoundToCalculate;

	/// <summary>
	/// The last shown value the counting sound was played for.
	/// </summary>
	int oldcalcl = 0;

	/// <summary>
	/// While true, Continue ignores presses from stage 3 onward. It is set for the first lost-chest
	/// hint dialog.
	/// </summary>
	bool BacketBlock = false;

	/// <summary>
	/// Passed to the chest move; true makes it happen at once.
	/// </summary>
	bool chestImmediate = false;

	public SimpleSprite slider_new;
	public SimpleSprite slider_old;
	public IgAutoSetupIcon chalRewardIcon;
	public SpriteText chalRewardText;
	public UIPanel sliderPanel;

	IgChallengeBarClass bar;

	public UIPanel[] progressPanels;

	/// <summary>
	/// Keeps the slider animation to one run for the life of this component.
	/// </summary>
	bool wasShowProgressAnimation = false;

	public SpriteText gems_count;
	int gems_c = 0;

	public SpriteText pointsCount;
	public SpriteText desc;

	/// <summary>
	/// An empty id clears desc and untaps every button. A challenge id shows that challenge's
	/// description and taps only the matching button.
	/// </summary>
	void ClickFunction(ClickType t, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			desc.Text = string.Empty;
			for (int i = 0; i < challBtns.Length; i++)
				challBtns[i].SetTap(false);
		}
		else if (t == ClickType.CHALLENGE)
		{
			desc.Text = IgSingletonClassic<IgLocalization>.instance.GetString(IgChallengeInfo.IdToDesc(id));
			for (int i = 0; i < challBtns.Length; i++)
				challBtns[i].SetTap(challBtns[i].Id == id);
		}
	}

	//make animation and goto next
	void Continue()
	{
		// Before counting has started: dismiss the winshot and start counting once it is gone, or
		// start counting at once when there is no winshot.
		if (animationPart < 1)
		{
			animationPart = 1;

			if (current_winshot)
			{
				System.Action showMission = () =>
				{
					IgGUIManager.SetStatePanels(missionEndPanels, true, false, CalcAll);
					if (state == ProgressState.VICTORY)
						IgGUIManager.SetStatePanel(chestPanel, true, false);
				};
				current_winshot.onDismissed += showMission;
				current_winshot.Dismiss();
				shareButtonPanel.Dismiss();
			}
			else
				CalcAll();
			return;
		}
		else if (animationPart == 1)
		{
			// While counting, writes every final value, stops LateUpdate and moves to stage 2. The
			// pending chain steps then return, because the stage is no longer 1.
			isCalculate = false;
			allLoot.Text = reward.lootMoney.ToString();
			bonus.Text = reward.bonusMoney.ToString();
			int rmm = reward.modMoney;
			modif.Text = (rmm < 0 ? "- " : String.Empty) + Mathf.Abs(rmm);
			SetupModChecks();
			if (reward.mode == IgGame.Reward.Mode.Skirmish)
			{
				specialConditionValue.Text = reward.constMoney.ToString();
			}
			total.Text = reward.totalMoney.ToString();
			CalcAllMoney();
			return;
		}
		else if (animationPart == 2)
		{
			// During the chest stage, the chest jumps at once unless a slot exists and the
			// LOST_CHEST hint has not been set yet. In that case it animates.
			isCalculate = false;

			if (GetEmptySlot() != -1 && !IgSingletonClassic<IgPlayerProfile>.instance.GetHint(IgPlayerProfile.TutorialHint.LOST_CHEST))
				chestImmediate = false;
			else
				chestImmediate = true;

			total.Text = reward.totalMoney.ToString();
			ShowChestAnimation();
			return;
		}
		else if (BacketBlock)
		{
			return;
		}
		// A victory in a mission with a final guide hands over to that guide instead of closing.
		if (state == ProgressState.VICTORY
			 && IgSingletonMonoBehaviour<IgGuideTitle>.isInstantiated
			 && IgSingletonMonoBehaviour<IgGame>.isInstantiated
			 && IgSingletonMonoBehaviour<IgGame>.i.missionParams != null
			 && IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null
			 && IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.finalGuide > 0)
		{
			ToGuide(IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.finalGuide);
			return;
		}

		// With challenge progress to show, stages 3 and 4 move to the progress bar. A press at
		// stage 5 falls through to the dialogs and Close.
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated
			&& IgSingletonMonoBehaviour<IgGame>.i.IsChallengesEnabled()
			&& wasChallengeComplite)
		{
			if ((animationPart == 3)
				|| (animationPart == 4))
			{
				isCalculate = false;
				total.Text = reward.totalMoney.ToString();

				animationPart = 4;
				GoToProgressDelay();

				return;
			}
		}

		// A defeat may offer the video dialog and a victory the rating dialog. Each returns true
		// when it took over, and then calls Close itself once a button is pressed.
		if (ShowVideoDialog(Close))
			return;
		if (ShowLikeDialog(Close))
			return;

		Close();
	}

	/// <summary>
	/// Asks only on Android or iPhone with a market link, after a victory, when the skip hint is
	/// not set, once mini_tutor_4 is complete, and when the network is reachable. Yes and No set
	/// the skip hint; the third button does not, so the dialog can appear again.
	/// </summary>
	bool ShowLikeDialog(System.Action onContinue)
	{
		if (Application.platform != RuntimePlatform.Android
			&& Application.platform != RuntimePlatform.IPhonePlayer)
		{
			return false;
		}

		var linkMarket = IgSingletonClassic<IgDatabase>.i.GetGeneralVariables().marketLinkURL;
		if (string.IsNullOrEmpty(linkMarket))
		{
			return false;
		}

		if (state != ProgressState.VICTORY)
		{
			return false;
		}

		if (IgSingletonClassic<IgPlayerProfile>.i.GetHint(IgPlayerProfile.TutorialHint.SKIP_LIKEIT_DIALOG))
		{
			return false;
		}

		if (!IgSingletonClassic<IgPlayerProfile>.i.IsMissionComplete("mini_tutor_4"))
		{
			return false;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return false;
		}

		IgUtils.SystemMessageButtons3(
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_LIKEIT_TITLE),
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_LIKEIT_DESC), 
			null,
			this, 
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_LIKEIT_YES), () =>
			{
				IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL(linkMarket);
				IgSingletonClassic<IgPlayerProfile>.i.SetHint(IgPlayerProfile.TutorialHint.SKIP_LIKEIT_DIALOG);
				onContinue();
			}, 
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_LIKEIT_NO), () =>
			{
				IgSingletonClassic<IgPlayerProfile>.i.SetHint(IgPlayerProfile.TutorialHint.SKIP_LIKEIT_DIALOG);
				onContinue();
			},
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_LIKEIT_WAIT), onContinue);

		return true;
	}

	/// <summary>
	/// Offers a walkthrough after a defeat on mobile while online, at most once per mission and
	/// difficulty, through the mission hint. The count in the first stats record for this mission
	/// and difficulty without a victory, surrender or restart picks the walkthrough. A missing link
	/// or a price the player cannot pay shows nothing.
	/// </summary>
	bool ShowVideoDialog(System.Action onContinue)
	{
		if (Application.platform != RuntimePlatform.Android
			&& Application.platform != RuntimePlatform.IPhonePlayer)
		{
			return false;
		}

		if (state != ProgressState.DEFEAT)
		{
			return false;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return false;
		}

		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated)
		{
			return false;
		}
		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams == null)
		{
			return false;
		}
		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission == null)
		{
			return false;
		}

		string missionId = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident;

		IgPlayerProfile.MissionHint hintId;
		switch (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty)
		{
		case IgMissionDifficulty.EASY: hintId = IgPlayerProfile.MissionHint.TUTORIAL_VIDEO_EASY; break;
		case IgMissionDifficulty.NORMAL: hintId = IgPlayerProfile.MissionHint.TUTORIAL_VIDEO_NORMAL; break;
		case IgMissionDifficulty.HARD: hintId = IgPlayerProfile.MissionHint.TUTORIAL_VIDEO_HARD; break;
		default:
			return false;
		}

		if (IgSingletonClassic<IgPlayerProfile>.i.GetMissionHint(missionId, hintId))
		{
			return false;
		}

		uint missionStatId = IgStats.i.GetId(missionId);
		int missionStatDif = (int)IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty;
		var stat = Array.Find(IgStats.i.common.missions,
			x => !x.victory && !x.surrender && !x.restart
			&& x.mission == missionStatId && x.difficulty == missionStatDif);
		if (stat == null)
		{
			return false;
		}

		var link = IgSingletonClassic<IgDatabase>.i.FindMissionWalkthrough(
			missionId, IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty, stat.count);
		var linkPrice = IgCurrencyConverter.GetWalkthroughPrice(link);
		if (link == null || string.IsNullOrEmpty(link.link) || !IgCurrencyConverter.CheckCurrency(linkPrice))
		{
			return false;
		}

		IgUtils.SystemMessageButtons3(
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_YOUTUBE_TITLE),
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_HELP_VIDEO_1),
			null,
			this,
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_YES), () =>
			{
				// Yes goes through the price dialog; the URL opens and the hint is set only if the
				// player accepts or the video is free.
				ShowVideoPriceDialog(linkPrice, onContinue, () =>
					{
						IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL(link.link);
						IgSingletonClassic<IgPlayerProfile>.i.SetMissionHint(missionId, hintId);
					});
			},
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_NO), () =>
			{
				IgSingletonClassic<IgPlayerProfile>.i.SetMissionHint(missionId, hintId);
				onContinue();
			},
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_WAIT), onContinue);

		return true;
	}

	/// <summary>
	/// A price of zero or less opens the video and continues without asking. Otherwise the player
	/// is asked, and only Yes spends the currency. The middle button has no label and just
	/// continues.
	/// </summary>
	private void ShowVideoPriceDialog(IgCurrencyConverter.Price price, System.Action onContinue, System.Action onShow)
	{
		if (price.price <= 0)
		{
			onShow();
			onContinue();
			return;
		}

		IgLocalizationTag locTag = (price.curr == IgCurrency.Money)
			? IgLocTag.GUI_HELP_VIDEO_MONEY : IgLocTag.GUI_HELP_VIDEO_GEMS;
		string s = IgSingletonClassic<IgLocalization>.i.GetString(locTag);
		string msg = string.Format(s, price.price);

		IgUtils.SystemMessageButtons3(
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_YOUTUBE_TITLE),
			msg,
			null,
			this,
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_YES), () =>
			{
				IgCurrencyConverter.SpentCurrency(price, IgReasonForSpending.ShowWalkthrough);
				onShow();
				onContinue();
			},
			string.Empty, onContinue,
			IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.GUI_WELCOME_NO), onContinue);
	}

	/// <summary>
	/// The advertising and PostMission run only after the panel has finished dismissing.
	/// </summary>
	void Close()
	{
		var panel = GetComponent<UIPanel>();
		panel.onDismissed += () => StartCoroutine(AfterClose());
		panel.Dismiss();
	}

	IEnumerator AfterClose()
	{
		// Waits for the after-game advertising before PostMission, so the game moves on only once
		// it is done.
		yield return StartCoroutine(IgGameAdvertising.ShowAfterGame(this));
		if(IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			IgSingletonMonoBehaviour<IgGame>.i.PostMission();
	}

	/// <summary>
	/// Guides 1 to 3 show once. If already shown, or for any other number, the menu closes instead.
	/// mainMenu is set to Close, so leaving the guide closes this menu.
	/// </summary>
	void ToGuide(int k)
	{
		#region setting anchor
		IgSingletonMonoBehaviour<IgGuideTitle>.i.mainMenu = () =>
		{
			Close();
		};
		switch (k)
		{
		case 1:
			if (IgSingletonMonoBehaviour<IgGuideTitle>.i.info.CheckShown(IgGuideInfo.ChangeUnit.HERO))
			{
				Close();
				return;
			}
			IgSingletonMonoBehaviour<IgGuideTitle>.i.info.StandartShow(IgGuideInfo.ChangeUnit.HERO, true);
			break;
		case 2:
			if (IgSingletonMonoBehaviour<IgGuideTitle>.i.hud.CheckShown())
			{
				Close();
				return;
			}
			IgSingletonMonoBehaviour<IgGuideTitle>.i.hud.StandartShow(true);
			break;
		case 3:
			if (IgSingletonMonoBehaviour<IgGuideTitle>.i.lustre.CheckShown(IgGuideLustre.ChangeUnit.HERO))
			{
				Close();
				return;
			}
			IgSingletonMonoBehaviour<IgGuideTitle>.i.lustre.StandartShow(IgGuideLustre.ChangeUnit.HERO, true);
			break;
		default:
			Close();
			return;
		}
		#endregion

		// With a guide on screen, the result panels, background and small panels are hidden while
		// the menu itself stays open.
		backsprite.SetRegim(false);
		HideEndMissionElements();

		//back
		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated)
			Util.SetActiveRecursivelySafe(IgSingletonMonoBehaviour<IgBackground>.instance.gameObject, false);
		IgGUIManager.SetStatePanels(smallSizePanels, false, false);
	}

	void HideEndMissionElements()
	{
		IgGUIManager.SetStatePanels(missionEndPanels, false, false);
		IgGUIManager.SetStatePanel(chestPanel, false, false);
		defeat_elements.Dismiss();
		victory_elements.Dismiss();
		shareButtonPanel.Dismiss();
	}

	void HideProgressElements()
	{
		IgGUIManager.SetStatePanels(progressPanels, false, false);
	}

	/// <summary>
	/// Runs the slider once from the points held before the mission to the current points. A
	/// profile at 500 after gaining 120 animates from 380 to 500. With no changes record it runs
	/// from 0 to 200. Equal values are set without animation.
	/// </summary>
	void ShowProgressElements()
	{
		IgGUIManager.SetStatePanels(progressPanels, true, false);
		if (!wasShowProgressAnimation)
		{
			wasShowProgressAnimation = true;
			var ii = IgSingletonClassic<IgChallengesManager>.instance.GetMissionChanges();
			int min = 0;
			int max = 0;
			if (ii == null)
			{
				ii = new IgChallengesManager.MissionChanges();
				ii.challengePoints = 200;
				min = 0;
				max = 200;
			}
			else
			{
				min = IgSingletonClassic<IgPlayerProfile>.instance.challengePoints - ii.challengePoints;
				max = IgSingletonClassic<IgPlayerProfile>.instance.challengePoints;
			}

			if (min < max)
				bar.PlaySliderAnimation(min, max, 6, null, () => { return UIManager.IsInstantiated && UIManager.instance.blockInput; });
			else bar.ShowSlider(min, max);
		}
	}

	UIPanel current_winshot;

	private ProgressState state = ProgressState.VICTORY;
	private IgGame.Reward reward;
	private bool allAlive;
	private bool fullHealth;
	private bool specialCondition;
	private bool hasSpecialCondition;

	/// <summary>
	/// Brings the panel in and plays an AudioSource on it if there is one.
	/// </summary>
	private static void ShowResultPanel(UIPanel panel)
	{
		panel.BringIn();
		var src = panel.GetComponent<AudioSource>();
		if (src != null)
			IgGUIManager.PlayGUIAudioSource(src);
	}

	/// <summary>
	/// Returns the price of the next suggested upgrade, or null. l counts progress per track: the
	/// unit level, then for weapon and body the chain position of the last item bought. Walking
	/// hintUpgradeSteps uses one unit of a track per step, and the first step whose track is
	/// already at zero is the suggestion. Level 2, weapon 1 and body 0 use up Level, Level and
	/// Weapon, then stop at the fourth step and return the level price.
	/// </summary>
	private static IgCurrencyConverter.Price GetCharacterUpgradePrice(string statId)
	{
		var u = IgSingletonClassic<IgPlayerProfile>.i.GetUnitInfo(statId);
		if (u == null)
			return null;

		var l = new int[]
		{
			u.upgrades.level, // UnitUpgradeStepMode.Level = 0
			0, // UnitUpgradeStepMode.Weapon = 1
			0, // UnitUpgradeStepMode.Body = 2
		};
		IgCurrencyConverter.Price wx = null;
		IgCurrencyConverter.Price wxm = null;
		// Only free base items are chain starts: not child branches, not internal, available,
		// visible in the shop and for this unit.
		foreach (var ammo in IgSingletonClassic<IgDatabase>.i.ammunitions)
		{
			if (ammo.price != 0)
				continue;
			if (ammo.childBranch)
				continue;
			if (ammo.internal_use)
				continue;
			if (!ammo.IsAvailable())
				continue;
			if (!IgSingletonClassic<IgPlayerProfile>.instance.IsViewShopItem(ammo.id, true))
				continue;
			if (!ammo.IsAmmunitionFor(statId))
				continue;
			// visited stops the walk if next links loop back. level is the position in the chain
			// from 1; items for other units are skipped without counting.
			var visited = new HashSet<IgDatabase.Ammunition>();
			int level = 1;
			for (var m = ammo.next; m != null; m = m.next)
			{
				if (visited.Contains(m))
					break;
				visited.Add(m);
				if (!m.IsAmmunitionFor(statId))
					continue;
				if (IgSingletonClassic<IgPlayerProfile>.instance.IsViewShopItem(m.id, true) && m.IsAvailable())
				{
					// A bought item records its position; a later bought item overwrites it. The
					// first unbought item the unit level allows gives the sale price for its
					// track.
					if (IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionWasBuyed(m.id))
					{
						if (ammo.CheckType(IgDatabase.Ammunition.AmmunitionTypeMask.WEAPON))
							l[(int)IgMissionEndMenu.UnitUpgradeStepMode.Weapon] = level;
						else if (ammo.CheckType(IgDatabase.Ammunition.AmmunitionTypeMask.BODY))
							l[(int)IgMissionEndMenu.UnitUpgradeStepMode.Body] = level;
					}
					else
					{
						if (!m.IsAvailableForUnit(u.upgrades.level))
						{
							level++;
							continue;
						}
						if (ammo.CheckType(IgDatabase.Ammunition.AmmunitionTypeMask.WEAPON))
						{
							if (wx == null)
							{
								wx = IgCurrencyConverter.GetAmmunitionSalePrice(m);
							}
						}
						else if (ammo.CheckType(IgDatabase.Ammunition.AmmunitionTypeMask.BODY))
						{
							if (wxm == null)
							{
								wxm = IgCurrencyConverter.GetAmmunitionSalePrice(m);
							}
						}
					}
				}
				level++;
			}
		}
		foreach (var m in hintUpgradeSteps)
		{
			if (l[(int)m] == 0)
			{
				switch (m)
				{
				case IgMissionEndMenu.UnitUpgradeStepMode.Level:
					var uu = new IgUnitUpgradeHelper(
						IgSingletonClassic<IgDatabase>.instance.GetStatById(statId), u.upgrades);
					return uu.GetParamUpgradePrice(IgUnitUpgrades.ParamType.Level,
						uu.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.Level));
				case IgMissionEndMenu.UnitUpgradeStepMode.Weapon:
					return wx;
				case IgMissionEndMenu.UnitUpgradeStepMode.Body:
					return wxm;
				default:
					return null;
				}
			}
			l[(int)m]--;
		}
		return null;
	}

	/// <summary>
	/// Returns -1 for a unit that is unknown or cannot be upgraded, so SelectCharacterToUpdate
	/// skips it.
	/// </summary>
	private static int GetCharacterUpgradeLevel(string statId)
	{
		var u = IgSingletonClassic<IgPlayerProfile>.i.GetUnitInfo(statId);
		if (u == null)
			return -1;
		var uu = new IgUnitUpgradeHelper(
			IgSingletonClassic<IgDatabase>.instance.GetStatById(statId), u.upgrades);
		if (!uu.IsUpgradable())
			return -1;
		return u.upgrades.level;
	}

	/// <summary>
	/// Checks units whose original team is the player team. In levelsUpgradeMode it picks the
	/// cheapest next upgrade, otherwise the lowest level. Ties keep the first unit found. It
	/// returns null when nothing qualifies or when IgGame, the team or the unit list is missing.
	/// </summary>
	public static string SelectCharacterToUpdate()
	{
		IgCurrencyConverter.Price minPrice = null;
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			return null;
		var playerTeam = IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam();
		if (playerTeam == null)
			return null;
		var A = IgUnit.units;
		if (A == null)
			return null;
		string r = null;
		int minLevel = -1;
		foreach (var unit in A)
		{
			if (unit == null || unit.originalTeam != playerTeam)
				continue;
			if (IgUnitUpgradeHelper.levelsUpgradeMode)
			{
				var cur = GetCharacterUpgradePrice(unit.statId);
				if (cur == null)
					continue;
				if (minPrice == null || IgCurrencyConverter.Price.Compare(cur, minPrice) < 0)
				{
					minPrice = cur;
					r = unit.statId;
				}
			}
			else
			{
				var cur = GetCharacterUpgradeLevel(unit.statId);
				if (cur < 0)
					continue;
				if (r == null || cur < minLevel)
				{
					minLevel = cur;
					r = unit.statId;
				}
			}
		}
		return r;
	}

	enum HintMode
	{
		VICTORY,
		ITEMS,
		CHARACTER
	}

	/// <summary>
	/// The order in which upgrades are suggested. Each entry uses one step from its track's count
	/// in GetCharacterUpgradePrice.
	/// </summary>
	private static readonly UnitUpgradeStepMode[] hintUpgradeSteps =
		new UnitUpgradeStepMode[]
		{
			UnitUpgradeStepMode.Level,
			UnitUpgradeStepMode.Level,
			UnitUpgradeStepMode.Weapon,
			UnitUpgradeStepMode.Level,
			UnitUpgradeStepMode.Body,
			UnitUpgradeStepMode.Level,
			UnitUpgradeStepMode.Weapon,
			UnitUpgradeStepMode.Level,
			UnitUpgradeStepMode.Body,
		};
	
	/// <summary>
	/// Its values index the l array in GetCharacterUpgradePrice, so their order must stay Level,
	/// Weapon, Body.
	/// </summary>
	enum UnitUpgradeStepMode { Level, Weapon, Body }

	/// <summary>
	/// A victory shows only the text hint. Other results show the item hint, or the character hint
	/// with that unit's icon when SelectCharacterToUpdate finds a unit to upgrade.
	/// </summary>
	private void SetupHints()
	{
		var mode = HintMode.VICTORY;
		if (state != ProgressState.VICTORY)
		{
			mode = HintMode.ITEMS;

			string needUpgradeChar = SelectCharacterToUpdate();
			if (needUpgradeChar != null)
			{
				mode = HintMode.CHARACTER;
				if (hintCharacterIcon != null)
				{
					hintCharacterIcon.SetupIcon(needUpgradeChar);
				}
			}
		}

		if (hintBackground != null)
			hintBackground.SetRenderableRecursively(mode != HintMode.VICTORY);
		if (hintText != null)
			hintText.SetRenderableRecursively(mode == HintMode.VICTORY);
		if (hintItems != null)
			hintItems.SetRenderableRecursively(mode == HintMode.ITEMS);
		if (hintCharacter != null)
			hintCharacter.SetRenderableRecursively(mode == HintMode.CHARACTER);
	}

	/// <summary>
	/// Returns an empty tag without mission data, which makes OnShare do nothing. A difficulty
	/// below EASY is shared as EASY.
	/// </summary>
	private IgLocalizationTag GetShareText()
	{
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated
			|| IgSingletonMonoBehaviour<IgGame>.i.missionParams == null
			|| IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission == null)
		{
			return IgLocalizationTag.empty;
		}

		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty
			< IgMissionDifficulty.EASY)
		{
			return IgShareDialog.FormatMissionTag(
				IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident,
				IgMissionDifficulty.EASY);
		}

		return IgShareDialog.FormatMissionTag(
			IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident,
			IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty);
	}

	/// <summary>
	/// Hides the share and back buttons while sharing. OnExitShare brings them back after the
	/// dialog closes, and also right away when the network check fails.
	/// </summary>
	private void OnShare()
	{
		IgLocalizationTag text = GetShareText();
		if (text.IsEmpty())
			return;

		if (IgSingletonMonoBehaviour<IgShareDialog>.isInstantiated)
		{
			shareButtonPanel.Dismiss();
			backButtonPanel.Dismiss();
			if (!IgWWWInputHelper.CheckReachability(
				new IgLocalizationTag(IgSingletonMonoBehaviour<IgShareDialog>.instance.err_netw_title),
				new IgLocalizationTag(IgSingletonMonoBehaviour<IgShareDialog>.instance.err_netw_message)))
			{
				OnExitShare();
				return;
			}
			IgSingletonMonoBehaviour<IgShareDialog>.i.ShowShot(text, OnExitShare,
				IgShareDialog.ShowReason.MISSION_VICTORY);
		}
	}

	private void OnExitShare()
	{
		shareButtonPanel.BringIn();
		backButtonPanel.BringIn();
	}
}
