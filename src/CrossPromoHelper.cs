/*
 * Decides when the cross-promotion window opens and sends its view and open analytics events. The
 * docking stored here is shared with CrossPromoAnalytics through GetDocking.
 */
using UnityEngine;

/// <summary>
/// Shows the cached cross promotion banner once level 15 is passed, and remembers the docking of
/// the last accepted show request. Analytics read it to fill the screen field.
/// </summary>
public static class CrossPromoHelper
{
    private static CrossPromoDocking _crossPromoDocking;

    public static CrossPromoDocking GetDocking()
    {
        return _crossPromoDocking;
    }
    
    public static void SelectAndShowCrossPromo(CrossPromoDocking docking)
    {
        // With no network nothing is stored, so the docking from the previous request stays.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        _crossPromoDocking = docking;

        // The docking above is kept even when the level or banner checks below stop the window
        // from opening.
        if (UserDataHolder.IsLevelPassed(0, 14))
        {
            var cp = GameObject.Find("CrossPromoLoader").GetComponent<CrossPromo>();
            // The window sends the view, and the open when its play button is pressed.
            if (cp.TextureAvailible && !cp.NoMoreToday)
            {
                AppController.GetInstance().WindowsController.ShowWindow<CrossPromoWindow>(WindowType.CrossPromo).Init(SendCrossPromoData);
            }
        }
    }
    
    /// <summary>
    /// Receives the window's BundleId as ProjectSlug. Only an empty string stops the event; null
    /// passes through and gives a label starting with "-".
    /// </summary>
    private static void SendCrossPromoData(bool clickPlay, string ProjectSlug)
    {
        if (ProjectSlug == string.Empty) return;
        
        AppController app = AppController.GetInstance();
        
        AnalyticsEvent tEvent = new AnalyticsEvent();
        tEvent.event_name = "app cross promo";
        tEvent.event_id = "10.1";
        tEvent.event_category = "screen view";
        
        // A play press turns the view event into an open-app event.
        if (clickPlay)
        {
            tEvent.event_category = "open app";
            tEvent.event_id = "10.2";
        }
        
        // Example: "x" gives "x-Android" or "x-iOS", and other platforms leave "x-".
        tEvent.event_label = ProjectSlug + "-";
        if (Application.platform == RuntimePlatform.Android)
            tEvent.event_label += "Android";
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
            tEvent.event_label += "iOS";
        
        // Unlisted dockings leave screen unset.
        switch (_crossPromoDocking)
        {
            case CrossPromoDocking.OpenAttemptStoreClick:
                tEvent.screen = "open attempt store click";
                break;
            case CrossPromoDocking.BlockRetryLevel:
                tEvent.screen = "block retry level";
                break;
            case CrossPromoDocking.NeedCoinsForAttempts:
                tEvent.screen = "need coins for attempts";
                break;
            case CrossPromoDocking.LoseGame:
                tEvent.screen = "lose game";
                break;
            case CrossPromoDocking.ExitGame:
                tEvent.screen = "exit game";
                break;
            case CrossPromoDocking.SeasonUnlock:
                tEvent.screen = "season unlock";
                break;
        }

        app.AnalyticsSender.SendEvent(tEvent);
    }
}
