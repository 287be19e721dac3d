/*
 * Shows the player's coin count on a panel and forwards currency clicks to the shop callbacks
 * while the panel is shown. It subscribes to profile money changes in Start and unsubscribes in
 * OnDestroy. A decrease redraws the count at once. An increase is deferred to LateUpdate until no
 * chest is mid-animation and UI input is unblocked.
 */
using UnityEngine;

/// <summary>
/// Панелька с деньгами и фантиками
/// </summary>
public class IgMainMenu_Logic_MoneyGemsPanel : IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>
{
	public SpriteText coins_count;
	public SpriteText gems_count;
	public IgGUIInputHelper btn_coins;
	public IgGUIInputHelper btn_gems;
	
	public UIPanel parentPanel;
	
	bool wasStarted = false;
	public System.Action onCoinsShopClick;
	public System.Action onGemsShopClick;
	
	public bool isShow { get; private set; }
	
	public int character_size_big = 46;
	public int character_size_small = 36;
	
	public void OnCurrencyClick(IgCurrency curr)
	{
		if (!isShow)
		{
			return;
		}
		
		if (curr == IgCurrency.Gems)
		{
			if(onGemsShopClick != null)
				onGemsShopClick();
		}
		
		if (curr == IgCurrency.Money)
		{
			if(onCoinsShopClick != null)
				onCoinsShopClick();
		}
	}
	
	public void Start()
	{
		// StandartShow can call Start before Unity does, so the guard keeps the money-change
		// subscription from being added twice.
		if (wasStarted)
		{
			return;
		}
		
		wasStarted = true;
		
		IgPlayerProfile.instance.onChangeMoney += NeedUpdateInfo;
		
		if (btn_coins != null)
		{
			btn_coins.ControlToSprite();
			IgGUIManager.SetEnableEZGUI(btn_coins, true);
		}
		
		if (btn_gems != null)
		{
			btn_gems.ControlToSprite();
			IgGUIManager.SetEnableEZGUI(btn_gems.gameObject, false);
		}

		// The panel begins hidden, and StandartShow brings it in.
		parentPanel.DismissImmediate();
	}
	
	public override void OnDestroy()
	{
		if (IgPlayerProfile.isInstantiated)
		{
			IgPlayerProfile.instance.onChangeMoney -= NeedUpdateInfo;
		}
		
		base.OnDestroy();
	}
	
	bool needUpdateInfo = false;
	void NeedUpdateInfo(int val, IgCurrency curr)
	{
		// val is the change in amount, so a zero change is ignored and the sign chooses between an
		// immediate and a deferred refresh.
		if (val == 0)
		{
			return;
		}
		
		if (val < 0)
		{
			UpdateInfo();
		}
		else
		{
			needUpdateInfo = true;
		}
	}
	
	void LateUpdate()
	{
		if (!needUpdateInfo)
		{
			return;
		}
		
		// While the chest is in the RANDOM or OPENCONF state, the refresh stays pending and is
		// retried on each LateUpdate.
		if (IgChestStorageButton.isInstantiated && IgChestStorageButton.i.storage != null)
		{
			if (IgChestStorageButton.i.storage.currentChestState == IgChestStorage.ChestState.RANDOM
			    || IgChestStorageButton.i.storage.currentChestState == IgChestStorage.ChestState.OPENCONF)
			{
				return;
			}
		}
		
		if (UIManager.IsInstantiated && UIManager.instance.blockInput)
		{
			return;
		}
		
		UpdateInfo();
	}

	void UpdateInfo()
	{
		needUpdateInfo = false;
		
		string money;
		
		// Amounts above 999999 are shown divided by 1000 with a " k" suffix.
		if (IgPlayerProfile.instance.money > 999999)
		{
			money = (IgPlayerProfile.instance.money/1000) + " k";
		}
		else
		{
			money = IgPlayerProfile.instance.money.ToString();
		}
		
		if (coins_count != null)
		{
			coins_count.SetCharacterSize(this.character_size_big);
			// The big character size is tried first, and the small one is used when CheckTextFit
			// returns more than 1 for this text.
			if (coins_count.CheckTextFit(money) > 1)
			{
				coins_count.SetCharacterSize(this.character_size_small);
			}
			coins_count.Text = money;
		}
	}
	
	void CheckTutorial(int m, IgCurrency val)
	{
		if (!IgGuideDialog.IsMoneyShopOpen())
		{
			return;
		}
	}

	public void StandartShow()
	{
		if (!wasStarted)
		{
			Start();
		}
		
		isShow = true;
		
		UpdateInfo();
		
		parentPanel.BringIn();
	}

	public void StandartHide()
	{
		isShow = false;
		
		parentPanel.Dismiss();
	}
}
