/*
 * Variant of the ad window with no per-reward layout: it only refreshes fonts, and it sends a
 * screen-view analytics event each time it is enabled. Tap handling matches the other ad window.
 * With a network it hides the button, closes and calls AdHelper.ShowAd with the stored reward type
 * and callback; otherwise it opens a no-internet info window.
 */
using System;
using UnityEngine;

public class AdWindowControllerV2 : BaseInfoWindow
{
    public tk2dUIItem AdButton;

    private AdRewardResults _results;
    private Action<AdRewardResults, bool> _award;

    public void Init(AdRewardResults results, Action<AdRewardResults, bool> award)
    {
        _results = results;
        _award = award;
        UpdateRewardView();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        AdButton.OnClickUIItem += OnAdButtonPressed;
        UpdateRewardView();
        // Sent on every enable, so each display of the window counts as one view, whether or not
        // Init has run.
        SendInitAnalytics();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        AdButton.OnClickUIItem -= OnAdButtonPressed;
    }

    private void UpdateRewardView()
    {
        foreach (var text in windowTexts)
        {
            text.GetComponent<TextMeshController>().ChangeFontOfText();
        }
    }

    private void OnAdButtonPressed(tk2dUIItem obj)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            AdButton.gameObject.SetActive(false);
            OnWindowClose();
            AppController.GetInstance().AdHelper.ShowAd(_results, _award);
        }
        else
        {
            InfoWindow w = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
            w.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
        }
    }
    
    private void SendInitAnalytics() 
    {
        AppController app = AppController.GetInstance();
        
        AnalyticsEvent tEvent = new AnalyticsEvent();
        tEvent.event_id = "10.43";
        tEvent.event_name = "paid ad";
        tEvent.event_category = "screen view";
        tEvent.event_label = "click from lose game";
        tEvent.screen = "paid ad";
        // value6 is 1 when AdHelper.PlayerWithCash() is true, else 0.
        tEvent.value6 = AppController.GetInstance().AdHelper.PlayerWithCash() ? 1 : 0;
        
        app.AnalyticsSender.SendEvent(tEvent);
    }
    
}
