/*
 * Drives a shop-entry button panel. Start hides it at once, points the click at the shop and,
 * outside combat, creates the shop list from a prefab. Showing checks whether the profile allows
 * the button, then animates the icon while new shop items exist and follows profile changes;
 * hiding and OnDestroy stop following them.
 */
using System;
using UnityEngine;

public class IgShopItemButton : IgSingletonMonoBehaviour<IgShopItemButton>
{
  public UIPanel panel;
  public IgGUIInputHelper button;
  [SerializeField] private IgAutoSetupIcon icon;
  public GameObject parentShop;
  public GameObject prefabShop;

  public IgShopListItem shop
  {
    get;
    private set;
  }

  private bool wasStarted;
  private bool subscribedToProfile;

  public System.Action onShowGems;
  public System.Action onShowCoins;

  private void Start()
  {
    // StandartHide also calls Start, so this flag keeps setup to a single pass.
    if( wasStarted )
      return;
    wasStarted = true;
    ImmediateHide();
    button.Clicked = new System.Action( Click );
    if( !IgCombatUI.isInstantiated )
    {
      var go = parentShop.AddChild( prefabShop.transform );
      var shops = go.GetComponentsInChildren< IgShopListItem >( true );
      if( shops != null && shops.Length == 1 )
        shop = shops[0];
      shop.Start();
    }
  }

  public override void OnDestroy()
  {
    SubscribeAnimation( false );
    base.OnDestroy();
  }

  private void SubscribeAnimation( bool subscribe )
  {
    // Returning early when nothing changes stops repeated shows from adding SetAnimation to
    // onModify more than once.
    if( subscribedToProfile == subscribe )
      return;
    subscribedToProfile = subscribe;

    if( subscribe )
      IgPlayerProfile.i.onModify += this.SetAnimation;
    else
      IgPlayerProfile.i.onModify -= this.SetAnimation;
  }

  public bool IsShown()
  {
    return Util.IsActiveSafe( panel.gameObject );
  }

  private void ImmediateHide()
  {
    panel.DismissImmediate();
    this.SubscribeAnimation( false );
  }

  public void StandartHide()
  {
    // Hiding may come before Unity runs Start, so setup is forced first.
    this.Start();
    panel.Dismiss();
    this.SubscribeAnimation( false );
  }

  public void StandartShow()
  {
    if( !IgPlayerProfile.i.IsShopButtonAvailable() )
      return;
    
    panel.BringIn();
    this.SetAnimation();
    this.SubscribeAnimation( true );
  }

  public static void Click()
  {
    ToShop( null );
  }

  public static void ToShop( string itemId )
  {
    // Outside combat the main menu opens the shop; in combat the unit info scene does.
    if( !IgCombatUI.isInstantiated )
      IgMainMenu_Logic.i.ShowItemShop( itemId );
    else
      IgUnitInfoScene.i.ToItemsShop( itemId );
  }

  private void SetAnimation()
  {
    if( icon == null || icon.animation == null )
      return;

    // Profile changes may still arrive while the panel is hidden; they are ignored then.
    if( !this.IsShown() )
      return;

    IgPlayerProfile.instance.UpdateShopListForMissionProgress( false );
    if( IgPlayerProfile.i.NewViewShopItemsExist( false ) )
    {
      if( !icon.animation.isPlaying )
        icon.animation.Play();
    }
    else
    {
      icon.animation.Stop();
      // Stopping the animation does not restore the icon's scale, so it is reset to one here.
      icon.transform.localScale = Vector3.one;
    }
  }


}
