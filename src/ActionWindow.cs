/*
 * Offers a coin package for a PurchaseType. Init looks up the package's price string and coin
 * count, shows both, and keeps the type and an optional callback. It also logs a screen-view
 * analytics event. Pressing the purchase button asks PaymentController to buy the stored type,
 * logs a transaction event and closes the window. Closing, by purchase or by the close button,
 * runs the callback before OnWindowClose. Init must run before the purchase button is pressed, or
 * the purchase uses the default PurchaseType value.
 */
using System;
using UnityEngine;
using Data.Seasons;


public class ActionWindow : BaseInfoWindow
{
    public tk2dUIItem PurchaseButton;

    public TextMeshController Price;
    public TextMeshController Coins;

    private PurchaseType _type;
    private Action _callback;

    public void Init(PurchaseType type, Action callback = null)
    {
        var payment = AppController.GetInstance().PaymentController;
        var price = payment.GetPriceForPackage(type);
        var coins = UserDataHolder.GetCoinsFromPurchaseType(type).ToString();
        Price.Text = price;
        Price.Commit();
        Coins.Text = coins;
        Coins.Commit();
        _type = type;
        _callback = callback;

        // Each Init call sends one view event, so initialising the same window again logs another
        // view.
        SendViewStoreData(type);
    }

    private void SendViewStoreData(PurchaseType type)
    {
        var analytic = AppController.GetAnalyticsSender();
        var evnt = new AnalyticsEvent();
        evnt.event_name = "special offer";
        evnt.event_category = "screen view";
        evnt.screen = "coins offer";
        evnt.event_id = "6.3";

        var payment = AppController.GetInstance().PaymentController;
        // Price in hundredths, rounded to the nearest. Example: 1.99 becomes 199.
        evnt.event_value = (int) Math.Round(payment.GetDefaultPrice(type) * 100);
        // When no TaskController is in the scene, value2 and value4 are left unset.
        var taskManager = FindObjectOfType(typeof(TaskController)) as TaskController;
        if (taskManager != null)
        {
            evnt.value2 = taskManager.UsedSteps;
            evnt.value4 = taskManager.GetCurrentTerms().moves;
        }
        evnt.value3 = UserDataHolder.GetCoinsFromPurchaseType(type);

        // Types other than these three leave event_label unset.
        switch (type)
        {
            case PurchaseType.ActionFirst:
                evnt.event_label = "special offer 1st";
                break;
            case PurchaseType.ActionSecond:
                evnt.event_label = "special offer 2nd";
                break;
            case PurchaseType.ActionVip:
                evnt.event_label = "VIP offer";
                break;
        }

        analytic.SendEvent(evnt);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        // This subscription is paired with the removal in OnDisable, so repeated enable and
        // disable cycles never stack handlers.
        PurchaseButton.OnClickUIItem += OnPurchaseButtonPressed;
    }


    protected override void OnDisable()
    {
        base.OnDisable();
        
        PurchaseButton.OnClickUIItem -= OnPurchaseButtonPressed;
    }

    private void OnPurchaseButtonPressed(tk2dUIItem obj)
    {
        var paymentC = AppController.GetInstance().PaymentController;
        paymentC.PurchaseItem(_type);
        // The window closes right after PurchaseItem returns, without checking any result from it.
        SendStartTransactionAnalytics(_type);
        CloseWindow();
    }

    /// <summary>
    /// Both the purchase path and the close button end here, so the callback always runs before
    /// OnWindowClose.
    /// </summary>
    private void CloseWindow()
    {
        if (_callback != null)
        {
            _callback();
        }

        OnWindowClose();
    }

    protected override void OnButtonClosePressed(tk2dUIItem obj)
    {
        CloseWindow();
    }

    private void SendStartTransactionAnalytics(PurchaseType type)
	{
        // Sets the shared static reason on AnalyticsSender before the event is built.
        AnalyticsSender.Reason = TransactionReason.Action;
        var controller = AppController.GetInstance();
        var evnt = new AnalyticsEvent();
		evnt.event_name = "click buy";
		evnt.event_category = "transaction";
		evnt.screen = "coin store";
		evnt.event_label = "get coins by offer";
		evnt.event_id = "6.4";
        var taskManager = FindObjectOfType(typeof(TaskController)) as TaskController;
        if (taskManager != null)
        {
            var terms = taskManager.GetCurrentTerms();
            // Reports the moves left, not the moves used as in the view event. For example, a
            // limit of 30 with 12 current moves gives 18.
            evnt.value2 = terms.moves - taskManager.GetCurrentMoves();
            evnt.value4 = terms.moves;
        }
        // Unlimited purchases send no coin count in value3.
        if (type != PurchaseType.Unlimited)
        {
            evnt.value3 = UserDataHolder.GetCoinsFromPurchaseType(type);
        }
        evnt.event_value = (int)Math.Round(controller.PaymentController.GetDefaultPrice(type) * 100);
        if (AnalyticsSender.Reason == TransactionReason.Item)
        {
            evnt.value6 = AnalyticsSender.GetPriceOpenItem(AnalyticsSender.Item);
        }
        // For ActionFirst and ActionSecond, a fixed value6 replaces anything set above. Other
        // types keep the earlier value6.
        switch (type)
        {
             case PurchaseType.ActionFirst:
                 {
                     evnt.value6 = 2000;
                     break;
                 }
             case PurchaseType.ActionSecond:
                 {
                     evnt.value6 = 3000;
                     break;
                 }
        }
        
        controller.AnalyticsSender.SendEvent(evnt);
	}
}
