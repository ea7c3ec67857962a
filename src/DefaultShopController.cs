/*
 * Item data is read lazily from Payment/OpenIabConfiguration on the first TryInit or lookup and
 * then reused. Lookups by PurchaseType return the configured id or defaults, or empty or 0 when no
 * item matches. Live price, currency and value always come back empty or 0, inventory queries
 * report false, and restore is unavailable.
 */
using System.Collections.Generic;
using JsonObject;
using UnityEngine;

/// <summary>
/// The shop PaymentController adds when the configuration names no store. There is no store to
/// sell through: prices are the configured defaults and every purchase fails.
/// </summary>
public class DefaultShopController : BaseShopController
{
    /// <summary>
    /// Stays null until ReadJson fills it; TryInit and FindItem both check for null, so the file is
    /// read only once.
    /// </summary>
    private List<ShopItem> _items;

    private void ReadJson()
    {
        _items = new List<ShopItem>();
        JSON aJSON = new JSON(Resources.Load<TextAsset>("Payment/OpenIabConfiguration").text);
        foreach (JSON itemJson in aJSON.ToArray<JSON>("items"))
        {
            ShopItem item = new ShopItem();
            item.ReadFromJson(itemJson);
            _items.Add(item);
        }
    }

    private ShopItem FindItem(PurchaseType type)
    {
        if (_items == null)
        {
            ReadJson();
        }
        // List.Find returns the first item of that type, or null when none matches; every caller
        // handles the null.
        return _items.Find(x => x.Type == type);
    }

    public override void TryInit()
    {
        if (_items == null)
        {
            ReadJson();
        }
    }

    public override void PurchaseItem(PurchaseType type)
    {
        // Every type fails as soon as it is requested.
        FireOnItemPurchaseFailed(type);
    }

    public override void QueryInventory()
    {
        // Reports the query as finished with false every time.
        FireOnQureyInventoryFinished(false);
    }

    public override string GetIdForItem(PurchaseType type)
    {
        ShopItem item = FindItem(type);
        return item != null ? item.Id : string.Empty;
    }

    public override string GetPriceForItem(PurchaseType type)
    {
        return string.Empty;
    }

    public override double GetPriceValueForItem(PurchaseType type)
    {
        return 0;
    }

    public override string GetCurrencyCodeForItem(PurchaseType type)
    {
        return string.Empty;
    }

    public override string GetDefaultPriceForItem(PurchaseType type)
    {
        ShopItem item = FindItem(type);
        return item != null ? item.DefaultPrice : string.Empty;
    }

    public override double GetDefaultPriceValueForItem(PurchaseType type)
    {
        ShopItem item = FindItem(type);
        return item != null ? item.DefaultPriceValue : 0;
    }

    public override string GetDefaultCurrencyCodeForItem(PurchaseType type)
    {
        ShopItem item = FindItem(type);
        return item != null ? item.DefaultCurrencyCode : string.Empty;
    }

    public override bool RestorePurchases()
    {
        return false;
    }

    public override bool IsRestoreAvaliable()
    {
        return false;
    }
}
