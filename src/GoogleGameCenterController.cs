/*
 * Starts Google Play Games as the active social platform, signs the player in and reports each
 * step as an analytics event. CanReportAchievement stays false until InitGooglePlayGames has made
 * Play Games the active platform and a sign-in has succeeded. TryLoginGooglePlayGames sends a
 * start or open event, authenticates, and sends success or fail from the callback.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GoogleGameCenterController : MonoBehaviour {
    public void InitGooglePlayGames() {
        try {
            var config = new PlayGamesClientConfiguration
                         .Builder()
                         .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = false;
            // Activate makes Play Games the platform behind Unity's Social API, which the login
            // and CanReportAchievement use.
            PlayGamesPlatform.Activate();
            SendGoogleAchievementsAnalytics();
        } catch (Exception) {
            var appController = AppController.GetInstance();
            AnalyticsEvent loadEvent = new AnalyticsEvent();
            loadEvent.event_id = "10.89";
            loadEvent.event_name = "load failed";
            loadEvent.event_category = "system";
            loadEvent.event_label = "google play";
            loadEvent.screen = "loading";

            appController.AnalyticsSender.SendEvent(loadEvent);
        }
    }

    public void TryLoginGooglePlayGames(bool firstLaunch = false) {
        // With no network the attempt is skipped without any analytics event.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            SendGPGsLogin(firstLaunch, firstLaunch
                ? GooglePGLoginStatus.Open
                : GooglePGLoginStatus.Start);
            Social.localUser.Authenticate((bool success) => {
                if (success) {
                    if (firstLaunch) {
                        // The flag is set before the success event is sent, so a first-launch
                        // success reports event_value 0.
                        UserDataHolder.OnGooglePlayGames = true;
                    }
                    UserDataHolder.ReportDaysStreakAchievements();
                    SendGPGsLogin(firstLaunch, GooglePGLoginStatus.Success);
                } else {
                    SendGPGsLogin(firstLaunch, GooglePGLoginStatus.Fail);
                }
            });
        }
    }

    public bool CanReportAchievement() {
        if (Social.Active != null
            && PlayGamesPlatform.Instance == Social.Active
            && Social.localUser.authenticated) {
            return true;
        }

        return false;
    }

    void SendGoogleAchievementsAnalytics() {
        var analytics = AppController.GetAnalyticsSender();
        AnalyticsEvent loadEvent = new AnalyticsEvent();
        loadEvent.event_id = "1.6";
        loadEvent.event_name = "init-game_services";
        loadEvent.event_category = "system";
        loadEvent.screen = "loading";

        analytics.SendEvent(loadEvent);
    }

    // типы - clcik, open, start, success, fail
    void SendGPGsLogin(bool firstLaunch, GooglePGLoginStatus status) {
        var appController = AppController.GetInstance();
        AnalyticsEvent e = new AnalyticsEvent();
        e.event_id = firstLaunch ? 
            "10.47" 
            : "10.46";
        e.event_name = firstLaunch ?
            "auto open game services"
            : "auto login game services";
        e.event_category = "system";
        e.event_label = GetGPGsStatusStatistics(status);
        // event_value is 0 once OnGooglePlayGames is true and 1 before that.
        e.event_value = UserDataHolder.OnGooglePlayGames ? 0 : 1;
        e.screen = "game services";

        appController.AnalyticsSender.SendEvent(e);
    }

    /// <summary>
    /// Maps a status to the label string the events carry; an unlisted value gives an empty label.
    /// </summary>
    public string GetGPGsStatusStatistics(GooglePGLoginStatus status) {
        switch (status) {
            case GooglePGLoginStatus.Click:
            return "clcik";
            case GooglePGLoginStatus.Open:
            return "open";
            case GooglePGLoginStatus.Start:
            return "start";
            case GooglePGLoginStatus.Success:
            return "success";
            case GooglePGLoginStatus.Fail:
            return "fail";
        }

        return string.Empty;
    }
}
