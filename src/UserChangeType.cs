/// <summary>
/// How a login relates to the stored social user (SocialWorker.DetectUserChangeType).
/// </summary>
public enum UserChangeType
{
    FirstConnect,
    SameRefresh,
    SameLogout,
    Another
}
