/*
 * Each event goes out through SendEvent, which first fills the social fields the caller left unset
 * from the profile and friend counts stored by AddSocialData, then copies every public field of
 * AnalyticsEvent into a JSON object by reflection. Until AddSocialData has run, events carry only
 * what the caller set. Each counter is read from PlayerPrefs, raised by one and saved in the same
 * call, so it survives a restart.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// Held by AppController. Writes each event to the log as one JSON line and keeps the viral,
/// transaction and tries counters in PlayerPrefs. The statics carry the context of the purchase in
/// progress for the transaction events.
/// </summary>
public class AnalyticsSender : MonoBehaviour
{
    private const string VIRAL_ID_KEY = "AnalyticsViralId";
    private const string OUT_TRANSACTION_ID_KEY = "AnalyticsOutTransactionId";
    private const string NORMAL_MODE_TRIES_KEY = "AnalyticsNormalModeTries";

    public static TransactionReason Reason;
    public static BonusTypes Item;
    public static string seasonalSaleName = string.Empty;
    public static OpenedLevelData OLevelData;
    public static SaleDocking ActionCheckpoint;

    public DeviceIdBridge IdBridge { get; private set; }

    private SocialProfile _socialProfile;
    private int _appFriendsCount;
    private int _invitableFriendsCount;

    void Awake()
    {
        // The bridge is added and initialised in Awake, so IdBridge is already set when other
        // components reach their Start.
        IdBridge = gameObject.AddComponent<DeviceIdBridge>();
        IdBridge.Init();
    }

    public static int GetPriceOpenItem(BonusTypes item)
    {
        return UserDataHolder.GetBonusPrice(item);
    }

    public void SendEvent(AnalyticsEvent analyticsEvent)
    {
        // Only a field still empty or zero takes the stored value; one the caller set keeps it. A
        // zero the caller set on purpose is filled the same way.
        if (_socialProfile != null)
        {
            if (string.IsNullOrEmpty(analyticsEvent.uid))
                analyticsEvent.uid = _socialProfile.Uid;
            if (analyticsEvent.user_friends_app == 0)
                analyticsEvent.user_friends_app = _appFriendsCount;
            if (analyticsEvent.user_friends_invitable == 0)
                analyticsEvent.user_friends_invitable = _invitableFriendsCount;
            // The total defaults to the sum: 3 app friends and 7 invitable friends give 10.
            if (analyticsEvent.user_friends_total == 0)
                analyticsEvent.user_friends_total = _appFriendsCount + _invitableFriendsCount;
        }

        JsonObject.JSON json = new JsonObject.JSON();
        foreach (FieldInfo field in typeof(AnalyticsEvent).GetFields())
        {
            object value = field.GetValue(analyticsEvent);
            // Nulls and int zeros are skipped, so an int field equal to 0 never appears in the
            // line. Values of other types, such as false, are written.
            if (value == null || (value is int && (int)value == 0))
                continue;
            json.fields.Add(field.Name, value);
        }
        Debug.Log("[Analytics] " + json.serialized);
    }

    public void AddSocialData(SocialProfile profile, int appFriendsCount, int invitableFriendsCount)
    {
        _socialProfile = profile;
        _appFriendsCount = appFriendsCount;
        _invitableFriendsCount = invitableFriendsCount;
    }

    public int GetViralId()
    {
        return PlayerPrefs.GetInt(VIRAL_ID_KEY, 0);
    }

    public void IncreaseViralId()
    {
        // With no stored key the default 0 applies, so the first call stores 1.
        PlayerPrefs.SetInt(VIRAL_ID_KEY, GetViralId() + 1);
        PlayerPrefs.Save();
    }

    public int GetOutTransactionId()
    {
        return PlayerPrefs.GetInt(OUT_TRANSACTION_ID_KEY, 0);
    }

    public void IncreaseOutTransactionId()
    {
        PlayerPrefs.SetInt(OUT_TRANSACTION_ID_KEY, GetOutTransactionId() + 1);
        PlayerPrefs.Save();
    }

    public void IncreaseNormalModeTriesCount()
    {
        PlayerPrefs.SetInt(NORMAL_MODE_TRIES_KEY, PlayerPrefs.GetInt(NORMAL_MODE_TRIES_KEY, 0) + 1);
        PlayerPrefs.Save();
    }
}
