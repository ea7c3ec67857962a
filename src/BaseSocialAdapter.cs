using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One social network's SDK behind the calls Integration hands on. An adapter is a plain object:
/// its coroutines run on the SocialWorker, and its dialogs that are web pages open in a
/// WebViewObject.
/// </summary>
public abstract class BaseSocialAdapter
{
    protected SocialProfile _userProfile;
    protected string _accessToken = string.Empty;
    protected string _userID = string.Empty;
    protected string _appKey = string.Empty;
    protected string _appId = string.Empty;

    /// <summary>
    /// Seconds an SDK call may take before it counts as failed.
    /// </summary>
    public float Timeout = 10f;

    public bool IsLogined { get; protected set; }

    public SocialProfile UserProfile
    {
        get { return _userProfile; }
    }

    /// <summary>
    /// The application's id and key at the network, used to sign the network's dialogs.
    /// </summary>
    public void SetApplication(string appId, string appKey)
    {
        _appId = appId ?? string.Empty;
        _appKey = appKey ?? string.Empty;
    }

    public abstract void Login(Action<LoginResponse> callback);

    public abstract void GetFriends(GetFriendsOptions options, Action<FriendsListResponse> callback);

    public abstract void Logout(Action<BaseResponse> callback);

    public abstract void PostWall(PostWallData post, Action<BaseResponse> callback);

    public abstract void Invite(InviteData invite, Action<BaseResponse> callback);

    public abstract void FriendsRequest(InviteData invite, Action<BaseResponse> callback);

    protected abstract bool CheckIsIllegalTokenError(string responceText);

    protected Coroutine StartCoroutine(IEnumerator routine)
    {
        return AppController.GetInstance().SocialWorker.StartCoroutine(routine);
    }

    /// <summary>
    /// Opens url in a web view. When the view reaches an address starting with returnUrl, the
    /// view closes and the callback gets that address.
    /// </summary>
    protected void CreateWebView(string url, string returnUrl, SocialNetworkType type, Action<string> callback)
    {
        WebViewObject webView = new GameObject("WebViewObject").AddComponent<WebViewObject>();
        bool finished = false;
        Debug.Log("web view for " + type + ": " + url);

        webView.Init(delegate (string loadedUrl)
        {
            if (finished || loadedUrl == null || !loadedUrl.StartsWith(returnUrl))
                return;

            finished = true;
            GameObject.Destroy(webView.gameObject);
            callback(loadedUrl);
        });
        webView.LoadURL(url);
        webView.SetVisibility(true);
    }

    /// <summary>
    /// Clears the web views' cookies, so the next web login starts without the old session.
    /// </summary>
    protected void ResetCookes(Action callback)
    {
        WebViewObject.ClearCookies();
        callback();
    }
}
