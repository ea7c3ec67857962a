/// <summary>
/// Answer of Integration.GetUserProfile: the profile of the logged-in user.
/// </summary>
public class ProfileResponse : BaseResponse
{
    public SocialProfile Profile;
}
