/*
 * Money-shop panel singleton whose only active work is hiding its panels at startup: Start
 * dismisses the loading, parent and blocking panels without animation and switches the other
 * elements off, while Awake destroys the component's own GameObject and returns false to the
 * singleton base.
 */
using System;
using UnityEngine;

public class IgMoneyShop : IgSingletonMonoBehaviour<IgMoneyShop>
{
    public UIPanel parentPanel;
    public UIPanel[] otherElements;
    public UIScrollList scroll;
    public GameObject buttonPrefab;
    public IgGUIInputHelper backButton;
    public IgFullscreenPanel notClickPanel;
    public UIPanel LoadingPanel;
    public System.Action onClose;
    public GameObject tSAPrefab;
    public GameObject scrollArrowsParent_1;
    public GameObject scrollArrowsParent_2;

    public static readonly IgLocalizationTag storeKitErrorItem = IgLocTag.STOREKIT_ERROR_ITEM;
    public static readonly IgLocalizationTag storeKitErrorPurchase = IgLocTag.STOREKIT_ERROR_PURCHASE;
    public static readonly IgLocalizationTag storeKitErrorBuy = IgLocTag.STOREKIT_ERROR_BUY;
    public static readonly IgLocalizationTag storeKitTitleMessage = IgLocTag.STOREKIT_TITLE_MESSAGE;

    public bool isShow
    {
        get ;
        private set;
    }

    private GameObject scrollArrows_1;
    private GameObject scrollArrows_2;

    /// <summary>
    /// Puts every panel the shop owns into its hidden state at once, so none of them is visible
    /// when the scene begins.
    /// </summary>
    public void Start()
    {
        LoadingPanel.DismissImmediate();
        this.parentPanel.DismissImmediate();
        notClickPanel.DismissImmediate();
        IgGUIManager.SetStatePanels(otherElements, false, true);
    }

    public void Show()
    {
    }

    private void changeMoney()
    {
    }

    private void changeMoneyBad()
    {
    }

    private void changeMoneyGood()
    {
    }

    public void Hide(bool call_on_close)
    {
    }


    public override bool Awake()
    {
        UnityEngine.Object.Destroy(gameObject);
        return false;
    }
}
