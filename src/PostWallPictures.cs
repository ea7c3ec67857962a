/// <summary>
/// File names of the pictures attached to wall posts, one per post and network.
/// </summary>
public static class PostWallPictures
{
    public static string GetEllavexOKPost()
    {
        return "ellavex_ok.jpg";
    }

    public static string GetCristmasSalePicture(SocialNetworkType type)
    {
        // The name joins the sale prefix, the network suffix and ".jpg"; for VK it is
        // "cristmas_sale_vk.jpg".
        return "cristmas_sale_" + GetNetworkSuffix(type) + ".jpg";
    }

    public static string GetValentineSalePicture(SocialNetworkType type)
    {
        return "valentine_sale_" + GetNetworkSuffix(type) + ".jpg";
    }

    /// <summary>
    /// None and any value without a case of its own get "fb", so a picture name is always formed.
    /// </summary>
    private static string GetNetworkSuffix(SocialNetworkType type)
    {
        switch (type)
        {
            case SocialNetworkType.Facebook:
                return "fb";
            case SocialNetworkType.VK:
                return "vk";
            case SocialNetworkType.OK:
                return "ok";
            default:
                return "fb";
        }
    }
}
