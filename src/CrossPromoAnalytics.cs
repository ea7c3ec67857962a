/*
 * Builds and sends cross-promotion analytics. SendOfferWallClick sends an open-app event labelled
 * with a slug and the platform, and tags it with the screen of the last docking. GetEventJson
 * flattens client, banner and optional user profile data into a JSON string, and SendEvent
 * forwards such a string to EventTracker. Screen names come from CrossPromoHelper.GetDocking(), so
 * they reflect the docking stored by the last call to SelectAndShowCrossPromo.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrossPromoAnalytics
{
    public static void SendOfferWallClick(string slug, int bannersCount)
    {
        AppController app = AppController.GetInstance();
        
        AnalyticsEvent tEvent = new AnalyticsEvent();
        tEvent.event_id = "10.2";
        tEvent.event_name = "app cross promo";
        tEvent.event_category = "open app";
        tEvent.event_label = slug;
        // value6 carries the banner count given by the caller.
        tEvent.value6 = bannersCount;

        AddPlatformToLabel(tEvent);
        
        // A docking not listed below leaves screen unset.
        switch(CrossPromoHelper.GetDocking())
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

    /// <summary>
    /// Appends to the label: slug "x" on Android gives "x-Android", and other platforms keep the
    /// bare slug.
    /// </summary>
    private static void AddPlatformToLabel(AnalyticsEvent aEvent)
    {
        if (Application.platform == RuntimePlatform.Android)
            aEvent.event_label += "-Android";
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
            aEvent.event_label += "-iOS";
    }

    public static string GetEventJson(string event_name, OfferWallClientInfo cachedClientInfo, OfferWallBannerInfo cachedBanner)
    {
        Dictionary<string, object> pairs = new Dictionary<string, object>();
        pairs.Add("app", "crosspromo");
        // Read from the live CrossPromo singleton, so one must exist when this runs.
        pairs.Add("client_ads_version", CrossPromo.Instance.CrosspromoVersion);
        pairs.Add("event", event_name);
        pairs.Add("client_space_id", cachedClientInfo.Id);
        pairs.Add("client_project", cachedClientInfo.ProjectSlug);
        pairs.Add("client_project_id", cachedClientInfo.ProjectId);
        pairs.Add("client_platform", cachedClientInfo.PlatformCode);
        pairs.Add("space_type", cachedClientInfo.SpaceTypeCode);
        pairs.Add("campaign_id", cachedClientInfo.CampaignId);
        pairs.Add("campaign", cachedClientInfo.CampaignSlug);
        pairs.Add("ad_project", cachedBanner.ProjectSlug);
        pairs.Add("ad_project_id", cachedBanner.ProjectId);
        pairs.Add("ad_platform", cachedBanner.ApplicationPlatform);
        pairs.Add("banner_id", cachedBanner.ID);
        pairs.Add("format_code", cachedBanner.Format.Code);

        SocialProfile profile = Integration.GetUserProfile();
        // Without a profile, the JSON holds only the app, client and banner fields.
        if (profile != null)
        {
            pairs.Add("user_country_app", profile.Country);
            pairs.Add("user_city_app", profile.City);
            pairs.Add("user_age_app", profile.Age);

            // Sex values 0, 1 and 2 map to "z", "f" and "m"; any other value leaves
            // user_gender_app out.
            switch(profile.Sex)
            {
                case 0:
                    pairs.Add("user_gender_app", "z");
                    break;
                case 1:
                    pairs.Add("user_gender_app", "f");
                    break;
                case 2:
                    pairs.Add("user_gender_app", "m");
                    break;
            }
        }

        JsonObject.JSON jsonObj = new JsonObject.JSON();
        jsonObj.fields = pairs;

        return jsonObj.serialized;
    }

    public static void SendEvent(string jsonString)
    {
        EventTracker.Instance.Send(jsonString);
    }
}
