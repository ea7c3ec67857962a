/*
 * A concrete store reports its outcomes only through the protected Fire methods, each of which
 * raises the matching public event. The price queries come in pairs: the store's values and the
 * default ones, each as display text, numeric value and currency code.
 */
using System;
using UnityEngine;

/// <summary>
/// The store backend that PaymentController wraps: it reports each purchase outcome through the
/// events below and answers the price and id queries for every PurchaseType.
/// </summary>
public abstract class BaseShopController : MonoBehaviour
{
    public event Action<PurchaseData> OnItemPurchaseSucceded;
    public event Action<PurchaseType> OnItemPurchaseFailed;
    /// <summary>
    /// A failed check passes the whole PurchaseData, while a failed purchase passes only its
    /// PurchaseType.
    /// </summary>
    public event Action<PurchaseData> OnItemCheckFailed;
    public event Action<bool> OnQueryInventoryFinished;

    public abstract void TryInit();
    public abstract void PurchaseItem(PurchaseType type);
    public abstract void QueryInventory();
    public abstract string GetIdForItem(PurchaseType type);
    public abstract string GetPriceForItem(PurchaseType type);
    public abstract double GetPriceValueForItem(PurchaseType type);
    public abstract string GetCurrencyCodeForItem(PurchaseType type);
    public abstract string GetDefaultPriceForItem(PurchaseType type);
    public abstract double GetDefaultPriceValueForItem(PurchaseType type);
    public abstract string GetDefaultCurrencyCodeForItem(PurchaseType type);
    public abstract bool RestorePurchases();
    public abstract bool IsRestoreAvaliable();

    /// <summary>
    /// The null check lets a subclass fire an event that nobody has subscribed to. Without it,
    /// raising the event would throw a NullReferenceException.
    /// </summary>
    protected void FireOnItemPurchaseSucceded(PurchaseData purchaseData)
    {
        if (OnItemPurchaseSucceded != null)
            OnItemPurchaseSucceded(purchaseData);
    }

    protected void FireOnItemPurchaseFailed(PurchaseType type)
    {
        if (OnItemPurchaseFailed != null)
            OnItemPurchaseFailed(type);
    }

    protected void FireOnItemCheckFailed(PurchaseData purchaseData)
    {
        if (OnItemCheckFailed != null)
            OnItemCheckFailed(purchaseData);
    }

    /// <summary>
    /// Passes true or false as the query's result, so listeners learn that the query has finished.
    /// </summary>
    protected void FireOnQureyInventoryFinished(bool success)
    {
        if (OnQueryInventoryFinished != null)
            OnQueryInventoryFinished(success);
    }
}
