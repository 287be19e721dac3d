/*
 * Drives the energy screen: panels, a money counter, a description with price and buy button, a
 * gasoline counter and a row of car icons spaced between two markers. Start runs once, even when
 * Show calls it first; it subscribes to money changes and button clicks and puts every panel into
 * its hidden state. Show opens a different set of panels depending on whether an IgGame instance
 * exists (mission mode), and LateUpdate refreshes counters only while shown and only after a money
 * or energy event marks them stale. Hide goes through HideSpecial, whose panel-close callback
 * finishes the sequence. GasolineEffect locks input while it animates the gasoline sprites, then
 * refreshes the description.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IgEnergyList : MonoBehaviour
{
	public const string car_on = "GUI_CARS_A";
	public const string car_off = "GUI_CARS";
	
	/// <summary>
	/// Opened by every Show and closed last in HideSpecial, whose completion callback ends the hide
	/// sequence.
	/// </summary>
	[SerializeField] private UIPanel[] general_panels;
	/// <summary>
	/// Opened only outside mission mode, together with money_off_panel and the background.
	/// </summary>
	[SerializeField] private UIPanel[] back_panels;
	[SerializeField] private IgGUIInputHelper backButton;
	
	/// <summary>
	/// money_panel is used in mission mode and money_off_panel otherwise; Show and HideSpecial
	/// never use both at once.
	/// </summary>
	[SerializeField] private UIPanel money_panel;
	[SerializeField] private UIPanel money_off_panel;
	[SerializeField] private GameObject coins_panel;
	[SerializeField] private IgGUIInputHelper coins_button;
	[SerializeField] private IgGUIInputHelper gems_button;
	[SerializeField] private SpriteText coins_count;
	[SerializeField] private SpriteText gems_count;
	[SerializeField] private SpriteText coins_only_count;
	
	[SerializeField] private UIPanel updatePanel;
	[SerializeField] private SpriteText desc;
	[SerializeField] private IgAutoSetupIcon price_icon;
	[SerializeField] private SpriteText price_count;
	[SerializeField] private IgGUIInputHelper energy_buy_button;
	[SerializeField] private SpriteText energy_buy_button_text;
	[SerializeField] private SpriteText timer;
	
	[SerializeField] private UIPanel cars_panel;
	[SerializeField] private GameObject car_placement_start;
	[SerializeField] private GameObject car_placement_end;
	[SerializeField] private GameObject car_prefab;
	
	/// <summary>
	/// Created, trimmed and positioned only by ResizeCarsElements, which passes it by ref so the
	/// resized array replaces this field.
	/// </summary>
	private IgAutoSetupIcon[] cars;
	[SerializeField] public AudioSource sound_car;
	
	[SerializeField] private AudioSource sound_gasoline;
	[SerializeField] private SpriteText gasoline_count;
	[SerializeField] private IgGUIInputHelper gasoline_button;
	[SerializeField] private SpriteRoot gasoline_sprite;
	[SerializeField] private SpriteRoot gasoline_empty_sprite;
	
	public static bool IsAvailable {
		get
		{
			return false;
		}
	}
	
	/// <summary>
	/// Guards Show and HideSpecial against repeated calls and gates the refresh in LateUpdate.
	/// </summary>
	public bool IsShow { get; private set; }
	
	/// <summary>
	/// Show may run before Unity calls Start, so Start can be reached twice; this flag keeps the
	/// event subscriptions from being added a second time.
	/// </summary>
	private bool wasStarted;
	
	/// <summary>
	/// The last has_energy value written by UpdateDescriptionAndButtons; GasolineEffect compares
	/// against it to choose how to refresh.
	/// </summary>
	bool stored_has_energy = true;
	
	private void Start()
	{
		if(wasStarted) {
			return;
		}
		wasStarted = true;
		
		IgGUIManager.SetEnableEZGUI(gems_button.gameObject, false);
		IgGUIManager.SetEnableEZGUI(coins_button.gameObject, false);
		
		IsShow = false;
		
		// Removed again in OnDestroy; the handler only sets a flag, and the actual refresh waits
		// for LateUpdate.
		IgSingletonClassic<IgPlayerProfile>.i.onChangeMoney += NeedUpdateInfo;
		
		gasoline_button.Clicked += OnUseGasoline;
		energy_buy_button.Clicked += OnBuyEnergy;
		
		ResizeCarsElements();
		
		// In mission mode the back button is not wired here; the pause menu callback set by
		// SetBackDelegate closes the list instead.
		if(!IsMissionMode()) {
			backButton.Clicked += OnBackButton;
		}
		
		IgGUIManager.SetEnableEZGUI(gasoline_empty_sprite.gameObject, false);
		
		// Every panel starts hidden, so the first Show opens each one from the closed state.
		IgGUIManager.SetStatePanels(general_panels, false, true);
		IgGUIManager.SetStatePanel(money_panel, false, true);
		IgGUIManager.SetStatePanel(money_off_panel, false, true);
		IgGUIManager.SetStatePanel(cars_panel, false, true);
		IgGUIManager.SetStatePanel(updatePanel, false, true);
		IgGUIManager.SetStatePanels(back_panels, false, true);
		
		// Forces one refresh the first time the list is shown.
		needUpdateInfo = true;
		
		SetBackDelegate();
	}
	
	/// <summary>
	/// SetBackDelegate runs from both Start and Show, and this flag keeps the pause menu callback
	/// from being added twice. It stays false until a pause menu exists, so a later Show can still
	/// subscribe.
	/// </summary>
	bool backSet;
	
	bool IsMissionMode()
	{
		return IgSingletonMonoBehaviour<IgGame>.isInstantiated;
	}
	
	void SetBackDelegate()
	{
		if(IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated && !backSet) {
			IgSingletonMonoBehaviour<IgGamePauseMenu>.instance.BackClickCallBack += EnergyListChangeState;
			backSet = true;
		}
	}
	
	/// <summary>
	/// The pause menu reports its back press with its current state; only the ENERGY state closes
	/// this list.
	/// </summary>
	void EnergyListChangeState(IgGamePauseMenu.StateEnum st)
	{
		if(st == IgGamePauseMenu.StateEnum.ENERGY) {
			Hide();
		}
	}
	
	private void OnDestroy()
	{
		IgSingletonClassic<IgPlayerProfile>.i.onChangeMoney -= NeedUpdateInfo;
	}
	
	private void NeedUpdateInfo(int p, IgCurrency c)
	{
		needUpdateInfo = true;
	}
	
	/// <summary>
	/// Any event other than an EnergyEvent is ignored; energy events only mark the info as stale.
	/// </summary>
	private void OnGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		IgGameEvent.EnergyEvent energyEvent = e as IgGameEvent.EnergyEvent;
		if(energyEvent == null) {
			return;
		}
		needUpdateInfo = true;
	}
	
	private void OnUseGasoline()
	{
	}
	
	private void OnBuyEnergy()
	{
		IgCurrencyConverter.Price price = IgCurrencyConverter.GetEnergyPrice();
		if(!IgCurrencyConverter.CheckCurrency(price)) {
			return;
		}
	}
	
	/// <summary>
	/// Dirty flag: several money or energy events in one frame collapse into a single refresh.
	/// </summary>
	private bool needUpdateInfo;
	
	private void LateUpdate()
	{
		// While hidden the flag is left set, so a change that arrives while hidden is applied on
		// the first LateUpdate after Show.
		if(!IsShow) {
			return;
		}
		if(!needUpdateInfo) {
			return;
		}
		needUpdateInfo = false;
		UpdateCars();
		if(IsMissionMode()) {
			bool curr = false;
			SpriteText curr_count = curr ? coins_count : coins_only_count;
			int money = IgSingletonClassic<IgPlayerProfile>.i.money;
			// Large amounts are shortened with integer division: 1234567 becomes "1234 k", while
			// 999999 is still printed in full.
			if(money > 999999) {
				curr_count.Text = (money / 1000).ToString() + " k";
			} else {
				curr_count.Text = money.ToString();
			}
		}
	}
	
	void UpdateCars()
	{
		UpdateCars(cars, timer, sound_car, cars_panel);
	}
	
	public static void UpdateCars(IgAutoSetupIcon[] _cars, SpriteText _timer, AudioSource _sound_car, UIPanel _cars_panel)
	{
	}
	
	public void Show()
	{
		// Runs setup here if Show is called before Unity has run Start on this object.
		if(!wasStarted) {
			Start();
		}
		if(IsShow) {
			return;
		}
		IsShow = true;
		IgGUIManager.SetStatePanels(general_panels, true, false);
		// Lays out the cars again before the cars panel opens.
		ResizeCarsElements();
		IgGUIManager.SetStatePanel(cars_panel, true, false);
		
		// In mission mode only the money panel opens. Otherwise the back panels and the background
		// also open, a background click goes to OnBackButton, and the device back key is routed to
		// OnBackButtonDelegate.
		if(IsMissionMode()) {
			IgGUIManager.SetStatePanel(money_panel, true, false);
		} else {
			IgGUIManager.SetStatePanel(money_off_panel, true, false);
			IgGUIManager.SetStatePanels(back_panels, true, false);
			if(IgSingletonMonoBehaviour<IgBackground>.isInstantiated) {
				IgSingletonMonoBehaviour<IgBackground>.i.Show(gameObject, OnBackButton, true);
			}
			IgSingletonMonoBehaviour<IgGUIManager>.i.AddPressBackDelegate(OnBackButtonDelegate);
		}
		
		UpdateDescriptionAndButtons();
		// Resets the update panel with the same arguments Start uses, then opens it.
		IgGUIManager.SetStatePanel(updatePanel, false, true);
		IgGUIManager.SetStatePanel(updatePanel, true, false);

		SetBackDelegate();
		
		// Only when both the combat UI and the unit info scene exist: the combat camera is turned
		// on and the unit-info GUI camera is turned off.
		if(IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated && IgSingletonMonoBehaviour<IgUnitInfoScene>.isInstantiated) {
			IgSingletonMonoBehaviour<IgCombatUI>.i.camera.enabled = true;
			IgSingletonMonoBehaviour<IgUnitInfoScene>.i.guiCamera.enabled = false;
		}
	}
	
	public void Hide()
	{
		HideSpecial(false);
	}
	
	/// <summary>
	/// toBank set to true skips the pause menu's BackFromBuyEnergy call; Hide passes false.
	/// </summary>
	void HideSpecial(bool toBank)
	{
		if(!IsShow) {
			return;
		}
		IsShow = false;
		IgGUIManager.SetStatePanel(updatePanel, false, false);
		if(IsMissionMode()) {
			IgGUIManager.SetStatePanel(money_panel, false, false);
			IgGUIManager.SetStatePanel(cars_panel, false, false);
		} else {
			IgGUIManager.SetStatePanel(money_off_panel, false, false);
			IgGUIManager.SetStatePanels(back_panels, false, false);
			if(IgSingletonMonoBehaviour<IgBackground>.isInstantiated) {
				IgSingletonMonoBehaviour<IgBackground>.i.Hide(gameObject);
			}
		}
		// These steps run only once the general panels have closed. onHide is cleared after it is
		// invoked, so each assigned callback fires once. The back-key delegate is removed in both
		// modes.
		IgGUIManager.SetStatePanels(general_panels, false, false, delegate () {
			if(onHide != null) {
				onHide();
				onHide = null;
			}
			if(!toBank && IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated) {
				IgSingletonMonoBehaviour<IgGamePauseMenu>.i.BackFromBuyEnergy();
			}
			IgSingletonMonoBehaviour<IgGUIManager>.i.DelPressBackDelegate(OnBackButtonDelegate);
		});
	}
	
	/// <summary>
	/// One-shot callback run at the end of the hide sequence.
	/// </summary>
	System.Action onHide;
	
	bool OnBackButtonDelegate()
	{
		// Returning false reports the back press as unhandled, both when the list is not shown and
		// in mission mode, where the pause menu handles it.
		if(!IsShow || IsMissionMode()) {
			return false;
		}
		Hide();
		return true;
	}
	
	void OnBackButton()
	{
		OnBackButtonDelegate();
	}
	
	/// <summary>
	/// Fills the localized description's format slot with the full-energy text, nothing, or a
	/// no-money message for the price currency, and sets the button label to buy energy or buy gems
	/// to match.
	/// </summary>
	void UpdateDescriptionAndButtons()
	{
		IgCurrencyConverter.Price price = new IgCurrencyConverter.Price();
		bool unlimitedEnergy = true;
		bool has_energy = true;
		
		string desc_str = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.BYU_ENERGY_DESC);
		if(!unlimitedEnergy) {
			if(IgCurrencyConverter.CheckCurrency(price)) {
				if(has_energy) {
					desc_str = string.Format(desc_str, IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.BYU_ENERGY_DESC_FULL));
				} else {
					desc_str = string.Format(desc_str, string.Empty);
				}
				energy_buy_button_text.Text = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.BUY_ENERGY_BUTTON);
			} else {
				desc_str = string.Format(desc_str, IgSingletonClassic<IgLocalization>.i.GetString(IgCurrencyConverter.GetNoMoneyTag(price.curr, true)));
				energy_buy_button_text.Text = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.BUY_GEMS);
			}
		} else {
			desc_str = string.Format(desc_str, IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.BYU_ENERGY_DESC_FULL));
		}
		
		desc.Text = desc_str;
		stored_has_energy = has_energy;
		
		// A price of zero or less shows an empty icon and no number.
		if(unlimitedEnergy || price.price <= 0) {
			price_icon.SetupEmptyIcon();
			price_count.Text = string.Empty;
		} else {
			price_icon.SetupCurrencyIcon(price.curr);
			price_count.Text = price.price.ToString();
		}
		
		bool player_has_money = false;
		
		// The buy button is enabled only when energy is limited, the price is positive and the
		// currency check passes.
		IgGUIManager.SetEnableEZGUI(energy_buy_button.gameObject, !unlimitedEnergy
			&& price.price > 0
			&& (player_has_money
			|| IgCurrencyConverter.CheckCurrency(price)));
		
		int gasolineCount = IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(IgDatabase.ShopItem.i_gasoline);
		gasoline_count.Text = gasolineCount.ToString();
		// The gasoline button is enabled only when at least one gasoline item is available and
		// energy is limited.
		IgGUIManager.SetEnableEZGUI(gasoline_button.gameObject, (gasolineCount > 0) && !unlimitedEnergy);
	}
	
	void ResizeCarsElements()
	{
		ResizeCarsElements(ref cars, cars_panel, car_prefab, car_placement_start, car_placement_end);
		
	}
	
	/// <summary>
	/// Static so other screens can reuse the same layout. The panel is switched to its shown state
	/// for the moves and animation sampling, and back at the end.
	/// </summary>
	public static void ResizeCarsElements(ref IgAutoSetupIcon[] _cars, UIPanel _cars_panel, GameObject _car_prefab, GameObject _car_placement_start, GameObject _car_placement_end)
	{
		IgGUIManager.SetStatePanel(_cars_panel, true, true);
		if(_cars == null) {
			_cars = new IgAutoSetupIcon[0];
		}
		// Target number of car icons.
		int par_car_count = 1;
		if(_cars.Length > par_car_count) {
			// Extra icons are removed from the end down to the target count: their animation is
			// stopped, they are detached from the panel and destroyed. Null slots are skipped.
			for(int i = _cars.Length - 1; i >= par_car_count; i--) {
				if(_cars[i] == null) {
					continue;
				}
				if(_cars[i].animation != null && _cars[i].animation.isPlaying) {
					_cars[i].animation.Stop();
				}
				_cars_panel.RemoveChild(_cars[i].gameObject);
				if(IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated) {
					IgSingletonMonoBehaviour<IgGUIManager>.i.DestroyGameObject(_cars[i].gameObject);
				} else {
					Util.DestroyImmediateSafe(_cars[i].gameObject);
				}
			}
		}
		// When growing, existing icons are kept; new prefab copies fill the added slots and are
		// parented under the panel, and ScanChildren picks them up.
		if(_cars.Length < par_car_count) {
			int s = _cars.Length;
			System.Array.Resize(ref _cars, par_car_count);
			for(int i = s; i < par_car_count; i++) {
				GameObject go = Util.InstantiateGameObject(_car_prefab);
				_cars[i] = IgGUIManager.GetComponent<IgAutoSetupIcon>(go);
				Radical.SetParentRadical(go.transform, _cars_panel.gameObject.transform);
			}
			_cars_panel.ScanChildren(true);
		}
		
		Vector3 start_pos = _car_placement_start.transform.position;
		Vector3 end_pos = _car_placement_end.transform.position;
		// Even spacing: with 3 cars, start x 0 and end x 100, the step is 50, giving 0, 50 and
		// 100. Max(n-1, 1) avoids dividing by zero when n is 1; that single car sits at the start
		// marker.
		Vector3 car_placement_step = (end_pos - start_pos) / Mathf.Max(_cars.Length - 1, 1);
		
		// Only x and y are rounded to whole units; z keeps its fraction.
		car_placement_step.x = Mathf.RoundToInt(car_placement_step.x);
		car_placement_step.y = Mathf.RoundToInt(car_placement_step.y);
		for(int i = 0; i < _cars.Length; i++) {
			// Moves the icon's parent transform, not the icon itself.
			_cars[i].gameObject.transform.parent.position = start_pos + i * car_placement_step;
			// Rewinds every animation state to time 0, samples that pose and then disables the
			// states, so the icon rests on its first frame without playing.
			if(_cars[i].gameObject.animation != null) {
				_cars[i].gameObject.animation.Stop();
				foreach(AnimationState a in _cars[i].gameObject.animation) {
					a.enabled = true;
					a.time = 0.0f;
				}
				_cars[i].gameObject.animation.Sample();
				foreach(AnimationState a in _cars[i].gameObject.animation) {
					a.enabled = false;
				}
			}
		}
		
		IgGUIManager.SetStatePanel(_cars_panel, false, true);
		
	}
	
	/// <summary>
	/// True from the first to the last step of GasolineEffect, the same span during which UI input
	/// is locked.
	/// </summary>
	public bool GasolineEffectPlaying { get; private set; }
	System.Collections.IEnumerator GasolineEffect()
	{
		UIManager.instance.LockInput(this);
		GasolineEffectPlaying = true;
		
		// Waits one frame before the sound and the fill animation start.
		yield return null;
		
		IgGUIManager.PlayGUIAudioSource(sound_gasoline);
		IgGUIManager.SetEnableEZGUI(gasoline_empty_sprite.gameObject, true);
		
		// Steps 2 pixels per frame. With a height of 10, t runs 9, 7, 5, 3, 1, so p runs 0.9 to
		// 0.1, and the two sprites get the complementary fractions p and 1 - p.
		for(float t = (float)gasoline_sprite.height - 1; t >= 0; t -= 2.0f) {
			float p = t / (float)gasoline_sprite.height;
			gasoline_empty_sprite.TruncateBottom(1.0f - (float)p);
			gasoline_sprite.TruncateTop(p);
			yield return null;
		}
		
		yield return null;
		// Restores both sprites to their untruncated state and hides the empty sprite again.
		gasoline_empty_sprite.TruncateBottom(0.0f);
		gasoline_sprite.TruncateTop(1.0f);
		IgGUIManager.SetEnableEZGUI(gasoline_empty_sprite.gameObject, false);
		
		yield return null;
		
		// When the sound can be heard, waits for the clip to end plus 0.3 seconds; otherwise waits
		// a single frame.
		if(sound_gasoline != null && sound_gasoline.clip != null && IgSingletonClassic<IgGameOptions>.i.guiSoundVolume > 0) {
			while(sound_gasoline.isPlaying) {
				yield return null;
			}
			yield return new WaitForSeconds(0.3f);
		} else {
			yield return null;
		}
		
		bool has_energy = true;
		// If has_energy differs from the last stored value, the refresh runs through
		// UpdateStatePanel; otherwise the text is updated directly.
		if(has_energy != stored_has_energy) {
			IgGUIManager.UpdateStatePanel(updatePanel, delegate {
				UpdateDescriptionAndButtons();
			});
		} else {
			UpdateDescriptionAndButtons();
		}
		stored_has_energy = has_energy;
		UIManager.instance.UnlockInput(this);
		GasolineEffectPlaying = false;
	}
	
	/// <summary>
	/// Pairs each localization tag with the components that display it. The description is listed
	/// with 0 for its base text and with 1 for each text that can fill its slot.
	/// </summary>
	[LocalizationTag()]
	private IEnumerator LocalizationTags()
	{
		yield return new IgLocalizationTagInfo(IgLocTag.BUY_ENERGY_BUTTON, new Component[] {
			energy_buy_button_text
		});
		yield return new IgLocalizationTagInfo(IgLocTag.BUY_GEMS, new Component[] {
			energy_buy_button_text
		});
		yield return new IgLocalizationTagInfo(IgLocTag.BYU_ENERGY_DESC, 0, new Component[] {
			desc
		});
		yield return new IgLocalizationTagInfo(IgLocTag.BYU_ENERGY_DESC_FULL, 1, new Component[] {
			desc
		});
		yield return new IgLocalizationTagInfo(IgLocTag.MESS_NO_GEMS_BANK, 1, new Component[] {
			desc
		});
		yield return new IgLocalizationTagInfo(IgLocTag.MESS_NO_COINS_BANK, 1, new Component[] {
			desc
		});
		yield return new IgLocalizationTagInfo(IgLocTag.MESS_NO_GEMS, 1, new Component[] {
			desc
		});
		yield return new IgLocalizationTagInfo(IgLocTag.MESS_NO_COINS, 1, new Component[] {
			desc
		});
	}
}
