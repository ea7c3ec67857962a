/// <summary>
/// Options of a friends request: InApp asks for friends who already play, otherwise for the
/// friends who can still be invited.
/// </summary>
public class GetFriendsOptions
{
    public bool InApp;
}
