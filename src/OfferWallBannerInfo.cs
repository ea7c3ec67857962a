/// <summary>
/// One banner of the offer wall: the promoted project and the banner's format.
/// </summary>
public class OfferWallBannerInfo
{
    public int ID;
    public string ProjectSlug;
    public int ProjectId;
    public string ApplicationPlatform;
    public OfferWallBannerFormat Format;
}

public class OfferWallBannerFormat
{
    public string Code;
}
