using System.Collections;
using UnityEngine;

// The roulette of an opened chest: the slots show what the chest may give, the got item among them, and a
// light runs over the slots, slowing down, until it stops on the got item
public class IgChestSlotsDialog : MonoBehaviour
{
	public IgAutoSetupIcon[] slotIcons;
	public PackedSprite[] slotFrames;		// a frame a slot, its state the kind of the slot (normal, rare, jackpot, coins, gems)
	public GameObject selection;
	public AudioSource tickSound;
	public int rounds = 2;
	public float stepTimeFirst = 0.05f;
	public float stepTimeLast = 0.4f;

	int slotsCount;
	int winner;

	public void StandartShow(string itemId, string lootId)
	{
		StopCoroutine("Spin");
		IgDatabase.Loot loot = IgSingletonClassic<IgDatabase>.i.GetLootByIndex(lootId);
		if (loot == null)
			return;

		// the got item first, then a random item for each slot of the chest
		string[] items = loot.GetLootSlot(new string[] { itemId });
		items[0] = itemId;
		slotsCount = Mathf.Min(items.Length, slotIcons.Length);
		if (slotsCount == 0)
			return;
		winner = Random.Range(0, slotsCount);
		IgUtils.Swap(ref items[0], ref items[winner]);

		for (int i = 0; i < slotIcons.Length; i++)
		{
			string id = i < slotsCount ? items[i] : null;
			SetupSlot(i, id, loot);
		}

		if (selection != null)
			selection.SetRenderableRecursively(true);
		StartCoroutine("Spin");
	}

	public void StandartHide()
	{
		StopCoroutine("Spin");
		if (selection != null)
			selection.SetRenderableRecursively(false);
	}

	void SetupSlot(int index, string id, IgDatabase.Loot loot)
	{
		IgAutoSetupIcon icon = slotIcons[index];
		if (string.IsNullOrEmpty(id))
			icon.SetupEmptyIcon();
		else
			icon.SetupIcon(SlotIconTag(id, loot));

		if (index < slotFrames.Length && slotFrames[index] != null)
			slotFrames[index].PlayAnim(loot.GetTypeSlot(id));
	}

	static string SlotIconTag(string id, IgDatabase.Loot loot)
	{
		IgDatabase db = IgSingletonClassic<IgDatabase>.i;
		switch (db.CalculateLootChestType(id))
		{
			case IgDatabase.LootChestType.COINS:
			case IgDatabase.LootChestType.COINS_SPEC:
				return IgChestStorage.GetCoinsTag(db.GetChestCoins(new IgDatabase.ChestItem() { id = id }, loot));
			case IgDatabase.LootChestType.GEMS:
				return "GEMS_SMALL";
			case IgDatabase.LootChestType.C_ITEM:
				IgDatabase.LootCollection collection = db.GetLootCollection(id);
				return collection != null ? collection.idI : id;
		}
		return id;
	}

	IEnumerator Spin()
	{
		int steps = rounds * slotsCount + winner;
		for (int step = 0; step <= steps; step++)
		{
			int slot = step % slotsCount;
			if (selection != null)
				selection.transform.position = slotIcons[slot].transform.position;
			if (tickSound != null && tickSound.clip != null)
				tickSound.Play();

			float t = steps > 0 ? (float)step / steps : 1f;
			float wait = Mathf.Lerp(stepTimeFirst, stepTimeLast, t * t);
			for (float time = 0f; time < wait; time += IgUtils.RealTimeStep())
				yield return null;
		}
	}
}
