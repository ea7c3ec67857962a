using UnityEngine;

/// <summary>
/// An avatar that AvatarLoader has loaded: the person's id and the picture.
/// </summary>
public class LoadedAvatarData
{
    public string Id;
    public Texture Texture;

    public LoadedAvatarData(string id, Texture texture)
    {
        Id = id;
        Texture = texture;
    }
}
