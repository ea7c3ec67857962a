using System.Collections.Generic;

/// <summary>
/// A wall post: the default message, link and picture given to the constructor, and per-network
/// values in the sets, which take precedence for that network. Pictures are file names from
/// PostWallPictures; their address is the post's link followed by the name.
/// </summary>
public class PostWallData
{
    public string Message;
    public string Link;
    public string Picture;

    public Dictionary<SocialNetworkType, string> MessageSet = new Dictionary<SocialNetworkType, string>();
    public Dictionary<SocialNetworkType, string> LinkSet = new Dictionary<SocialNetworkType, string>();
    public Dictionary<SocialNetworkType, string> PictureSet = new Dictionary<SocialNetworkType, string>();
    public Dictionary<SocialNetworkType, string> CaptionSet = new Dictionary<SocialNetworkType, string>();
    public Dictionary<AdditionalPostDataType, string> AdditionalData = new Dictionary<AdditionalPostDataType, string>();

    public PostWallData(string message, string link, string picture)
    {
        Message = message;
        Link = link;
        Picture = picture;
    }

    /// <summary>
    /// The text, the picture name and the picture address to post on the given network.
    /// </summary>
    public void GetData(SocialNetworkType type, out string text, out string imagePath, out string imageUrl)
    {
        text = MessageSet.ContainsKey(type) ? MessageSet[type] : Message;
        imagePath = PictureSet.ContainsKey(type) ? PictureSet[type] : Picture;
        string link = LinkSet.ContainsKey(type) ? LinkSet[type] : Link;

        if (string.IsNullOrEmpty(imagePath) || string.IsNullOrEmpty(link))
        {
            imageUrl = string.Empty;
        }
        else
        {
            imageUrl = link.TrimEnd('/') + "/" + imagePath;
        }
    }
}
