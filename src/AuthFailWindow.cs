/*
 * Reports a failed social-network login, showing that network's icon and offering retry or close.
 * Init stores both callbacks and picks the sprite. Retry and close each shut the window first and
 * then run their own callback, if one is set. The retry handler is attached only while the window
 * is enabled.
 */
using System;
using UnityEngine;

/// <summary>
/// Socail auth fail window controller
/// </summary>
public class AuthFailWindow : BaseInfoWindow
{    
    public tk2dUIItem RetryButton;

    public tk2dSprite NetworkSprite;

    private Action onRetryCallback;
    private Action onCloseCallback;
    
    /// <summary>
    /// Window init
    /// </summary>
    /// <param name="networkType">network</param>
    /// <param name="CallbackRetry">action after retry</param>
    /// <param name="CallbackClose">action after exit</param>
    public void Init(SocialNetworkType networkType,Action CallbackRetry,Action CallbackClose)
    {
       
        onRetryCallback = CallbackRetry;
        onCloseCallback = CallbackClose;
        
        // Network types other than these three leave the sprite as it already was.
        switch (networkType)
        {
               case SocialNetworkType.Facebook:
                NetworkSprite.SetSprite("FB");
                   break;
               case SocialNetworkType.OK:
                NetworkSprite.SetSprite("OK");
                   break;
               case SocialNetworkType.VK:
                NetworkSprite.SetSprite("VK");
                   break;
        }

    }

    protected override void OnEnable()
    {
        base.OnEnable();
       RetryButton.OnClickUIItem += OnRetryButtonPressed;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        RetryButton.OnClickUIItem -= OnRetryButtonPressed;
    }


     private void OnRetryButtonPressed(tk2dUIItem obj)
    {
        // The window is closed before the callback runs, the reverse of ActionWindow's order.
        OnWindowClose();
        if (onRetryCallback != null)
        {
            onRetryCallback();
        }
    }
     
     protected override void OnButtonClosePressed(tk2dUIItem obj)
    {
        OnWindowClose();

        if (onCloseCallback != null)
        {

            onCloseCallback();
        }
    }

    
}
