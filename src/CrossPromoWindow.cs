/*
 * Shows the banner texture CrossPromo cached, reports a view at once and an open when play is
 * pressed. On play it launches the promoted app through Android's package manager, or else opens
 * its URL. Both buttons consume the promo for crossPromoType and close the window. Closing runs
 * OnExit, which frees the sprite collection built for the banner.
 */
using System;
using System.Collections;
using UnityEngine;

public class CrossPromoWindow : BaseWindow
{
    [SerializeField]
    private tk2dUIItem closeButton;

    [SerializeField]
    private tk2dUIItem playButton;

    [SerializeField]
    private tk2dSprite playButtonGraphics;

    [SerializeField]
    private tk2dSprite backgroundGraphics;

    [SerializeField]
    private CrossPromoType crossPromoType;

    private bool leftApp;

    /// <summary>
    /// Static, so all instances share it, and a play press reports to the callback from the last
    /// Init.
    /// </summary>
    private static Action<bool> _sendPromoEvent;

    private string _url;

    private string _bundleId;

    /// <summary>
    /// Starts as a no-op, so handlers can be added with += and it can be called without a null
    /// check.
    /// </summary>
    public Action<bool> OnExit = (a) => { };

    public void Init(Action<bool, string> callback)
    {
        
        AttachEvents(callback);
        Refresh();

        
        // A null texture, returned when nothing was cached yet, leaves the background unchanged,
        // and the window still opens.
        SetPromoPicture(CrossPromo.Instance.GetCachedBannerTexture());
    }

    /// <summary>
    /// The banner shown is the one cached now, though the next one may be cached while it shows.
    /// The callback gets the view now and the open when play is pressed.
    /// </summary>
    private void AttachEvents(Action<bool, string> callback)
    {
        _url = CrossPromo.Instance.Url;
        _bundleId = CrossPromo.Instance.BundleId;
        _sendPromoEvent = clickPlay =>
        {
            if (callback != null) callback(clickPlay, _bundleId);
        };
        // The view is reported as soon as the window is set up, before any texture check.
        _sendPromoEvent(false);
    }

    private void OnEnable()
    {
        closeButton.OnClickUIItem += OnCloseButtonPressed;
        playButton.OnClickUIItem += OnPlayButtonPressed;
    }

    private void OnDisable()
    {
        closeButton.OnClickUIItem -= OnCloseButtonPressed;
        playButton.OnClickUIItem -= OnPlayButtonPressed;
    }

    private void OnCloseButtonPressed(tk2dUIItem obj)
    {
        UserDataHolder.ConsumeCrossPromo(crossPromoType);
        CloseWindow();
    }

    private void CloseWindow() 
    {
        OnWindowClose();
        OnExit(true);
    }

    private IEnumerator OpenIosApp(string url, string fallbackUrl)
    {
        Application.OpenURL(url);
        yield return new WaitForSeconds(1.0f);
        if (leftApp) leftApp = false;
        else Application.OpenURL(fallbackUrl);
    }

    void OnApplicationPause()
    {
        leftApp = true;
    }

    private void OnPlayButtonPressed(tk2dUIItem obj)
    {
        UserDataHolder.ConsumeCrossPromo(crossPromoType);

        _sendPromoEvent(true);
        try
        {
            // Asks Android's package manager for the launch intent of _bundleId and starts that
            // activity.
            using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager"))
            using (AndroidJavaObject launchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage", _bundleId))
            currentActivity.Call("startActivity", launchIntent);
        }
        catch (Exception)
        {
            // Any exception in that chain, such as one raised off Android, opens the banner's Url
            // instead.
            Application.OpenURL(_url);
        }
        
        CloseWindow();
    }

    protected virtual void Refresh()
    {
        if (playButtonGraphics == null) return;
        // Russian uses a separate play button sprite.
        playButtonGraphics.SetSprite(LangManager.CurrentLanguage == LangType.RU ? "Play_button_rus" : "Play_button");
    }

    private void SetPromoPicture(Texture texture)
    {
        if (texture == null) return;

        // The sprite's anchor is the centre of the texture: a 960 by 640 texture gives (480, 320).
        var tempSprite = tk2dSprite.CreateFromTexture(texture, new tk2dSpriteCollectionSize(), new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2)).GetComponent<tk2dSprite>();
        // Only the collection is borrowed. The temporary sprite object is destroyed right after,
        // while the collection lives until OnExit.
        backgroundGraphics.SetSprite(tempSprite.Collection, 0);

        Destroy(tempSprite.gameObject);

        OnExit += delegate(bool b)
        {
            Destroy(tempSprite.Collection.gameObject);
        };

        backgroundGraphics.scale = new Vector3(90f, 90f, 1f);
    }
}
