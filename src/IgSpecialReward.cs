/*
 * Gathers the special rewards a player can claim, hands them to a display coroutine, and credits
 * each one as it is shown. ShowSpecialRewards builds a list from two sources: leftover parts
 * stored in the player profile, then database rewards not yet claimed. Only rewards with a
 * positive AvailableCount are kept. ShowSpecialReward wraps a single type and count. Both pass a
 * callback to Show, which runs ShowSpecialRewardsCoroutine through a RadicalRoutine. AddReward
 * credits currency, shop items or chests, then records what remains: it lowers a stored part's
 * count, or saves the unclaimed rest as a new part.
 */
using UnityEngine;
using System.Collections.Generic;

public static partial class IgSpecialReward
{
    /// <summary>
    /// Wraps a reward from one of three sources: a bare type and count, a database SpecialReward
    /// kept in full, or a profile SpecialRewardPart kept in part. At most one of full and part is
    /// set, and AddReward uses that to decide how leftovers are recorded.
    /// </summary>
    private class RewardInfo
    {
        public enum Type
        {
            Currency,
            Item,
            Chest,
            Unavailable,
        }

        public RewardInfo(string _type, int _count)
        {
            count = _count;
            type = _type;
        }

        public RewardInfo(IgDatabase.SpecialReward reward)
        {
            tag = reward.tag;
            count = reward.count;
            type = reward.type;
            full = reward;
        }

        public RewardInfo(IgPlayerProfile.SpecialRewardPart reward)
        {
            tag = reward.tag;
            count = reward.count;
            type = reward.type;
            part = reward;
        }

        public IgLocalizationTag GetLocalizationTag()
        {
            // A null or empty tag falls back to IgLocalizationTag.space instead of building a tag.
            if (string.IsNullOrEmpty(tag))
            {
                return IgLocalizationTag.space;
            }
            return new IgLocalizationTag(tag);
        }
        /// <summary>
        /// "coins" and "gems" are currency. A shop item id gives Item, or Unavailable if the item
        /// is not available. A loot entry of type Chest gives Chest. The shop lookup runs first, so
        /// an id found in both tables counts as a shop item.
        /// </summary>
        public IgSpecialReward.RewardInfo.Type MakeType()
        {
            if (type == "coins" || type == "gems")
            {
                return Type.Currency;
            }
            IgDatabase.ShopItem shopItem = IgSingletonClassic<IgDatabase>.i.FindShopItemById(type);
            if (shopItem != null)
            {
                return shopItem.IsAvailable() ? Type.Item : Type.Unavailable;
            }
            IgDatabase.Loot lootByIndex = IgSingletonClassic<IgDatabase>.i.GetLootByIndex(type);
            if (lootByIndex != null && lootByIndex.type == IgDatabase.LootType.Chest)
            {
                return Type.Chest;
            }
            return Type.Unavailable;
        }
        public IgCurrencyConverter.Price GetCurrencyPrice(int _count)
        {
            IgCurrencyConverter.Price result = new IgCurrencyConverter.Price();
            // Non-positive counts and non-currency rewards return a default Price, which AddReward
            // passes to AddCurrency unchanged.
            if (_count <= 0)
            {
                return result;
            }
            if (this.MakeType() != Type.Currency)
            {
                return result;
            }
            // Any currency type other than "gems" is treated as coins.
            result.curr = ((!(this.type == "gems")) ? IgCurrency.Coins : IgCurrency.Gems);
            result.price = _count;
            // The raw count is converted with the special-reward conversion table before it is
            // credited.
            return IgCurrencyConverter.ConvertPrice(result, IgCurrencyConverter.conversion_specialreward);
        }

        /// <summary>
        /// Returns how much of count can be granted right now. A full reward that is no longer
        /// available gives 0.
        /// </summary>
        public int AvailableCount()
        {
            if (full != null && !full.IsAvailable())
            {
                return 0;
            }
            int result;
            switch (this.MakeType())
            {
                case Type.Currency:
                    result = count;
                    break;
                case Type.Item:
                    result = count;
                    break;
                case Type.Chest:
                    // Chests are limited by free loot slots. If the cap leaves 2 free slots and
                    // count is 5, the result is 2. If the loot count already meets or exceeds the
                    // cap, Max clamps the result to 0.
                    result = Mathf.Min(Mathf.Max(IgPlayerProfile.LOOT_CAP - IgSingletonClassic<IgPlayerProfile>.i.GetLootCount(), 0), count);
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }
        public string tag;
        public int count;
        public string type;
        public IgDatabase.SpecialReward full;
        public IgPlayerProfile.SpecialRewardPart part;
    }
    public static bool isShow { get; private set; }

    /// <summary>
    /// True while rewards are already showing, or while a message box, dialog or cloud restore
    /// dialog is active, or while the guide dialog is locked. isInstantiated is checked before .i,
    /// so a dialog that was never created does not block.
    /// </summary>
    private static bool isBlocked
    {
        get
        {
            if (isShow)
            {
                return true;
            }
            if (IgSingletonMonoBehaviour<IgMessageBox>.isInstantiated && IgSingletonMonoBehaviour<IgMessageBox>.i.isActive)
            {
                return true;
            }
            if (IgSingletonMonoBehaviour<IgMessageBoxDialog>.isInstantiated && IgSingletonMonoBehaviour<IgMessageBoxDialog>.i.IsShow)
            {
                return true;
            }
            if (IgSingletonMonoBehaviour<IgCloudRestoreDialog>.isInstantiated && IgSingletonMonoBehaviour<IgCloudRestoreDialog>.i.IsActivated)
            {
                return true;
            }
            if (IgGuideDialog.isDialogLocked)
            {
                return true;
            }
            return false;
        }
    }

    public static readonly Vector3 mainmenupos = new Vector3(0f, 0f, -98f);
    public static readonly Vector3 combatpos = new Vector3(0f, 0f, 301f);

    public static void ShowSpecialRewards(GameObject prefabSpecialReward)
    {
        ShowSpecialRewards(prefabSpecialReward, Vector3.zero);
    }
    public static void ShowSpecialRewards(GameObject prefabSpecialReward, Vector3 pos)
    {
        if (IgSpecialReward.isBlocked)
        {
            return;
        }
        List<IgDatabase.SpecialReward> specialRewards = IgSingletonClassic<IgDatabase>.i.specialRewards;
        // With no database rewards at all, the method returns, so stored parts are not shown
        // either.
        if (specialRewards == null || specialRewards.Count == 0)
        {
            return;
        }
        List<IgSpecialReward.RewardInfo> list = new List<IgSpecialReward.RewardInfo>();
        // Leftover parts are added first, so they come before new rewards in the display list.
        IgPlayerProfile.SpecialRewardPart[] specialRewardParts = IgSingletonClassic<IgPlayerProfile>.i.GetSpecialRewardParts();
        for (int i = 0; i < specialRewardParts.Length; i++)
        {
            IgPlayerProfile.SpecialRewardPart specialRewardPart = specialRewardParts[i];
            if (specialRewardPart != null)
            {
                IgSpecialReward.RewardInfo rewardInfo = new IgSpecialReward.RewardInfo(specialRewardPart);
                if (rewardInfo.AvailableCount() > 0)
                {
                    list.Add(rewardInfo);
                }
            }
        }
        for (int j = 0; j < specialRewards.Count; j++)
        {
            IgDatabase.SpecialReward specialReward = specialRewards[j];
            if (specialReward != null)
            {
                if (specialReward.IsAvailable())
                {
                    // Rewards whose id the profile already holds are skipped; the callback below
                    // records the id when a reward is granted.
                    if (!IgSingletonClassic<IgPlayerProfile>.i.HasSpecialReward(specialReward.id))
                    {
                        IgSpecialReward.RewardInfo rewardInfo2 = new IgSpecialReward.RewardInfo(specialReward);
                        if (rewardInfo2.AvailableCount() > 0)
                        {
                            list.Add(rewardInfo2);
                        }
                    }
                }
            }
        }
        // The callback receives the reward and the count c to grant. A full reward's id is marked
        // claimed before crediting, so a partial grant still counts as claimed and its remainder
        // becomes a part in AddReward.
        IgSpecialReward.Show(prefabSpecialReward, list, pos, null, delegate(IgSpecialReward.RewardInfo r, int c)
        {
            if (r.full != null)
            {
                IgSingletonClassic<IgPlayerProfile>.i.SetSpecialReward(r.full.id);
            }
            IgSpecialReward.AddReward(r, c);
        });
    }

    public static string GetCurrencyTag(IgCurrency c)
    {
        if (c == IgCurrency.Gems)
        {
            return "gems";
        }
        return "coins";
    }
    /// <summary>
    /// addImmediate decides when to credit the reward. With true it is credited before display.
    /// With false it is credited in the callback. With null this method never credits it and only
    /// calls onShow.
    /// </summary>
    public static void ShowSpecialReward(GameObject prefabSpecialReward, string _type, int _count, System.Action onFinish, System.Action onShow, Vector3 pos, bool? addImmediate = null)
    {
        List<IgSpecialReward.RewardInfo> list = new List<IgSpecialReward.RewardInfo>();
        list.Add(new IgSpecialReward.RewardInfo(_type, _count));
        if (addImmediate != null && addImmediate.Value)
        {
            IgSpecialReward.AddReward(list[0], _count);
        }
        IgSpecialReward.Show(prefabSpecialReward, list, pos, onFinish, delegate(IgSpecialReward.RewardInfo r, int c)
        {
            if (onShow != null)
            {
                onShow();
            }
            if (addImmediate != null && !addImmediate.Value)
            {
                IgSpecialReward.AddReward(r, c);
            }
        });
    }

    private static void AddReward(IgSpecialReward.RewardInfo r, int _count)
    {
        switch (r.MakeType())
        {
            case IgSpecialReward.RewardInfo.Type.Currency:
                IgCurrencyConverter.AddCurrency(r.GetCurrencyPrice(_count));
                break;
            case IgSpecialReward.RewardInfo.Type.Item:
                IgSingletonClassic<IgPlayerProfile>.i.AddShopItem(r.type, _count);
                break;
            case IgSpecialReward.RewardInfo.Type.Chest:
                {
                    for (int i = 0; i < _count; i++)
                    {
                        IgSingletonClassic<IgPlayerProfile>.i.AddLoot(r.type);
                    }
                    break;
                }
            default:
                break;
        }
        // For a stored part, the granted amount is subtracted and empty parts are cleared. The
        // early return stops a second part from being created.
        if (r.part != null)
        {
            IgPlayerProfile.SpecialRewardPart part = r.part;
            part.count -= _count;
            IgSingletonClassic<IgPlayerProfile>.i.ClearEmptySpecialRewardParts();
            return;
        }
        // For a full reward or a bare type and count, the unclaimed rest is stored as a new part.
        // For example, count 5 with _count 2 stores a part of 3.
        if (_count < r.count)
        {
            IgSingletonClassic<IgPlayerProfile>.i.AddSpecialRewardPart(r.tag, r.type, r.count - _count);
        }
    }

    private static void Show(GameObject prefabSpecialReward, List<IgSpecialReward.RewardInfo> avrewards, Vector3 pos, System.Action onFinish, System.Action<IgSpecialReward.RewardInfo, int> onShow)
    {
        // With no prefab or an empty list, onFinish is still called at once, so callers waiting on
        // it carry on.
        if (prefabSpecialReward == null || avrewards.Count == 0)
        {
            if (onFinish != null)
            {
                onFinish();
            }
            return;
        }
        RadicalRoutine radicalRoutine = RadicalRoutine.Create(IgSpecialReward.ShowSpecialRewardsCoroutine(prefabSpecialReward, avrewards, pos, onFinish, onShow));
        radicalRoutine.dontSerialize = true;
        radicalRoutine.Run();
    }
}
