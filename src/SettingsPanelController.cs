/*
 * Drives a settings pop-up. The settings button toggles the Animator's "active" bool to show or
 * hide the panel and forwards the click to OnClickSettingsButton subscribers. The music and sound
 * buttons each flip the matching flag in UserDataHolder.Options, save the options, update the
 * indicator lines and close the panel. Handlers are attached in OnEnable and removed in OnDisable,
 * so buttons respond only while the component is enabled. The exit button only closes the panel.
 */
using System;
using UnityEngine;

public class SettingsPanelController : MonoBehaviour
{
    public tk2dUIItem SettingsButton;

    public Animator SettingsAnimator;

    private const string ACTIVE = "active";

    public tk2dUIItem MusicButton;

    public tk2dUIItem SoundButton;

    public tk2dUIItem ExitButton;

    public GameObject MusicLine;

    public GameObject SoundLine;

    public event Action<tk2dUIItem> OnClickSettingsButton;

    // Use this for initialization
    void Start()
    {
        // Brings the indicator lines in line with the saved options when the component starts.
        RefreshGraphics ();
    }

    private void OnEnable()
    {
        // Paired with the removals in OnDisable; without them each re-enable would add another
        // handler and a single click would run it more than once.
        SettingsButton.OnClickUIItem += OnSettingsButtonPressed;

        MusicButton.OnClickUIItem += OnMusicButtonPressed;

        SoundButton.OnClickUIItem += OnSoundButtonPressed;

        ExitButton.OnClickUIItem += OnExitButtonPressed;
    }

    private void OnDisable()
    {
        SettingsButton.OnClickUIItem -= OnSettingsButtonPressed;

        MusicButton.OnClickUIItem -= OnMusicButtonPressed;

        SoundButton.OnClickUIItem -= OnSoundButtonPressed;

        ExitButton.OnClickUIItem -= OnExitButtonPressed;
    }

    private void OnSettingsButtonPressed(tk2dUIItem obj)
    {
        // Toggles the flag: true becomes false and false becomes true. Subscribers are notified
        // after the flag has changed.
        if (SettingsAnimator.GetBool (ACTIVE)) 
        {
            SettingsAnimator.SetBool (ACTIVE, false);
        } 
        else 
        {
            SettingsAnimator.SetBool (ACTIVE, true);
        }

        if (OnClickSettingsButton != null) 
        {
            OnClickSettingsButton.Invoke (obj);
        }
    }

    /// <summary>
    /// Reports the Animator's "active" flag, which every handler here writes.
    /// </summary>
    public bool IsActiveNow()
    {
        return SettingsAnimator.GetBool (ACTIVE);
    }

    private void OnMusicButtonPressed(tk2dUIItem obj)
    {
        // The option is saved before it is reported. Only the music toggle is reported to
        // AppController; sound changes are just saved.
        UserDataHolder.Options.Music = !UserDataHolder.Options.Music;

        UserDataHolder.SaveOptions ();

        AppController.GetInstance ().ReportMusicSettingsChanges ();

        RefreshGraphics ();

        //сразу скрываем
        SettingsAnimator.SetBool (ACTIVE, false);
    }

    private void OnSoundButtonPressed(tk2dUIItem obj)
    {
        UserDataHolder.Options.Sound = !UserDataHolder.Options.Sound;

        UserDataHolder.SaveOptions ();

        RefreshGraphics ();

        //сразу скрываем
        SettingsAnimator.SetBool (ACTIVE, false);
    }

    private void RefreshGraphics()
    {
        // A line is shown when its option is off; for example, Music false makes MusicLine active.
        MusicLine.SetActive (!UserDataHolder.Options.Music);

        SoundLine.SetActive (!UserDataHolder.Options.Sound);
    }

    private void OnExitButtonPressed(tk2dUIItem obj)
    {
        SettingsAnimator.SetBool (ACTIVE, false);
    }
}
