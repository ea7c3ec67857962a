using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Held by AppController. Plays rewarded video ads; a finished ad gives its reward through
/// UserDataHolder.GiveAdReward and tells the caller. The ad count restarts with every level session.
/// </summary>
public class AdHelper : MonoBehaviour
{
    private int _sessionAdCounter;

    void Awake()
    {
        if (Advertisement.isSupported)
        {
            Advertisement.allowPrecache = true;
            JsonObject.JSON config = new JsonObject.JSON(Resources.Load<TextAsset>("Configuration").text);
            Advertisement.Initialize(config.ToString("ads_game_id"), false);
        }
    }

    public void ShowAd(AdRewardResults results, Action<AdRewardResults, bool> award)
    {
        if (!Advertisement.isReady())
        {
            if (award != null)
                award(results, false);
            return;
        }

        ShowOptions options = new ShowOptions();
        options.pause = true;
        options.resultCallback = result => OnAdShowEnds(result, results, award);
        Advertisement.Show(null, options);
    }

    private void OnAdShowEnds(ShowResult result, AdRewardResults results, Action<AdRewardResults, bool> award)
    {
        bool finished = result == ShowResult.Finished;
        if (finished)
        {
            _sessionAdCounter++;
            UserDataHolder.GiveAdReward(_sessionAdCounter, results);
            UserDataHolder.GoogleAchievementsVideo();
        }

        if (award != null)
            award(results, finished);
    }

    /// <summary>
    /// A player of a paying group (the server's spent coins group) counts as one with cash.
    /// </summary>
    public bool PlayerWithCash()
    {
        return SaleDataHolder.PlayerPaymentGroup > 0;
    }

    public void ReportSessionStarted()
    {
        _sessionAdCounter = 0;
    }
}
