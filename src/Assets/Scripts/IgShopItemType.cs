// The kinds of the shop's items, as the keys of an item name them (IgDatabase.ShopItem.keys), with their names
public static class IgShopItemType
{
	public enum Type
	{
		ITEM,
		CUPON,
		GRIND,
		RECIPER,
		OPENER
	}

	public static IgLocalizationTag GetLocalizationTag(Type type)
	{
		return new IgLocalizationTag("GUI_SHOP_ITEM_TYPE_" + type.ToString());
	}
}
