using System.Collections.Generic;

/// <summary>
/// Answer of a friends request. The list is never null, so failure answers can be iterated too.
/// </summary>
public class FriendsListResponse : BaseResponse
{
    public List<SocialProfile> FriendsList = new List<SocialProfile>();
}
