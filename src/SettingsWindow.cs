using UnityEngine;

/// <summary>
/// The settings window that the language windows return to; its close button closes it.
/// </summary>
public class SettingsWindow : BaseInfoWindow
{
	public TextMeshController Header;

	private void Start()
	{
		Header.Text = LangManager.GetText(LangElement.SettingsHeader);
		Header.Commit();
	}
}
