using UnityEngine;

// The slots of an opened chest: the got item in the first slot, then an item the chest may give in each other slot
public class IgChestSlotsDialog : MonoBehaviour
{
	public IgAutoSetupIcon[] slotIcons;
	public PackedSprite[] slotFrames;		// a frame a slot, its state the kind of the slot (normal, rare, jackpot, coins, gems)

	public void StandartShow(string itemId, string lootId)
	{
		IgDatabase.Loot loot = IgSingletonClassic<IgDatabase>.i.GetLootByIndex(lootId);
		if (loot == null)
			return;

		string[] items = loot.GetLootSlot(new string[] { itemId });
		items[0] = itemId;
		for (int i = 0; i < slotIcons.Length; i++)
		{
			string id = i < items.Length ? items[i] : null;
			SetupSlot(i, id, loot);
		}
	}

	public void StandartHide()
	{
		gameObject.SetActive(false);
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
}
