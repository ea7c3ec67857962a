/*
 * Drives a buy button that is either fully shown and clickable or dimmed and inert, and re-raises
 * its tk2d click as OnButtonPressed while the object is enabled.
 */
using System;
using UnityEngine;

public class BaseBuyLiveButton : MonoBehaviour
{
	[SerializeField] private tk2dBaseSprite _buttonGraphics;
	[SerializeField] private TextMeshController _priceText;
	[SerializeField] private tk2dUIItem _button;
	[SerializeField] private float _disabledAlpha = 0.5f;

	public event Action OnButtonPressed;

	public void Init(bool enable)
	{
		if (enable)
		{
			_buttonGraphics.color = Color.white;
			_button.enabled = true;
		}
		else
		{
			_buttonGraphics.color = new Color(1, 1, 1, _disabledAlpha);
			_button.enabled = false;
		}

        // The price label is optional; when assigned it always shows the fixed value 300.
        if(_priceText != null) {
            _priceText.Text = 300.ToString();
			_priceText.Commit();
        }
	}

	private void OnEnable()
	{
		_button.OnClickUIItem += _button_OnClickUIItem;
	}

	private void OnDisable()
	{
		_button.OnClickUIItem -= _button_OnClickUIItem;
	}

	void _button_OnClickUIItem (tk2dUIItem obj)
	{
		if (OnButtonPressed != null)
		{
			OnButtonPressed();
		}
	}
}
