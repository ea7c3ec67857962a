/*
 * Adapts an OpenIAB Purchase to IPaymentCheckItem. The SKU, token and order id come from the
 * purchase, and the package name from the running application's identifier. The price and purchase
 * type are values the caller looks up in its item config. The Purchase itself is kept, so that a
 * successful check can consume it and the analytics event can report the type.
 */
using OnePF;
using UnityEngine;

public class OpenIabPaymentCheckItem : IPaymentCheckItem
{
    public string Sku;
    public string Token;

    private Purchase _puchase;
    private float _defaultPrice;

    private PurchaseType _purchaseType;

    public OpenIabPaymentCheckItem(Purchase item, float defaultPrice, PurchaseType purchaseType)
    {
        Sku = item.Sku;
        Token = item.Token;
        _puchase = item;
        _defaultPrice = defaultPrice;
        _purchaseType = purchaseType;
    }

    public string GetPackageName()
    {
        return Application.identifier;
    }

    public string GetProductId()
    {
        return Sku;
    }

    public string GetToken()
    {
        return Token;
    }

    public string GetOrderId()
    {
        return _puchase.OrderId;
    }

    public float GetPrice()
    {
        return _defaultPrice;
    }

    public Purchase GetPurchase()
    {
        return _puchase;
    }

    public PurchaseType GetPurhaseType()
    {
        return _purchaseType;
    }
}
