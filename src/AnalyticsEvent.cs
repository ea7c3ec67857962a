/// <summary>
/// One analytics event. Fields left at null or 0 are not sent.
/// </summary>
public class AnalyticsEvent
{
    public string event_id;
    public string event_name;
    public string event_category;
    public string event_label;
    /// <summary>
    /// Any int field here set to 0 counts as unset, so a real count or value of zero is left out of
    /// the sent event, as a missing one is.
    /// </summary>
    public int event_count;
    public int event_value;
    public int value2;
    public int value3;
    public int value4;
    public int value5;
    public int value6;
    /// <summary>
    /// Like the ids above, these texts are left out only when null.
    /// </summary>
    public string text1;
    public string text2;
    public string text3;
    public string screen;
    public int coin_operations;
    public int item_operations;
    public int level;
    public string uid;
    public int user_friends_app;
    public int user_friends_invitable;
    public int user_friends_total;
}
