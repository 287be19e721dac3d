public partial class IgShopInfo
{
	// Кнопки внизу панели для выбранного предмета:
	// пакеты предмета магазина, которые покупаются здесь же,
	// кнопка покупки амуниции (первое нажатие просит подтверждения) или кнопка перехода в магазин.
	private void SetButtons()
	{
		if (!isActive)
			return;

		IgDatabase.ShopItem shopItem = item as IgDatabase.ShopItem;
		IgDatabase.Ammunition ammunition = item as IgDatabase.Ammunition;

		// выход из подтверждения покупки
		if (IgSingletonMonoBehaviour<IgBackground>.i.isShown)
		{
			IgSingletonMonoBehaviour<IgBackground>.i.Hide(ammoButton.gameObject);
		}

		bool packsMode = shopItem != null && shopItem.buy && shopItem.packs != null && shopItem.packs.Count > 0;
		for (int i = 0; i < packs.Length; ++i)
		{
			packs[i].SetInfo((packsMode && i < shopItem.packs.Count) ? shopItem.packs[i] : null);
		}

		bool buyMode = ammunition != null && !ammunition.locked
			&& !IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed(ammunition.id);
		bool shopMode = shopItem != null && !packsMode;

		if (buyMode)
		{
			ammoText.Localize((ammunition.type == IgDatabase.Ammunition.AmmunitionType.BODY) ? IgLocTag.GUI_BUY_BODY : IgLocTag.GUI_BUY_WEAPON);
		}
		else if (shopMode)
		{
			ammoText.Localize(IgLocTag.GUI_SHOP);
		}
		ammoButton.SetClickedAction(OnAmmoButtonClick);

		if (storedRecipe == null)
		{
			SetPrice(buyMode ? ammunition : null);
		}

		// редкий предмет не покупается: он бывает только в сундуках
		IgUtilsExtensions.SetRenderableRecursively(rarElement, shopItem != null && !shopItem.buy);

		bool anyButtons = packsMode || buyMode || shopMode || storedRecipe != null;
		if (anyButtons)
		{
			SetDownState(0);
		}
		else
		{
			downPanel.Dismiss();
			downNonePanel.BringIn();
		}

		IgGUIManager.SetStatePanel(hidePackButtonsPanel, packsMode, false);
		IgGUIManager.SetStatePanel(bigButtonPanel, buyMode || shopMode, false);
		IgGUIManager.SetStatePanel(convertButtonPanel, storedRecipe != null, false);
		IgGUIManager.SetStatePanels(currPanels, anyButtons, false);
	}

	private void SetPrice(IgDatabase.Ammunition ammunition)
	{
		moneyIconDown.SetupEmptyIcon();

		if (ammunition == null)
		{
			moneyIcon.SetupEmptyIcon();
			bigPrice.Text = string.Empty;
			IgGUIManager.SetEnableEZGUI(saleObject, false);
			return;
		}

		IgCurrencyConverter.Price price = IgCurrencyConverter.GetAmmunitionSalePrice(ammunition);
		IgCurrencyConverter.Price basePrice = IgCurrencyConverter.GetAmmunitionBasePrice(ammunition);

		moneyIcon.SetupCurrencyIcon(price.curr);
		bigPrice.Text = price.price.ToString();
		IgGUIManager.SetEnableEZGUI(saleObject, price.curr == basePrice.curr && price.price < basePrice.price);
	}

	private void OnAmmoButtonClick()
	{
		IgDatabase.Ammunition ammunition = item as IgDatabase.Ammunition;
		if (ammunition != null && !IgSingletonMonoBehaviour<IgBackground>.i.isShown)
		{
			IgCurrencyConverter.Price price = IgCurrencyConverter.GetAmmunitionSalePrice(ammunition);
			if (price.price > 0 && IgCurrencyConverter.CheckCurrency(price))
			{
				// первое нажатие: фон закрывает остальное, второе нажатие покупает, касание фона или «назад» отменяют
				IgSingletonMonoBehaviour<IgBackground>.i.Show(ammoButton.gameObject, FadeClick, false);
				ammoText.Localize(IgLocTag.GUI_MP_CONFIRM);
				return;
			}
		}

		AmmoButtonClick();
	}
}
