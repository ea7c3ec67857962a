/// <summary>
/// The social networks the game logs in to. None (0) is "no network": SocialData stores the value
/// as an int, so a fresh record reads as None.
/// </summary>
public enum SocialNetworkType
{
    None = 0,
    Facebook = 1,
    VK = 2,
    OK = 3
}
