/*
 * Asks the player to confirm leaving the level: Init stores the callback and sets the message,
 * OnEnable and OnDisable attach and detach the buttons, and every answer goes through CloseWindow.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks whether to leave the level. The callback gets true for yes, false for no or close.
/// </summary>
public class ExitWindow : BaseInfoWindow
{
	public tk2dUIItem YesButton;

	public tk2dUIItem NoButton;

	public TextMeshController Message;

	private Action<bool> _callback;

	public void Init(Action<bool> callback)
	{
		_callback = callback;
		Message.Text = LangManager.GetText(LangElement.ExitLevelMessage);
		Message.Commit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		YesButton.OnClickUIItem += OnYesButtonPressed;
		// No uses the close handler, so it gives the same answer as closing.
		NoButton.OnClickUIItem += OnButtonClosePressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		YesButton.OnClickUIItem -= OnYesButtonPressed;
		NoButton.OnClickUIItem -= OnButtonClosePressed;
	}

	private void OnYesButtonPressed(tk2dUIItem obj)
	{
		CloseWindow(true);
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		CloseWindow(false);
	}

	private void CloseWindow(bool exit)
	{
		// The window closes first, then the caller hears the answer.
		OnWindowClose();
		// If Init was never called, the callback is null and closing only hides the window.
		if (_callback != null)
		{
			_callback(exit);
		}
	}
}
