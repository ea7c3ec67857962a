using UnityEngine;

/// <summary>
/// A message with a header; the close and OK buttons close it.
/// </summary>
public class InfoWindow : BaseInfoWindow
{
	public TextMeshController Header;

	public TextMeshController Message;

	public tk2dUIItem OkButton;

	public void Init(LangElement header, LangElement message)
	{
		Header.Text = LangManager.GetText(header);
		Header.Commit();
		Message.Text = LangManager.GetText(message);
		Message.Commit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		OkButton.OnClickUIItem += OnButtonClosePressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		OkButton.OnClickUIItem -= OnButtonClosePressed;
	}
}
