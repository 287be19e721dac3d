/*
 * A timed 3x3 swipe puzzle whose end may pay money and a shop item. Start builds the slot grid
 * once from the serialized icons and places, and it loads the table of start patterns. Show fills
 * the grid through GenerateStartPositions and resets the round state. Dragging a cell swaps it
 * with a neighbour. If both cells hold the same alchemy-enabled element, they merge instead: the
 * success chance rises, bonus time is banked and the vacated cell is refilled. Update runs the
 * timer down; at zero, once no move is animating, GameFinish rolls the reward, and a coroutine
 * counts it up and grants it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgMinigame : IgSingletonMonoBehaviour<IgMinigame>
{
	/// <summary>
	/// After each move the icon and element references are exchanged between cells. center,
	/// control, row and col stay with the cell.
	/// </summary>
	class Slot
	{
		public Vector3 center;
		public IgAutoSetupIcon icon;
		public IgInvisibleControl control;
		public int col; 
		public int row;
		/// <summary>
		/// False while the cell takes part in an animated move; OnPlaceInput ignores input on it
		/// then.
		/// </summary>
		public bool enabledMove;

		public bool isDrag;
		/// <summary>
		/// Recorded at the first DRAG event; the drag direction is measured from this point.
		/// </summary>
		public Vector3 startDragPos;

		public IgDatabase.MiniGameElement element;

		public void ResetIconPosition()
		{
			icon.gameObject.transform.localPosition = center;
		}

		public void DisableMove()
		{
			isDrag = false;
			enabledMove = false;
		}
	}

	/// <summary>
	/// Sums the drop weight of one reward item id over every cell that holds it.
	/// </summary>
	class RewardItem
	{
		public int probability;
		public string id;
	}

	[SerializeField]
	UIPanel[] basePanels;
	[SerializeField]
	UIPanel stopButtonPanel;
	[SerializeField]
	IgGUIInputHelper stopButton;
	[SerializeField]
	SpriteText successProbabilityText;
	[SerializeField]
	SpriteText timerText;
	[SerializeField]
	UIProgressBar timerProgress;
	[SerializeField]
	IgAutoSetupIcon[] slotIcons;
	[SerializeField]
	IgInvisibleControl[] slotPlaces;
	/// <summary>
	/// Indexed [row, col] and filled in Start.
	/// </summary>
	readonly Slot[,] slots = new Slot[slotsSize, slotsSize];
	[SerializeField]
	SpriteText rewardText;
	[SerializeField]
	IgAutoSetupIcon rewardIcon;
	[SerializeField]
	SpriteText gameRewardText;
	[SerializeField]
	GameObject[] effects;

	const int slotsSize = 3;
	/// <summary>
	/// At the start of a round no element may fill more than three cells.
	/// </summary>
	const int maxEqualElementsCount = slotsSize;
	const int gameTime = 20;
	const float moveTime = 0.15f;
	const float addTimeSpeedFactor = 3f;
	static readonly string startPositionsFile = "Data/MiniGameStartPositions";

	bool shown;
	bool wasStarted;
	Hashtable startPositionsTable;
	public bool isShown
	{
		get { return this.shown; }
	}

	/// <summary>
	/// Guarded by wasStarted because Show may call it before Unity does.
	/// </summary>
	void Start()
	{
		if (this.wasStarted)
			return;
		this.wasStarted = true;

		IgGUIManager.SetStatePanels(this.basePanels, false, true);
		IgGUIManager.SetStatePanel(this.stopButtonPanel, false, true);

		// slotIcons and slotPlaces are paired by index. Index i maps to row i/3 and column i%3;
		// for example, index 5 maps to row 1, column 2.
		IgUtils.Assert(slotsSize * slotsSize == this.slotIcons.Length);
		for (int i = 0; i < this.slotIcons.Length; i++)
		{
			Slot slot = new Slot();
			slot.icon = this.slotIcons[i];
			slot.control = this.slotPlaces[i];
			slot.center = slot.icon.transform.localPosition;
			slot.row = i / slotsSize;
			slot.col = i % slotsSize;
			this.slots[slot.row, slot.col] = slot;
			slot.control.SetColliderSize(140f, 140f);
			// The lambda captures the loop-local slot, so each control reports its own cell.
			slot.control.AddInputDelegate((ref POINTER_INFO p) => OnPlaceInput(ref p, slot));
		}

		string json = IgUtils.LoadTextResource(startPositionsFile);
		// GenerateStartPositions uses this table to map a key of repeated-element counts to a list
		// of nine-character fill patterns.
		this.startPositionsTable = MiniJSON.jsonDecode(json) as Hashtable;
		IgUtils.Assert(this.startPositionsTable != null);
		this.stopButton.SetClickedControlAction(OnStopButton);
	}

	public void Show()
	{
		if (this.isShown)
			return;
		if (!this.wasStarted)
			this.Start();
		this.shown = true;

		if (IgBackground.isInstantiated)
			IgBackground.i.Show(this, null, false);
		IgGUIManager.SetStatePanels(this.basePanels, true, false);

		// Needs Start to have run, because it reads slots and startPositionsTable.
		this.GenerateStartPositions();
		
		foreach (Slot slot in slots)
		{
			slot.ResetIconPosition();
			slot.icon.SetupIcon(slot.element.id);
			// Elements whose moving flag is false stay fixed for the whole round.
			slot.enabledMove = slot.element.moving;
			slot.isDrag = false;
		}
		this.succcessProbability = 0;
		this.currentTimer = gameTime;
		this.addToTimer = 0f;
		this.movingSlots = 0;
		this.shownFinishButton = false;
		this.rewardText.Text = string.Empty;
		this.rewardIcon.SetupEmptyIcon();
		this.UpdateInformation();
	}

	public void Hide()
	{
		if (!this.isShown)
			return;
		this.shown = false;
		// Dropping the reference stops Update from advancing a reward that is still counting up.
		this.rewardCoroutine = null;

		if (IgBackground.isInstantiated)
			IgBackground.i.Hide(this);

		IgGUIManager.SetStatePanels(this.basePanels, false, false);
		IgGUIManager.SetStatePanel(this.stopButtonPanel, false, false);
	}

	void OnStopButton(IgGUIInputHelper button)
	{
		// While the reward runs, the button only sets forceFinish. ProcessReward then cuts the
		// count-up short and hides the game itself.
		if (this.rewardCoroutine != null)
			this.forceFinish = true;
		else
			this.Hide();
	}

	void OnPlaceInput(ref POINTER_INFO ptr, Slot slot)
	{
		if (!slot.enabledMove)
			return;

		if (this.currentTimer <= 0f)
			return;

		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				slot.isDrag = false;
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				// The first DRAG event only records where the drag started. A move is chosen on a
				// later DRAG event, once GetMoveSlot finds the offset large enough.
				if (!slot.isDrag)
				{
					slot.isDrag = true;
					slot.startDragPos = ptr.devicePos;
					break;
				}

				Slot moveToSlot = this.GetMoveSlot(slot, ptr.devicePos - slot.startDragPos);
				if (moveToSlot == null || !moveToSlot.enabledMove)
					break;

				// A merge needs the same element on both cells and alchemy enabled for that
				// element; any other pair is swapped.
				bool alchemyMove = slot.element == moveToSlot.element && slot.element.alchemyEnabled;
				Slot moveOtherSlot = null;
				if (alchemyMove)
				{
					// For a merge, the cell beyond the dragged one, on the side away from the
					// target, slides in to refill it. If that cell exists but is locked, the whole
					// move is cancelled.
					moveOtherSlot = this.GetOtherElementToMove(slot, moveToSlot);
					if (moveOtherSlot != null && !moveOtherSlot.enabledMove)
						break;
				}

				// Both cells stay locked until OnFinishMove, so no new drag can start on them
				// while they animate.
				slot.DisableMove();
				moveToSlot.DisableMove();

				const float offZ = 0.1f;
				EZAnimation swapAnimation = null;
				EZAnimation moveOtherAnimation = null;
				if (!alchemyMove)
				{
					moveToSlot.ResetIconPosition();
					swapAnimation = AnimatePosition.Do(moveToSlot.icon.gameObject, EZAnimation.ANIM_MODE.To, slot.center,
						EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.CircularOut), moveTime, 0f, null, null);
				}
				else if (moveOtherSlot != null)
				{
					moveOtherSlot.DisableMove();
					moveOtherSlot.ResetIconPosition();
					moveOtherAnimation = AnimatePosition.Do(moveOtherSlot.icon.gameObject, EZAnimation.ANIM_MODE.To, slot.center,
						EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.CircularOut), moveTime, 0f, null, null);
				}
				// Shifted in z by offZ so the moving icon doesn't share depth with the icon it
				// crosses.
				slot.icon.gameObject.transform.localPosition = slot.center + new Vector3(0f, 0f, -offZ);
				// Counts moves in flight; Update calls GameFinish only after this falls back to
				// zero.
				this.movingSlots++;
				AnimatePosition.Do(slot.icon.gameObject, EZAnimation.ANIM_MODE.To, moveToSlot.center + new Vector3(0f, 0f, -offZ),
					EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.CircularOut), moveTime,
					0f, null, x => this.OnFinishMove(slot, moveToSlot, alchemyMode: alchemyMove, swapAnimation: swapAnimation,
						moveOtherSlot: moveOtherSlot, moveOtherAnimation: moveOtherAnimation));
				break;
		}
	}

	/// <summary>
	/// Runs when the dragged icon arrives. It stops the companion animations, then commits the move
	/// and snaps every involved icon back to its cell's center.
	/// </summary>
	void OnFinishMove(Slot slot, Slot moveToSlot, bool alchemyMode,
		EZAnimation swapAnimation, Slot moveOtherSlot, EZAnimation moveOtherAnimation)
	{
		this.movingSlots--;
		if (swapAnimation != null)
			swapAnimation.Stop();
		if (moveOtherAnimation != null)
			moveOtherAnimation.Stop();

		if (alchemyMode)
		{
			// Capped at 100; for example, 90 plus an element worth 15 gives 100.
			this.succcessProbability = Mathf.Min(this.succcessProbability + moveToSlot.element.successProbability, 100);
			this.addToTimer += moveToSlot.element.timeBonus;
			moveToSlot.element = IgSingletonClassic<IgDatabase>.i.FindMiniGameElement(moveToSlot.element.GetAlchemyResult());
			moveToSlot.icon.SetupIcon(moveToSlot.element.id);

			// If a far cell slid in, its element and icon move into the dragged cell and the far
			// cell is refilled instead; otherwise the dragged cell is refilled.
			Slot fillSlot = slot;
			if (moveOtherSlot != null)
			{
				fillSlot = moveOtherSlot;
				slot.element = moveOtherSlot.element;
				IgUtils.Swap(ref slot.icon, ref moveOtherSlot.icon);
				moveOtherSlot.ResetIconPosition();
				moveOtherSlot.enabledMove = true;
			}
			fillSlot.element = CreateNewElement();
			fillSlot.icon.SetupIcon(fillSlot.element.id);

			if (this.effects != null && this.effects.Length > 0 && this.effects[0] != null)
			{
				Vector3 position = moveToSlot.control.transform.position + new Vector3(0f, 0f, -0.2f);
				var fx = Util.InstantiateGameObject(this.effects[0], position, Quaternion.identity, true, true);
				if (fx != null) fx.name = "fx";
			}
		}
		else 
		{
			// Icons are swapped with their elements, so each icon keeps showing its element and
			// ResetIconPosition below places it in its new cell.
			IgUtils.Swap(ref slot.element, ref moveToSlot.element);
			IgUtils.Swap(ref slot.icon, ref moveToSlot.icon);
		}
		slot.enabledMove = true;
		moveToSlot.enabledMove = true;
		slot.ResetIconPosition();
		moveToSlot.ResetIconPosition();
	}

	IgDatabase.MiniGameElement CreateNewElement()
	{
		var elements = IgSingletonClassic<IgDatabase>.i.miniGameElements;
		int index = IgMath.RandomItem(elements, i => i.playProbability);
		return IgSingletonClassic<IgDatabase>.i.miniGameElements[index];
	}

	/// <summary>
	/// Mirrors the target's offset through the dragged cell. For example, dragging from row 1,
	/// column 1 to column 2 gives column 0. Returns null when that cell falls outside the grid.
	/// </summary>
	Slot GetOtherElementToMove(Slot slot, Slot moveToSlot)
	{
		int offs_x = slot.col - moveToSlot.col;
		int offs_y = slot.row - moveToSlot.row;
		int move_x = slot.col + offs_x;
		int move_y = slot.row + offs_y;
		if (move_x >= 0 && move_x < slotsSize && move_y >= 0 && move_y < slotsSize)
			return this.slots[move_y, move_x];
		return null;
	}

	/// <summary>
	/// Below 20 units on both axes, no move is chosen. The larger axis sets the direction, and ties
	/// go to vertical. A positive y offset picks the row above (row - 1). Returns null at the grid
	/// edge.
	/// </summary>
	Slot GetMoveSlot(Slot slot, Vector3 offset)
	{
		float x = Mathf.Abs(offset.x);
		float y = Mathf.Abs(offset.y);
		if (Mathf.Max(x, y) < 20f)
			return null;

		if (x > y)
		{
			if (offset.x < 0f && slot.col > 0)
				return this.slots[slot.row, slot.col - 1];
			if (offset.x > 0f && slot.col < slotsSize - 1)
				return this.slots[slot.row, slot.col + 1];
		}
		else
		{
			if (offset.y > 0f && slot.row > 0)
				return this.slots[slot.row - 1, slot.col];
			if (offset.y < 0f && slot.row < slotsSize - 1)
				return this.slots[slot.row + 1, slot.col];
		}
		return null;
	}

	struct StartPosition
	{
		public int count;
		public IgDatabase.MiniGameElement element;
	}

	void GenerateStartPositions()
	{
		var elements = IgUtils.ArrayClone(IgSingletonClassic<IgDatabase>.i.miniGameElements);
		// Sorted by startProbability from high to low, so heavier elements claim cells first.
		Array.Sort(elements, (a, b) => b.startProbability - a.startProbability);

		int remainingCount = slotsSize * slotsSize;
		int totalWeight = 0;
		foreach (var element in elements)
			totalWeight += element.startProbability;
		IgUtils.Assert(totalWeight > 0);

		var positions = new StartPosition[0];
		foreach (var element in elements)
		{
			// Each element gets the whole part of its weighted share of the remaining cells; the
			// remainder adds one more cell with probability remainder/totalWeight. For weights 50,
			// 30 and 20 over 9 cells, the first share is 450/100 = 4, sometimes 5, capped to 3.
			// Then 180/50 gives 3 and 60/20 gives 3, for counts 3, 3, 3.
			int weight = element.startProbability * remainingCount;

			var position = new StartPosition { element = element };
			position.count = weight / totalWeight;
			weight -= position.count * totalWeight;
			if (weight > 0 && weight > UnityEngine.Random.Range(0, totalWeight))
				++position.count;

			IgUtils.Assert(position.count <= remainingCount);
			IgMath.UpdateMin(ref position.count, maxEqualElementsCount);
			if (position.count > 0)
				IgUtils.ArrayAppend(ref positions, position);

			remainingCount -= position.count;
			if (remainingCount == 0)
				break;

			// Removing this element's weight rescales the shares among the elements still left.
			totalWeight -= element.startProbability;
			IgUtils.Assert(totalWeight != 0);
		}

		Array.Sort(positions, (a, b) => b.count - a.count);

		// The key joins the counts above 1 in falling order: counts 3, 2, 1, 1 give "32", and 3,
		// 3, 3 give "333".
		string findKey = string.Empty;
		int currentCount = 0;
		// Runs of equal counts are shuffled when a new count starts, so tied elements get pattern
		// letters at random. currentCount ends at the first index of the last run.
		for (int i = 0; i < positions.Length; i++)
		{
			int count = positions[i].count;
			if (count != positions[currentCount].count)
			{
				if (i - currentCount > 1)
					IgUtils.ArrayShuffle(positions, currentCount, i);
				if (count == 0)
					break;
				currentCount = i;
			}
			if (count <= 1)
				continue;
			findKey += count.ToString();
		}

		var variants = this.startPositionsTable[findKey] as ArrayList;
		IgUtils.Assert(variants != null);

		// In the pattern, 'A' means positions[0] and 'B' means positions[1]. '_' takes the next
		// single-count element, starting from currentCount.
		string fillString = variants[UnityEngine.Random.Range(0, variants.Count)] as string;
		IgUtils.Assert(fillString != null && fillString.Length == slotsSize * slotsSize);
		int fillStringIndex = 0;

		for (int row = 0; row < slotsSize; row++)
			for (int col = 0; col < slotsSize; col++)
			{
				Slot slot = this.slots[row, col];
				char c = fillString[fillStringIndex];
				if (c == '_')
				{
					IgUtils.Assert(positions[currentCount].count == 1);
					slot.element = positions[currentCount].element;
					++currentCount;
				}
				else
				{
					int index = c - 'A';
					IgUtils.Assert(positions[index].count >= 1);
					--positions[index].count;
					slot.element = positions[index].element;
				}

				++fillStringIndex;
			}
	}

	int succcessProbability;
	float currentTimer;
	float addToTimer;
	int movingSlots;
	bool shownFinishButton;
	IgCoroutine rewardCoroutine;
	void Update()
	{
		if (!this.isShown)
			return;

		// The finish waits until movingSlots is zero so merges in flight complete before the
		// reward is rolled. shownFinishButton makes the finish run once.
		if (this.currentTimer > 0f)
			this.GameProcess();
		else if (!this.shownFinishButton && this.movingSlots == 0)
			this.GameFinish();
		
		if (this.rewardCoroutine != null && !this.rewardCoroutine.Process())
			this.rewardCoroutine = null;
	}

	void GameProcess()
	{
		float addTime = Time.deltaTime;
		this.currentTimer -= addTime;

		// Each frame the timer loses deltaTime and gains up to three times that from the bank. A
		// 6-second bonus therefore drains in 2 seconds, during which the timer climbs 4 seconds
		// net.
		float f = Mathf.Min(this.addToTimer, addTime * addTimeSpeedFactor);
		this.addToTimer -= f;
		this.currentTimer += f;

		if (this.currentTimer < 0f)
			this.currentTimer = 0f;

		this.UpdateInformation();
	}

	bool forceFinish;
	void GameFinish()
	{
		foreach (Slot slot in this.slots)
		{
			slot.ResetIconPosition();
			slot.icon.SetupEmptyIcon();
		}

		IgGUIManager.SetStatePanel(this.stopButtonPanel, true, false);

		this.shownFinishButton = true;
		this.UpdateInformation();

		this.forceFinish = false;
		string itemId;
		int money = this.CalculateReward(out itemId);
		// When nothing is won no coroutine starts, and the stop button simply hides the game.
		if (money > 0 || !string.IsNullOrEmpty(itemId))
			this.rewardCoroutine = new IgCoroutine(ProcessReward(money, itemId));
	}

	/// <summary>
	/// Sum of the rewards of all nine cells, shown live during play.
	/// </summary>
	int CurrentReward()
	{
		int result = 0;
		foreach (var slot in slots)
			result += slot.element.reward;
		return result;
	}

	/// <summary>
	/// Pays only if Random.Range(0, 100) falls below the success chance, so 0 never pays and 100
	/// always does. Money is the sum of the cell rewards, rounded by MoneyRoundUp. Item weights are
	/// summed per id. An item drops with a chance of itemsTotalProbability percent and is then
	/// picked by weight; for example, X at 10 twice plus Y at 20 gives a 40% drop chance, split
	/// evenly between X and Y.
	/// </summary>
	int CalculateReward(out string itemId)
	{
		itemId = null;
		if (UnityEngine.Random.Range(0, 100) >= this.succcessProbability)
			return 0;

		var rewardItems = new RewardItem[0];
		int itemsTotalProbability = 0;
		int result = 0;
		foreach (var slot in slots)
		{
			result += slot.element.reward;
			if (!string.IsNullOrEmpty(slot.element.rewardItem))
			{
				var rewardItem = Array.Find(rewardItems, x => x.id == slot.element.rewardItem);
				if (rewardItem == null)
				{
					rewardItem = new RewardItem { id = slot.element.rewardItem };
					IgUtils.ArrayAppend(ref rewardItems, rewardItem);
				}
				rewardItem.probability += slot.element.rewardItemProbability;
				itemsTotalProbability += slot.element.rewardItemProbability;
			}
		}

		if (UnityEngine.Random.Range(0, 100) < itemsTotalProbability)
		{
			var index = IgMath.RandomItem(rewardItems, x => x.probability);
			itemId = rewardItems[index].id;
		}

		return IgGameMode.MoneyRoundUp(result);
	}

	/// <summary>
	/// Counts the money up over 2 seconds of real time, unaffected by time scale, then grants the
	/// money and any item. It hides the game only when the count-up was forced to end.
	/// </summary>
	IEnumerator ProcessReward(int money, string itemId)
	{
		if (money > 0)
		{
			float startTime = Time.realtimeSinceStartup;
			const float calcTime = 2f;
			while (true)
			{
				float t = (Time.realtimeSinceStartup - startTime) / calcTime;
				if (t >= 1f || this.forceFinish)
					break;
				// Floors to tens; at t = 0.5 with money 1234 the text shows 610.
				int val = Mathf.RoundToInt((float)t * money) / 10 * 10;
				this.rewardText.Text = val.ToString();
				yield return null;
			}
			this.rewardText.Text = money.ToString();
		}
		IgSingletonClassic<IgPlayerProfile>.i.AddMoneyMain(money);
		if (!string.IsNullOrEmpty(itemId))
		{
			this.rewardIcon.SetupIcon(itemId);
			IgSingletonClassic<IgPlayerProfile>.i.AddShopItem(itemId);
		}

		if (this.forceFinish)
			this.Hide();
	}

	void UpdateInformation()
	{
		// Rounded up, so 0.2 seconds left shows "00 : 01" and 75.3 seconds shows "01 : 16".
		int seconds = Mathf.CeilToInt(this.currentTimer);
		int min = seconds / 60;
		int sec = seconds - min * 60;
		this.timerText.Text = string.Format("{0:D2} : {1:D2}", min, sec);
		this.successProbabilityText.Text = string.Format("{0} %", this.succcessProbability);
		// The bar fills as time runs out. Bonus time that pushes the timer above 20 seconds clamps
		// the bar to empty.
		this.timerProgress.Value = 1f - Mathf.Min(this.currentTimer / gameTime, 1f);
		int rewardValue = this.shownFinishButton ? 0 : this.CurrentReward();
		this.gameRewardText.Text = rewardValue <= 0 ? string.Empty : rewardValue.ToString();
	}
}
