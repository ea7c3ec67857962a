using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's door to the social networks: each call goes to the adapter of the network chosen at
/// login. Only Odnoklassniki has an adapter; a login to another network answers a failure (code
/// NO_ADAPTER), and calls made with no network logged in answer one too.
/// </summary>
public static class Integration
{
    public const int NO_ADAPTER = -1;

    private const string OK_APP_ID_KEY = "ok_app_id";
    private const string OK_APP_KEY_KEY = "ok_app_key";

    private static Dictionary<SocialNetworkType, BaseSocialAdapter> _adapters = new Dictionary<SocialNetworkType, BaseSocialAdapter>();
    private static BaseSocialAdapter _current;

    /// <summary>
    /// Creates the adapters afresh, with the application settings from the Configuration.
    /// </summary>
    public static void Init()
    {
        JsonObject.JSON config = new JsonObject.JSON(Resources.Load<TextAsset>("Configuration").text);

        OKMobileAdapter ok = new OKMobileAdapter();
        ok.SetApplication(config.ToString(OK_APP_ID_KEY), config.ToString(OK_APP_KEY_KEY));

        _adapters = new Dictionary<SocialNetworkType, BaseSocialAdapter>();
        _adapters.Add(SocialNetworkType.OK, ok);
        _current = null;
    }

    public static void Login(LoginOptions options, Action<LoginResponse> callback)
    {
        BaseSocialAdapter adapter = GetAdapter(options.SocialNetwork);
        if (adapter == null)
        {
            LoginResponse response = new LoginResponse();
            response.Type = options.SocialNetwork;
            response.Code = NO_ADAPTER;
            response.Text = "no adapter for " + options.SocialNetwork;
            callback(response);
            return;
        }

        _current = adapter;
        adapter.Login(callback);
    }

    public static bool IsLogined()
    {
        return _current != null && _current.IsLogined;
    }

    /// <summary>
    /// The logged-in user's profile, or null with no one logged in.
    /// </summary>
    public static SocialProfile GetUserProfile()
    {
        if (!IsLogined())
            return null;

        return _current.UserProfile;
    }

    public static void GetUserProfile(GetProfileOptions options, Action<ProfileResponse> callback)
    {
        ProfileResponse response = new ProfileResponse();
        if (IsLogined())
        {
            response.Code = 10;
            response.Profile = _current.UserProfile;
        }
        else
        {
            response.Code = NO_ADAPTER;
            response.Text = "not logged in";
        }
        callback(response);
    }

    public static void GetFriends(GetFriendsOptions options, Action<FriendsListResponse> callback)
    {
        if (_current == null)
        {
            callback(NotLoggedIn(new FriendsListResponse()));
            return;
        }
        _current.GetFriends(options, callback);
    }

    public static void WallPost(PostWallData post, Action<BaseResponse> callback)
    {
        if (_current == null)
        {
            callback(NotLoggedIn(new BaseResponse()));
            return;
        }
        _current.PostWall(post, callback);
    }

    public static void InviteFriends(InviteData invite, Action<BaseResponse> callback)
    {
        if (_current == null)
        {
            callback(NotLoggedIn(new BaseResponse()));
            return;
        }
        _current.Invite(invite, callback);
    }

    public static void AppRequest(InviteData invite, Action<BaseResponse> callback)
    {
        if (_current == null)
        {
            callback(NotLoggedIn(new BaseResponse()));
            return;
        }
        _current.FriendsRequest(invite, callback);
    }

    /// <summary>
    /// Odnoklassniki's app request is its suggest dialog, which its adapter opens for a request.
    /// </summary>
    public static void AppRequestOK(InviteData invite, Action<BaseResponse> callback)
    {
        BaseSocialAdapter adapter = GetAdapter(SocialNetworkType.OK);
        if (adapter == null || !adapter.IsLogined)
        {
            callback(NotLoggedIn(new BaseResponse()));
            return;
        }
        adapter.FriendsRequest(invite, callback);
    }

    /// <summary>
    /// Logs out of the given network. A network with no adapter has no session, so its logout
    /// succeeds at once.
    /// </summary>
    public static void Logout(Action<BaseResponse> callback, SocialNetworkType type)
    {
        BaseSocialAdapter adapter = GetAdapter(type);
        if (adapter == null)
        {
            adapter = _current;
        }
        if (adapter == _current)
        {
            _current = null;
        }

        if (adapter == null)
        {
            BaseResponse response = new BaseResponse();
            response.Code = 10;
            callback(response);
            return;
        }
        adapter.Logout(callback);
    }

    private static BaseSocialAdapter GetAdapter(SocialNetworkType type)
    {
        BaseSocialAdapter adapter;
        if (_adapters.TryGetValue(type, out adapter))
            return adapter;

        return null;
    }

    private static T NotLoggedIn<T>(T response) where T : BaseResponse
    {
        response.Code = NO_ADAPTER;
        response.Text = "not logged in";
        return response;
    }
}
