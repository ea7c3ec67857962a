/*
 * Shows a hint for a map bag with its star count and, for a closed bag, how many stars are still
 * needed. Init sets the content and starts a countdown that closes the window after about ten
 * seconds. Either close button can close it earlier.
 */
using System.Collections;
using UnityEngine;

public class MapBagHintWindow : BaseWindow {

    public TextMeshController StarsCounter;
    public tk2dSprite BagArt;
    public TextMeshController Header;
    public GameObject OpenedGroup;
    public GameObject ClosedGroup;
    public TextMeshController TextStarsLeft;
    public tk2dUIItem CloseButton;
    public tk2dUIItem CloseButton2;
    public GameObject[] windowTexts;

    private bool _openedBag;
    private int _gatheredStars;
    private int _bagIndex;
    private int _season;


    /// <summary>
    /// starsText must be "gathered/total" with two integers. For example, "7/12" gives 7 gathered
    /// and 5 left. Other text throws from int.Parse or the index. Only the closed bag shows the
    /// stars left.
    /// </summary>
    public void Init(bool openBag, string starsText, int bagIndex, int season)
    {
        // These fields are kept for the analytics event in SendStartVideoForTileAnalytics.
        _season = season;
        _bagIndex = bagIndex;
        string[] parsedText = starsText.Split('/');
        _gatheredStars = int.Parse(parsedText[0]);
        int starsLeft = (int.Parse(parsedText[1]) - _gatheredStars);

        if (openBag)
        {
            _openedBag = true;
            Header.Text = LangManager.GetText(LangElement.BagInfo_opened_header);
            BagArt.SetSprite("Opened_bag");
            OpenedGroup.SetActive(true);
            ClosedGroup.SetActive(false);
        }
        else
        {
            _openedBag = false;
            Header.Text = LangManager.GetText(LangElement.BagInfo_closed_header);
            BagArt.SetSprite("Closed_bag");
            OpenedGroup.SetActive(false);
            ClosedGroup.SetActive(true);
            TextStarsLeft.Text = string.Format(LangManager.GetText(LangElement.BagInfo_closed_info2), starsLeft);
            TextStarsLeft.Commit();
        }
        Header.Commit();

        // The counter shows starsText exactly as given.
        StarsCounter.Text = starsText;
        StarsCounter.Commit();

        foreach (var text in windowTexts)
        {
            text.GetComponent<TextMeshController>().ChangeFontOfText();
        }
        StartCoroutine(WaitAndClose());
    }

    /// <summary>
    /// Ten one-second waits close the window about ten seconds after Init. WaitForSeconds uses
    /// scaled time, so a time scale of 0 stops the countdown.
    /// </summary>
    IEnumerator WaitAndClose()
    {
        int wait = 10;

        while (wait > 0)
        {
            wait--;
            yield return new WaitForSeconds(1);
        }
        OnWindowClose();

        yield return null;
    }

    private void OnEnable()
    {
        CloseButton.OnClickUIItem += OnCloseButtonPressed;
        CloseButton2.OnClickUIItem += OnCloseButtonPressed;
    }

    private void OnDisable()
    {
        CloseButton.OnClickUIItem -= OnCloseButtonPressed;
        CloseButton2.OnClickUIItem -= OnCloseButtonPressed;
    }

    private void OnCloseButtonPressed(tk2dUIItem obj)
    {
        OnWindowClose();
    }



    /// <summary>
    /// Labels the event by bag state and sends the gathered stars, bag index and season captured in
    /// Init, so it is only meaningful after Init.
    /// </summary>
    void SendStartVideoForTileAnalytics()
    {
        AppController app = AppController.GetInstance();
        AnalyticsEvent eventData = new AnalyticsEvent();


        eventData.event_id = "7.12";
        eventData.event_name = "bag with coins";
        eventData.event_category = "click";
        eventData.event_label = (_openedBag)?"opened" : "closed";
        eventData.event_value = _gatheredStars;
        eventData.value6 = _bagIndex;
        eventData.screen = "bag with coins";
        eventData.value5 = 60;
        eventData.value4 = _season;


        app.AnalyticsSender.SendEvent(eventData);
    }


}
