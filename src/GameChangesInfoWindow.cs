using System;
using UnityEngine;

/// <summary>
/// Tells the player about a change in the game's rules. The callback runs after it closes.
/// </summary>
public class GameChangesInfoWindow : BaseInfoWindow
{
	public enum Type
	{
		AcornToStone
	}

	public TextMeshController Message;

	private Action _callback;

	public void Init(Type type, Action callback)
	{
		_callback = callback;
		switch (type)
		{
			case Type.AcornToStone:
				Message.Text = LangManager.GetText(LangElement.AcornToStoneMessage);
				break;
		}
		Message.Commit();
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback();
		}
	}
}
