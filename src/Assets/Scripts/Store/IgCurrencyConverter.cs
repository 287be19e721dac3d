/*
 * Prices shop goods, rewards and chest contents, and moves currency in and out of the
 * IgPlayerProfile singleton. Price pairs a currency with an integer amount. Most getters read a
 * gem amount from IgDatabase and pass it to ConvertPrice with a per-category factor. ConvertPrice
 * multiplies gems into money and rounds through IgGameMode.MoneyRoundUp, so most returned prices
 * are in money. SpentCurrency checks the balance with CheckCurrency before deducting. The chest
 * helpers replace a rolled chest item on early opens or losses, based on IgStats counters.
 */
using System;
using UnityEngine;

public class IgCurrencyConverter
{
    /// <summary>
    /// The parameterless constructor leaves curr at the enum default and price at 0; several
    /// getters return such a Price to mean no price.
    /// </summary>
    [SaveGameSerialize]
    public class Price
    {
        public IgCurrency curr;

        public int price;

        public Price()
        {
        }

        public Price(IgCurrency c, int p)
        {
            this.price = p;
            this.curr = c;
        }

        public Price(IgCurrencyConverter.Price p)
        {
            this.curr = p.curr;
            this.price = p.price;
        }

        /// <summary>
        /// Returns false when either side is null, including when both are null.
        /// </summary>
        public static bool IsEqual(IgCurrencyConverter.Price a, IgCurrencyConverter.Price b)
        {
            return a != null && b != null && a.curr == b.curr && a.price == b.price;
        }

        /// <summary>
        /// Orders by currency enum value first, then by amount; only the sign of the result is
        /// meaningful.
        /// </summary>
        public static int Compare(IgCurrencyConverter.Price a, IgCurrencyConverter.Price b)
        {
            if (a.curr != b.curr)
            {
                return (int)(a.curr - b.curr);
            }
            return a.price - b.price;
        }

        public override string ToString()
        {
            return "{" + this.curr.ToString() + "," + this.price.ToString() + "}";
        }

        /// <summary>
        /// A null operand returns the other operand itself, not a copy. With different currencies
        /// the result is a copy of b and a is dropped. With the same currency the amounts are
        /// summed into a new Price.
        /// </summary>
        public static IgCurrencyConverter.Price operator +(IgCurrencyConverter.Price a, IgCurrencyConverter.Price b)
        {
            if (a == null)
            {
                return b;
            }
            if (b == null)
            {
                return a;
            }
            if (a.curr != b.curr)
            {
                return new IgCurrencyConverter.Price(b);
            }
            return new IgCurrencyConverter.Price(a.curr, a.price + b.price);
        }

        /// <summary>
        /// A null price stays null; otherwise a new Price holds the amount times b in the same
        /// currency.
        /// </summary>
        public static IgCurrencyConverter.Price operator *(IgCurrencyConverter.Price a, int b)
        {
            if (a == null)
            {
                return a;
            }
            return new IgCurrencyConverter.Price(a.curr, a.price * b);
        }
    }

    /// <summary>
    /// Money per gem for each price category, passed as the mult argument of ConvertPrice; for
    /// example 2 gems for a unit cap give 2 × 7500 = 15000 before rounding.
    /// </summary>
    public static readonly int convertion_unitcap = 7500;

    public static readonly int convertion_unitbuy = 7500;

    public static readonly int convertion_unitbuy_hs = 10000;

    public static readonly int convertion_mispbuy = 15000;

    public static readonly int convertion_ammobuy = 7500;

    public static readonly int convertion_opchest = 20000;

    public static readonly int convertion_geminch_green = 32000;

    public static readonly int convertion_geminch_gold = 15000;

    public static readonly int convertion_challengemark = 7500;

    public static readonly int convertion_sharemark = 7500;

    public static readonly int convertion_recipe = 5000;

    public static readonly int convertion_item = 5000;

    public static readonly int conversion_energy = 7500;

    public static readonly int conversion_specialreward = 10000;

    public static readonly int conversion_walkthrough = 10000;

    public static readonly int conversion_skirmish_specialreward = 7500;

    public static readonly int convertion_unitlevel = 10000;

    /// <summary>
    /// Per-completed-mission growth base used by MultiplyItemPrice: 1.029 in Tactics, 1.041 in
    /// every other mode.
    /// </summary>
    public static float itemPriceMultiplier
    {
        get
        {
            IgGameMode.Mode gameMode = IgGameMode.gameMode;
            return (gameMode != IgGameMode.Mode.Tactics) ? 1.041f : 1.029f;
        }
    }

    public static bool enabledInApps
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Any currency other than Gems gets the coin tag.
    /// </summary>
    public static string IconTagByPrice(IgCurrency p)
    {
        IgCurrency igCurrency = p;
        if (igCurrency != IgCurrency.Gems)
        {
            return "COIN";
        }
        return "GEM";
    }

    /// <summary>
    /// Gems are checked against the gem balance; every other currency is checked against money. A
    /// price equal to the balance passes.
    /// </summary>
    public static bool CheckCurrency(IgCurrencyConverter.Price p)
    {
        switch (p.curr)
        {
            case IgCurrency.Gems:
                return IgSingletonClassic<IgPlayerProfile>.instance.gems >= p.price;
            default:
                return IgSingletonClassic<IgPlayerProfile>.instance.money >= p.price;
        }
    }

    public static IgLocalizationTag GetNoMoneyTag(IgCurrency c, bool needBank)
    {
        return IgLocTag.MESS_NO_COINS;
    }

    /// <summary>
    /// Returns false with no change when the balance is too low. A zero or negative amount passes
    /// the check and returns true without any deduction.
    /// </summary>
    public static bool SpentCurrency(IgCurrencyConverter.Price p, IgReasonForSpending r)
    {
        if (!IgCurrencyConverter.CheckCurrency(p))
        {
            return false;
        }
        switch (p.curr)
        {
            case IgCurrency.Gems:
                if (p.price > 0)
                {
                    int gems = IgSingletonClassic<IgPlayerProfile>.instance.gems;
                    IgSingletonClassic<IgPlayerProfile>.instance.SpentGems(p.price, r);
                    if (IgSingletonClassic<IgPlayerProfile>.instance.gems + p.price != gems)
                    {
                        while (true)
                        {
                        }
                    }
                }
                break;
            default:
                if (p.price > 0)
                {
                    int money = IgSingletonClassic<IgPlayerProfile>.instance.money;
                    IgSingletonClassic<IgPlayerProfile>.instance.SpentMoney(p.price, r);
                    if (IgSingletonClassic<IgPlayerProfile>.instance.money + p.price != money)
                    {
                        while (true)
                        {
                        }
                    }
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Passes the amount straight to AddGems or AddMoney with no sign check; currencies other than
    /// Gems go to money.
    /// </summary>
    public static void AddCurrency(IgCurrencyConverter.Price p)
    {
        switch (p.curr)
        {
            case IgCurrency.Gems:
                IgSingletonClassic<IgPlayerProfile>.instance.AddGems(p.price);
                break;
            default:
                IgSingletonClassic<IgPlayerProfile>.instance.AddMoney(p.price);
                break;
        }
    }

    /// <summary>
    /// The gem cost grows linearly with level: with a step of 2 and capLevel 3 it is 6 gems, or
    /// 45000 money before rounding.
    /// </summary>
    public static IgCurrencyConverter.Price GetUnitCapPrice(int capLevel)
    {
        int cap_unlock_gems_step = IgSingletonClassic<IgDatabase>.instance.GetGeneralVariables().cap_unlock_gems_step;
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, (cap_unlock_gems_step * capLevel)), IgCurrencyConverter.convertion_unitcap);
    }

    /// <summary>
    /// The sign of Stat.price selects the currency: negative means that many gems, zero or positive
    /// means money. An ally the player already bought costs an empty Price. Allies convert gems at
    /// convertion_unitbuy, other units at convertion_unitbuy_hs; for example price -3 on a non-ally
    /// gives 30000. Money prices here are returned without rounding.
    /// </summary>
    public static IgCurrencyConverter.Price GetUnitBuyPrice(string statId)
    {
        IgCurrencyConverter.Price price = new IgCurrencyConverter.Price();
        if (IgDatabase.IsUnitAlly(statId))
        {
            if (IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(statId))
            {
                return price;
            }
            IgDatabase.Stat statById = IgSingletonClassic<IgDatabase>.instance.GetStatById(statId);
            if (statById == null)
            {
                return price;
            }
            if (statById.price < 0)
            {
                return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, -statById.price), IgCurrencyConverter.convertion_unitbuy);
            }
            return new IgCurrencyConverter.Price(IgCurrency.Money, statById.price);
        }
        else
        {
            IgDatabase.Stat statById2 = IgSingletonClassic<IgDatabase>.instance.GetStatById(statId);
            if (statById2 == null)
            {
                return price;
            }
            if (statById2.price < 0)
            {
                return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, -statById2.price), IgCurrencyConverter.convertion_unitbuy_hs);
            }
            return new IgCurrencyConverter.Price(IgCurrency.Money, statById2.price);
        }
    }

    /// <summary>
    /// Uses the same sign rule as unit prices; money amounts still pass through ConvertPrice, which
    /// only rounds them.
    /// </summary>
    public static IgCurrencyConverter.Price GetLevelUpPrice(IgDatabase.PrimaryUpgrade.Content cont)
    {
        if (cont == null)
        {
            return new IgCurrencyConverter.Price();
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price((cont.price >= 0) ? IgCurrency.Money : IgCurrency.Gems, Mathf.Abs(cont.price)), IgCurrencyConverter.convertion_unitlevel);
    }

    public static IgCurrencyConverter.Price GetMissionPackBuyPrice(IgDatabase.MissionPack.Ident id)
    {
        IgDatabase.MissionPack missionPackByIdentificator = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(id);
        return IgCurrencyConverter.GetMissionPackBuyPrice(missionPackByIdentificator);
    }

    /// <summary>
    /// price_buy is always treated as gems; a null pack gives an empty Price.
    /// </summary>
    public static IgCurrencyConverter.Price GetMissionPackBuyPrice(IgDatabase.MissionPack pack)
    {
        if (pack == null)
        {
            return new IgCurrencyConverter.Price();
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, pack.price_buy), IgCurrencyConverter.convertion_mispbuy);
    }

    public static IgCurrencyConverter.Price GetMissionPackUnlockPrice(IgDatabase.MissionPack.Ident id)
    {
        IgDatabase.MissionPack missionPackByIdentificator = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(id);
        return IgCurrencyConverter.GetMissionPackUnlockPrice(missionPackByIdentificator);
    }

    /// <summary>
    /// A factor of 0 is fine here because ConvertPrice ignores mult for money and only rounds.
    /// </summary>
    public static IgCurrencyConverter.Price GetMissionPackUnlockPrice(IgDatabase.MissionPack pack)
    {
        if (pack == null)
        {
            return new IgCurrencyConverter.Price();
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Money, pack.price_unlock), 0);
    }

    /// <summary>
    /// Through MakePrice, a null mission or a non-positive price_buy gives an empty Price instead
    /// of a converted zero.
    /// </summary>
    public static IgCurrencyConverter.Price GetMissionBuyPrice(IgDatabase.Mission mission)
    {
        return IgCurrencyConverter.MakePrice((mission != null) ? mission.price_buy : 0, IgCurrencyConverter.convertion_mispbuy);
    }

    /// <summary>
    /// Rejects non-positive gem amounts before ConvertPrice, which asserts mult &gt; 0 for gems.
    /// </summary>
    private static IgCurrencyConverter.Price MakePrice(int gemsPrice, int convertionFactor)
    {
        if (gemsPrice <= 0)
        {
            return new IgCurrencyConverter.Price();
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, gemsPrice), convertionFactor);
    }

    /// <summary>
    /// The stored price_type can be either currency; gems are converted with convertion_ammobuy and
    /// money is only rounded.
    /// </summary>
    public static IgCurrencyConverter.Price GetAmmunitionBasePrice(IgDatabase.Ammunition ammo)
    {
        if (ammo == null)
        {
            return new IgCurrencyConverter.Price();
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(ammo.price_type, ammo.price), IgCurrencyConverter.convertion_ammobuy);
    }

    /// <summary>
    /// In Tactics the base price is used. Otherwise the base price is reduced by the discounts of
    /// earlier entries in the prev chain that share ammo's currency and that the player bought.
    /// </summary>
    public static IgCurrencyConverter.Price GetAmmunitionSalePrice(IgDatabase.Ammunition ammo)
    {
        if (IgGameMode.gameMode == IgGameMode.Mode.Tactics)
        {
            return IgCurrencyConverter.GetAmmunitionBasePrice(ammo);
        }
        IgCurrencyConverter.Price price = new IgCurrencyConverter.Price();
        if (ammo == null)
        {
            return price;
        }
        int num = 0;
        // The walk stops after an entry whose prev lists it as child.
        for (IgDatabase.Ammunition ammunition = ammo.prev; ammunition != null; ammunition = ammunition.prev)
        {
            if (ammunition.price_type == ammo.price_type && IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionWasBuyed(ammunition.id))
            {
                num += ammunition.discount;
            }
            if (ammunition.prev != null && ammunition.prev.child == ammunition)
            {
                break;
            }
        }
        // The base price is already money, so gem discounts are scaled by convertion_ammobuy: base
        // 2 gems → 15000, minus one bought predecessor with discount 1 → 7500.
        price.curr = IgCurrency.Money;
        price.price = IgCurrencyConverter.GetAmmunitionBasePrice(ammo).price;
        switch (ammo.price_type)
        {
            case IgCurrency.Gems:
                price.price -= num * IgCurrencyConverter.convertion_ammobuy;
                break;
            default:
                price.price -= num;
                break;
        }
        // The sale price never drops below 100, then is rounded again.
        price.price = Mathf.Max(price.price, 100);
        return IgCurrencyConverter.ConvertPrice(price, 0);
    }

    /// <summary>
    /// Open price from the loot's own currency and amount; gems convert at convertion_opchest.
    /// </summary>
    public static IgCurrencyConverter.Price GetChestOpenPrice(IgDatabase.Loot loot)
    {
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(loot.open_currency, loot.open_price), IgCurrencyConverter.convertion_opchest);
    }

    /// <summary>
    /// Rewrites in place every item in loot.items whose lct result is GEMS to "coins_spec". Money
    /// loot and empty item lists are left as they are.
    /// </summary>
    public static void ConvertLootVariants(IgDatabase.Loot loot, ActionR<IgDatabase.LootChestType, string> lct)
    {
        if (loot == null || loot.type == IgDatabase.LootType.Money || loot.items == null || loot.items.Count == 0)
        {
            return;
        }
        for (int i = 0; i < loot.items.Count; i++)
        {
            if (lct(loot.items[i].id) == IgDatabase.LootChestType.GEMS)
            {
                loot.items[i].id = "coins_spec";
            }
        }
    }

    /// <summary>
    /// Gem count times a factor, rounded: chest_gold uses the gold factor, and every other chest id
    /// uses the green one. An unknown chest gives 0.
    /// </summary>
    public static int GetLootCoinsSpecial(string chestId)
    {
        IgDatabase.Loot lootByIndex = IgSingletonClassic<IgDatabase>.i.GetLootByIndex(chestId);
        if (lootByIndex == null)
        {
            return 0;
        }
        if (chestId == "chest_gold")
        {
            return IgGameMode.MoneyRoundUp(IgCurrencyConverter.convertion_geminch_gold * lootByIndex.getChestGems);
        }
        return IgGameMode.MoneyRoundUp(IgCurrencyConverter.convertion_geminch_green * lootByIndex.getChestGems);
    }

    /// <summary>
    /// First replaces the caller's reference with a fresh copy holding id and chance, so the object
    /// passed in is not modified. The filtered fixedOpen list is then indexed by how many times
    /// this chest has been opened. For example, a filtered list ["x", "gems"] on open count 1
    /// yields "coins_spec". When the list is empty or used up, AddCheckOpenChest decides instead.
    /// </summary>
    public static void CheckFirstOpenChest(IgDatabase.Loot loot, ref IgDatabase.ChestItem chestItem)
    {
        IgDatabase.ChestItem chestItem2 = new IgDatabase.ChestItem();
        chestItem2.id = chestItem.id;
        chestItem2.chance = chestItem.chance;
        chestItem = chestItem2;
        if (loot.fixedOpen == null)
        {
            IgCurrencyConverter.AddCheckOpenChest(loot, chestItem);
            return;
        }
        string[] array = IgUtils.ArrayClone<string>(loot.fixedOpen);
        // Returning true removes the entry: ITEM or C_ITEM entries whose shop item is missing, not
        // an item, or unavailable, and C_ITEM entries with no collection. COINS_SPEC and all other
        // types are kept.
        IgUtils.ArrayRemoveIf<string>(ref array, delegate(string obj)
        {
            IgDatabase.LootChestType lootChestType = IgSingletonClassic<IgDatabase>.i.CalculateLootChestType(obj);
            IgDatabase.ShopItem shopItem = null;
            switch (lootChestType)
            {
                case IgDatabase.LootChestType.ITEM:
                    shopItem = IgSingletonClassic<IgDatabase>.i.FindShopItemById(obj);
                    break;
                case IgDatabase.LootChestType.C_ITEM:
                    {
                        IgDatabase.LootCollection lootCollection = IgSingletonClassic<IgDatabase>.i.GetLootCollection(obj);
                        if (lootCollection == null)
                        {
                            return true;
                        }
                        shopItem = IgSingletonClassic<IgDatabase>.i.FindShopItemById(lootCollection.idI);
                        break;
                    }
                case IgDatabase.LootChestType.COINS_SPEC:
                default:
                    return false;
            }
            return shopItem == null || !shopItem.IsItem(false) || !shopItem.IsAvailable();
        });
        if (array == null || array.Length == 0)
        {
            IgCurrencyConverter.AddCheckOpenChest(loot, chestItem);
        }
        else
        {
            int openChestCount = IgStats.i.GetOpenChestCount(loot.id);
            if (openChestCount >= array.Length)
            {
                IgCurrencyConverter.AddCheckOpenChest(loot, chestItem);
            }
            else
            {
                chestItem.id = array[openChestCount];
                if (chestItem.id == "gems")
                {
                    chestItem.id = "coins_spec";
                }
            }
        }
    }

    /// <summary>
    /// Swaps in the phoenix only when phoenix is enabled, the chest is chest_gold, the player owns
    /// none and the hint check passes; otherwise the rolled id stays.
    /// </summary>
    private static void AddCheckOpenChest(IgDatabase.Loot loot, IgDatabase.ChestItem chestItem)
    {
        if (!IgSingletonClassic<IgDatabase>.i.IsPhoenixEnabled())
        {
            return;
        }
        string i_phoenix = IgDatabase.ShopItem.i_phoenix;
        if (loot.id == "chest_gold" && IgSingletonClassic<IgPlayerProfile>.i.GetShopItemCount(i_phoenix) == 0 && IgSingletonClassic<IgPlayerProfile>.i.CheckHint(IgPlayerProfile.TutorialHint.OPEN_CHEST_WITH_PHOENIX))
        {
            chestItem.id = i_phoenix;
        }
    }

    /// <summary>
    /// Uses the same copy step as CheckFirstOpenChest, then scripts drops by lost count.
    /// chest_brown's first loss, chest_green's first two and chest_gold's first two get fixed
    /// items, with the gold chest's second loss giving "coins_spec". Other ids and later counts
    /// keep the rolled item.
    /// </summary>
    public static void CheckFirstRemoveChest(string chestId, ref IgDatabase.ChestItem chestItem)
    {
        IgDatabase.ChestItem chestItem2 = new IgDatabase.ChestItem();
        chestItem2.id = chestItem.id;
        chestItem2.chance = chestItem.chance;
        chestItem = chestItem2;
        int lostChestCount = IgStats.i.GetLostChestCount(chestId);
        if (chestId == "chest_brown" && lostChestCount < 1)
        {
            chestItem.id = "i_dmg_boost_small";
        }
        if (chestId == "chest_green" && lostChestCount < 2)
        {
            if (lostChestCount == 1)
            {
                chestItem.id = "i_drop3";
            }
            else
            {
                chestItem.id = "i_ap_boost_medium";
            }
        }
        if (chestId == "chest_gold" && lostChestCount < 2)
        {
            if (lostChestCount == 1)
            {
                chestItem.id = "coins_spec";
                return;
            }
            chestItem.id = "i_hp_boost_big";
        }
    }

    /// <summary>
    /// Only the ids "gems" and "coins" set a price; any other id keeps the default-constructed
    /// Price.
    /// </summary>
    public static IgCurrencyConverter.Price GetRecipePrice(IgDatabase.Recipe.CurrencyRecipe cr)
    {
        IgCurrencyConverter.Price price = new IgCurrencyConverter.Price();
        if (cr.id == "gems")
        {
            price = new IgCurrencyConverter.Price(IgCurrency.Gems, cr.count);
        }
        if (cr.id == "coins")
        {
            price = new IgCurrencyConverter.Price(IgCurrency.Money, cr.count);
        }
        return IgCurrencyConverter.ConvertPrice(price, IgCurrencyConverter.convertion_recipe);
    }

    /// <summary>
    /// A negative shop_price_coins means that many gems at convertion_item each, so -2 becomes
    /// 10000 money. The result is then scaled by player progress and rounded.
    /// </summary>
    public static IgCurrencyConverter.Price GetItemPrice(IgDatabase.ShopItemPack pack)
    {
        int num = pack.shop_price_coins;
        if (num < 0)
        {
            num = -num * IgCurrencyConverter.convertion_item;
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Money, IgCurrencyConverter.MultiplyItemPrice(num)), 0);
    }

    /// <summary>
    /// The price is multiplied by itemPriceMultiplier raised to the number of completed missions,
    /// truncated to tens, and to thousands above 20000. For example, outside Tactics with 10
    /// missions, 10000 × 1.041^10 ≈ 14945 → 14940.
    /// </summary>
    public static int MultiplyItemPrice(int price)
    {
        int numberCompletedMissions = IgSingletonClassic<IgPlayerProfile>.i.GetNumberCompletedMissions();
        if (numberCompletedMissions == 0)
        {
            return price;
        }
        int num = (int)(Mathf.Pow(IgCurrencyConverter.itemPriceMultiplier, numberCompletedMissions) * (float)price) / 10 * 10;
        if (num > 20000)
        {
            num = num / 1000 * 1000;
        }
        return num;
    }

    /// <summary>
    /// Challenge gems convert at convertion_challengemark.
    /// </summary>
    public static IgCurrencyConverter.Price GetChallengeReward(IgDatabase.AwardMark chalMark)
    {
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, chalMark.gems), IgCurrencyConverter.convertion_challengemark);
    }

    /// <summary>
    /// The argument is treated as a gem amount and converted at convertion_sharemark.
    /// </summary>
    public static IgCurrencyConverter.Price GetShareSpecialReward(int rub)
    {
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, rub), IgCurrencyConverter.convertion_sharemark);
    }

    /// <summary>
    /// The gem cost comes from the general variables and converts at conversion_energy.
    /// </summary>
    public static IgCurrencyConverter.Price GetEnergyPrice()
    {
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, IgSingletonClassic<IgDatabase>.i.GetGeneralVariables().energy_price_gems), IgCurrencyConverter.conversion_energy);
    }

    /// <summary>
    /// A fixed single gem, that is 7500 money before rounding.
    /// </summary>
    public static IgCurrencyConverter.Price GetSpecialRewardSkirmishPrice()
    {
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(IgCurrency.Gems, 1), IgCurrencyConverter.conversion_skirmish_specialreward);
    }

    /// <summary>
    /// A null link or a non-positive priceValue gives an empty Price; otherwise the link's own
    /// currency is used.
    /// </summary>
    public static IgCurrencyConverter.Price GetWalkthroughPrice(IgDatabase.MissionWalkthrough link)
    {
        if (link == null || link.priceValue <= 0)
        {
            return new IgCurrencyConverter.Price();
        }
        return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(link.priceCurrency, link.priceValue), IgCurrencyConverter.conversion_walkthrough);
    }

    /// <summary>
    /// Gems become money at mult per gem and are rounded; 3 gems at 7500 give MoneyRoundUp(22500).
    /// Money is only rounded and mult is ignored. Any other currency returns the same instance
    /// unchanged.
    /// </summary>
    public static IgCurrencyConverter.Price ConvertPrice(IgCurrencyConverter.Price p, int mult)
    {
        if (p.curr == IgCurrency.Gems)
        {
            IgUtils.Assert(mult > 0);
            return new IgCurrencyConverter.Price(IgCurrency.Money, IgGameMode.MoneyRoundUp(p.price * mult));
        }
        if (p.curr == IgCurrency.Money)
        {
            return new IgCurrencyConverter.Price(IgCurrency.Money, IgGameMode.MoneyRoundUp(p.price));
        }
        return p;
    }
}
