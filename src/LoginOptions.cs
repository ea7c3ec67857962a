/// <summary>
/// Options of Integration.Login: the network to log in to.
/// </summary>
public class LoginOptions
{
    public SocialNetworkType SocialNetwork;
}
