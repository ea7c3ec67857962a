using UnityEngine;

/// <summary>
/// A window with a close button and texts whose font follows the language.
/// </summary>
public class BaseInfoWindow : BaseWindow
{
	public tk2dUIItem CloseButton;

	public GameObject[] windowTexts;

	protected virtual void OnEnable()
	{
		CloseButton.OnClickUIItem += OnButtonClosePressed;
	}

	protected virtual void OnDisable()
	{
		CloseButton.OnClickUIItem -= OnButtonClosePressed;
	}

	protected virtual void OnButtonClosePressed(tk2dUIItem obj)
	{
		OnWindowClose();
	}
}
