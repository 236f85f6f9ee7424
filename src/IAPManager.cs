/*
 * Wraps Unity IAP for the shop. A single instance registers each real-money item from MainGame as
 * a consumable and initializes Unity Purchasing with itself as listener. A purchase stores its
 * context and callbacks in fields, and the store later answers through ProcessPurchase or
 * OnPurchaseFailed, which read those fields. Only one purchase is tracked at a time. initiateTrade
 * settles in-game currency trades without the store.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class IAPManager : IStoreListener
{
    public delegate void OnPurchaseSuccess(IAPContext context);

    public delegate void OnPurchaseFail(IAPContext context);

    private OnPurchaseSuccess _onSuccess;
    private OnPurchaseFail _onFail;
    private Action _onReInit;

    /// <summary>
    /// Set once by create; later create calls return without re-initializing.
    /// </summary>
    private static IAPManager _instance;

    /// <summary>
    /// Prepended to each sku both when products are registered and when a purchase starts, so both
    /// paths use the same product id.
    /// </summary>
    public readonly string BASE_SKU = "";

    private IExtensionProvider _extensions;
    private IStoreController _controller;

    private IAPContext _currentIAPContext;

    public static IAPManager instance
    {
        get { return _instance; }
    }

    public IExtensionProvider extensions
    {
        get { return _extensions; }
    }

    public IStoreController controller
    {
        get { return _controller; }
    }

    public static void create()
    {
        if (_instance != null)
        {
            return;
        }

        _instance = new IAPManager();
        _instance.init();
    }

    /// <summary>
    /// The optional callback waits in _onReInit and runs once from OnInitialized, after the
    /// asynchronous initialization completes.
    /// </summary>
    void init(Action onInit = null)
    {
        _onReInit = onInit;
        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);
        addProducts(builder);
        UnityPurchasing.Initialize(this, builder);
        Utils.log("IAP INIT SUCCESS! Product count = " + builder.products.Count);
    }

    /// <summary>
    /// Only items flagged as costing real money are registered; with no MainGame instance, no
    /// products are added.
    /// </summary>
    void addProducts(ConfigurationBuilder builder)
    {
        if (MainGame.instance != null)
        {
            var context = MainGame.instance.iaps;

            for (int i = 0; i < context.Count; i++)
            {
                if (context[i].costsRealMoney)
                {
                    builder.AddProduct(BASE_SKU + context[i].sku, ProductType.Consumable);
                }
            }
        }
    }


    /// <summary>
    /// Stops the reInitTimeout timer and stores the controller before running the pending callback.
    /// This way a retried initiatePurchase finds a controller and goes on to buy. Clearing the
    /// callback afterwards keeps it to one run.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        LeanTween.StopByName("reInitTimeout");
        LoadingAd.show(false);
        _controller = controller;
        _extensions = extensions;

        if (_onReInit != null)
        {
            _onReInit();
            _onReInit = null;
        }
    }

    /// <summary>
    /// Without a stored context it only logs. Otherwise it runs the success callback, counts and
    /// saves the purchase, and reports it to the web service and analytics. On the first purchase
    /// it also logs an FTD event.
    /// </summary>
    public void OnPurchaseSucceeded(Product product)
    {
        if (_currentIAPContext == null)
        {
            Utils.log("Attempting to save Purchase but purchase was null");
            return;
        }

        if (_onSuccess != null)
            _onSuccess(_currentIAPContext);

        UserInfo.instance.Purchases++;
        UserInfo.instance.save(true);

        AbsoluteWebServices.instance.savePurchase(new PurchaseContext(_currentIAPContext, product));
        AnalyticsManager.instance.LogPurchaseEvent(_currentIAPContext, product);
        
        if (UserInfo.instance.Purchases == 1)
        {
            string level = string.Empty;
            
            // Example: level 4 fails the <= 2 test and lands in <= 5.
            if (UserInfo.instance.Level <= 2)level = "<= 2";
            else if (UserInfo.instance.Level <= 5)level = "<= 5";
            else if (UserInfo.instance.Level <= 10)level = "<= 10";
            else level = "> 10";

            string days = "null";
            
            if (UserInfo.instance.LoyaltyStartDate != null)
            {
                // TimeSpan.Days counts whole days, so 6 days and 20 hours gives 6, which falls in
                // <= 7. With no start date the text stays null.
                int d = (DateTime.UtcNow - (DateTime) UserInfo.instance.LoyaltyStartDate).Days;
                if (d <= 1)days = "<= 1";
                else if (d <= 3)days = "<= 3";
                else if (d <= 5)days = "<= 5";
                else if (d <= 7)days = "<= 7";
                else if (d <= 14)days = "<= 14";
                else if (d <= 21)days = "<= 21";
                else if (d <= 28)days = "<= 28";
                else days = "> 28";
            }
            
            Dictionary<string, string> context = new Dictionary<string, string>();
            
            context.Add("FirstSession", UserInfo.instance.firstSession.ToString());
            context.Add("Level", level);       
            context.Add("DaysFromStart", days);

            AnalyticsManager.instance.LogEvent("FTD", context);
            AnalyticsManager.instance.LogConversionEvent("FTD", context);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Utils.log(error.ToString());
    }

    /// <summary>
    /// Returning Complete tells Unity the consumable has been handled.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        OnPurchaseSucceeded(e.purchasedProduct);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        if (_onFail != null)
            _onFail(_currentIAPContext);

        if (p == PurchaseFailureReason.PurchasingUnavailable)
        {
            Utils.log("IAP may be disabled in device settings..");
        }
    }

    /// <summary>
    /// If the store is not ready, it shows a loading overlay, re-initializes with a callback that
    /// repeats this call, and starts a 10 second timer. If the timer fires first, it clears that
    /// callback and shows an error. If initialization wins, OnInitialized stops the timer.
    /// </summary>
    public void initiatePurchase(IAPContext context, OnPurchaseSuccess onSuccess = null, OnPurchaseFail onFail = null)
    {
        if (_controller == null)
        {
            LoadingAd.show();
            init(() => { initiatePurchase(context, onSuccess, onFail); });
            Utils.leanSetTimeout(10f, () =>
            {
                LoadingAd.show(false);
                _onReInit = null;
                Error.showMessage("Uh oh!",
                    "<b>Look's like there is an issue connecting to the shop!</b> :(\n" +
                    "<size=50><color=white>" +
                    "Please check your internet connection and try again!" +
                    "</size>" + "\n" +
                    "<color=yellow><size=60>(If the problem persists, close the app and open it again, or contact support!)</size></color>"
                    , "Got it!", string.Empty, (e) => { });
            }, null).setName("reInitTimeout");
            return;
        }

        // These are stored before buying because the result arrives later through the listener
        // methods. A new purchase overwrites the previous context and callbacks.
        _currentIAPContext = context;
        _onSuccess = onSuccess;
        _onFail = onFail;

        _controller.InitiatePurchase(BASE_SKU + context.sku);
    }

    /// <summary>
    /// A trade adds the traded powerups or keys and subtracts the cost immediately. Only POWERUPS
    /// and KEYS trades add anything, and only a COINS cost is deducted.
    /// </summary>
    public void initiateTrade(IAPContext iapContext, float awardDelay = 0f, Action onComplete = null)
    {
        Dictionary<string, string> context = new Dictionary<string, string>();
        context.Add("TradeType", iapContext.iaptype.ToString());
        context.Add("FirstSession", UserInfo.instance.firstSession.ToString());
        AnalyticsManager.instance.LogEvent("TradeComplete", context);
        
        switch (iapContext.iaptype)
        {
            case CurrencyContext.CurrencyType.POWERUPS:
                SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);
                UserInfo.instance.Powerups += iapContext.getTotalAmountByType(CurrencyContext.CurrencyType.POWERUPS);
                break;
            case CurrencyContext.CurrencyType.KEYS:
                SoundManager.instance.playSound(SoundManager.Sound.GAIN_SOMETHING);
                UserInfo.instance.Unlocks += iapContext.getTotalAmountByType(CurrencyContext.CurrencyType.KEYS);
                break;
        }

        switch (iapContext.conversionCost.type)
        {
            case CurrencyContext.CurrencyType.COINS:
                UserInfo.instance.Coins -= iapContext.conversionCost.denomination;
                break;
        }

        // The balance change is applied at once but saved only when the timer fires, after
        // onComplete runs.
        Utils.leanSetTimeout(awardDelay, () =>
        {
            if (onComplete != null)
            {
                onComplete();
            }

            UserInfo.instance.save(true);
        }, null);
    }
}
