/*
 * Shows the reward-for-an-ad window, lays it out for the reward type it was given, and on tap
 * either starts the ad or, with no network, opens a no-internet info window. Init stores the
 * reward type and the callback that AdHelper.ShowAd later receives. The view is rebuilt both in
 * Init and in OnEnable, so it matches _results whichever of the two runs last.
 */
using System;
using UnityEngine;

public class AdWindowController : BaseInfoWindow
{
    public tk2dUIItem AdButton;
    public TextMeshController messageText;
    public GameObject coinsText;
    public GameObject rewardImage;
    public GameObject threeMovesText;
    public TextMeshController headerText;
    
    /// <summary>
    /// Reward kind set by Init; until Init runs it holds the enum's zero value.
    /// </summary>
    private AdRewardResults _results;
    /// <summary>
    /// Passed unchanged to AdHelper.ShowAd; it may be null, since Init defaults it.
    /// </summary>
    private Action<AdRewardResults, bool> _award;

    public void Init(AdRewardResults results, Action<AdRewardResults, bool> award = null)
    {
        _results = results;
        _award = award;
        UpdateRewardView();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed here and removed in OnDisable, so each enable adds exactly one handler and
        // reopening the window never doubles the click.
        AdButton.OnClickUIItem += OnAdButtonPressed;
        UpdateRewardView();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        AdButton.OnClickUIItem -= OnAdButtonPressed;
    }

    private void UpdateRewardView()
    {
        switch(_results)
        {
            // Coins keeps the layout built in the scene; only the fonts below are refreshed.
            case AdRewardResults.Coins:
                break;

            case AdRewardResults.Lives:
                headerText.gameObject.GetComponent<GUILocalizedText>().Element = LangElement.FreeAttemptsHeader;
                messageText.Text = LangManager.GetText(LangElement.AdWindowCommonMessage);
                messageText.Commit();
                coinsText.gameObject.SetActive(false);
                rewardImage.GetComponent<tk2dSprite>().SetSprite("sun");
                // Centres the sun sprite on x and keeps its y and z.
                rewardImage.transform.localPosition = new Vector3(0.0f, rewardImage.transform.localPosition.y, rewardImage.transform.localPosition.z);
                rewardImage.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
                headerText.Text = LangManager.GetText(LangElement.FreeAttemptsHeader);
                headerText.Commit();
                break;

            case AdRewardResults.Moves:
                headerText.gameObject.GetComponent<GUILocalizedText>().Element = LangElement.FreeMovesHeader;
                messageText.Text = LangManager.GetText(LangElement.AdWindowCommonMessage);
                messageText.Commit();
                rewardImage.SetActive(false);
                coinsText.gameObject.SetActive(false);
                threeMovesText.SetActive(true);
                headerText.Text = LangManager.GetText(LangElement.FreeMovesHeader);
                headerText.Commit();
                break;
        }

        // Runs for every reward type, Coins included.
        foreach (var text in windowTexts)
        {
            text.GetComponent<TextMeshController>().ChangeFontOfText();
        }
    }

    private void OnAdButtonPressed(tk2dUIItem obj)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Hiding the button first stops a second tap from starting another ad before the
            // window closes.
            AdButton.gameObject.SetActive(false);
            OnWindowClose();
            AppController.GetInstance().AdHelper.ShowAd(_results, _award);
        }
        else
        {
            // The ad window stays open behind the info window, so the player can tap again once
            // online.
            InfoWindow w = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
            w.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
        }
    }
}
