using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static partial class IgSpecialReward
{
    // The reward window from the prefab shows the rewards one by one: its text, icon and "_count",
    // and the player takes each one with its button (or the back key).
    private static IEnumerator ShowSpecialRewardsCoroutine(GameObject prefabSpecialReward, List<IgSpecialReward.RewardInfo> avrewards, Vector3 pos, System.Action onFinish, System.Action<IgSpecialReward.RewardInfo, int> onShow)
    {
        isShow = true;

        GameObject go = (GameObject)Object.Instantiate(prefabSpecialReward, pos, Quaternion.identity);
        UIPanel panel = IgGUIManager.GetComponent<UIPanel>(go);
        IgLocalized text = IgGUIManager.GetComponent<IgLocalized>(go);
        IgAutoSetupIcon icon = IgGUIManager.GetComponent<IgAutoSetupIcon>(go);
        SpriteText countText = IgGUIManager.GetComponent<SpriteText>(go, "_count");
        IgGUIInputHelper button = IgGUIManager.GetComponent<IgGUIInputHelper>(go);

        bool taken = false;
        System.Func<bool> onBack = () => { taken = true; return true; };
        button.SetClickedAction(() => { taken = true; });
        IgSingletonMonoBehaviour<IgGUIManager>.i.AddPressBackDelegate(onBack);

        panel.DismissImmediate();

        foreach (IgSpecialReward.RewardInfo r in avrewards)
        {
            int count = r.AvailableCount();
            if (count <= 0)
            {
                continue;
            }

            text.Localize(r.GetLocalizationTag());
            switch (r.MakeType())
            {
                case IgSpecialReward.RewardInfo.Type.Currency:
                    IgCurrencyConverter.Price price = r.GetCurrencyPrice(count);
                    icon.SetupCurrencyIcon(price.curr);
                    countText.Text = price.price.ToString();
                    break;
                case IgSpecialReward.RewardInfo.Type.Chest:
                    icon.SetupChestIcon(r.type);
                    countText.Text = count.ToString();
                    break;
                default:
                    icon.SetupIcon(r.type);
                    countText.Text = count.ToString();
                    break;
            }

            taken = false;
            panel.BringIn();
            while (!taken)
            {
                yield return null;
            }

            if (onShow != null)
            {
                onShow(r, count);
            }
            IgSingletonClassic<IgPlayerProfile>.i.Save();

            IgGameEvent.SpecialRewardEvent e = new IgGameEvent.SpecialRewardEvent();
            e.id = r.full != null ? r.full.id : string.Empty;
            e.type = r.type;
            e.count = count;
            IgGameEventDispatcher.Fire(e);

            panel.Dismiss();
            while (panel.IsTransitioning)
            {
                yield return null;
            }
        }

        if (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
        {
            IgSingletonMonoBehaviour<IgGUIManager>.i.DelPressBackDelegate(onBack);
        }
        Object.Destroy(go);

        isShow = false;

        if (onFinish != null)
        {
            onFinish();
        }
    }
}
