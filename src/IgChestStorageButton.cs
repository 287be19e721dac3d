/*
 * Drives the button that opens chest storage. Show and Hide toggle the button's panels.
 * ChangeState finds the slot whose chest costs most to open, then blocks or unblocks the button
 * and sets its icon and pulse animation. Start runs lazily from Show; it hooks the click to
 * ShowChestStorage and hides the panels at load. Opening storage clears the tutorial hint that
 * gates the pulse and switches off CharacterCamera. Closing storage refreshes the button, restores
 * the camera and raises onHideStorage.
 */
using UnityEngine;

public class IgChestStorageButton : IgSingletonMonoBehaviour<IgChestStorageButton>
{
	public IgChestStorage storage;
	public UIPanel[] panelsLeft;
	public IgGUIInputHelper buttonLeft;
	public IgAutoSetupIcon chestIconLeft;

	UIPanel[] panels
	{
		get
		{
			return panelsLeft;
		}
	}

	IgGUIInputHelper button
	{
		get
		{
			return buttonLeft;
		}
	}

	IgAutoSetupIcon chestIcon
	{
		get
		{
			return chestIconLeft;
		}
	}

	private const int x_enable_inapps = -58;
	private const int x_disable_inapps = 0;
	private bool wasStarted;
	public System.Action onHideStorage;

	private bool _isshow;
	
	public Camera CharacterCamera = null;
	
	public IgGUIInputHelper GetChestButton()
    {
        return button;
    }
		
	public bool IsShow
	{
		get
		{
			return this._isshow;
		}
		
		private set
		{
			this._isshow = value;
		}
	}
	
	public void Show()
	{
		// Show does nothing in multiplayer. IgGame is tested for existence first, so its singleton
		// is only read when present.
		if (IgGame.isInstantiated == true)
		{
			if (IgGame.i.IsMultiPlayer == true)
			{
				return;
			}
		}
		// Show can come before Unity's Start, so Start is forced here; its guard keeps the click
		// handler from being added twice.
		if (!wasStarted)
			Start();
		if (IsShow)
			return;
		IsShow = true;
		
		IgGUIManager.SetStatePanels(panels, true, false);
        ChangeState();
	}
	
	
	
	public void Hide()
	{
		if (IsShow)
		{
			IsShow = false;
			IgGUIManager.SetStatePanels(panels, false, false);
		}
	}
	
	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;

		//инициализация пушей
		button.Clicked += ShowChestStorage;
		
		IgGUIManager.SetStatePanels(panels, false, true);
	}

    public void ChangeState()
    {
        // An empty id, or a profile reporting the button unavailable, blocks the button and shows
        // the plain LOOT icon. Otherwise the icon shows that chest, with animation 2 when loot is
        // full and 1 when it isn't.
        string id = IgPlayerProfile.i.loot(GetBetterLootIndex());
        if (string.IsNullOrEmpty(id) || IgPlayerProfile.i.IsChestButtonAvailable() == false)
        {
            button.block = true;
            chestIcon.SetupIcon("LOOT");
            SetAnimation(0);
        }
        else
        {
            button.block = false;
            chestIcon.SetupChestIcon(id);
            bool isFull = IgPlayerProfile.i.IsFullLoot;
            SetAnimation(isFull ? 2 : 1);
        }
    }

    /// <summary>
    /// Scans every LOOT_CAP slot, skipping empty ids and ids the database can't resolve, and keeps
    /// the highest open price. Because the test is &lt;= 0, a tie moves to the later slot: prices
    /// 5, 8, 8 give index 2. Returns -1 when no slot qualifies.
    /// </summary>
    public static int GetBetterLootIndex()
    {
        int index = -1;
        int count = IgPlayerProfile.LOOT_CAP;

        IgCurrencyConverter.Price lootCost = new IgCurrencyConverter.Price();

        for (int i = 0; i < count; i++)
        {
            string lootId = IgPlayerProfile.i.loot(i);
            if (string.IsNullOrEmpty(lootId)) continue;
            IgDatabase.Loot lootItem = IgDatabase.i.GetLootByIndex(lootId);
            if (lootItem == null) continue;

            IgCurrencyConverter.Price lootPrice = IgCurrencyConverter.GetChestOpenPrice(lootItem);

            if (IgCurrencyConverter.Price.Compare(lootCost, lootPrice) <= 0)
            {
                lootCost = lootPrice;
                index = i;
            }
        }

        return index;
    }

	void SetAnimation(int idx)
	{
		if (chestIcon.animation == null)
		{
			return;
		}

		// While this hint reads false the icon is held still whatever idx asks for;
		// ShowChestStorage sets it false.
		if (IgPlayerProfile.i.GetHint(IgPlayerProfile.TutorialHint.SHOP_LOOT_CHANGED_YELLOW) == false)
		{
			StopAnimation();
			return;
		}
		switch (idx)
		{
		case 0:
			StopAnimation();
			break;
		case 1:
			StopAnimation();
			chestIcon.animation.Play("GUI_new_chest");
			break;
		case 2:
			StopAnimation();
			chestIcon.animation.Play("GUI_new_chest_red");
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Plays the red clip, samples it and stops, so the icon is left posed on that clip's current
	/// frame.
	/// </summary>
	void StopAnimation()
	{
		chestIcon.animation.Stop();
		chestIcon.animation.Play("GUI_new_chest_red");
		chestIcon.animation.Sample();
		chestIcon.animation.Stop();
	}

	public void ShowChestStorage ()
	{
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.SHOP_LOOT_CHANGED_YELLOW, false);
		SetAnimation(0);

		bool needEnableCharacters = false;

		// The delegate reads needEnableCharacters when storage invokes it, so it turns the camera
		// back on only if it was on before this method disabled it.
		storage.ShowStorage(delegate() {
			ChangeState();

			if (needEnableCharacters == true)
			{
				CharacterCamera.enabled = true;
			}

			if (onHideStorage != null)
			{
				onHideStorage();
			}
		});

		if (CharacterCamera.enabled == true)
		{
			needEnableCharacters = true;
			CharacterCamera.enabled = false;
		}
	}

}
