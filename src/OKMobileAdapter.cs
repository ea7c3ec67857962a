/*
 * Adapts the Odnoklassniki SDK to the game's BaseSocialAdapter contract: login, friend lists, wall
 * posts, invites, friend suggestions and logout, each answered through a response callback. Login
 * runs init, auth or token refresh, then users.getCurrentUser, stores the resulting profile and
 * marks the adapter logged in. SDK calls that may never answer are wrapped in coroutines that poll
 * once per frame and report failure once the adapter's Timeout passes. Wall posts are built as a
 * signed widget URL opened in a web view, whose final address carries the result. GetFriends
 * reuses the fields array set by Login, so friend lookups expect Login to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Odnoklassniki;
using Odnoklassniki.HTTP;
using JsonObject;
using UnityEngine;

public class OKMobileAdapter : BaseSocialAdapter
{
  public OKMobileAdapter()
  {
  }

  /// <summary>
  /// Picks a path from the SDK state. An uninitialized SDK goes through init and then auth, and a
  /// token expiring within five minutes is refreshed. A live session goes straight to loading the
  /// profile, and any other state runs a fresh auth. Every path ends in OnOKLoginFinished, or in
  /// OnInitResolve when init is needed.
  /// </summary>
  public override void Login(Action<LoginResponse> callback)
  {
    // Rebuilt on every login; the same list names the profile columns requested for the current
    // user and for friends.
    fields = new[]
    {
        OKUserInfo.Field.uid,
        OKUserInfo.Field.locale,
        OKUserInfo.Field.first_name,
        OKUserInfo.Field.last_name,
        OKUserInfo.Field.name,
        OKUserInfo.Field.gender,
        OKUserInfo.Field.birthday,
        OKUserInfo.Field.location,
        OKUserInfo.Field.pic128x128,
        OKUserInfo.Field.age
    };

    if (OK.IsInitialized)
    {

      // This check runs before the IsLoggedIn check and uses local time, so a token that expires
      // at 12:00 is refreshed from 11:55 onward.
      if (OK.AccessTokenExpiresAt.AddMinutes(-5) < DateTime.Now)
      {
        // The refresh-token path goes through the timed coroutine, while RefreshOAuth below is
        // called directly with no timeout around it.
        if (OK.IsRefreshTokenValid)
        {
          CallOkRefreshToken(delegate (bool success)
          {
            if (success)
            {
              OnOKLoginFinished(true, callback);
            }
            else
            {
              OnOKLoginFinished(false, callback);
            }
          });
        }
        else
        {
          OK.RefreshOAuth(delegate (bool success)
           {
             if (success)
             {
               OnOKLoginFinished(true, callback);
             }
             else
             {
               OnOKLoginFinished(false, callback);
             }
           });
        }
      }
      else if (OK.IsLoggedIn)
      {
        // IsLoggedIn is known to be true here, so this always continues to the profile request.
        OnOKLoginFinished(OK.IsLoggedIn, callback);
      }
      else
      {
        OKAuth(callback);
      }

    }
    else
    {
      AuthSequence(callback);
    }
  }

  /// <summary>
  /// StartCheckInstallSourceOK runs once init has answered or timed out, before its result is
  /// examined.
  /// </summary>
  private void AuthSequence(Action<LoginResponse> callback)
  {
    CallOkInit(delegate (bool success)
    {
      AppController.GetInstance().SocialWorker.odnoklassnikiSDKHelper.StartCheckInstallSourceOK();
      OnInitResolve(success, callback);
    });
  }

  private IEnumerator LogOKStatus()
  {
    while (true)
    {
      Debug.Log("OK.IsInitialized " + OK.IsInitialized + " !!! OK.IsLoggedIn " + OK.IsLoggedIn);
      yield return new WaitForSeconds(1f);
    }
  }

  /// <summary>
  /// An init failure or timeout ends the login with Code 0, and no auth is attempted.
  /// </summary>
  private void OnInitResolve(bool okInit, Action<LoginResponse> callback)
  {
    if (okInit)
    {
      OKAuth(callback);
    }
    else
    {
      LoginResponse loginResponse = new LoginResponse();
      loginResponse.Code = 0;
      loginResponse.Text = "failed to init OK sdk plugin";
      callback(loginResponse);
    }
  }

  private void OKAuth(Action<LoginResponse> callback)
  {
    CallOkAuth(delegate (bool success)
    {
      OnOKLoginFinished(success, callback);
    });
  }

  /// <summary>
  /// On success this reports the launch and requests the current user, and the login only succeeds
  /// once that profile arrives. If auth fails, or the profile request gets no answer within
  /// Timeout, the game is first logged out when IsLogined is set. The callback then gets Code 9 or
  /// -12 respectively.
  /// </summary>
  private void OnOKLoginFinished(bool okAuth, Action<LoginResponse> callback)
  {
    if (okAuth)
    {
      AppController.GetInstance().SocialWorker.odnoklassnikiSDKHelper.ReportLaunch();

      var users_getCurrentUser_args = new Dictionary<string, string>();
      // Enum names are joined by commas in array order, e.g. "uid,locale,first_name,...".
      users_getCurrentUser_args["fields"] = string.Join(",", fields);

      CallOkApi("users.getCurrentUser", Method.GET, users_getCurrentUser_args, delegate (Response response)
          {
            OKUserInfo userInfo = new OKUserInfo(response.Object);
            GotPlayerData(userInfo, callback);
          }, delegate
          {
            if (IsLogined)
            {
              AppController.GetInstance().SocialWorker.Logout();
            }
            LoginResponse res = new LoginResponse();
            res.Code = -12;
            res.Text = "OK GetCurrentUser timeout";
            callback(res);
          }, true
      );
    }
    else
    {
      if (IsLogined)
      {
        AppController.GetInstance().SocialWorker.Logout();
      }
      LoginResponse res = new LoginResponse();
      res.Code = 9;
      res.Text = "OK AUTH returned false";
      callback(res);
    }
  }

  /// <summary>
  /// Stores the converted profile in _userProfile before success is reported, so it is already in
  /// place when the callback runs.
  /// </summary>
  private void GotPlayerData(OKUserInfo userInfo, Action<LoginResponse> callback)
  {
    OKSocialProfile profile = new OKSocialProfile();
    profile.ReadFromOKProfile(userInfo);
    _userProfile = profile;

    PrepareLoginSuccess(userInfo.uid, callback);
  }

  /// <summary>
  /// Sets IsLogined before invoking the callback, so code run from the callback sees the adapter
  /// logged in. Callback must not be null, because it is invoked unconditionally.
  /// </summary>
  public void PrepareLoginSuccess(string uid, Action<LoginResponse> callback)
  {
    LoginResponse res = new LoginResponse();
    res.Code = 10;
    res.Type = SocialNetworkType.OK;
    res.UserId = uid;
    IsLogined = true;

    Debug.Log("Login Success ! Callback is null " + (callback == null));

    callback(res);
  }

  /// <summary>
  /// With InApp set, only friends who use the app are loaded; otherwise it loads the full friends
  /// list minus the app users. Either way, an empty id list skips GetInfo and returns an empty list
  /// with Code 10.
  /// </summary>
  public override void GetFriends(GetFriendsOptions options, Action<FriendsListResponse> callback)
  {
    if (options.InApp)
    {
      OK.GetAppUsers(delegate (string[] appUsers)
      {
        if (appUsers.Length == 0)
        {
          GotFriendsSuccess(new OKUserInfo[0], callback);
        }
        else
        {
          OK.GetInfo(delegate (OKUserInfo[] users)
          {
            GotFriendsSuccess(users, callback);
          }, appUsers, fields);
        }
      });
    }
    else
    {
      OK.API("friends.get", Method.GET, delegate (Response response)
      {
        // Removes each app user from the friend id list; ArrayList.Remove drops only the first
        // equal entry and ignores ids that are not present. For example, friends [a,b,c] with app
        // users [b,d] leave [a,c].
        ArrayList uidList = response.Array;
        OK.GetAppUsers(delegate (string[] appUsers)
        {
          foreach (string appUser in appUsers)
          {
            uidList.Remove(appUser);
          }

          // Converts the remaining entries with ToString because GetInfo takes a string array.
          string[] uids = new string[uidList.Count];
          for (int i = 0; i < uidList.Count; i++)
          {
            uids[i] = uidList[i].ToString();
          }

          if (uids.Length == 0)
          {
            GotFriendsSuccess(new OKUserInfo[0], callback);
          }
          else
          {
            OK.GetInfo(delegate (OKUserInfo[] users)
            {
              GotFriendsSuccess(users, callback);
            }, uids, fields);
          }
        });
      });
    }
  }

  /// <summary>
  /// Maps each OKUserInfo to an OKSocialProfile, keeping the order. An empty array gives an empty
  /// list that still carries Code 10.
  /// </summary>
  private void GotFriendsSuccess(OKUserInfo[] friends, Action<FriendsListResponse> callback)
  {
    List<SocialProfile> list = new List<SocialProfile>();
    foreach (OKUserInfo userInfo in friends)
    {
      OKSocialProfile profile = new OKSocialProfile();
      profile.ReadFromOKProfile(userInfo);
      list.Add(profile);
    }

    FriendsListResponse response = new FriendsListResponse();
    response.Code = 10;
    response.FriendsList = list;
    callback(response);
  }

  /// <summary>
  /// Local state is cleared even when the SDK was not initialized or logged in. The callback,
  /// always with Code 10, runs only after ResetCookes completes.
  /// </summary>
  public override void Logout(Action<BaseResponse> callback)
  {
    if (OK.IsInitialized && OK.IsLoggedIn)
    {
      OK.Logout();
    }

    _accessToken = string.Empty;
    IsLogined = false;
    _userID = string.Empty;

    BaseResponse response = new BaseResponse();
    response.Code = 10;

    ResetCookes(delegate
    {
      callback(response);
    });
  }

  /// <summary>
  /// Encodes the text as UTF-8 and returns the MD5 digest as lowercase hex, two characters per
  /// byte, so the result is always 32 characters.
  /// </summary>
  private string CalcMD5(string input)
  {
    MD5 md5 = MD5.Create();
    byte[] inputBytes = Encoding.UTF8.GetBytes(input);
    byte[] hash = md5.ComputeHash(inputBytes);
    StringBuilder sb = new StringBuilder();

    for (int i = 0; i < hash.Length; i++)
    {
      sb.Append(hash[i].ToString("x2"));
    }
    return sb.ToString();
  }

  /// <summary>
  /// Builds the mediatopic widget URL from the attachment JSON and a signature, then opens it in a
  /// web view that finishes at the REDIRECT address.
  /// </summary>
  public override void PostWall(PostWallData post, Action<BaseResponse> callback)
  {
    string text = string.Empty;
    string imageUrl = string.Empty;
    string imagePath = string.Empty;
    string appTitle = string.Empty;

    post.GetData(SocialNetworkType.OK, out text, out imagePath, out imageUrl);

    if (post.AdditionalData.ContainsKey(AdditionalPostDataType.AppTitle))
    {
      appTitle = post.AdditionalData[AdditionalPostDataType.AppTitle];
    }

    // The app key is what gets appended as the signing secret.
    string secret = _appKey;

    MediaPostAttachment attachment = new MediaPostAttachment();
    // The attachment constructor creates exactly one image slot, so index 0 always exists.
    attachment.app.images[0].url = imageUrl;
    attachment.app.images[0].title = appTitle;
    attachment.app.images[0].mark = "mark";
    attachment.app.text = string.Empty;
    attachment.text.text = text;

    string attachmentString = attachment.ToJsonString();

    string returnUrl = REDIRECT;

    // The signature covers the raw, unescaped values with no separators: "st.attachment=" + JSON +
    // "st.return=" + return URL + secret. The URL parameters below are escaped only after hashing.
    string hashedString = CalcMD5("st.attachment=" + attachmentString + "st.return=" + returnUrl + secret);

    StringBuilder url = new StringBuilder();
    url.Append("http://connect.ok.ru/dk?st.cmd=WidgetMediatopicPost");
    url.AppendFormat("&st.app={0}", _appId);
    url.AppendFormat("&st.attachment={0}", WWW.EscapeURL(attachmentString));
    url.AppendFormat("&st.return={0}", WWW.EscapeURL(returnUrl));
    url.AppendFormat("&st.popup={0}", "on");
    url.AppendFormat("&st.silent={0}", "on");
    url.AppendFormat("&st.signature={0}", hashedString);
    Debug.Log(url.ToString());

    CreateWebView(url.ToString(), returnUrl, SocialNetworkType.OK, delegate (string result)
    {
      OnPostWallWebViewFinished(result, callback);
    });
  }

  /// <summary>
  /// Empty or null web view output returns a default BaseResponse. Otherwise the redirect prefix is
  /// stripped from the unescaped URL and the rest is parsed as JSON. Only a type of "success" sets
  /// Code 10.
  /// </summary>
  private void OnPostWallWebViewFinished(string data, Action<BaseResponse> callback)
  {
    BaseResponse response = new BaseResponse();

    if (string.IsNullOrEmpty(data))
    {
      callback(response);
      return;
    }

    string removePart = "http://static.example/OK/index.html?result=";
    string responceText = WWW.UnEscapeURL(data).Replace(removePart, string.Empty);

    MediapostWebViewResponse mediapostResponse = new MediapostWebViewResponse();
    mediapostResponse.ReadFromJsonString(responceText);

    if (mediapostResponse.type == "success")
    {
      response.Code = 10;
    }

    callback(response);
  }

  /// <summary>
  /// UserIds are copied into a separate list before the dialog opens; if the dialog takes the
  /// second delegate, the answer is a default BaseResponse.
  /// </summary>
  public override void Invite(InviteData invite, Action<BaseResponse> callback)
  {
    List<string> viralTractorInvites = new List<string>();
    string title;
    string message;
    invite.GetData(SocialNetworkType.OK, out title, out message);

    foreach (var uid in invite.UserIds)
    {
      viralTractorInvites.Add(uid);
    }

    OK.OpenInviteDialog(delegate (Response response)
    {
      InviteCallback(response, viralTractorInvites, callback);
    }, delegate
    {
      callback(new BaseResponse());
    }, title, invite.UserIds);
  }

  /// <summary>
  /// A response object containing error_code gives Code -11 with "code message" text. Anything
  /// else, including a null Object, counts as success and records the invited ids with
  /// ViralController.
  /// </summary>
  private void InviteCallback(Response result, List<string> inviteUIDs, Action<BaseResponse> callback)
  {
    BaseResponse response = new BaseResponse();

    if (result.Object != null && result.Object.ContainsKey("error_code"))
    {
      response.Code = -11;
      response.Text = result.Object["error_code"] + " " + result.Object["error_msg"];
    }
    else
    {
      ViralController.SetTractorInvites(inviteUIDs);

      response.Code = 10;
      response.Text = result.message;
    }

    callback(response);
  }

  /// <summary>
  /// The callback is kept in _requestCallback rather than captured, so only one pending request is
  /// answered; a later call replaces the stored callback.
  /// </summary>
  public override void FriendsRequest(InviteData invite, Action<BaseResponse> callback)
  {
    _requestCallback = callback;

    string title;
    string message;

    invite.GetData(SocialNetworkType.OK, out title, out message);

    OK.OpenSuggestDialog(delegate (Response response)
    {
      RequestCallback(response);
    }, LangManager.GetText(LangElement.AppRequestText1), invite.UserIds);
  }

  /// <summary>
  /// Follows the same error rule as InviteCallback but reports through the stored _requestCallback.
  /// </summary>
  private void RequestCallback(Response result)
  {
    BaseResponse response = new BaseResponse();

    if (result.Object != null && result.Object.ContainsKey("error_code"))
    {
      response.Code = -11;
      response.Text = result.Object["error_code"].ToString() + " " + result.Object["error_msg"].ToString();
    }
    else
    {
      response.Code = 10;
      response.Text = result.message;
    }

    _requestCallback(response);
  }

  /// <summary>
  /// Only error codes 103, 102 and 10 count as an illegal token; any other code returns false.
  /// </summary>
  protected override bool CheckIsIllegalTokenError(string responceText)
  {
    JSON responce = new JSON(responceText);
    if (responce != null)
    {
      int responceCode = responce.ToInt("error_code");

      if (responceCode == 103 || responceCode == 102 || responceCode == 10)
      {
        return true;
      }
    }
    return false;
  }


  /// <summary>
  /// Timeout is scaled to milliseconds and truncated, e.g. 2.5 becomes 2500. A value of 0 or less
  /// turns the timeout off, and the coroutine then waits for the SDK indefinitely.
  /// </summary>
  private void CallOkInit(Action<bool> callback)
  {
    StartCoroutine(CallOkInitEnumerator(callback, (int)(this.Timeout * 1000f)));
  }

  private void CallOkAuth(Action<bool> callback)
  {
    StartCoroutine(CallOkAuthEnumerator(callback, (int)(this.Timeout * 1000f)));
  }

  private void CallOkRefreshToken(Action<bool> callback)
  {
    StartCoroutine(CallOkRefreshTokenEnumerator(callback, (int)(Timeout * 1000f)));
  }

  private void CallOkApi(string query, Method method, Dictionary<string, string> args, OKRequestCallback callback, Action timeoutCallback, bool useSession = true)
  {
    StartCoroutine(CallOkApiEnumerator(query, method, args, callback, timeoutCallback, (int)(this.Timeout * 1000f), useSession));
  }

  /// <summary>
  /// The complete flag lets only the first of the SDK answer and the timeout reach the callback, so
  /// a late SDK answer after a timeout is dropped. Elapsed time is checked once per frame through
  /// yield return 0.
  /// </summary>
  private IEnumerator CallOkInitEnumerator(Action<bool> callback, int msTimeout)
  {
    DateTime startTime = DateTime.UtcNow;
    bool complete = false;

    // If the SDK answers synchronously inside Init, complete is already true and the wait loop is
    // skipped.
    OK.Init(delegate (bool success)
    {
      if (!complete)
      {
        complete = true;
        if (callback != null)
        {
          callback(success);
        }
      }
    });

    while (!complete)
    {
      if (msTimeout > 0)
      {
        if ((DateTime.UtcNow - startTime).TotalMilliseconds > msTimeout)
        {
          complete = true;
          if (callback != null)
          {
            callback(false);
          }
          yield break;
        }
      }

      yield return 0;
    }

    yield break;
  }

  /// <summary>
  /// Uses the same first-answer-wins pattern as CallOkInitEnumerator, wrapped around OK.Auth.
  /// </summary>
  private IEnumerator CallOkAuthEnumerator(Action<bool> callback, int msTimeout)
  {
    DateTime startTime = DateTime.UtcNow;
    bool complete = false;

    OK.Auth(delegate (bool success)
     {
       if (!complete)
       {
         complete = true;
         if (callback != null)
         {
           callback(success);
         }
       }
     });


    while (!complete)
    {
      if (msTimeout > 0)
      {
        if ((DateTime.UtcNow - startTime).TotalMilliseconds > msTimeout)
        {
          complete = true;
          if (callback != null)
          {
            callback(false);
          }
          yield break;
        }
      }

      yield return 0;
    }

    yield break;
  }

  /// <summary>
  /// Uses the same first-answer-wins pattern, wrapped around OK.RefreshAccessToken.
  /// </summary>
  private IEnumerator CallOkRefreshTokenEnumerator(Action<bool> callback, int msTimeout)
  {
    DateTime startTime = DateTime.UtcNow;
    bool complete = false;

    OK.RefreshAccessToken(delegate (bool success)
    {
      if (!complete)
      {
        complete = true;
        if (callback != null)
        {
          callback(success);
        }
      }
    });

    while (!complete)
    {
      if (msTimeout > 0)
      {
        if ((DateTime.UtcNow - startTime).TotalMilliseconds > msTimeout)
        {
          complete = true;
          if (callback != null)
          {
            callback(false);
          }
          yield break;
        }
      }

      yield return 0;
    }

    yield break;
  }

  /// <summary>
  /// A timeout here calls timeoutCallback instead of passing a failure to the result callback, so
  /// callers supply both delegates.
  /// </summary>
  private IEnumerator CallOkApiEnumerator(string query, Method method, Dictionary<string, string> args, OKRequestCallback callback, Action timeoutCallback, int msTimeout, bool useSession = true)
  {
    DateTime startTime = DateTime.UtcNow;
    bool complete = false;

    OK.API(query, method, args, delegate (Response result)
     {
       if (!complete)
       {
         complete = true;
         if (callback != null)
         {
           callback(result);
         }
       }
     }, useSession);

    while (!complete)
    {
      if (msTimeout > 0)
      {
        if ((DateTime.UtcNow - startTime).TotalMilliseconds > msTimeout)
        {
          complete = true;

          if (timeoutCallback != null)
          {
            timeoutCallback();
          }

          yield break;
        }
      }

      yield return 0;
    }

    yield break;
  }

  /// <summary>
  /// Widget attachment that serializes as {"media":[text, app]}, with the text block first.
  /// </summary>
  public class MediaPostAttachment
  {
    public MediaPostAttachment()
    {
      app = new MediapostAttachmentApp();
      text = new MediapostAttachmentText();
    }

    public string ToJsonString()
    {
      JSON json = new JSON();
      json.fields.Add("media", new[] { text.ToJsonObject(), app.ToJsonObject() });
      return json.serialized;
    }

    public MediapostAttachmentApp app;
    public MediapostAttachmentText text;
  }

  /// <summary>
  /// Starts with type "app", one empty image and one empty action.
  /// </summary>
  public class MediapostAttachmentApp
  {
    public MediapostAttachmentApp()
    {
      type = "app";
      text = "text";
      images = new MediapostAttachmentImage[1];
      images[0] = new MediapostAttachmentImage();
      actions = new MediapostAttachmentAction[1];
      actions[0] = new MediapostAttachmentAction();
    }

    /// <summary>
    /// Serializes type, text and each image in array order.
    /// </summary>
    public JSON ToJsonObject()
    {
      JSON json = new JSON();
      json.fields.Add("type", type);
      json.fields.Add("text", text);
      JSON[] imagesJSON = new JSON[images.Length];
      for (int i = 0; i < imagesJSON.Length; i++)
      {
        imagesJSON[i] = images[i].ToJsonObject();
      }

      JSON[] actionsJSON = new JSON[actions.Length];
      for (int i = 0; i < actionsJSON.Length; i++)
      {
        actionsJSON[i] = actions[i].ToJsonObject();
      }

      json.fields.Add("images", imagesJSON);
      return json;
    }

    public string type;
    public string text;
    public MediapostAttachmentImage[] images;
    public MediapostAttachmentAction[] actions;
  }

  public class MediapostAttachmentAction
  {
    public JSON ToJsonObject()
    {
      JSON json = new JSON();
      json.fields.Add("text", text);
      json.fields.Add("mark", mark);
      return json;
    }

    public string text;
    public string mark;
  }

  public class MediapostAttachmentImage
  {
    public JSON ToJsonObject()
    {
      JSON json = new JSON();
      json.fields.Add("url", url);
      json.fields.Add("mark", mark);
      json.fields.Add("title", title);
      return json;
    }

    public string url;
    public string mark;
    public string title;
  }

  public class MediapostAttachmentText
  {
    public MediapostAttachmentText()
    {
      type = "text";
    }

    public JSON ToJsonObject()
    {
      JSON json = new JSON();
      json.fields.Add("type", type);
      json.fields.Add("text", text);
      return json;
    }

    public string type;
    public string text;
  }

  /// <summary>
  /// Keeps only the "type" field of the JSON that the web view returns.
  /// </summary>
  public class MediapostWebViewResponse
  {
    public MediapostWebViewResponse()
    {
    }

    public void ReadFromJsonString(string json)
    {
      JSON jsonObj = new JSON(json);
      type = jsonObj.ToString("type");
    }

    public string type;
  }

  /// <summary>
  /// Assigned by Login and null until then.
  /// </summary>
  private string[] fields;

  private Action<BaseResponse> _postwallCallback;

  /// <summary>
  /// The pending FriendsRequest callback, which RequestCallback invokes.
  /// </summary>
  private Action<BaseResponse> _requestCallback;

  /// <summary>
  /// Signed and sent as st.return, and OnPostWallWebViewFinished strips this address plus its
  /// result query prefix from the web view output.
  /// </summary>
  private const string REDIRECT = "http://static.example/OK/index.html";
}
