using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads friends' avatars over WWW, held by AppController. Each loaded picture is announced
/// through OnAvatarLoaded with the person's id; a picture that can't be loaded is announced as a
/// blank texture. With cache set, a picture loaded before for the id is announced again on the next
/// frame: like a download, after the caller has laid out the rows that show it.
/// </summary>
public class AvatarLoader : MonoBehaviour
{
    public event Action<LoadedAvatarData> OnAvatarLoaded;

    private readonly Dictionary<string, Texture> _cache = new Dictionary<string, Texture>();

    public void LoadAvatar(string url, string id, bool cache)
    {
        StartCoroutine(LoadAvatarEnumerator(url, id, cache));
    }

    private IEnumerator LoadAvatarEnumerator(string url, string id, bool cache)
    {
        if (cache && _cache.ContainsKey(id))
        {
            yield return null;
            FireAvatarLoaded(new LoadedAvatarData(id, _cache[id]));
            yield break;
        }

        WWW www = new WWW(url);
        yield return www;

        Texture texture;
        if (string.IsNullOrEmpty(www.error) && www.texture != null)
        {
            texture = www.texture;
        }
        else
        {
            Debug.Log("avatar not loaded: " + url + " " + www.error);
            texture = new Texture2D(1, 1);
        }

        if (cache)
        {
            _cache[id] = texture;
        }

        FireAvatarLoaded(new LoadedAvatarData(id, texture));
    }

    private void FireAvatarLoaded(LoadedAvatarData data)
    {
        if (OnAvatarLoaded != null)
        {
            OnAvatarLoaded(data);
        }
    }
}
