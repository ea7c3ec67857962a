/*
 * Builds one JSON object for each purchase event and writes its serialized text to the log. Both
 * public methods go through the shared Send and differ only in the event name.
 */
using UnityEngine;

/// <summary>
/// The Facebook purchase events. Like the other analytics here they go to the log, one JSON line
/// each.
/// </summary>
public class FBAnalyticsController
{
    private static FBAnalyticsController _instance;

    /// <summary>
    /// Created on first access and then reused.
    /// </summary>
    public static FBAnalyticsController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FBAnalyticsController();
            }
            return _instance;
        }
    }

    public void SendPurchased(PurchaseType type, string id, string currency, float price)
    {
        Send("fb_mobile_purchase", type, id, currency, price);
    }

    public void SendInitiatedCheckout(PurchaseType type, string id, string currency, float price)
    {
        Send("fb_mobile_initiated_checkout", type, id, currency, price);
    }

    private void Send(string eventName, PurchaseType type, string id, string currency, float price)
    {
        JsonObject.JSON json = new JsonObject.JSON();
        json.fields.Add("event", eventName);
        // The enum is stored by its name, not by its number.
        json.fields.Add("content_type", type.ToString());
        json.fields.Add("content_id", id);
        json.fields.Add("currency", currency);
        // The price goes in as a float, alongside the currency code the caller passed.
        json.fields.Add("value_to_sum", price);
        Debug.Log("[FBAnalytics] " + json.serialized);
    }
}
