/*
 * Picks a tk2d sprite name from a per-language table for the current language, and hides the
 * renderer when that language's name is empty. The choice is applied again on Start and on every
 * enable.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GUILocalizationSprite
{
    public LangType Type;
    public string SpriteName;
}

public class GUILocalizedSprite : MonoBehaviour
{
    public tk2dSprite Sprite;
    public GUILocalizationSprite[] Localization;

    void Start()
    {
        if (Sprite == null)
        {
            Sprite = GetComponent<tk2dSprite>();
        }

        Refresh();
    }

    public void Refresh()
    {
        if (Sprite == null)
            return;

        // The first entry that matches the current language wins; with no match, the sprite and
        // renderer stay as they are.
        for (int i = 0; i < Localization.Length; i++)
        {
            if (Localization[i].Type == LangManager.CurrentLanguage)
            {
                if (!string.IsNullOrEmpty(Localization[i].SpriteName))
                {
                    if (!Sprite.GetComponent<Renderer>().enabled)
                    {
                        Sprite.GetComponent<Renderer>().enabled = true;
                    }

                    Sprite.SetSprite(Localization[i].SpriteName);
                }
                else
                {
                    Sprite.GetComponent<Renderer>().enabled = false;
                }

                break;
            }
        }
    }

    /// <summary>
    /// On first activation this runs before Start, when an unassigned Sprite is still null and
    /// Refresh returns early.
    /// </summary>
    protected virtual void OnEnable()
    {
        Refresh();
    }

    protected virtual void OnDisable()
    {
    }
}
