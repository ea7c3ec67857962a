/// <summary>
/// Options of Integration.GetUserProfile(options, callback). The callers set none; the profile
/// asked for is always the logged-in user's.
/// </summary>
public class GetProfileOptions
{
}
