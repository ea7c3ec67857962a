/*
 * Picks a shop backend from the bundled configuration and wraps it, forwarding purchase, price and
 * restore calls and turning the backend's callbacks into UI, user data and analytics. Awake
 * creates the backend component, and OnEnable and OnDisable attach and detach its four events,
 * which reach the private handlers. A success sends coin and store analytics, records the
 * purchase, reports to other trackers, opens one to three reward windows and finally raises
 * OnPurchase(true). A failure shows an info window, records the failure, sends a canceled
 * transaction event and raises OnPurchase(false). The price getters prefer values reported by the
 * store and fall back to configured defaults, and ShopItem reads one item's type, id and default
 * price fields from JSON.
 */
using System;
using UnityEngine;

/// <summary>
/// An item's identifier and default price data; Serializable lets Unity store its public fields.
/// </summary>
[Serializable]
public class ShopItem
{
    public PurchaseType Type;
    public string Id;
    public string DefaultPrice;
    public string DefaultCurrencyCode;
    /// <summary>
    /// The numeric default price, filled from a float by ReadFromJson.
    /// </summary>
    public double DefaultPriceValue;

    /// <summary>
    /// Fills every field from the keys type, id, default_price, default_price_value and
    /// default_currency_code. The type string must exactly name a PurchaseType member, because
    /// Enum.Parse throws ArgumentException otherwise. For example "SalePack1" parses, while an
    /// unknown name aborts the read before any field is set.
    /// </summary>
    public void ReadFromJson(JsonObject.JSON jsonObject)
    {
        string type = jsonObject.ToString("type");
        Type = (PurchaseType) Enum.Parse(typeof (PurchaseType), type);
        Id = jsonObject.ToString("id");
        DefaultPrice = jsonObject.ToString("default_price");
        // ToFloat yields a float that widens to double, so the value keeps only float precision;
        // for example 0.99 is stored as about 0.9900000095.
        DefaultPriceValue = jsonObject.ToFloat("default_price_value");
        DefaultCurrencyCode = jsonObject.ToString("default_currency_code");
    }
}

public class PaymentController : MonoBehaviour
{
    /// <summary>
    /// The backend chosen in Awake. Every forwarding method and the event accessor below
    /// dereference it, so none of them may run before Awake.
    /// </summary>
    private BaseShopController _shopController;
    /// <summary>
    /// Raised with true at the end of the success handler and with false at the end of the failure
    /// handler.
    /// </summary>
    public event Action<bool> OnPurchase;
    /// <summary>
    /// Relays the backend's inventory query result after LoadPrices starts a query.
    /// </summary>
    public event Action<bool> OnQueryInventorySucceded;

    /// <summary>
    /// The purchase event of the shop in use, for windows that wait for their own item.
    /// </summary>
    public event Action<PurchaseData> OnShopItemPurchaseSucceded
    {
        // Subscribers attach directly to the backend, so unlike the handlers wired in OnEnable
        // they still hear purchases while this component is disabled.
        add { _shopController.OnItemPurchaseSucceded += value; }
        remove { _shopController.OnItemPurchaseSucceded -= value; }
    }

    private const string OPEN_IAB = "open_iab";
    private const string PAYMENT = "payment";

    /// <summary>
    /// Reads the payment key from the Configuration text asset in Resources and adds the matching
    /// backend component to this GameObject. Only the exact value open_iab selects
    /// OpenIABShopController; every other value selects DefaultShopController.
    /// </summary>
    void Awake()
    {
        // Resources.Load returns null when no asset has this name, and reading .text then throws,
        // so the asset is required.
        string configTextString = Resources.Load<TextAsset>("Configuration").text;
        JsonObject.JSON jsonObj = new JsonObject.JSON(configTextString);
        string payment = jsonObj.ToString(PAYMENT);
        switch (payment)
        {
            case OPEN_IAB:
                _shopController = gameObject.AddComponent<OpenIABShopController>();
                break;
            default:
                _shopController = gameObject.AddComponent<DefaultShopController>();
                break;
        }

    }

    /// <summary>
    /// Unity calls Awake before the first OnEnable, so _shopController is already set here. Each
    /// enable adds one subscription per event and OnDisable removes the same four, so disable and
    /// enable cycles do not stack duplicate handlers.
    /// </summary>
    void OnEnable()
    {
        _shopController.OnItemPurchaseSucceded += OnItemPurchaseSucceded;
        _shopController.OnItemPurchaseFailed += OnItemPurchaseFailed;
        _shopController.OnItemCheckFailed += OnItemCheckFailed;
        _shopController.OnQueryInventoryFinished += OnQueryInventoryFinished;
    }

    void OnDisable()
    {
        _shopController.OnItemPurchaseSucceded -= OnItemPurchaseSucceded;
        _shopController.OnItemPurchaseFailed -= OnItemPurchaseFailed;
        _shopController.OnItemCheckFailed -= OnItemCheckFailed;
        _shopController.OnQueryInventoryFinished -= OnQueryInventoryFinished;
    }

    /// <summary>
    /// Passes the backend's result straight through, and does nothing when no one listens.
    /// </summary>
    void OnQueryInventoryFinished(bool success)
    {
        if (OnQueryInventorySucceded != null)
            OnQueryInventorySucceded(success);
    }

    void OnItemCheckFailed(PurchaseData obj)
    {
    }

    /// <summary>
    /// Runs the failure path in a fixed order. It opens an info window with the failure message,
    /// records the failure in UserDataHolder and sends a canceled transaction event built from the
    /// current AnalyticsSender.Reason. It raises OnPurchase(false) last.
    /// </summary>
    void OnItemPurchaseFailed(PurchaseType type)
    {
        InfoWindow wnd = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
        wnd.Init(LangElement.information_dialog_title, LangElement.PurchaseFailedMessage);

        UserDataHolder.PurchaseFail(type);
        SendFailedTransactionAnalytics(type);

        if (OnPurchase != null)
            OnPurchase(false);
    }

    /// <summary>
    /// Reporting comes before rewards: spent coins at the default price, the success event, which
    /// advances the outgoing transaction id, the purchase records, the FBAnalyticsController
    /// purchase event and the social helper's payment report. Reward windows then open by type, and
    /// OnPurchase(true) is raised last.
    /// </summary>
    private void OnItemPurchaseSucceded(PurchaseData purchaseData)
    {
        AppController appController = AppController.GetInstance();
        PurchaseType type = purchaseData.Type;

        SocialWorker socialWorker = appController.SocialWorker;
        // Reads the default price, not the store price, so the spent amount does not follow the
        // store's local pricing.
        float spenedCoins = appController.PaymentController.GetDefaultPrice(type);
        socialWorker.SendMobileSpentCoins(spenedCoins);

        SendSuccessTransactionAnalytics(purchaseData);

        UserDataHolder.AddPurchase(type);
        UserDataHolder.ReportPurchaseForAction(GetDefaultPrice(type), type);
        // Uses the store price value and currency with fallback to the defaults, with the price
        // narrowed to float.
        FBAnalyticsController.Instance.SendPurchased(type,
            _shopController.GetIdForItem(type),
            GetCurrencyCodeForPackage(type),
            (float)GetPriceValueForPackage(type));

        // This report takes the backend's store value and currency directly, without the default
        // fallbacks used for the call above.
        socialWorker.odnoklassnikiSDKHelper.TryReportPayment(
            purchaseData, 
            _shopController.GetPriceValueForItem(purchaseData.Type),
            _shopController.GetCurrencyCodeForItem(purchaseData.Type));

        // Each ShowWindow call opens a separate window. The pack cases below open the pack window
        // first and then two more reward windows with the amounts passed to RewardData.
        RewardWindow wnd = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
        switch (type)
        {
            // SaleFodder uses RewardInit and opens only this one window.
            case PurchaseType.SaleFodder:
                wnd.RewardInit(RewardWindowResults.Fodder, null);
                break;
            case PurchaseType.GameStarterPack:
                wnd.Init(new RewardData(BonusPackageType.NewbiePack), null);
                RewardWindow wnd1 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd1.Init(new RewardData(2000, false), null);
                RewardWindow wnd2 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd2.Init(new RewardData(10800, true), null);

                // Sends the per-item extra transaction events. Because this runs after the success
                // event has advanced the outgoing transaction id, these events carry the next id.
                SendGetItemsFromSalePack(type);
                break;
            case PurchaseType.SalePack1:
                wnd.Init(new RewardData(BonusPackageType.SalePack1), null);
                RewardWindow wnd1_1 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd1_1.Init(new RewardData(1000, false), null);
                RewardWindow wnd2_1 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd2_1.Init(new RewardData(7200, true), null);

                SendGetItemsFromSalePack(type);
                break;
            case PurchaseType.SalePack2:
                wnd.Init(new RewardData(BonusPackageType.SalePack2), null);
                RewardWindow wnd1_2 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd1_2.Init(new RewardData(2000, false), null);
                RewardWindow wnd2_2 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd2_2.Init(new RewardData(10800, true), null);

                SendGetItemsFromSalePack(type);
                break;
            case PurchaseType.SalePack3:
                wnd.Init(new RewardData(BonusPackageType.SalePack3), null);
                RewardWindow wnd1_3 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd1_3.Init(new RewardData(3000, false), null);
                RewardWindow wnd2_3 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd2_3.Init(new RewardData(18000, true), null);

                SendGetItemsFromSalePack(type);
                break;
            case PurchaseType.SalePack4:
                wnd.Init(new RewardData(BonusPackageType.SalePack4), null);
                RewardWindow wnd1_4 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd1_4.Init(new RewardData(7000, false), null);
                RewardWindow wnd2_4 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd2_4.Init(new RewardData(7200, true), null);

                SendGetItemsFromSalePack(type);
                break;
            // The coin packs open two windows and send no per-item events.
            case PurchaseType.CoinsPack1:
                wnd.Init(new RewardData(7000, false), null);
                RewardWindow wnd3 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd3.Init(new RewardData(7200, true), null);
                break;
            case PurchaseType.CoinsPack2:
                wnd.Init(new RewardData(19000, false), null);
                RewardWindow wnd4 = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
                wnd4.Init(new RewardData(7200, true), null);
                break;
            default:
                // Any other type shows one window with the coin count that UserDataHolder maps to
                // that type.
                wnd.Init(new RewardData(UserDataHolder.GetCoinsFromPurchaseType(type), false), null);
                break;
        }

        // Raised only after every reward window for the type is open.
        if (OnPurchase != null)
            OnPurchase(true);
    }

    public void TryInit()
    {
        _shopController.TryInit();
    }

    /// <summary>
    /// Asks the backend for its inventory. The result comes back through OnQueryInventoryFinished
    /// and then OnQueryInventorySucceded.
    /// </summary>
    public void LoadPrices()
    {
        _shopController.QueryInventory();
    }

    /// <summary>
    /// Reports the checkout start with the fallback price and currency before the backend request,
    /// so this report is sent even when the purchase then fails.
    /// </summary>
    public void PurchaseItem(PurchaseType type)
    {
        FBAnalyticsController.Instance.SendInitiatedCheckout(type,
            _shopController.GetIdForItem(type),
            GetCurrencyCodeForPackage(type),
            (float)GetPriceValueForPackage(type));

        Debug.Log(type + " " + type);
        _shopController.PurchaseItem(type);
    }

    /// <summary>
    /// Returns the store's formatted price when it is non-empty, and otherwise the configured
    /// default string.
    /// </summary>
    public string GetPriceForPackage(PurchaseType type)
    {
        var price = _shopController.GetPriceForItem(type);
        if (!string.IsNullOrEmpty(price))
            return price;
        return _shopController.GetDefaultPriceForItem(type);
    }

    /// <summary>
    /// Only a positive store value is used, so 0 or a negative value falls back to the default. For
    /// example, a store value of 0 yields the default, and 1.99 is returned as is.
    /// </summary>
    public double GetPriceValueForPackage(PurchaseType type)
    {
        var priceValue = _shopController.GetPriceValueForItem(type);
        if (priceValue > 0)
            return priceValue;
        return _shopController.GetDefaultPriceValueForItem(type);
    }

    /// <summary>
    /// Follows the same rule as the price string: a null or empty store code gives the default
    /// code.
    /// </summary>
    public string GetCurrencyCodeForPackage(PurchaseType type)
    {
        string curentCode = _shopController.GetCurrencyCodeForItem(type);
        if (string.IsNullOrEmpty(curentCode))
            curentCode = _shopController.GetDefaultCurrencyCodeForItem(type);
        return curentCode;
    }

    /// <summary>
    /// Always returns the configured default value, narrowed to float. The spent coins report and
    /// the hundredths event_value both use it.
    /// </summary>
    public float GetDefaultPrice(PurchaseType type)
    {
        return (float)_shopController.GetDefaultPriceValueForItem(type);
    }

    /// <summary>
    /// Builds a reference price as the Coins5 price value times a per-type ratio, and types without
    /// a case use 1. For example, with Coins5 at 0.99, Coins7 gives 0.99 × 15 = 14.85. The product
    /// is narrowed to float before it is returned as double.
    /// </summary>
    public double GetOldPrice(PurchaseType type)
    {
        float oldPriceRatio = 1f;
        switch (type)
        {
            case PurchaseType.Coins6:
                oldPriceRatio = 5f;
                break;
            case PurchaseType.Coins7:
                oldPriceRatio = 15f;
                break;
            case PurchaseType.Coins8:
                oldPriceRatio = 35f;
                break;
            case PurchaseType.Coins9:
                oldPriceRatio = 10.552763f;
                break;
            case PurchaseType.Action3:
                oldPriceRatio = 1f;
                break;
            case PurchaseType.Action4:
                oldPriceRatio = 5f;
                break;
            case PurchaseType.ActionVip2:
                oldPriceRatio = 35f;
                break;
            default:
                oldPriceRatio = 1;
                break;
        }
        // The base is always the Coins5 price, whatever type is requested.
        return (float)(GetPriceValueForPackage(PurchaseType.Coins5) * oldPriceRatio);
    }

    /// <summary>
    /// The backend's store identifier for the type, which the analytics events send as text1.
    /// </summary>
    public string GetPurchaseId(PurchaseType type)
    {
        return _shopController.GetIdForItem(type);
    }

    public bool RestorePurchases()
    {
        return _shopController.RestorePurchases();
    }

    public bool IsRestoreAvaliable()
    {
        return _shopController.IsRestoreAvaliable();
    }

    /// <summary>
    /// Sends three or four extra transaction events, one per item in a pack: unlim, pitchfork,
    /// tornado only when fireExtraAnalyticsEvent is set, and plow. Types other than the starter
    /// pack and the four sale packs return before anything is sent. Each event reads the outgoing
    /// transaction id without advancing it, so all of them share one id.
    /// </summary>
    private void SendGetItemsFromSalePack(PurchaseType purchaseType)
    {
        AppController appController = AppController.GetInstance();
        AnalyticsEvent ev = new AnalyticsEvent();
        
        bool fireExtraAnalyticsEvent = false;
        int unlimQuantity = 0;
        int pitchForkQuantity = 0;
        int tornadoQuantity = 0;
        string salePackName = string.Empty;
        string screenName = string.Empty;
        // The screen comes from UserDataHolder.SaleActionCheckpoint, and checkpoints without a
        // case leave it empty.
        switch (UserDataHolder.SaleActionCheckpoint)
        {
            case SaleDocking.AppStart:
                screenName = "appstart";
                break;
            case SaleDocking.ClickInterface:
                screenName = "click interface";
                break;
            case SaleDocking.EndGameToMap:
                screenName = "end game to map";
                break;
            default:
                break;
        }

        switch (purchaseType)
        {
            case PurchaseType.GameStarterPack:
                // Only GameStarterPack, SalePack2 and SalePack4 set this flag and so send the
                // tornado event.
                fireExtraAnalyticsEvent = true;
                unlimQuantity = 3;
                salePackName = "novice pack";
                pitchForkQuantity = 3;
                tornadoQuantity = 3;
                break;
            case PurchaseType.SalePack1:
                unlimQuantity = 2;
                // An empty seasonal name gives the fixed label; otherwise the pack number is
                // appended, so "spring" becomes "spring1". A null name is not equal to
                // string.Empty and concatenates as empty, giving just "1".
                salePackName = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack1" : AnalyticsSender.seasonalSaleName + 1;
                pitchForkQuantity = 2;
                break;
            case PurchaseType.SalePack2:
                fireExtraAnalyticsEvent = true;
                unlimQuantity = 3;
                salePackName = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack2" : AnalyticsSender.seasonalSaleName + 2;
                pitchForkQuantity = 3;
                tornadoQuantity = 1;
                break;
            case PurchaseType.SalePack3:
                unlimQuantity = 5;
                salePackName = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack3" : AnalyticsSender.seasonalSaleName + 3;
                pitchForkQuantity = 5;
                break;
            case PurchaseType.SalePack4:
                fireExtraAnalyticsEvent = true;
                unlimQuantity = 5;
                salePackName = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack4" : AnalyticsSender.seasonalSaleName + 4;
                pitchForkQuantity = 10;
                tornadoQuantity = 5;
                break;
            default:
                // For any other type nothing is sent.
                return;
        }

        ev.event_id = "6.7";
        ev.event_name = "extra transaction";
        ev.event_category = "transaction";
        ev.event_label = "get unlim";
        ev.event_count = appController.AnalyticsSender.GetOutTransactionId();
        ev.value5 = 1;
        ev.item_operations = unlimQuantity;
        ev.text1 = GetPurchaseId(purchaseType);
        ev.text2 = salePackName;
        ev.screen = screenName;
        appController.AnalyticsSender.SendEvent(ev);

        // Each send uses a fresh event object, so no field set for the previous event carries
        // over.
        ev = new AnalyticsEvent();
        ev.event_id = "6.7";
        ev.event_name = "extra transaction";
        ev.event_category = "transaction";
        ev.event_label = "get pitchfork";
        ev.event_count = appController.AnalyticsSender.GetOutTransactionId();
        ev.value5 = 1;
        ev.item_operations = pitchForkQuantity;
        ev.text1 = GetPurchaseId(purchaseType);
        ev.text2 = salePackName;
        ev.screen = screenName;
        appController.AnalyticsSender.SendEvent(ev);

        if(fireExtraAnalyticsEvent)
        {
            ev = new AnalyticsEvent();
            ev.event_id = "6.7";
            ev.event_name = "extra transaction";
            ev.event_category = "transaction";
            ev.event_label = "get tornado";
            ev.event_count = appController.AnalyticsSender.GetOutTransactionId();
            ev.value5 = 1;
            ev.item_operations = tornadoQuantity;
            ev.text1 = GetPurchaseId(purchaseType);
            ev.text2 = salePackName;
            ev.screen = screenName;
            appController.AnalyticsSender.SendEvent(ev);
        }

        ev = new AnalyticsEvent();
        ev.event_id = "6.7";
        ev.event_name = "extra transaction";
        ev.event_category = "transaction";
        ev.event_label = "get plow";
        ev.event_count = appController.AnalyticsSender.GetOutTransactionId();
        ev.value5 = 1;
        // The plow event reports the pitchfork quantity, for example 10 for SalePack4.
        ev.item_operations = pitchForkQuantity;
        ev.text1 = GetPurchaseId(purchaseType);
        ev.text2 = salePackName;
        ev.screen = screenName;
        appController.AnalyticsSender.SendEvent(ev);
    }

    /// <summary>
    /// Builds and sends the 6.5 successful transaction event, then a Buy coins event through
    /// AppsFlyer. The label and text3 follow AnalyticsSender.Reason, and a reason without a case
    /// leaves the label unset. Unless an Unlimited reason is active, moves, purchase id, offer
    /// name, screen and coin counts are filled in as well.
    /// </summary>
    private void SendSuccessTransactionAnalytics(PurchaseData purchaseData)
    {
        PurchaseType shType = purchaseData.Type;

        AppController appController = AppController.GetInstance();
        AnalyticsEvent ev = new AnalyticsEvent();

        ev.event_name = "successful transaction";
        ev.event_category = "transaction";
        ev.event_id = "6.5";
        // When set, the Unlimited reasons skip the level, screen and coin fields below.
        bool isOverwritedScreenName = false;
        switch (AnalyticsSender.Reason)
        {
            case TransactionReason.Item:
                ev.event_label = "get coins for item";
                break;
            case TransactionReason.Lives:
                ev.event_label = "get coins for attempts";
                ev.text3 = "level";
                break;
            case TransactionReason.Moves:
                ev.event_label = "get coins for moves";
                ev.text3 = "end moves";
                break;
            case TransactionReason.Season:
                ev.event_label = "get coins for season unlock";
                break;
            case TransactionReason.Simple:
                ev.event_label = "get coins";
                break;
            case TransactionReason.Action:
            case TransactionReason.NovicePack:
            case TransactionReason.SalePack1:
            case TransactionReason.SalePack2:
            case TransactionReason.SalePack3:
            case TransactionReason.SalePack4:
                ev.event_label = "get coins by offer";
                // Offer purchases take text3 from AnalyticsSender.ActionCheckpoint, while the
                // failure event and the sale pack events read UserDataHolder.SaleActionCheckpoint.
                switch (AnalyticsSender.ActionCheckpoint)
                {
                    case SaleDocking.AppStart:
                        ev.text3 = "appstart";
                        break;
                    case SaleDocking.ClickInterface:
                        ev.text3 = "click interface";
                        break;
                    case SaleDocking.EndGameToMap:
                        ev.text3 = "end game to map";
                        break;
                    default:
                        break;
                }
                break;
            case TransactionReason.UnlimitedMap:
                ev.event_label = "get attempts unlim - block start from map";
                isOverwritedScreenName = true;
                break;
            case TransactionReason.UnlimitedRetry:
                ev.event_label = "get attempts unlim - block retry level";
                isOverwritedScreenName = true;
                break;
            case TransactionReason.UnlimitedStore:
                ev.event_label = "get attempts unlim - open store click";
                isOverwritedScreenName = true;
                break;
            case TransactionReason.Moves5:
                ev.event_label = "get coins for moves";
                ev.text3 = "5moves_button";
                break;
            case TransactionReason.BribeExplosive:
                ev.event_label = "get coins for tile timer";
                ev.text3 = "end tile timer";
                break;
            case TransactionReason.BribeSnail:
                ev.event_label = "get coins for snail";
                ev.text3 = "end snail";
                break;
            case TransactionReason.SeasonFodder:
                ev.event_label = "get season unlock";
                ev.text3 = UserDataHolder.seasonPaywallFodderFromNotification ? "push notification" : "season unlock";
                break;
        }

        if (!isOverwritedScreenName)
        {
            // FindObjectOfType returns a TaskController only while one exists in the scene;
            // otherwise value2 and value4 keep their defaults.
            TaskController taskController = (TaskController)FindObjectOfType(typeof(TaskController));
            if (taskController != null)
            {
                var terms = taskController.GetCurrentTerms();
                // terms.moves minus GetCurrentMoves(); for example 25 and 20 give 5.
                ev.value2 = terms.moves - taskController.GetCurrentMoves();
                ev.value4 = terms.moves;
            }

            ev.text1 = GetPurchaseId(shType);
            // Only Action, NovicePack and the sale pack reasons get an offer name, and every other
            // reason reaching here is labeled bank.
            switch (AnalyticsSender.Reason)
            {
                case TransactionReason.Action:
                    ev.text2 = "christmas rush";
                    break;
                case TransactionReason.NovicePack:
                    ev.text2 = "novice pack";
                    break;
                case TransactionReason.SalePack1:
                    // Uses the same naming rule as the sale pack events: the fixed label for an
                    // empty seasonal name, otherwise the name plus the pack number.
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack1" : AnalyticsSender.seasonalSaleName + 1;
                    break;
                case TransactionReason.SalePack2:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack2" : AnalyticsSender.seasonalSaleName + 2;
                    break;
                case TransactionReason.SalePack3:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack3" : AnalyticsSender.seasonalSaleName + 3;
                    break;
                case TransactionReason.SalePack4:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack4" : AnalyticsSender.seasonalSaleName + 4;
                    break;
                default:
                    ev.text2 = "bank";
                    break;
            }

            if (purchaseData.TransactionID != null)
            {
                // String.Trim with a character array strips listed characters from both ends only.
                // For example "AB.123" becomes "123", and listed characters between other
                // characters stay.
                ev.screen = purchaseData.TransactionID.Trim("ABCDEFGHIKLMNOPQRSTVXYZ.".ToCharArray());
            }
            else
            {
                // Without a transaction id the screen falls back to the coin store label.
                ev.screen = "coin store";
            }

            ev.value3 = UserDataHolder.GetCoinsFromPurchaseType(shType);
            ev.coin_operations = UserDataHolder.GetCoinsFromPurchaseType(shType);
        }

        // The id is read before it is advanced, so this event carries the current id and the next
        // reader gets the following one.
        ev.event_count = appController.AnalyticsSender.GetOutTransactionId();
        appController.AnalyticsSender.IncreaseOutTransactionId();
        // The default price in hundredths, rounded to the nearest. For example, 4.99 gives 499.
        ev.event_value = (int)Math.Round(appController.PaymentController.GetDefaultPrice(shType) * 100f);
        Debug.Log(ev.event_value);

        // Only the two Action types set value6, each with the fixed amount shown.
        switch (shType)
        {
            case PurchaseType.ActionFirst:
                ev.value6 = 2000;
                break;
            case PurchaseType.ActionSecond:
                ev.value6 = 3000;
                break;
            default:
                break;
        }

        appController.AnalyticsSender.SendEvent(ev);

        PurchaseType type = purchaseData.Type;
        // Revenue and price use the store value with default fallback, so they can differ from
        // event_value, which uses only the default.
        double estimatedPrice = GetPriceValueForPackage(type);
        var afParameters = new System.Collections.Generic.Dictionary<string, string>();
        // The "0.##" format gives at most two decimals, with a dot in any culture. For example 0.99
        // becomes "0.99", 4.5 becomes "4.5" and 0 becomes "0".
        afParameters.Add("af_revenue", estimatedPrice.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        afParameters.Add("af_price", estimatedPrice.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        // af_quantity carries the coin count for the type, not a number of units.
        afParameters.Add("af_quantity", UserDataHolder.GetCoinsFromPurchaseType(shType).ToString());
        afParameters.Add("af_content_type", "coins");
        afParameters.Add("af_content_id", type.ToString());
        afParameters.Add("af_currency", GetCurrencyCodeForPackage(type));
        AppsFlyer.trackRichEvent("Buy coins", afParameters);
    }

    /// <summary>
    /// Builds and sends one canceled transaction event. Unlimited reasons take a separate 6.9
    /// branch with timer fields, and all other reasons get id 6.6 with screen, purchase id, offer
    /// name and coins. Unlike the success event, this reads the outgoing transaction id but does
    /// not advance it.
    /// </summary>
    private void SendFailedTransactionAnalytics(PurchaseType shType)
    {
        AppController appController = AppController.GetInstance();
        AnalyticsEvent ev = new AnalyticsEvent();

        ev.event_name = "canceled transaction";
        ev.event_category = "transaction";
        // Set to true for the three Unlimited reasons, which then take the 6.9 branch.
        bool isOverwritedScreenName = false;
        switch (AnalyticsSender.Reason)
        {
            case TransactionReason.Item:
                ev.event_label = "get coins for item";
                break;
            case TransactionReason.Lives:
                ev.event_label = "get coins for attempts";
                break;
            case TransactionReason.Moves:
                ev.event_label = "get coins for moves";
                break;
            case TransactionReason.Season:
                ev.event_label = "get coins for season unlock";
                break;
            case TransactionReason.SeasonFodder:
                ev.event_label = "get season unlock";
                break;
            case TransactionReason.Simple:
                ev.event_label = "get coins";
                break;
            case TransactionReason.UnlimitedMap:
                ev.event_label = "get attempts unlim - block start from map";
                isOverwritedScreenName = true;
                break;
            case TransactionReason.UnlimitedRetry:
                ev.event_label = "get attempts unlim - block retry level";
                isOverwritedScreenName = true;
                break;
            case TransactionReason.UnlimitedStore:
                ev.event_label = "get attempts unlim - open store click";
                isOverwritedScreenName = true;
                break;
            case TransactionReason.Action:
            case TransactionReason.NovicePack:
            case TransactionReason.SalePack1:
            case TransactionReason.SalePack2:
            case TransactionReason.SalePack3:
            case TransactionReason.SalePack4:
                ev.event_label = "get coins by offer";
                break;
            case TransactionReason.Moves5:
                ev.event_label = "get coins for moves";
                break;
            case TransactionReason.BribeExplosive:
                ev.event_label = "get coins for tile timer";
                break;
            case TransactionReason.BribeSnail:
                ev.event_label = "get coins for snail";
                break;
        }

        if (!isOverwritedScreenName)
        {
            TaskController taskController = (TaskController)FindObjectOfType(typeof(TaskController));
            if (taskController != null)
            {
                var terms = taskController.GetCurrentTerms();
                ev.value2 = terms.moves - taskController.GetCurrentMoves();
                ev.value4 = terms.moves;
            }

            // Here the screen is chosen by reason, whereas the success event derives it from the
            // transaction id.
            switch (AnalyticsSender.Reason)
            {
                case TransactionReason.Item:
                    ev.screen = "level";
                    break;
                case TransactionReason.Moves5:
                    ev.screen = "5moves_button";
                    break;
                case TransactionReason.Moves:
                    ev.screen = "end moves";
                    break;
                case TransactionReason.Action:
                case TransactionReason.NovicePack:
                case TransactionReason.SalePack1:
                case TransactionReason.SalePack2:
                case TransactionReason.SalePack3:
                case TransactionReason.SalePack4:
                    // Offer reasons take the screen from UserDataHolder.SaleActionCheckpoint, and
                    // other checkpoints leave it unset.
                    switch (UserDataHolder.SaleActionCheckpoint)
                    {
                        case SaleDocking.AppStart:
                            ev.screen = "appstart";
                            break;
                        case SaleDocking.ClickInterface:
                            ev.screen = "click interface";
                            break;
                        case SaleDocking.EndGameToMap:
                            ev.screen = "end game to map";
                            break;
                        default:
                            break;
                    }
                    break;
                case TransactionReason.BribeSnail:
                    ev.screen = "end snail";
                    break;
                case TransactionReason.BribeExplosive:
                    ev.screen = "end tile timer";
                    break;
                case TransactionReason.SeasonFodder:
                    ev.screen = UserDataHolder.seasonPaywallFodderFromNotification ? "push notification" : "season unlock";
                    break;
                default:
                    // Reasons without a case, such as Lives, Season and Simple, get the coin store
                    // label.
                    ev.screen = "coin store";
                    break;
            }

            ev.text1 = GetPurchaseId(shType);

            switch (AnalyticsSender.Reason)
            {
                case TransactionReason.Action:
                    ev.text2 = "christmas rush";
                    break;
                case TransactionReason.NovicePack:
                    ev.text2 = "novice pack";
                    break;
                case TransactionReason.SalePack1:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack1" : AnalyticsSender.seasonalSaleName + 1;
                    break;
                case TransactionReason.SalePack2:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack2" : AnalyticsSender.seasonalSaleName + 2;
                    break;
                case TransactionReason.SalePack3:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack3" : AnalyticsSender.seasonalSaleName + 3;
                    break;
                case TransactionReason.SalePack4:
                    ev.text2 = AnalyticsSender.seasonalSaleName == string.Empty ? "sale:pack4" : AnalyticsSender.seasonalSaleName + 4;
                    break;
                // Only the failure event labels SeasonFodder as paywall; on success that reason
                // falls to bank.
                case TransactionReason.SeasonFodder:
                    ev.text2 = "paywall";
                    break;
                default:
                    ev.text2 = "bank";
                    break;
            }

            ev.event_id = "6.6";

            ev.value3 = UserDataHolder.GetCoinsFromPurchaseType(shType);
        }
        else
        {
            // 30 × 60 = 1800 minus the timer value, so a timer of 600 leaves 1200. A timer above
            // 1800 gives a negative result.
            float secondsLeft = 30.0f * 60f - UserDataHolder.GetTimer();

            ev.event_id = "6.9";
            // The cast truncates toward zero, so 1199.7 becomes 1199.
            ev.value2 = (int)secondsLeft;
            ev.value3 = 3;
            ev.screen = "attempt store";
        }

        ev.event_count = appController.AnalyticsSender.GetOutTransactionId();
        // Applies the same hundredths conversion of the default price as the success event.
        ev.event_value = (int)Math.Round(appController.PaymentController.GetDefaultPrice(shType) * 100f);
        switch (shType)
        {
            case PurchaseType.ActionFirst:
                ev.value6 = 2000;
                break;
            case PurchaseType.ActionSecond:
                ev.value6 = 3000;
                break;
            default:
                break;
        }
        appController.AnalyticsSender.SendEvent(ev);
    }

    private string serverResponseCode;
    private int serverReturnStatus;

    /// <summary>
    /// Stores the string argument in serverResponseCode and the int argument in serverReturnStatus,
    /// replacing the previous pair.
    /// </summary>
    public void SetLastResponseConditions(string status, int code)
    {
        serverResponseCode = status;
        serverReturnStatus = code;
    }
}
