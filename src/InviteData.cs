/// <summary>
/// An invite or app request to the friends in UserIds, with the dialog's title and message.
/// </summary>
public class InviteData
{
    public string Title;
    public string Message;
    public string[] UserIds;

    public InviteData(string title, string message, string[] userIds)
    {
        Title = title;
        Message = message;
        UserIds = userIds ?? new string[0];
    }

    /// <summary>
    /// The texts for the given network's dialog; every network gets the same title and message.
    /// </summary>
    public void GetData(SocialNetworkType type, out string title, out string message)
    {
        title = Title;
        message = Message;
    }
}
