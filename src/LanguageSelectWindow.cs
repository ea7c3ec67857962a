/*
 * Lets the user pick a language from buttons, each carrying a LanguageButton component that names
 * its language. A press switches the language, saves it to the options, closes this window and
 * opens the settings window.
 */
using UnityEngine;

public class LanguageSelectWindow : BaseInfoWindow
{
	public tk2dUIItem[] buttons;

	protected override void OnEnable()
	{
		base.OnEnable();
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].OnClickUIItem += OnLanguageButtonPressed;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].OnClickUIItem -= OnLanguageButtonPressed;
		}
	}

	private void OnLanguageButtonPressed(tk2dUIItem button)
	{
		LangType lang = button.gameObject.GetComponent<LanguageButton>().language;
		LangManager.ChangeLanguage(lang);
		// Saves LangManager.CurrentLanguage rather than the pressed value, so the stored option is
		// what the manager ended on.
		UserDataHolder.Options.Language = LangManager.CurrentLanguage;
		UserDataHolder.SaveOptions();

		OnWindowClose();
		AppController.GetInstance().WindowsController.ShowWindow(WindowType.Settings);
	}
}
