/*
 * Shows the window after a failed or quit level and reports the player's choice through a
 * callback: true to replay, false to leave. Replay needs a life; without one, the lives shop opens
 * and this window stays until the shop reports lives.
 */
using UnityEngine;

public class LooseWindow : BaseWindow
{
    public tk2dUIItem BackButton;
    public tk2dUIItem ReplayButton;
    private System.Action<bool> _callback;

    public GameObject[] windowTexts;

    /// <summary>
    /// Must run before a button is pressed, or the choice is not reported. defeat false, the
    /// default, marks the level as quit by the player.
    /// </summary>
    public void AddCallback(System.Action<bool> callback, bool defeat = false)
    {
        UserDataHolder.PlayerQuitFromLevel = !defeat;
        _callback = callback;
    }

    void Start()
    {
        foreach (var text in windowTexts)
        {
            text.GetComponent<TextMeshController>().ChangeFontOfText();
        }
        
    }

    private void OnEnable()
    {
        BackButton.OnClickUIItem += OnBackButtonClick;
        ReplayButton.OnClickUIItem += OnReplayButtonClick;
    }
    private void OnDisable()
    {
        BackButton.OnClickUIItem -= OnBackButtonClick;
        ReplayButton.OnClickUIItem -= OnReplayButtonClick;
    }

    private void OnBackButtonClick(tk2dUIItem obj)
    {
        UserDataHolder.statisticsPlayerReplay = false;
        CloseWindow(false);
    }

    private void OnReplayButtonClick(tk2dUIItem obj)
    {
        ReplayAction();

        
    }

    void ReplayAction()
    {
        // When ingameReplayButtonTimes is true, the replay button acts like back and reports
        // false.
        if (UserDataHolder.ingameReplayButtonTimes == false)
        {
            if (UserDataHolder.GetLives() > 0)
            {
                CloseWindow(true);
            }
            else
            {
                BuyLivesWindow buyLivesWindow =
                 AppController.GetInstance().WindowsController.ShowWindow(WindowType.BuyLives) as
                     BuyLivesWindow;
                // The shop's callback replays only if lives are above zero by then. Otherwise this
                // window stays open.
                buyLivesWindow.Init(BuyLivesReason.Retry,
                    () =>
                    {
                        if (UserDataHolder.GetLives() > 0)
                        {
                            CloseWindow(true);
                        }
                    });
                CrossPromoHelper.SelectAndShowCrossPromo(CrossPromoDocking.BlockRetryLevel);
            }
        }
        else
        {
            CloseWindow(false);
        }

    }

    void CloseWindow(bool replay)
    {
        // The callback runs before the window closes.
        if (_callback != null)
        {
            _callback(replay);
        }

        OnWindowClose();
    }
}
