/*
 * Shows a coupon's icon in a panel and tints a sprite by the class of the coupon's character.
 */
using UnityEngine;
using System.Collections.Generic;

public class IgCuponIcon : MonoBehaviour
{
	public SimpleSprite coloredSprite;
	public SimpleSprite iconSprite;
	public UIPanel panel;

	private string storedItemId = string.Empty;
	private bool wasStarted = false;
	
	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		ImmediateHide();
	}

	public bool editorTestShow = false;
	void TestShow()
	{
		List<IgDatabase.ShopItem> all = IgDatabase.i.AllShopItems;
		all = all.FindAll(delegate(IgDatabase.ShopItem obj) {
			return obj.IsCupon();
		});
		StandartShow(all[Random.Range(0, all.Count)]);
	}

	public void StandartShow (IgDatabase.ShopItem item, bool anim = true)
	{
		if (!wasStarted)
			Start();
		// The icon is rebuilt only when the item id changes; a repeat call with the same item just
		// brings the panel in.
		if (storedItemId != item.id)
		{
			storedItemId = item.id;

			string keys = item.keys;
			if (string.IsNullOrEmpty(keys))
				return;

			// The key is keys without "cupon" and spaces, plus _GRADIENT, so "cupon fire" becomes
			// fire_GRADIENT. If that icon is missing, EMPTY is shown.
			keys = keys.Replace("cupon", string.Empty);
			keys = keys.Replace(" ", string.Empty);
			keys = keys + "_GRADIENT";
			string resultId = "EMPTY";
			if (!IgIconsManager.i.CheckIcon(keys))
			{

			} else
			{
				resultId = keys;
			}
			IgIconsTools.SetupIcon(iconSprite, IgIconsManager.i.GetIcon(resultId, false));

			IgDatabase.Stat character = IgDatabase.i.GetStatById(item.character);
			if (character !=  null)
			{
				Color color = IgIconsManager.i.FindColor(character.clas.ToString());
				coloredSprite.SetColor(color);
			}
		}
		if (anim)
			panel.BringIn();
	}

	public void ImmediateHide ()
	{
		panel.DismissImmediate();
	}
	
	public void StandartHide()
	{
		panel.Dismiss();
	}
}
