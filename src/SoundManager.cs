/*
 * Plays short sound effects from a static table of clips keyed by SoundType. Init sets the
 * AudioSource and a fresh table, and LoadSound fills it. PlaySound plays a clip once through the
 * shared source, and PlayComboSound picks one of four line sounds at random. Clear detaches the
 * source and empties the table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoundData
{
    public AudioClip Clip;
    public SoundType Type;
}
public class SoundManager
{
    private static Dictionary<SoundType, AudioClip> _sounds;

    private static AudioSource _source;


    /// <summary>
    /// Must precede LoadSound. Calling it again replaces the table, dropping earlier loads.
    /// </summary>
    public static void Init(AudioSource source)
    {
        _source = source;
        _sounds = new Dictionary<SoundType, AudioClip>();
    }

    public static void LoadSound(SoundData data)
    {
        // Dictionary.Add throws if the same SoundType is loaded twice.
        _sounds.Add(data.Type, data.Clip);
    }

    public static void PlaySound(SoundType type)
    {
        // Plays nothing when there is no source, when the sound option is off, or when the type
        // was never loaded.
        if (_source!=null && UserDataHolder.Options.Sound && _sounds.ContainsKey(type))
        {
            _source.PlayOneShot(_sounds[type]);
        }
    }

    public static void PlayComboSound()
    {
        SoundType type;
        // The integer overload excludes the upper bound, so the values are 0 to 3 and the default
        // branch is never reached.
        switch (UnityEngine.Random.Range(0, 4))
        {

            case 0:
                type = SoundType.Line1;
                break;
            case 1:
                type = SoundType.Line2;
                break;
            case 2:
                type = SoundType.Line3;
                break;
            case 3:
                type = SoundType.Line4;
                break;
            default:
                type = SoundType.Line1;
                break;
        }

        PlaySound(type);
    }

    /// <summary>
    /// Clear the Instance
    /// </summary>
    public static void Clear()
    {
        // With the source null, PlaySound stays silent until Init runs again. The table object is
        // kept but emptied.
        _source = null;
        if (_sounds != null)
        {
            _sounds.Clear();
        }
    }
}
