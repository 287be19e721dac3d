/*
 * Builds the nested pieces of the shop list. One is a row element that shows a shop item's icon,
 * owned count, "new" marker and rank chevrons. Another shows or hides six chevron sprites
 * according to a level. A third is a buy-button record that writes pack or recipe price texts and
 * checks whether the shown texts still match the data. The last wraps a database shop item and
 * reads its visibility, novelty and count live from the player profile on every access. The main
 * partial fills rows through ItemScroll.SetInfo and uses ButtonThree.CompareInfo to decide whether
 * buy panels must be refilled.
 */
using System;
using UnityEngine;

/// <summary>
/// Лист предметов - основа всех магазинов
/// Содежит и механику закупа предметов.
/// </summary>
public partial class IgShopListItem : IgDragableScrollList<IgShopListItem.ItemScroll>
{
	public class RankInfo
	{
		/// <summary>
		/// Size of the last chevron found by Initialization; Setup restores every shown chevron to
		/// this size.
		/// </summary>
		public	Vector2	rankSize;
		public readonly PackedSprite[] rank = new PackedSprite[6];

		public RankInfo()
		{
		}

		/// <summary>
		/// Looks up children named shevrone_1 to shevrone_6 under parent and keeps their
		/// PackedSprite, or null if a child is missing. A missing chevron trips the assert and is
		/// then skipped by Setup.
		/// </summary>
		public void Initialization( GameObject parent )
		{
			for ( int i = 0; i<rank.Length; i++ ) {
				var o = IgUtils.FindGameObject("shevrone_" + (i+1), parent.transform);
				rank[i] = (o != null) ? o.GetComponent<PackedSprite>() : null;
				IgUtils.Assert(rank[i] != null);
				if ( rank[i] != null ) {
					using ( new TemporaryActivate(o) ) {
						rankSize = new Vector2(rank[i].width,rank[i].height);
					}
				}
			}
		}

		/// <summary>
		/// Chevrons are hidden by shrinking them to zero size, not by deactivating them. When
		/// upgrade mode is off, level becomes -1, so every chevron hides. Otherwise chevron i shows
		/// when level &gt; i; for example, level 3 shows chevrons 0, 1 and 2 and hides 3 to 5.
		/// </summary>
		public void Setup( int level )
		{
			if ( !IgUnitUpgradeHelper.levelsUpgradeMode )
				level = -1;
			for ( int i = 0; i<rank.Length; i++ ) {
				if ( rank[i] != null ) {
					if ( level>i ) {
						rank[i].SetSize(rankSize.x,rankSize.y);
					} else {
						rank[i].SetSize(0,0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Скролл предмет
	/// </summary>
	[ComponentsAllToGet]
	public class ItemScroll : IgDragableScrollList<IgShopListItem.ItemScroll>.ButtonElement
	{
		public IgAutoSetupIcon icon;
		public SpriteText count;
		public IgAutoSetupIcon modificator;
		public	IgAutoSetupIcon green;
		/// <summary>
		/// Created with the row and bound to its chevrons in Initialization, after base
		/// initialization.
		/// </summary>
		public readonly	RankInfo rank = new RankInfo();
		public int numberScrollPosition;
		public Item item;

		public	override bool Initialization( GameObject parent )
		{
			var sup = base.Initialization(parent);
			rank.Initialization( parent );
			return	sup;
		}

		/// <summary>
		/// When hide is true, the row is blanked: icons are emptied, count is set to a single
		/// space, and all chevrons are hidden. When hide is false, only the base behaviour runs.
		/// </summary>
		public override void SetVisibility( bool hide )
		{
			base.SetVisibility( hide );
			if ( !hide ) {
				return;
			}
			icon.SetupEmptyIcon();
			count.Text = " ";
			modificator.SetupEmptyIcon();
			green.SetupEmptyIcon();
			rank.Setup(-1);
		}

		/// <summary>
		/// Stores the item and scroll position before the IsHidden check. FindButton and
		/// OnClickButton can therefore still match a hidden row by its item.
		/// </summary>
		public void SetInfo( Item current, int numberPosScroll,UIScrollList scroll, bool doAnimation, IgShopListItem list)
		{
			item = current;
			numberScrollPosition = numberPosScroll;
			if ( IsHidden ) {
				return;
			}
			icon.SetupIcon( current.raw.id );
			count.Text = current.count.ToString();
			if ( current.isNew ) {
				modificator.SetupIcon("NEW_RED");
			} else {
				modificator.SetupEmptyIcon();
			}
			green.SetupIcon("BACK_ON_ITEM");
			// Set only for ids queued with AddNeedAnimation. It scrolls to the row, spawns the
			// upgrade effect under the icon and plays the icon animation. It also registers the
			// effect with the list so LateUpdate can hide the effect while the row is clipped.
			if ( doAnimation ) {
				scroll.ScrollToItem(numberScrollPosition, 0.1f);
				var o = IgUtils.InstantiatePrefab("Prefabs/FX/GUIEffects/GUI_FX_Skill_upgrade", "UpgradeEffect", icon.gameObject, true);
				if ( o != null ) {
					o.transform.position += new Vector3(0, 0, 0.1f);
				}
				if ( icon.gameObject.animation != null ) {
					icon.gameObject.animation.Play();
				}
				if ( o != null ) {
					list.animatedItems.Add(new IgPair<GameObject, ItemScroll>(o, this));
				}
			}
			// item_level is shifted by one before Setup; for example, item_level 2 gives level 3,
			// so three chevrons show.
			rank.Setup(current.raw.item_level+1);
		}

		// Если полностью видем (иконка и отсечение)
		public	bool		IsFullVisible()
		{
			if ( gameObject==null )
				return	false;
			if ( icon==null )
				return	false;
			if ( icon.gameObject==null )
				return	false;
			if ( container==null )
				return	false;
			if ( !Util.IsActiveSafe(icon.gameObject) || !icon.gameObject.renderer.enabled )
				return	false;
			if ( container.ClipRect.height<1 )
				return	false;
			return	true;
		}
	}

	[System.Serializable]
	public class ButtonThree
	{
		public SpriteText price;
		public SpriteText promo;
		public SpriteText count;
		public IgGUIInputHelper button;
		/// <summary>
		/// True only when all three texts equal what SetupInfo(pack) writes; for example, amount 5
		/// must show as "+5".
		/// </summary>
		public bool CompareInfo( IgDatabase.ShopItemPack pack )
		{
			return price.Text == pack.price.price.ToString()
				&& promo.Text == pack.promo.ToString()
				&& count.Text == "+" + pack.amount.ToString();
		}
		/// <summary>
		/// Mirrors SetupInfo(recipe): the price comes from the recipe's first positive currency
		/// ingredient, or is empty, and promo and count must be empty.
		/// </summary>
		public bool CompareInfo( IgDatabase.Recipe validRecipe )
		{
			var    recipePrice  = validRecipe != null ? MakeRecipePrice(validRecipe) : null;
			string priceString = recipePrice != null ? recipePrice.price.ToString() : string.Empty;
			return	price.Text == priceString && promo.Text==string.Empty && count.Text==string.Empty;
		}
		public void SetupInfo( IgDatabase.ShopItemPack pack )
		{
			price.Text = pack.price.price.ToString();
			promo.Text = pack.promo.ToString();
			count.Text = "+" + pack.amount.ToString();
		}
		public void SetupInfo( IgDatabase.Recipe validRecipe )
		{
			var recipePrice = validRecipe != null ? MakeRecipePrice(validRecipe) : null;
			price.Text = recipePrice != null ? recipePrice.price.ToString() : string.Empty;
			promo.Text = string.Empty;
			count.Text = string.Empty;
		}
	}

	public class Item
	{
		public IgDatabase.ShopItem raw;
		public Item(IgDatabase.ShopItem setRaw)
		{
			raw = setRaw;
		}
		/// <summary>
		/// Unavailable items are never shown. Other items need the profile's view flag plus either
		/// being buyable or having a positive owned count.
		/// </summary>
		public bool show
		{
			get
			{
				if ( !raw.IsAvailable() )
					return false;
				return	IgSingletonClassic<IgPlayerProfile>.i.IsViewShopItem(raw.id, false)
						&& (raw.buy || count > 0);
			}
		}
		public bool isNew
		{
			get { return	IgSingletonClassic<IgPlayerProfile>.i.IsNewViewShopItem(raw.id, false); }
		}
		/// <summary>
		/// Read from the profile on each access, so it reflects purchases at once.
		/// </summary>
		public int count {
			get {
				return	IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(raw.id);
			}
		}
	}
}
