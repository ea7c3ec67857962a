/// <summary>
/// The promo server's description of this game as a client of the offer wall.
/// </summary>
public class OfferWallClientInfo
{
    public int Id;
    public string ProjectSlug;
    public int ProjectId;
    public string PlatformCode;
    public string SpaceTypeCode;
    public int CampaignId;
    public string CampaignSlug;
}
