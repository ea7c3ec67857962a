/// <summary>
/// Social processes SocialWorker marks as running. The values run from 0 without gaps, because
/// SocialWorker sizes its flag array from the number of names and indexes it by value.
/// </summary>
public enum SocialProccesType
{
    Login = 0,
    PostWall = 1
}
