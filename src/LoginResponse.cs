/// <summary>
/// Answer of a network login. IsTakeReward is set by SocialWorker when the first login gave its
/// reward.
/// </summary>
public class LoginResponse : BaseResponse
{
    public SocialNetworkType Type;
    public string UserId;
    public string AccessToken;
    public bool IsTakeReward;
}
