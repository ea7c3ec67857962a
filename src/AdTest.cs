/*
 * Initializes Unity Ads when the platform supports it and draws a top-left button labelled with
 * whether an ad is ready. Pressing the button shows the default ad with the game paused, and the
 * result is logged.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdTest : MonoBehaviour
{
    private float _buttonSize;

    private Rect _buttonRect;

    private void Start()
    {
        if (Advertisement.isSupported)
        {
            Advertisement.allowPrecache = true;
            Advertisement.Initialize("YOUR_GAME_ID", false);
        }
        else
        {
            Debug.Log("Platform not supported");
        }
        
        // Screen.width is an int, so this divides as integers before storing as float: a width of
        // 1000 gives 111, so the button is 222 by 111.
        _buttonSize = Screen.width/9;


        _buttonRect = new Rect(0, 0, _buttonSize * 2, _buttonSize);
    }

    private void OnGUI()
    {
        string text = "not ready";
        if (Advertisement.isReady())
        {
            text = "ready";
        }
        if (GUI.Button(_buttonRect, text))
        {
            ShowOptions options = new ShowOptions();
            options.pause = true;
            options.resultCallback = OnAdShowEnds;
            Advertisement.Show(null, options);
        }
    }
    
    private void OnAdShowEnds(ShowResult result)
    {
        Debug.Log(result.ToString());
    }
}
