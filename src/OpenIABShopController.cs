/*
 * Shop controller built on OpenIAB. It loads store keys and shop items from a bundled JSON
 * resource, maps each item id as its SKU for the Google, Amazon and iOS stores, starts billing,
 * and then reacts to OpenIAB events. New purchases and owned items found by an inventory query go
 * through a PaymentChecker. A successful check consumes the product, and the purchase-succeeded
 * notification fires only from the consume-success event. A failed check fires the
 * item-check-failed notification instead. Every check result is also sent as an analytics event.
 * TryInit must run before the other methods, because the item list and SKU array are built there.
 */
using JsonObject;
using OnePF;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OpenIABShopController : BaseShopController
{
    /// <summary>
    /// SKU details keyed by item id, filled by inventory queries. It is null until TryInit runs,
    /// and the id and store-price getters treat null as "not initialised".
    /// </summary>
    public Dictionary<string, SkuDetails> AllItems { get; private set; }
    private List<ShopItem> Items = null;
    private List<ItemStore> Stores = null;
    /// <summary>
    /// Item ids in the same order as Items, passed as the SKU list to inventory queries.
    /// </summary>
    private string[] _sku = null;
    /// <summary>
    /// Makes the config read, checker creation and SKU mapping happen once, however often TryInit
    /// is called.
    /// </summary>
    private bool _skuMapped = false;
    /// <summary>
    /// Set when OpenIAB.init is called and cleared by either billing callback. While set,
    /// QueryInventory and RestorePurchases do nothing.
    /// </summary>
    private bool _isInitInProcess = false;
    /// <summary>
    /// Becomes true only on billingSupported, and gates purchases, inventory queries and restores.
    /// </summary>
    private bool _isSupported = false;
    private string _purchaseError = null;
    /// <summary>
    /// Type of the last requested purchase, which onPurchaseFailed reports. It is Coins1 before any
    /// purchase.
    /// </summary>
    private PurchaseType _currentItem = PurchaseType.Coins1;

    private PaymentChecker _paymentChecker;
    /// <summary>
    /// Check results waiting for their product's consume-success event. That event claims the first
    /// stored result whose product id matches.
    /// </summary>
    private List<IPaymentCheckResult> _checkedPayments;

    /// <summary>
    /// Reads Payment/OpenIabConfiguration from Resources. Each entry of its stores array becomes an
    /// ItemStore and each entry of items a ShopItem, in file order. Both lists are replaced on each
    /// call, not appended to.
    /// </summary>
    private void ReadJson()
    {
        Stores = new List<ItemStore>();
        Items = new List<ShopItem>();

        string json = Resources.Load<TextAsset>("Payment/OpenIabConfiguration").text;
        JSON aJSON = new JSON(json);

        JSON[] storeArray = aJSON.ToArray<JSON>("stores");

        for (int i = 0; i < storeArray.Length; i++)
        {
            ItemStore store = new ItemStore();
            store.ReadFromJson(storeArray[i]);
            Stores.Add(store);
        }

        JSON[] itemsArray = aJSON.ToArray<JSON>("items");

        for (int i = 0; i < itemsArray.Length; i++)
        {
            ShopItem item = new ShopItem();
            item.ReadFromJson(itemsArray[i]);
            Items.Add(item);
        }
    }

    #region Controller implementation

    public override void TryInit()
    {
        if (!_skuMapped)
        {
            ReadJson();

            _paymentChecker = gameObject.AddComponent<PaymentChecker>();
            _paymentChecker.Init();
            // Subscribing here, right after the checker is created, means every result of a later
            // check reaches this controller.
            _paymentChecker.OnPaymentCheckFinished += _paymentChecker_OnPaymentCheckFinished;
            _checkedPayments = new List<IPaymentCheckResult>();

            _sku = new string[Items.Count];
            AllItems = new Dictionary<string, SkuDetails>(Items.Count);
            for (int i = 0; i < Items.Count; i++)
            {
                // The item id serves as the SKU on every store, so one id names the product on
                // Google, Amazon and iOS.
                OpenIAB.mapSku(Items[i].Id, OpenIAB_Android.STORE_GOOGLE, Items[i].Id);
                OpenIAB.mapSku(Items[i].Id, OpenIAB_Android.STORE_AMAZON, Items[i].Id);
                OpenIAB.mapSku(Items[i].Id, OpenIAB_iOS.STORE, Items[i].Id);
                _sku[i] = Items[i].Id;
            }
            _skuMapped = true;
        }

        // Init starts only when it is neither pending nor already successful. After
        // billingNotSupported clears both flags, calling TryInit again retries init.
        if (!_isInitInProcess && !_isSupported)
        {
            Options options = new Options();
            options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
            foreach (ItemStore store in Stores)
            {
                // Only Google entries add a public key to the options; stores of other types add
                // nothing here.
                switch (store.Type)
                {
                    case StoreTypes.Google:
                        options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, store.PublicKey);
                        break;
                }
            }

            OpenIAB.init(options);
            _isInitInProcess = true;
        }
    }

    /// <summary>
    /// Does nothing when billing is unsupported or no configured item has the type. Otherwise the
    /// first item of that type wins: its type is remembered for failure reporting and its id starts
    /// the OpenIAB purchase flow.
    /// </summary>
    public override void PurchaseItem(PurchaseType type)
    {
        if (!_isSupported)
        {
            return;
        }

        if (Items.Any(x => x.Type == type))
        {
            ShopItem item = Items.FirstOrDefault(x => x.Type == type);
            if (item != null)
            {
                _currentItem = type;
                OpenIAB.purchaseProduct(item.Id);
                return;
            }
        }

    }

    public override void QueryInventory()
    {
        if (!_isSupported)
        {
            return;
        }

        // Skipped while init is pending and once any details are loaded, so this method fetches
        // details only once. onBillingSupported clears the pending flag before calling it.
        if (_isInitInProcess || AllItems.Count > 0)
        {
            return;
        }

        OpenIAB.queryInventory(_sku);
    }

    /// <summary>
    /// Returns the id of the first item with the type. The result is an empty string when no item
    /// matches or TryInit has not run.
    /// </summary>
    public override string GetIdForItem(PurchaseType type)
    {
        string itemId = string.Empty;
        if (AllItems != null)
        {
            foreach (var item in Items)
            {
                if (item.Type == type)
                {
                    itemId = item.Id;
                    break;
                }
            }
        }
        return itemId;
    }

    /// <summary>
    /// Returns the store's price text for the first item of the type whose SKU details are loaded.
    /// The result is empty when there are none.
    /// </summary>
    public override string GetPriceForItem(PurchaseType type)
    {
        string itemPrice = string.Empty;
        if (AllItems != null)
        {
            foreach (var item in Items)
            {
                if (item.Type == type)
                {
                    if (AllItems.ContainsKey(item.Id)
                        && AllItems[item.Id] != null)
                    {
                        itemPrice = AllItems[item.Id].Price;
                        break;
                    }
                }
            }
        }
        return itemPrice;
    }

    /// <summary>
    /// This loop has no break, so the last matching item with details sets the value. A PriceValue
    /// that fails to parse leaves 0, as TryParse does: "abc" gives 0.
    /// </summary>
    public override double GetPriceValueForItem(PurchaseType type)
    {
        double itemPriceValue = 0;
        if (AllItems != null)
        {
            foreach (var item in Items)
            {
                if (item.Type == type
                    && AllItems.ContainsKey(item.Id)
                    && AllItems[item.Id] != null)
                {
                    double.TryParse(AllItems[item.Id].PriceValue, out itemPriceValue);
                }
            }
        }
        return itemPriceValue;
    }

    /// <summary>
    /// Returns the store currency code of the first matching item with loaded details, or an empty
    /// string.
    /// </summary>
    public override string GetCurrencyCodeForItem(PurchaseType type)
    {
        string itemCurrency = string.Empty;
        if (AllItems != null)
        {
            foreach (var item in Items)
            {
                if (item.Type == type)
                {
                    if (AllItems.ContainsKey(item.Id)
                        && AllItems[item.Id] != null)
                    {
                        return AllItems[item.Id].CurrencyCode;
                    }
                }
            }
        }
        return itemCurrency;
    }

    /// <summary>
    /// The three default getters read only the JSON config, so they give values before any
    /// inventory query. They need TryInit to have filled Items.
    /// </summary>
    public override string GetDefaultPriceForItem(PurchaseType type)
    {
        foreach (var item in Items)
        {
            if (item.Type == type)
            {
                return item.DefaultPrice;
            }
        }
        return string.Empty;
    }

    public override double GetDefaultPriceValueForItem(PurchaseType type)
    {
        foreach (var item in Items)
        {
            if (item.Type == type)
            {
                return item.DefaultPriceValue;
            }
        }
        return 0;
    }

    public override string GetDefaultCurrencyCodeForItem(PurchaseType type)
    {
        foreach (var item in Items)
        {
            if (item.Type == type)
            {
                return item.DefaultCurrencyCode;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns false and does nothing while billing is unsupported or init is pending. Unlike
    /// QueryInventory it queries even when details are already loaded, so owned SKUs are checked
    /// again in onQueryInventorySucceeded.
    /// </summary>
    public override bool RestorePurchases()
    {
        if (!_isSupported)
        {
            return false;
        }

        if (_isInitInProcess)
        {
            return false;
        }

        OpenIAB.queryInventory(_sku);
        return true;
    }

    /// <summary>
    /// True only in the editor or on Android.
    /// </summary>
    public override bool IsRestoreAvaliable()
    {
        if (Application.isEditor || Application.platform == RuntimePlatform.Android)
        {
            return true;
        }

        return false;
    }

    #endregion Controller implementation

    #region EventManager subscription

    private bool _debug = false;

    /// <summary>
    /// DontDestroyOnLoad keeps this object, and so its handlers on the static OpenIAB events, alive
    /// across scene loads. OnDestroy removes every handler added here.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);

        // Subscribe to OpenIAB events
        OpenIABEventManager.billingSupportedEvent += onBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent += onBillingNotSupported;
        OpenIABEventManager.queryInventorySucceededEvent += onQueryInventorySucceeded;
        OpenIABEventManager.queryInventoryFailedEvent += onQueryInventoryFailed;
        OpenIABEventManager.purchaseSucceededEvent += onPurchaseSucceded;
        OpenIABEventManager.purchaseFailedEvent += onPurchaseFailed;
        OpenIABEventManager.consumePurchaseSucceededEvent += onConsumePurchaseSucceeded;
        OpenIABEventManager.consumePurchaseFailedEvent += onConsumePurchaseFailed;
        OpenIABEventManager.transactionRestoredEvent += onTransactionRestored;
        OpenIABEventManager.restoreSucceededEvent += onRestoreSucceeded;
        OpenIABEventManager.restoreFailedEvent += onRestoreFailed;
    }

    private void OnDestroy()
    {
        // Remove all OpenIABEvent listeners
        OpenIABEventManager.billingSupportedEvent -= onBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent -= onBillingNotSupported;
        OpenIABEventManager.queryInventorySucceededEvent -= onQueryInventorySucceeded;
        OpenIABEventManager.queryInventoryFailedEvent -= onQueryInventoryFailed;
        OpenIABEventManager.purchaseSucceededEvent -= onPurchaseSucceded;
        OpenIABEventManager.purchaseFailedEvent -= onPurchaseFailed;
        OpenIABEventManager.consumePurchaseSucceededEvent -= onConsumePurchaseSucceeded;
        OpenIABEventManager.consumePurchaseFailedEvent -= onConsumePurchaseFailed;
        OpenIABEventManager.transactionRestoredEvent -= onTransactionRestored;
        OpenIABEventManager.restoreSucceededEvent -= onRestoreSucceeded;
        OpenIABEventManager.restoreFailedEvent -= onRestoreFailed;

        // Unbinds the billing service together with the controller; OnApplicationQuit does the
        // same on quit.
        OpenIAB.unbindService();
    }

    /// <summary>
    /// The price handed to the checkers is the config default matched by SKU, not the store's
    /// price. It is 0 when the SKU is not configured.
    /// </summary>
    private float GetDefaultPriceForPurchase(Purchase purchase)
    {
        foreach (var item in Items)
        {
            if (purchase.Sku == item.Id)
            {
                return (float)item.DefaultPriceValue;
            }
        }
        return 0;
    }

    private void onQueryInventorySucceeded(Inventory inventory)
    {
        if (inventory == null)
        {
            return;
        }

        // Process Purchases
        foreach (var sku in _sku)
        {
            // Details are added only for ids not yet present, so a later query never replaces
            // earlier details. A null detail is stored as well, and the price getters skip such
            // entries.
            if (!AllItems.ContainsKey(sku))
            {
                AllItems.Add(sku, inventory.GetSkuDetails(sku));
            }
        }

        // Every owned SKU is sent for checking again. A product still owned because it was not
        // consumed is therefore re-checked on each successful query.
        List<string> ownedSku = inventory.GetAllOwnedSkus();
        foreach (var sku in ownedSku)
        {
            Purchase purchase = inventory.GetPurchase(sku);

            OpenIabPaymentCheckItem item = new OpenIabPaymentCheckItem(inventory.GetPurchase(sku),
                GetDefaultPriceForPurchase(purchase),
                GetPuchaseTypeForPurchase(purchase)

                );
            _paymentChecker.CheckPayment(item);
        }

        // Reports success as soon as the checks have been started; their results arrive later
        // through the checker event.
        FireOnQureyInventoryFinished(true);
    }

    /// <summary>
    /// Falls back to Coins1 when the SKU is not configured.
    /// </summary>
    private PurchaseType GetPuchaseTypeForPurchase(Purchase purchase)
    {
        foreach (var item in Items)
        {
            if (purchase.Sku == item.Id)
            {
                return item.Type;
            }
        }
        return PurchaseType.Coins1;
    }

    private void onBillingSupported()
    {
        // The pending flag must be cleared before QueryInventory, which returns early while it is
        // set.
        _isSupported = true;
        _isInitInProcess = false;
        QueryInventory();
    }

    private void onBillingNotSupported(string error)
    {
        _isInitInProcess = false;
        _isSupported = false;
        // The error text is only stored in _purchaseError.
        _purchaseError = error;
    }

    private void onQueryInventoryFailed(string error)
    {
        FireOnQureyInventoryFinished(false);
    }

    private void onPurchaseSucceded(Purchase purchase)
    {
        OpenIabPaymentCheckItem item = new OpenIabPaymentCheckItem(purchase,
                GetDefaultPriceForPurchase(purchase),
                GetPuchaseTypeForPurchase(purchase)
                );
        _paymentChecker.CheckPayment(item);
    }

    private void _paymentChecker_OnPaymentCheckFinished(IPaymentCheckResult checkResult
        )
    {
        OpenIabPaymentCheckItem checkItem = (checkResult.GetItem() as OpenIabPaymentCheckItem);

        // Every result is stored, failures included, so that a later consume-success for the same
        // product can attach it to its PurchaseData.
        _checkedPayments.Add(checkResult);
        if (checkItem != null)
        {
            PaymentCheckResultCode resultCode = checkResult.GetCode();
            // Both branches record the code with SetLastResponseConditions. On Success the product
            // is consumed, and the success notification waits for onConsumePurchaseSucceeded. On
            // any other code, the first configured item with the SKU is reported through
            // FireOnItemCheckFailed, marked checked and carrying this result.
            if (resultCode == PaymentCheckResultCode.Success)
            {
                AppController.GetInstance().PaymentController.SetLastResponseConditions(resultCode.ToString(), (int)resultCode);
                OpenIAB.consumeProduct(checkItem.GetPurchase());
            }
            else
            {
                AppController.GetInstance().PaymentController.SetLastResponseConditions(resultCode.ToString(), (int)resultCode);
                foreach (ShopItem item in Items)
                {
                    if (item.Id == checkItem.Sku)
                    {
                        PurchaseData pd = GeneratePurchaseData(item,
                            checkItem.GetPurchase()
                            );

                        pd.Checked = true;
                        pd.CheckResult = checkResult;

                        FireOnItemCheckFailed(pd);
                        break;
                    }
                }
            }
        }

        AppController aController = AppController.GetInstance();
        AnalyticsEvent aEvent = new AnalyticsEvent();
        aEvent.event_id = @"6.8";
        aEvent.event_name = @"transaction server";
        aEvent.event_category = @"transaction";
        // Price in hundredths, rounded: a default price of 0.99 gives 99.
        aEvent.event_value = (int)System.Math.Round(checkItem.GetPrice() * 100);
        aEvent.value3 = UserDataHolder.GetCoinsFromPurchaseType(checkItem.GetPurhaseType());
        aEvent.value6 = (int)(checkResult.GetCode());
        aEvent.text1 = checkResult.GetItem().GetProductId();
        aEvent.text3 = checkResult.GetResponceString();
        // Characters from the listed set are stripped from both ends of the order id, so "AB.123"
        // becomes "123".
        aEvent.screen = checkResult.GetItem().GetOrderId().Trim("ABCDEFGHIKLMNOPQRSTVXYZ.".ToCharArray());

        // Labels: Success is valid, state and item-validity failures are risk, and HTTP, timeout
        // and server-reported errors are undefined.
        switch (checkResult.GetCode())
        {
            case PaymentCheckResultCode.Success:
                aEvent.event_label = @"valid";
                break;
            case PaymentCheckResultCode.PurchaseStateError:
            case PaymentCheckResultCode.ConsumptionStateError:
            case PaymentCheckResultCode.ItemNotValid:
                aEvent.event_label = @"risk";
                break;
            case PaymentCheckResultCode.HttpError:
            case PaymentCheckResultCode.Timeout:
            case PaymentCheckResultCode.ErrorsFromServer:
                aEvent.event_label = @"undefined";
                break;
        }

        aController.AnalyticsSender.SendEvent(aEvent);
    }

    /// <summary>
    /// Reports the type of the last requested purchase. The error code and text are not passed on.
    /// </summary>
    private void onPurchaseFailed(int errorCode, string error)
    {
        FireOnItemPurchaseFailed(_currentItem);
    }

    /// <summary>
    /// The purchase is announced only after consumption, with the stored check result attached when
    /// one exists for the SKU. An SKU missing from the config raises no notification.
    /// </summary>
    private void onConsumePurchaseSucceeded(Purchase purchase)
    {
        foreach (ShopItem item in Items)
        {
            if (item.Id == purchase.Sku)
            {
                PurchaseData pd = GeneratePurchaseData(item, purchase);
                AddPaymentCheckResult(pd, purchase);
                FireOnItemPurchaseSucceded(pd);
                break;
            }
        }
    }

    /// <summary>
    /// Takes the type from the config item, and the SKU, token and order id (as TransactionID) from
    /// the store purchase.
    /// </summary>
    private PurchaseData GeneratePurchaseData(ShopItem shopItem, Purchase purchase)
    {
        return new PurchaseData()
        {
            Type = shopItem.Type,
            Sku = purchase.Sku,
            Token = purchase.Token,
            TransactionID = purchase.OrderId
        };
    }

    private void AddPaymentCheckResult(PurchaseData purchaseData, Purchase purchase
        )
    {
        IPaymentCheckResult result = null;
        // Claims the first stored result whose product id equals the SKU and removes it from the
        // list, so each result is attached to at most one purchase.
        foreach (var item in _checkedPayments)
        {
            if (item.GetItem().GetProductId() == purchase.Sku)
            {
                result = item;
                break;
            }
        }

        if (result != null)
        {
            purchaseData.Checked = true;
            purchaseData.CheckResult = result;
        }
        _checkedPayments.Remove(result);
    }

    /// <summary>
    /// Consume failure, restore and transaction-restored events are subscribed but have no effect.
    /// </summary>
    private void onConsumePurchaseFailed(string error)
    {
    }

    private void onTransactionRestored(string sku)
    {
    }

    private void onRestoreSucceeded()
    {
    }

    private void onRestoreFailed(string error)
    {
    }

    private void OnApplicationQuit()
    {
        OpenIAB.unbindService();
    }

    #endregion EventManager subscription

    #region Debug methods

    /// <summary>
    /// Conditional on DEBUG: calls are dropped from builds without that symbol, and even with it
    /// they log only while _debug is true.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void Log(string message)
    {
        if (_debug)
        {
            Debug.Log("[OpenIABShopController]: " + message);
        }
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void LogError(string message)
    {
        if (_debug)
        {
            Debug.LogError("[OpenIABShopController]: " + message);
        }
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void LogWarning(string message)
    {
        if (_debug)
        {
            Debug.LogWarning("[OpenIABShopController]: " + message);
        }
    }

    #endregion Debug methods
}
