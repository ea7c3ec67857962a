/*
 * Special-offer window that reports a screen-view analytics event when initialized, and opens the
 * bonus purchase window from its shop button before closing itself. The flag given to Init picks
 * both the reported screen name and the reason passed to the purchase window, so Init must run
 * before the button can be pressed.
 */
using System.Linq;
using UnityEngine;

public class BonusesSaleWindow : BaseInfoWindow
{
    public tk2dUIItem ToShopButton;
    private bool _fromCheckpoint;

    public void Init(bool fromCheckpoint)
    {
        _fromCheckpoint = fromCheckpoint;

        SendActionLaunchData();
    }

    private void SendActionLaunchData()
    {
        AnalyticsSender sender = AppController.GetAnalyticsSender();
        AnalyticsEvent _event = new AnalyticsEvent();
        _event.event_name = "special offer";
        _event.event_category = "screen view";
        if (_fromCheckpoint)
        {
            _event.screen = "items offer from checkpoint";
        }
        else
        {
            _event.screen = "items offer";
        }

        _event.event_id = "4.6";
        _event.event_label = "item store sale";
        sender.SendEvent(_event);
    }


    protected override void OnEnable()
    {
        base.OnEnable();
        // The handler is added only while enabled and removed in OnDisable, so re-enabling the
        // window never stacks duplicate handlers.
        ToShopButton.OnClickUIItem += OnToShopButtonPressed;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        ToShopButton.OnClickUIItem -= OnToShopButtonPressed;
    }

    private void OnToShopButtonPressed(tk2dUIItem obj)
    {
        var window = AppController.GetInstance().WindowsController.ShowWindow(WindowType.BuyBonus) as BuyBonusWindow;


        // The same flag that chose the analytics screen name picks the purchase reason here.
        if (_fromCheckpoint)
        {
             window.InitCheckpoint(BuyBonusReasons.FromActionOnLevel);
        }
        else
        {
             window.InitCheckpoint(BuyBonusReasons.FromActionOnLaunch);
        }

        OnWindowClose();
    }
}
