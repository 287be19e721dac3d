/*
 * Runs a two-tab screen for achievements and challenges. It builds button lists from the
 * achievements manager and the player's challenge records, and a coroutine swaps the visible panel
 * group for each tab. The last selected item in each tab drives the description text, the scroll
 * position and the share button. Showing the screen runs Start once, rebuilds the lists only when
 * the available achievement set has changed, and then opens the achievements tab. Hiding and
 * sharing both pass through the HIDE state, and sharing records the tab to return to. Challenge
 * rerolls are gated by a count check and by a cooldown timer that only ticks while the challenges
 * tab is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class IgAchievementCenter : IgSingletonMonoBehaviour<IgAchievementCenter> {
	public UIPanel[] generalPanels;
	public UIPanel parentPanel;

	public IgGUIInputHelper backBtn;
	public IgGUIInputHelper shareButton;

	public StatePanels[] statePanels;

	/// <summary>
	/// One button per available achievement, in the same order as availableAchievements, with two
	/// buttons per list row, so button i sits in row i / 2.
	/// </summary>
	private readonly List<AchievementButton> achButtons = new List<AchievementButton>();
	/// <summary>
	/// Starts as HIDE and is only reassigned inside OnChangeTabState (and reset by Start), after
	/// the old tab's panels have been hidden.
	/// </summary>
	private State _currentState = State.HIDE;
	public State currentState { get { return this._currentState; } }

	public SpriteText achDesc;
	public UIScrollList achList;
	public GameObject tripleAchPrefab;
	public GameObject btnAchPrefab;
	/// <summary>
	/// The array the achievement list was last built from; ShowAchievementCenter compares it with
	/// the manager's current array to decide whether to rebuild.
	/// </summary>
	private int[] currentAvailableAchievements;

	public SpriteText achievements_score;
	public SpriteText kill_score;

	public Tab[] tabs;

	public IgGUIInputHelper debugButton;

	private readonly List<ChallengeBtn> challengeBtns = new List<ChallengeBtn>();

	public delegate void ClickAchievementDelegate(string id);
	public delegate void ClickChallengeDelegate(string id);
	public delegate void TabClickDelegate(State st);

	/// <summary>
	/// Remembered selection for each tab; an empty value makes the click handlers fall back to the
	/// first button.
	/// </summary>
	private string lastAchievement = string.Empty;
	private string lastChallenge = string.Empty;

	/// <summary>
	/// Raised at most once per showing, because HideAchievementCenter clears it after invoking it.
	/// </summary>
	public event Action onHide;

	//Challenge Page
	[SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Global")]
	public GameObject prefabChallengeBtn;
	public UIScrollList challengesList;
	public SpriteText chalDesc;
	public SpriteText challengeBulletsCount;
	public IgGUIInputHelper relolButton;
	public SpriteText relolText;
	public SpriteText relolTimer;
	public GameObject relolInApps;
	[Header("Button for opening challenges on home|settings screen")]
	public GameObject[] challengeBtnObjects;

	public IgGameCenterButtonSpawner gc_arrowplace_1;
	public IgGameCenterButtonSpawner gc_arrowplace_2;

	public GameObject tSAPrefab;
	public GameObject scrollArrowsParent;
	private GameObject scrollArrows;

	/// <summary>
	/// Cooldown between rerolls, counted from the last reroll time stored in the player profile.
	/// </summary>
	public int MinutesToRelol = 30;

	public void HideAchievementCenter() {
		if(this.onHide != null) {
			this.onHide();
			this.onHide = null;
		}

		// ChangeTabState ignores a request for the state that is already current, so hiding an
		// already hidden screen does not start the panel coroutine.
		ChangeTabState(State.HIDE);
		// Leaving the screen counts as having seen the slider hint: the hint is stored and the
		// scroll arrows are hidden.
		this.TutorialHelperSliderMoved(null);

		IgGUIManager.SetStatePanels(generalPanels, false, false);

		if (IgBackground.isInstantiated) {
			IgBackground.i.Hide(this);
		}

		this.parentPanel.Dismiss();
	}

	public void ShowAchievementCenter() {
		// Covers a call that arrives before Unity has run Start; the wasStarted guard turns the
		// later Unity call into a no-op.
		if(!wasStarted) {
			this.Start();
		}

		if (IgBackground.isInstantiated) {
			IgBackground.i.Show(this, this.HideAchievementCenter, false);
		}

		IgGUIManager.SetStatePanels(generalPanels, true, false);
		// The two flags are passed as opposites, chosen by whether a pause menu instance exists.
		IgGUIManager.SetStatePanel(this.parentPanel, !IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated, IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated);

		// Both lists are rebuilt only when the available achievement set differs from the one last
		// built; otherwise the existing buttons are just refreshed below.
		if (!IgUtils.ArrayCompare(IgAchievementsManager.i.availableAchievements, this.currentAvailableAchievements, false)) {
			CreateAchievementsList();
			CreateChallengeList();
		}

		UpdateAchievements();
		UpdateChallenges();
		ChangeTabState(State.ACHIEVEMENTS);

		this.SetChallengeButton();

		// Finds the first button showing a real score; SetInfo writes "-" for a score of zero or
		// less, so such buttons are skipped. Its score label and row container go to the guide
		// dialog.
		UnityEngine.GameObject scoreObj = null;
		UIListItemContainer container = null;
		foreach (AchievementButton btn in this.achButtons) {
			if (btn.score != null) {
				if (!string.IsNullOrEmpty(btn.score.text)) {
					if(btn.score.text != "-") {
						scoreObj = btn.score.gameObject;
						container = btn.container;
						break;
					}
				}
			}
		}

		if (IgGuideDialog.ShowAchievementsAbout(this.achievements_score.gameObject, this.kill_score.gameObject, scoreObj)) {
			// While the guide is shown, the slider callback is detached and re-attached after one
			// second, so that scrolling to the highlighted row does not mark the slider hint as
			// seen.
			this.achList.slider.RemoveValueChangedDelegate(this.TutorialHelperSliderMoved);
			this.Invoke("SetTutorialHelperSliderMovedDelegate", 1);
			if (container != null) {
				this.achList.ScrollToItem(container);
			}
		}

		this.UpdateShareButton();
	}

	/// <summary>
	/// Reuses existing buttons. Surplus buttons are destroyed, the list is resized to (n + 1) / 2
	/// rows, and buttons are created only for slots that do not have one yet. Example: 5
	/// achievements give 3 rows and 6 slots, and the sixth slot stays empty.
	/// </summary>
	private void CreateAchievementsList() {
		int[] achievements = IgAchievementsManager.i.availableAchievements;
		this.currentAvailableAchievements = achievements;

		// Buttons are removed from the end, so the indices of the remaining buttons still line up
		// with the achievement array.
		while(achievements.Length < this.achButtons.Count) {
			IgGUIManager.i.DestroyGameObject(this.achButtons[this.achButtons.Count - 1].rootObj);
			this.achButtons.RemoveAt(this.achButtons.Count - 1);
		}

		IgGUIManager.i.ChangeListItemsCount(this.achList, (achievements.Length + 1) / 2, () => {
			GameObject go = gameObject.AddChild(this.tripleAchPrefab.transform);
			return go.GetComponentsInChildren<UIListItemContainer>(true)[0];
		});

		int idx = 0;
		// idx counts slots across rows, left slot then right slot, which gives the i / 2 row
		// mapping that ClickAchievement relies on.
		for (int i = 0; i < this.achList.Count; i++) {
			GameObject itemGO = ((MonoBehaviour)this.achList.GetItem(i)).gameObject;
			GameObject[] containers = new GameObject[2];

			// Each row is searched for the children named "left" and "right" to use as slot
			// parents.
			Transform[] objs = itemGO.GetComponentsInChildren<Transform>(true);
			for(int j = 0; j < objs.Length; j ++) {
				switch(objs[j].gameObject.name) {
					case "left":	containers[0] = objs[j].gameObject; break;
					case "right":	containers[1] = objs[j].gameObject; break;
				}
			}

			for(int j = 0;j < 2;j ++) {
				// A button is added only for a slot that is within the achievement count and has
				// no existing button.
				if( idx < achievements.Length && this.achButtons.Count <= idx ) {
					GameObject go = containers[j].AddChild(this.btnAchPrefab.transform);
					AchievementButton btn = new AchievementButton();
					btn.Initial(go);
					btn.del = this.ClickAchievement;
					btn.container = itemGO.GetComponentsInChildren<UIListItemContainer>(true)[0];
					this.achButtons.Add(btn);
				}
				idx ++;
			}
		}
		this.achList.ReScan();

		IgUtils.Assert(this.achButtons.Count == achievements.Length);

		// achIdx is reassigned on every rebuild, because reused buttons may now stand for a
		// different achievement; SetInfo reads it.
		for(int i = 0;i < achievements.Length;i ++) {
			this.achButtons[i].achIdx = achievements[i];
		}

		// The list object is held under TemporaryActivate while the layout pass and the button
		// refresh run.
		using (TemporaryActivate tmpActive = new TemporaryActivate(this.achList.gameObject)) {
			this.achList.LateUpdate();
			this.UpdateAchievements();
		}
	}

	private bool wasStarted = false;

	/// <summary>
	/// Ignored while the list is being scrolled, so a drag is not taken as a tap. An empty id
	/// selects the first button. The chosen button is highlighted and its row is scrolled into
	/// view.
	/// </summary>
	private void ClickAchievement(string id) {
		if(IgGUIManager.instance.IsScrollingList()) return;

		if (string.IsNullOrEmpty(id) && this.achButtons.Count > 0) {
			id = this.achButtons[0].Id;
		}

		this.lastAchievement = id;
		if(string.IsNullOrEmpty(id)) {
			this.achDesc.Text = string.Empty;
		} else {
			this.achDesc.Text = IgLocalization.instance.GetString(IgAchievementInfo.Desc(id));
		}

		int firstIdxScroll = 0;
		for (int i = 0; i < this.achButtons.Count; i++) {
			this.achButtons[i].SetTap(id == this.achButtons[i].Id);
			if(id == this.achButtons[i].Id) {
				// Two buttons share a row, so button 5 scrolls to row 2.
				firstIdxScroll = i / 2;
			}
		}

		this.achList.ScrollToItem(firstIdxScroll, this.achList.positionEaseDuration);
		this.UpdateShareButton();
	}

	private void UpdateAchievements() {
		for (int i = 0; i < this.achButtons.Count; i++) {
			this.achButtons[i].SetInfo();
		}

		this.achievements_score.Text = GetAchievementsScore().ToString();
		// The kill score shown is the points value of the ACH_KILLING_SCORE achievement.
		this.kill_score.Text = IgAchievementsManager.i.GetAchievementById("ACH_KILLING_SCORE").points.ToString();
	}

	private void UpdateChallenges() {
		for (int i = 0; i < this.challengeBtns.Count; i++) {
			this.challengeBtns[i].UpdateInfo(IgChallengesManager.i.GetChallengeInfo(this.challengeBtns[i].Id));
		}
	}

	private int GetAchievementsScore() {
		return IgAchievementsManager.i.totalScore;
	}

	/// <summary>
	/// Clears the guard so that Start runs its setup again.
	/// </summary>
	private void Restart() {
		this.wasStarted = false;
		this.Start();
	}

	/// <summary>
	/// One-time setup, run by Unity or early by ShowAchievementCenter. It wires the buttons, builds
	/// both lists, binds the tabs, hides every panel group at once, and disables the reroll button
	/// when rerolling is not allowed.
	/// </summary>
	private void Start() {
		if(this.wasStarted) return;

		this.wasStarted = true;

		this.backBtn.SetClickedAction(HideAchievementCenter);
		this.shareButton.SetClickedAction(this.OnShare);

		if(this.debugButton != null) {
			this.debugButton.SetClickedAction(this.OnDebug);
			IgGUIManager.SetEnableEZGUI(this.debugButton.gameObject, false);
		}

		IgGUIManager.i.AddScroll(this.achList);
		CreateAchievementsList();

		this.relolButton.Clicked += RelolChallenges;

		IgGUIManager.i.AddScroll(this.challengesList);
		CreateChallengeList();

		// Reset to HIDE so that the first ChangeTabState(ACHIEVEMENTS) is not skipped by the
		// same-state check.
		this._currentState = State.HIDE;
		for(int i = 0; i < this.tabs.Length; i++) {
			this.tabs[i].Initial(this.ChangeTabState);
		}

		if (statePanels != null && statePanels.Length > 0) {
			for(int i = 0; i < statePanels.Length; i ++) {
				IgGUIManager.SetStatePanels(statePanels[i].panels, false, true);
			}
		}

		// The scroll arrow object is created only once; its parent stays hidden until
		// SetScrollArrows reveals it.
		if (this.tSAPrefab != null && this.scrollArrowsParent != null && this.scrollArrows == null) {
			this.scrollArrows = this.scrollArrowsParent.AddChild(this.tSAPrefab.transform);
		}
		if (this.scrollArrowsParent != null) {
			this.scrollArrowsParent.SetRenderableRecursively(false);
		}

		// The first slider move from now on marks the slider hint as seen.
		this.SetTutorialHelperSliderMovedDelegate();

		IgGUIManager.SetStatePanels(this.generalPanels, false, true);
		this.parentPanel.DismissImmediate();

		IgGUIManager.SetEnableEZGUI(this.relolInApps, false);
		if(!this.RelolChallengesEnabled()) {
			IgGUIManager.SetEnableEZGUI(this.relolButton, false);
		}
	}

	private void SetTutorialHelperSliderMovedDelegate() {
		this.achList.slider.AddValueChangedDelegate(this.TutorialHelperSliderMoved);
	}

	/// <summary>
	/// The tab highlights change immediately, while the panel swap and the state change happen
	/// later in the coroutine. The challenges tab is refused while the profile reports challenges
	/// as unavailable.
	/// </summary>
	private void ChangeTabState(State st) {
		if (this.currentState == st) return;
		if (!IgPlayerProfile.i.IsChallengesAvailable() && st == State.CHALLENGES) return;

		for (int i = 0; i < this.tabs.Length; i++) {
			this.tabs[i].SetState(this.tabs[i].tabState == st);
		}

		StartRadicalRoutine(this.OnChangeTabState(st));
	}

	private static void StartRadicalRoutine(IEnumerator func) {
		RadicalRoutine rout = RadicalRoutine.Create(func);
		rout.dontSerialize = true;
		rout.Run();
	}

	/// <summary>
	/// Hides the active panels of the other states and waits for that to finish. It then commits
	/// the new state, waits one frame, shows the target panels and reselects the remembered item.
	/// </summary>
	private IEnumerator OnChangeTabState(State st) {
		UIPanel[] panels = null;
		UIPanel[] panelsActivate = null;
		for (int i = 0; i < this.statePanels.Length; i++) {
			if (st != this.statePanels[i].state) {
				IgUtils.ArrayAppendIf(ref panels, this.statePanels[i].panels, a => a != null && a.gameObject.IsActiveSafe());
			} else {
				IgUtils.ArrayAppend(ref panelsActivate, this.statePanels[i].panels);
			}
		}
		yield return IgGUIManager.SetStatePanelsCoroutine(panels, false, false, true);

		if (st == State.ACHIEVEMENTS) this.SetScrollArrows(true);

		// Runs before the state is assigned, so it reads the old state. Moving from achievements
		// to challenges marks the slider hint as seen, while opening challenges from HIDE does
		// not.
		if (st != State.ACHIEVEMENTS && this.currentState != State.HIDE) this.TutorialHelperSliderMoved(null);

		this._currentState = st;
		// The reroll timer only starts on entering challenges; its loop ends once the state
		// changes.
		if (st == State.CHALLENGES) StartRelolChallengesUpdate();
		yield return null;
		IgGUIManager.SetStatePanels(panelsActivate, true, false);

		switch (this.currentState) {
			case State.ACHIEVEMENTS:	this.ClickAchievement(this.lastAchievement); break;
			case State.CHALLENGES:		this.ClickChallenge(this.lastChallenge); break;
		}
	}

	[Serializable]
	public enum State {
		/// <summary>
		/// HIDE means the screen is closed; it is also the initial state.
		/// </summary>
		ACHIEVEMENTS,
		CHALLENGES,
		HIDE
	}

	[Serializable]
	public class StatePanels {
		public State state;
		public UIPanel[] panels;
	}

	[SuppressMessage("ReSharper", "ArrangeThisQualifier")]
	[Serializable]
	public class Tab {
		public IgGUIInputHelper btn;
		public State tabState;

		private TabClickDelegate del;

		public void Initial(TabClickDelegate _del) {
			this.del = _del;

			this.btn.Clicked += () => {
				if (this.del != null) {
					this.del.Invoke(this.tabState);
				}
			};

			// Every tab starts highlighted; the first ChangeTabState leaves only the active tab
			// highlighted.
			this.btn.Tap = true;
		}

		public void SetState(bool tap)	{
			this.btn.Tap = tap;
		}
	}

	/// <summary>
	/// Works like ClickAchievement, but with one button per row, so the row index equals the button
	/// index. It has no scroll guard.
	/// </summary>
	private void ClickChallenge(string id) {
		if (string.IsNullOrEmpty(id) && this.challengeBtns.Count > 0) {
			id = this.challengeBtns[0].Id;
		}

		this.lastChallenge = id;
		this.chalDesc.Text = IgLocalization.instance.GetString(IgChallengeInfo.IdToDesc(id));

		int firstIdxScroll = 0;
		for (int i = 0; i < this.challengeBtns.Count; i++) {
			this.challengeBtns[i].SetTap(id == this.challengeBtns[i].Id);
			if (id == this.challengeBtns[i].Id) {
				firstIdxScroll = i;
			}
		}

		this.challengesList.ScrollToItem(firstIdxScroll, this.challengesList.positionEaseDuration);
		this.UpdateShareButton();
	}

	/// <summary>
	/// Lists the current challenges newest first, followed by completed challenges that are still
	/// available, also newest first. Buttons are reused in that order.
	/// </summary>
	private void CreateChallengeList() {
		this.SetChallengesBullets();
		IgChallengesManager.i.UpdateProfileChallengesList();

		List<IgChallengeInfo> challengeInfos = new List<IgChallengeInfo>();

		IgPlayerProfile nfo = IgPlayerProfile.instance;
		IgChallengesManager chalManager = IgChallengesManager.instance;

		// Null slots are dropped, and comparing y to x sorts by descending timestamp.
		IgPlayerProfile.Challenge[] ccs = nfo.currentChallenges.ArraySlice(x => x != null);
		Array.Sort(ccs, (x, y) => DateTimeOffset.Compare(y.timestamp, x.timestamp));
		foreach (IgPlayerProfile.Challenge cc in ccs) {
			IgChallengeInfo info = chalManager.GetChallengeInfo(cc.id);
			if (info != null) challengeInfos.Add(info);
		}

		{
			IgPlayerProfile.Challenge[] ccs1 = nfo.completeChallenges.ArrayClone();
			Array.Sort(ccs1, (x, y) => DateTimeOffset.Compare(y.timestamp, x.timestamp));
			foreach (IgPlayerProfile.Challenge cc in ccs1) {
				IgChallenge c = chalManager.GetChallenge(cc.id);
				// A completed challenge is skipped when the manager no longer knows it or reports
				// it as unavailable.
				if (c == null || !c.IsAvailable()) continue;

				IgChallengeInfo info = chalManager.GetChallengeInfo(c);
				if (info != null)
					challengeInfos.Add(info);
			}
		}

		// Clean
		if (this.challengeBtns.Count > challengeInfos.Count) {
			this.challengeBtns.RemoveRange(challengeInfos.Count, this.challengeBtns.Count - challengeInfos.Count);
		}

		IgGUIManager.i.ChangeListItemsCount(this.challengesList, challengeInfos.Count, () => {
			ChallengeBtn chBtn = new ChallengeBtn();
			UIListItemContainer result = chBtn.Initial(this.gameObject.AddChild(this.prefabChallengeBtn.transform));
			chBtn.del = ClickChallenge;
			this.challengeBtns.Add(chBtn);
			return result;
		});

		IgUtils.Assert(challengeInfos.Count == this.challengeBtns.Count);

		for (int i = 0; i < challengeInfos.Count; i++) {
			this.challengeBtns[i].UpdateInfo(challengeInfos[i]);
		}
	}

	/// <summary>
	/// Passes the current challenge ids to the manager, with an empty string for a null slot, then
	/// rewrites the leading buttons with the current challenges newest first. This matches the
	/// order CreateChallengeList uses. It then selects the first button, stores the reroll time and
	/// restarts the timer.
	/// </summary>
	private void RelolChallenges() {
		IgChallengesManager.i.UpdateProfileChallengesList(IgPlayerProfile.i.currentChallenges.ArraySlice(_ => true, arg => arg == null ? string.Empty : arg.id));

		if (this.challengeBtns != null && this.challengeBtns.Count > 0) {
			IgPlayerProfile.Challenge[] ccs = IgPlayerProfile.i.currentChallenges.ArraySlice(x => x != null);
			Array.Sort(ccs, (x, y) => DateTimeOffset.Compare(y.timestamp, x.timestamp));

			int idx = 0;
			foreach (IgPlayerProfile.Challenge cc in ccs) {
				IgChallengeInfo info = IgChallengesManager.i.GetChallengeInfo(cc.id);
				this.challengeBtns[idx].UpdateInfo(info);
				idx++;
			}
		} else {
			CreateChallengeList();
		}

		this.ClickChallenge(null);
		IgPlayerProfile.i.SetChallengesLastRelolTime(DateTimeOffset.Now);
		this.StartRelolChallengesUpdate();
	}

	/// <summary>
	/// Counts the available challenges and how many of them are complete. Rerolling is allowed only
	/// when the incomplete ones number at least twice CURRENT_CHALLENGES_NUM. Example: if that
	/// constant were 3, then 10 available with 5 complete gives 5 &lt; 6, so rerolling is off.
	/// </summary>
	private bool RelolChallengesEnabled() {
		int activeCount = 0;
		int activeProgress = 0;
		IgChallengesManager.i.ForeachChallenge(ch => {
			if (!ch.availabled) return;
			activeCount++;
			if (ch.complete) activeProgress++;
		});
		return (activeCount - activeProgress) >= (IgPlayerProfile.CURRENT_CHALLENGES_NUM * 2);
	}

	/// <summary>
	/// Picks the first mark whose progress is at least the player's points, and steps one mark
	/// further on an exact match unless it is the last mark. Points above every mark use the last
	/// one. Example: with marks 10, 25 and 50, 25 points show "25 / 50" and 30 points also show "30
	/// / 50".
	/// </summary>
	private void SetChallengesBullets() {
		int point = IgPlayerProfile.i.challengePoints;
		List<IgDatabase.AwardMark> awMarks = IgDatabase.i.challengeMarks;
		int mark = awMarks.Count - 1;
		for (int i = 0; i < awMarks.Count; i++) {
			if (awMarks[i].progress >= point) {
				mark = i;
				break;
			}
		}
		if (awMarks[mark].progress == point) {
			if (mark < (awMarks.Count - 1)) {
				mark++;
			}
		}
		this.challengeBulletsCount.Text = point + " / " + awMarks[mark].progress;
	}

	private void StartRelolChallengesUpdate() {
		if(!this.RelolChallengesEnabled()) {
			this.SetRelolButtonState(false, false);
			return;
		}
		// Stops any earlier timer coroutine, so only one countdown runs at a time.
		this.StopAllCoroutines();
		this.StartCoroutine("UpdateChallengeRelol");
	}

	/// <summary>
	/// Shows a countdown until the cooldown expires, then unlocks the button. Example: with a
	/// 30-minute cooldown and 12:15 elapsed, m = 30 - 12 - 1 = 17 and s = 60 - 15 = 45; 45 is odd,
	/// so the label reads "17 45". The separator alternates each second.
	/// </summary>
	private IEnumerator UpdateChallengeRelol() {
		int min = this.MinutesToRelol;
		DateTimeOffset dt = IgPlayerProfile.i.ChallengesLastRelolTime();
		if((DateTimeOffset.Now - dt).TotalMinutes >= min) {
			this.SetRelolButtonState(true, false);
			yield break;
		}

		this.SetRelolButtonState(false, true);

		// The loop ends when the challenges tab is left; re-entering the tab starts a fresh
		// countdown.
		while (this.currentState == State.CHALLENGES) {
			TimeSpan ts = DateTimeOffset.Now - dt;

			if(ts.TotalMinutes >= min) {
				this.SetRelolButtonState(true, false);
				break;
			}

			// ts.Minutes is the minutes component of the elapsed time (0 to 59), not the total
			// number of minutes.
			int m = min - ts.Minutes - 1;
			string str = m < 10 ? (m <= 0 ? "00" : "0" + m) : m.ToString();

			int s = 60 - ts.Seconds;

			str += s%2 != 0 ? " " : ":";

			str += (s < 10 ? (s <= 0 ? "00" : "0" + s) : s.ToString());

			this.relolTimer.Text = str;

			yield return null;
		}
	}

	/// <summary>
	/// en unblocks the button, and timer switches the label from text to countdown. When rerolling
	/// is not allowed, the button is left unblocked and both labels are hidden.
	/// </summary>
	private void SetRelolButtonState(bool en, bool timer) {
		bool relolIsEnabled = this.RelolChallengesEnabled();
		this.relolButton.block	= en ? false : relolIsEnabled;
		IgGUIManager.SetEnableEZGUI( this.relolText.gameObject	, timer ?	false	: relolIsEnabled);
		IgGUIManager.SetEnableEZGUI( this.relolTimer.gameObject	, !timer ?	false	: relolIsEnabled);
	}

	/// <summary>
	/// The challenge buttons on other screens are shown, and the challenges tab is unlocked, only
	/// when the profile reports challenges as available.
	/// </summary>
	private void SetChallengeButton() {
		if(this.challengeBtnObjects == null || this.challengeBtnObjects.Length == 0) {
			return;
		}

		bool b = IgPlayerProfile.i.IsChallengesAvailable();
		for (int i = 0; i < this.challengeBtnObjects.Length; i++) {
			this.challengeBtnObjects[i].SetRenderableRecursively(b);
		}

		for(int i = 0;i < this.tabs.Length;i ++) {
			if(this.tabs[i].tabState == State.CHALLENGES) {
				this.tabs[i].btn.Lock = !b;
				this.tabs[i].btn.enableClick = b;
			}
		}
	}

	/// <summary>
	/// Target of the delayed Invoke in SetScrollArrows.
	/// </summary>
	private void ShowScrollArrows() {
		this.SetScrollArrows(false);
	}

	/// <summary>
	/// GetHint being true means the hint has already been seen. With delayedShow and an unseen
	/// hint, the arrows stay hidden now and ShowScrollArrows shows them and plays their animation
	/// 0.5 s later. Any other call cancels that pending show.
	/// </summary>
	private void SetScrollArrows(bool delayedShow) {
		bool scrollArrowsNotShown = IgPlayerProfile.instance.GetHint(IgPlayerProfile.TutorialHint.ACHIEVEMENTCENTER_SLIDER);
		if(!scrollArrowsNotShown && delayedShow != false) {
			scrollArrowsNotShown = true;
			this.Invoke("ShowScrollArrows", 0.5f);
		} else {
			this.CancelInvoke("ShowScrollArrows");
		}

		if(this.scrollArrowsParent != null) {
			this.scrollArrowsParent.SetRenderableRecursively(!scrollArrowsNotShown);
		}

		if(this.scrollArrows != null) {
			if(!scrollArrowsNotShown) {
				this.scrollArrows.animation.Play();
			} else {
				this.scrollArrows.animation.Stop();
			}
		}
	}

	/// <summary>
	/// Used both as the slider callback and directly with null. It stores the hint, detaches itself
	/// and hides the arrows.
	/// </summary>
	private void TutorialHelperSliderMoved(IUIObject obj) {
		IgPlayerProfile.instance.SetHint(IgPlayerProfile.TutorialHint.ACHIEVEMENTCENTER_SLIDER);
		this.achList.slider.RemoveValueChangedDelegate(this.TutorialHelperSliderMoved);
		this.SetScrollArrows(false);
	}

	/// <summary>
	/// Produces share text only for a completed item in the current tab. The empty tag it returns
	/// otherwise disables the share button and aborts OnShare.
	/// </summary>
	private IgLocalizationTag GetShareText(out string icon, out string reasonid) {
		icon = null;
		reasonid = null;
		switch (this.currentState) {
			case State.ACHIEVEMENTS:
				IgAchievementInfo achInfo = IgAchievementsManager.i.GetAchievementById(this.lastAchievement);
				if (achInfo == null || !achInfo.complete) return IgLocalizationTag.empty;
				icon = achInfo.iconName;
				reasonid = achInfo.id;
				return IgShareDialog.FormatAchievementTag(this.lastAchievement);

			case State.CHALLENGES:
				IgChallengeInfo chInfo = IgChallengesManager.i.GetChallengeInfo(this.lastChallenge);
				if (chInfo == null || !chInfo.complete) return IgLocalizationTag.empty;
				icon = chInfo.iconName;
				reasonid = chInfo.id;
				return IgShareDialog.FormatChallengeTag(this.lastChallenge);
		}

		return IgLocalizationTag.empty;
	}

	/// <summary>
	/// The tab to restore once the share dialog returns.
	/// </summary>
	private State _share_state = State.HIDE;
	/// <summary>
	/// Gives up if there is no network or nothing to share. Otherwise it closes this screen through
	/// HIDE, first saving the tab, and opens the share dialog with OnExitShare as the return
	/// callback.
	/// </summary>
	private void OnShare() {
		if (!IgWWWInputHelper.CheckReachability(new IgLocalizationTag(IgShareDialog.instance.err_netw_title), new IgLocalizationTag(IgShareDialog.instance.err_netw_message))) return;

		string icon;
		string reasonid;
		IgLocalizationTag text = this.GetShareText(out icon, out reasonid);
		if(text.IsEmpty()) return;

		this.parentPanel.Dismiss();
		this.TutorialHelperSliderMoved(null);
		IgGUIManager.SetStatePanels(generalPanels, false, false);
		this._share_state = this.currentState;
		this.ChangeTabState(State.HIDE);

		if (IgShareDialog.isInstantiated) {
			switch (this.currentState) {
				case State.ACHIEVEMENTS:
					IgShareDialog.instance.ShowWithMoneyCheck(text, icon, OnExitShare, IgShareDialog.ShowReason.ACHIEVEMENT, reasonid);
					break;
				case State.CHALLENGES:
					IgShareDialog.instance.ShowWithMoneyCheck(text, icon, OnExitShare, IgShareDialog.ShowReason.CHALLENGE, reasonid);
					break;
			}
		}
	}

	/// <summary>
	/// Reopens the panels, restores the saved tab and refreshes both lists.
	/// </summary>
	private void OnExitShare() {
		IgGUIManager.SetStatePanel(this.parentPanel, !IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated, IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated);
		IgGUIManager.SetStatePanels(generalPanels, true, false);
		this.ChangeTabState(this._share_state);
		UpdateAchievements();
		UpdateChallenges();
	}

	[SuppressMessage("ReSharper", "ArrangeThisQualifier")]
	private void UpdateShareButton() {
		using (new TemporaryActivate(this.shareButton.gameObject)) {
			string icon;
			string reasonid;
			// The share button is enabled only when GetShareText yields a non-empty tag.
			this.shareButton.Control.controlIsEnabled = !this.GetShareText(out icon, out reasonid).IsEmpty();
		}
	}

	#region AchievementButton

	[ComponentsAllToGet]
	private class AchievementButton : IgPrefabClassConstructor {
		public GameObject rootObj;
		private IgGUIInputHelper btn;
		private IgAutoSetupIcon icon;
		private SpriteText progress;
		public IgLocalized aname;
		public SpriteText score;
		private IgAutoSetupIcon money_icon;

		[ComponentNotToGet]
		public UIListItemContainer container;

		/// <summary>
		/// Set to -1 until CreateAchievementsList assigns an achievement index.
		/// </summary>
		public int achIdx = -1;
		public string Id { get { return this.id; } }
		private string id;

		public ClickAchievementDelegate del;

		/// <summary>
		/// A three-state cache (-1 unknown, 0 empty icon, 1 real icon) so the icon is set up only
		/// when completion changes.
		/// </summary>
		private int isEmptyIcon = -1;

		public void Initial(GameObject obj) {
			this.rootObj = obj;

			// If initialization fails, no click handler is attached.
			if (!this.Initialization(obj)) return;

			this.btn.Tap = false;
			
			this.btn.Clicked += () => {
				if (this.del != null) {
					this.del(this.id);
				}
			};
		}

		public void SetInfo() {
			IgAchievementInfo info = IgAchievementsManager.i.GetAchievement(this.achIdx);

			// nd is true when this slot now holds a different achievement, including on the first
			// call; only then are the name and the score rewritten.
			bool nd = this.id != info.id;
			this.id = info.id;

			if (!info.complete) {
				if (this.isEmptyIcon != 0) {
					this.icon.SetupEmptyIcon();
					this.isEmptyIcon = 0;
				}
				this.progress.Text = info.perc + "%";
			} else {
				if (this.isEmptyIcon != 1) {
					// The border sprites are collapsed only when the real icon was set up
					// successfully.
					if (this.icon.SetupIcon(info.iconName)) {
						SpriteRoot backBorder1 = IgGUIManager.GetComponent<SpriteRoot>(this.btn.gameObject, "back_border_1");
						IgGUIManager.instance.SetSpriteRootDimensionsToZero(backBorder1);
						SpriteRoot backBorder2 = IgGUIManager.GetComponent<SpriteRoot>(this.btn.gameObject, "back_border_2");
						IgGUIManager.instance.SetSpriteRootDimensionsToZero(backBorder2);
					}
					this.isEmptyIcon = 1;
				}

				this.progress.Text = string.Empty;
			}

			if (!info.NeedShare) {
				this.money_icon.SetupEmptyIcon();
			} else {
				this.money_icon.SetupCurrencyIcon(IgCurrency.Money);
			}

			if (nd) {
				this.aname.Localize(info.name);

				// A score of zero or less is shown as "-", which ShowAchievementCenter treats as
				// having no score.
				string s = info.score <= 0 ? "-" : info.score.ToString();
				if (s != this.score.Text) this.score.Text = s;
			}
		}

		public void SetTap(bool tap) {
			this.btn.Tap = tap;
		}
	}

	#endregion

	#region ChallenegeBtn

	[ComponentsAllToGet]
	private class ChallengeBtn : IgPrefabClassConstructor {
		private IgGUIInputHelper btn;
		private IgAutoSetupIcon mod;
		private SpriteText ctime;
		public IgLocalized cname;
		public IgLocalized status;
		private IgAutoSetupIcon diff;
		private IgAutoSetupIcon money_icon;

		[ComponentNotToGet]
		private UIListItemContainer cont;

		public ClickChallengeDelegate del;

		private string id;
		public string Id { get { return this.id; } }

		public UIListItemContainer Initial(GameObject go) {
			if (!this.Initialization(go)) return null;

			this.btn.Clicked += () => {
				if (this.del != null) {
					this.del(this.id);
				}
			};

			this.cont = IgGUIManager.GetComponent<UIListItemContainer>(go);
			return this.cont;
		}

		/// <summary>
		/// The status and badge show whether the challenge is current, complete or neither. The
		/// text line shows "points : condition" for one that has not been given yet, and the date
		/// otherwise.
		/// </summary>
		public void UpdateInfo(IgChallengeInfo _nfo) {
			bool nClicked = this.id != _nfo.id;
			this.id = _nfo.id;

			// ReSharper disable once PossibleNullReferenceException
			this.diff.SetupIcon(_nfo.iconName);

			if (!_nfo.NeedShare) {
				this.money_icon.SetupEmptyIcon();
			} else {
				this.money_icon.SetupCurrencyIcon(IgCurrency.Money);
			}

			if (_nfo.current) {
				this.mod.SetupIcon("NEW_RED");
				this.SetStatusText(IgLocTag.GUI_CHALLENGE_GIVEN);
			} else if (_nfo.complete) {
				this.SetStatusText(IgLocTag.GUI_CHALLENGE_EXECUTED);
				this.mod.SetupIcon("CHALLENGE_COMPLETE");
			} else {
				this.SetStatusText(IgLocalizationTag.space);
				this.mod.SetupEmptyIcon();
			}

			// The name is re-localized only when this button now holds a different challenge.
			if (nClicked) this.cname.Localize(IgChallengeInfo.IdToName(this.id));
			
			if(!_nfo.current && !_nfo.complete) {
				string str = _nfo.points + " : " + _nfo.condition;
				if (str != this.ctime.Text) this.ctime.Text = str;
			} else {
				// The localized format string receives the day, month and year as arguments 0, 1
				// and 2.
				string str = String.Format(IgLocalization.i.GetString(IgLocTag.GUI_DATE_FORMAT), _nfo.timestamp.Day, _nfo.timestamp.Month, _nfo.timestamp.Year);
				if (str != this.ctime.Text) this.ctime.Text = str;
			}
		}

		// ReSharper disable once ParameterHidesMember
		private void SetStatusText([LocalizationTag("AchievementStatus")] IgLocalizationTag strId) {
			if(this.status.tag != strId.tag) {
				this.status.Localize(strId);
			}
		}

		public void SetTap(bool tap) {
			this.btn.Tap = tap;
		}
	}

	#endregion

	#region DEBUG

	/// <summary>
	/// Handler for the debug button, which Start wires up and then disables.
	/// </summary>
	private void OnDebug() {
		
	}

	#endregion
}
