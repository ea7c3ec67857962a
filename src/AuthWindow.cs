using System;
using UnityEngine;

/// <summary>
/// Lets the player choose the social network to sign in with. The caller gets the chosen network
/// (None when the window is closed without a choice) and starts the login itself; then the closed
/// callback runs.
/// </summary>
public class AuthWindow : BaseInfoWindow
{
	public tk2dUIItem OKButton;

	public tk2dUIItem VKButton;

	public tk2dUIItem FBButton;

	public TextMeshController Header;

	private Action<SocialNetworkType> _callback;

	private Action _onClosed;

	public void Init(Action<SocialNetworkType> callback, AuthWindowDocking docking, Action onClosed)
	{
		_callback = callback;
		_onClosed = onClosed;
		UserDataHolder.loginReason = docking;
		Header.Text = LangManager.GetText(LangElement.AuthHeader);
		Header.Commit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		OKButton.OnClickUIItem += OnOKButtonPressed;
		VKButton.OnClickUIItem += OnVKButtonPressed;
		FBButton.OnClickUIItem += OnFBButtonPressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		OKButton.OnClickUIItem -= OnOKButtonPressed;
		VKButton.OnClickUIItem -= OnVKButtonPressed;
		FBButton.OnClickUIItem -= OnFBButtonPressed;
	}

	private void OnOKButtonPressed(tk2dUIItem obj)
	{
		OnSocialNetworkButtonPressed(SocialNetworkType.OK);
	}

	private void OnVKButtonPressed(tk2dUIItem obj)
	{
		OnSocialNetworkButtonPressed(SocialNetworkType.VK);
	}

	private void OnFBButtonPressed(tk2dUIItem obj)
	{
		OnSocialNetworkButtonPressed(SocialNetworkType.Facebook);
	}

	/// <summary>
	/// The choice of a network, from its button or from a caller that already knows it.
	/// </summary>
	public void OnSocialNetworkButtonPressed(SocialNetworkType type)
	{
		CloseWindow(type);
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		UserDataHolder.authWindowWasForcedExit = true;
		CloseWindow(SocialNetworkType.None);
	}

	private void CloseWindow(SocialNetworkType type)
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback(type);
		}
		if (_onClosed != null)
		{
			_onClosed();
		}
	}
}
