using System;
using UnityEngine;
using Xunit;

public class MinigameTests : GameTest
{
	/// <summary>
	/// The distance between slot centres, across and down.
	/// </summary>
	const float slotSize = 140;

	// The minigame as its scene holds it: its panels, the 3x3 board of slots (an icon over an input place each), the
	// timer, the chance and reward texts, the stop button, and IgStartMinigame, which opens it
	static IgMinigame Scene()
	{
		Views.GuiManager();
		GameObject root = new GameObject("Minigame");
		root.SetActive(false);
		IgMinigame game = root.AddComponent<IgMinigame>();
		UIPanel board = Views.Child<UIPanel>(root, "Board");
		UIPanel stop = Views.Child<UIPanel>(root, "Stop");
		Views.Set(game, "basePanels", new UIPanel[] { board });
		Views.Set(game, "stopButtonPanel", stop);
		Views.Set(game, "stopButton", Views.Button(stop.gameObject, "Button"));
		Views.Set(game, "successProbabilityText", Views.Child<SpriteText>(board.gameObject, "Chance"));
		Views.Set(game, "timerText", Views.Child<SpriteText>(board.gameObject, "Timer"));
		Views.Set(game, "timerProgress", Views.Child<UIProgressBar>(board.gameObject, "TimerBar"));
		Views.Set(game, "rewardText", Views.Child<SpriteText>(board.gameObject, "Reward"));
		Views.Set(game, "rewardIcon", Views.Child<IgAutoSetupIcon>(board.gameObject, "RewardIcon"));
		Views.Set(game, "gameRewardText", Views.Child<SpriteText>(board.gameObject, "GameReward"));
		IgAutoSetupIcon[] icons = new IgAutoSetupIcon[9];
		IgInvisibleControl[] places = new IgInvisibleControl[9];
		for (int i = 0; i < 9; ++i)
		{
			// Row 0 is the top: slot 0 sits at (-140, 140), slot 4 at (0, 0), slot 8 at (140,
			// -140).
			Vector3 at = new Vector3((i % 3 - 1) * slotSize, (1 - i / 3) * slotSize, 0);
			places[i] = Views.Child<IgInvisibleControl>(board.gameObject, "Place" + i);
			places[i].transform.localPosition = at;
			// An icon starts at the same position as its place; Element pairs them by position,
			// not by index.
			icons[i] = Views.Child<IgAutoSetupIcon>(board.gameObject, "Icon" + i);
			icons[i].transform.localPosition = at;
		}
		Views.Set(game, "slotIcons", icons);
		Views.Set(game, "slotPlaces", places);
		root.SetActive(true);
		new GameObject("StartMinigame").AddComponent<IgStartMinigame>();
		return game;
	}

	// The element of the game data a slot shows
	static string Element(IgMinigame game, int slot)
	{
		IgAutoSetupIcon[] icons = Views.Get<IgAutoSetupIcon[]>(game, "slotIcons");
		Vector3 at = Views.Get<IgInvisibleControl[]>(game, "slotPlaces")[slot].transform.localPosition;
		// Icons move between places during play, so the icon at the place's position is the one
		// the slot shows.
		return Array.Find(icons, i => i.transform.localPosition == at).icontag;
	}

	// The player drags the element of a slot by a screen offset
	static void Drag(IgMinigame game, int slot, Vector2 offset)
	{
		IgInvisibleControl place = Views.Get<IgInvisibleControl[]>(game, "slotPlaces")[slot];
		// Two drag events from (300, 300) to the offset point, then a release ends the drag.
		foreach (Vector3 at in new[] { new Vector3(300, 300, 0), new Vector3(300 + offset.x, 300 + offset.y, 0) })
		{
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
			ptr.active = true;
			ptr.targetObj = place;
			ptr.devicePos = at;
			UIManager.instance.Send(ref ptr);
		}
		Send(place, POINTER_INFO.INPUT_EVENT.RELEASE);
	}

	static void Send(Component control, POINTER_INFO.INPUT_EVENT evt)
	{
		Views.Send(control, evt);
	}

	// Two slots side by side (or one above the other) that hold the same element: the first and the one that is dragged
	// onto it, with the drag
	static bool FindPair(IgMinigame game, out int to, out int from, out Vector2 drag)
	{
		// The right neighbour is tried first, then the one below. When no pair is found, every out
		// value is still set.
		for (to = 0; to < 9; ++to)
		{
			from = to + 1;
			drag = new Vector2(-100, 0);
			// to % 3 < 2 keeps the pair in one row: slot 2 and slot 3 are in different rows.
			if (to % 3 < 2 && Element(game, to) == Element(game, from))
				return true;
			// The slot below is dragged up by 100 to reach this one; from < 9 leaves out the
			// bottom row.
			from = to + 3;
			drag = new Vector2(0, 100);
			if (from < 9 && Element(game, to) == Element(game, from))
				return true;
		}
		from = -1;
		drag = Vector2.zero;
		return false;
	}

	static string Text(IgMinigame game, string field)
	{
		return Views.Get<SpriteText>(game, field).Text;
	}

	// The minigame opened by its scene: the board fills with the start elements; the player drags two equal elements
	// together, they become the next one and raise the chance of the reward; when the time is up the reward is
	// counted and paid, and the stop button closes the game
	[Fact]
	public void MergedElementsWinTheRewardWhenTheTimeIsUp()
	{
		IgMinigame game = Scene();
		EngineHost.RunFrames(2);
		Assert.True(game.isShown);
		// The game runs for 20 seconds and starts with no chance.
		Assert.Equal("00 : 20", Text(game, "timerText"));
		Assert.Equal("0 %", Text(game, "successProbabilityText"));
		for (int i = 0; i < 9; ++i)
			Assert.Contains(Element(game, i), new[] { "MG_COIN", "MG_BAG", "MG_GEM" });
		int money = IgPlayerProfile.i.money;

		int to, from;
		Vector2 drag;
		Assert.True(FindPair(game, out to, out from, out drag));
		string merged = IgDatabase.i.FindMiniGameElement(Element(game, to)).alchemy[0];
		Drag(game, from, drag);
		Views.Run(0.5f);
		Assert.Equal(merged, Element(game, to));
		// One merge brings the chance to 100 %.
		Assert.Equal("100 %", Text(game, "successProbabilityText"));
		int reward = int.Parse(Text(game, "gameRewardText"));

		// the time runs out, two seconds later for the merge's bonus
		Views.Run(19.5f);
		Assert.Equal("00 : 02", Text(game, "timerText"));
		Views.Run(2f);
		Assert.Equal("00 : 00", Text(game, "timerText"));
		// The reward is counted over these 3 seconds and paid rounded up by MoneyRoundUp.
		Views.Run(3f);
		Assert.Equal(IgGameMode.MoneyRoundUp(reward).ToString(), Text(game, "rewardText"));
		Assert.Equal(money + IgGameMode.MoneyRoundUp(reward), IgPlayerProfile.i.money);
		Assert.True(game.isShown);

		Views.Tap(Views.Get<IgGUIInputHelper>(game, "stopButton"));
		Assert.False(game.isShown);
	}

	// Two bags side by side (as a board may deal them) merge into the chest, whose prize, a medikit, lands in the
	// player's store when the time is up
	[Fact]
	public void MergedBagsMakeAChestWhosePrizeLandsInTheStore()
	{
		IgMinigame game = Scene();
		EngineHost.RunFrames(2);
		IgDatabase.MiniGameElement bag = IgDatabase.i.FindMiniGameElement("MG_BAG");
		// The slots are a two-dimensional array: [0, 0] and [0, 1] are slots 0 and 1, the pair the
		// drag below uses.
		Array slots = Views.Get<Array>(game, "slots");
		Views.Set(slots.GetValue(0, 0), "element", bag);
		Views.Set(slots.GetValue(0, 1), "element", bag);
		int medikits = IgPlayerProfile.i.GetShopItemCount("i_medikit_1");

		Drag(game, 1, new Vector2(-100, 0));
		Views.Run(0.5f);
		Assert.Equal("MG_CHEST", Element(game, 0));
		// Covers the 20-second timer and the time after it.
		Views.Run(25f);
		Assert.Equal(medikits + 1, IgPlayerProfile.i.GetShopItemCount("i_medikit_1"));
	}

	// Two different elements only change places and the chance stays; with no chance the end of the time pays nothing
	[Fact]
	public void DifferentElementsSwapAndNoChanceWinsNothing()
	{
		IgMinigame game = Scene();
		EngineHost.RunFrames(2);
		int money = IgPlayerProfile.i.money;
		int slot = 0;
		// Finds the first slot, outside the right column, whose right neighbour holds another
		// element.
		while (slot % 3 == 2 || Element(game, slot) == Element(game, slot + 1))
			++slot;
		string left = Element(game, slot);
		string right = Element(game, slot + 1);

		Drag(game, slot + 1, new Vector2(-100, 0));
		Views.Run(0.5f);
		Assert.Equal(right, Element(game, slot));
		Assert.Equal(left, Element(game, slot + 1));
		Assert.Equal("0 %", Text(game, "successProbabilityText"));

		Views.Run(25f);
		Assert.Equal(string.Empty, Text(game, "rewardText"));
		Assert.Equal(money, IgPlayerProfile.i.money);
	}

	// The stop button while the reward is counted pays it at once and closes the game
	[Fact]
	public void StopWhileCountingPaysAtOnce()
	{
		IgMinigame game = Scene();
		EngineHost.RunFrames(2);
		int money = IgPlayerProfile.i.money;
		int to, from;
		Vector2 drag;
		Assert.True(FindPair(game, out to, out from, out drag));
		Drag(game, from, drag);
		Views.Run(0.5f);
		int reward = IgGameMode.MoneyRoundUp(int.Parse(Text(game, "gameRewardText")));

		// 0.5 + 21.6 = 22.1 seconds: the 20 seconds and the 2-second bonus are over, but the
		// counting is not, so nothing is paid yet.
		Views.Run(21.6f);
		Assert.Equal(money, IgPlayerProfile.i.money);
		Views.Tap(Views.Get<IgGUIInputHelper>(game, "stopButton"));
		// One frame after the stop tap, the whole reward is paid.
		EngineHost.RunFrames(1);
		Assert.Equal(money + reward, IgPlayerProfile.i.money);
		Assert.Equal(reward.ToString(), Text(game, "rewardText"));
		Assert.False(game.isShown);
	}
}
