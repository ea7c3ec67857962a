using System;
using UnityEngine;

/// <summary>
/// Asks the player to rate the game. Rating stops the question for good; closing it counts one
/// refusal (three stop it too). The callback runs after the window closes.
/// </summary>
public class RateWindow : BaseInfoWindow
{
	public tk2dUIItem RateButton;

	public TextMeshController Message;

	private Action _callback;

	public void Init(Action callback)
	{
		_callback = callback;
		Message.Text = LangManager.GetText(LangElement.RateMessage);
		Message.Commit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		RateButton.OnClickUIItem += OnRateButtonPressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		RateButton.OnClickUIItem -= OnRateButtonPressed;
	}

	private void OnRateButtonPressed(tk2dUIItem obj)
	{
		UserDataHolder.RateWasDone();
		CloseWindow();
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		UserDataHolder.RequestBlockRateWindow();
		CloseWindow();
	}

	private void CloseWindow()
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback();
		}
	}
}
