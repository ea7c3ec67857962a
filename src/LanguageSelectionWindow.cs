/*
 * Two-button picker for Russian and English that marks the active language and keeps its own
 * labels current. Each press switches the language, refreshes the marks and saves the choice to
 * the options. Any language-changed event, raised here or elsewhere, redraws every listed
 * localized text.
 */
using UnityEngine;

public class LanguageSelectionWindow : BaseInfoWindow
{
	[SerializeField]
	private tk2dUIItem _buttonRu;
	[SerializeField]
	private tk2dUIItem _buttonEn;
	[SerializeField]
	private GameObject _selectionRu;
	[SerializeField]
	private GameObject _selectionEn;

	[SerializeField]
	private GUILocalizedText[] _localizedTexts;

	/// <summary>
	/// The marks are set at Start and after each press here. A language change made elsewhere
	/// redraws the texts but does not move the marks.
	/// </summary>
	private void Start()
	{
		RefreshSelection();
	}

	/// <summary>
	/// A language other than RU or EN leaves both marks as they were.
	/// </summary>
	private void RefreshSelection()
	{
		LangType currentLang = LangManager.GetCurrentLanguage();
		switch (currentLang)
		{
			case LangType.RU:
				_selectionRu.SetActive(true);
				_selectionEn.SetActive(false);
				break;
			case LangType.EN:
				_selectionEn.SetActive(true);
				_selectionRu.SetActive(false);
				break;
			default:
				break;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		_buttonRu.OnClickUIItem += OnRussianButtonPressed;
		_buttonEn.OnClickUIItem += OnEnglishButtonPressed;

		LangManager.OnLanuageChanged += LangManager_OnLanuageChanged;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		_buttonRu.OnClickUIItem -= OnRussianButtonPressed;
		_buttonEn.OnClickUIItem -= OnEnglishButtonPressed;
		
		LangManager.OnLanuageChanged -= LangManager_OnLanuageChanged;
	}

	private void OnRussianButtonPressed(tk2dUIItem obj)
	{
		LangManager.ChangeLanguage(LangType.RU);
		RefreshSelection();

		UserDataHolder.Options.Language = LangManager.CurrentLanguage;
		UserDataHolder.SaveOptions();
	}

	private void OnEnglishButtonPressed(tk2dUIItem obj)
	{
		LangManager.ChangeLanguage(LangType.EN);
		RefreshSelection();

		UserDataHolder.Options.Language = LangManager.CurrentLanguage;
		UserDataHolder.SaveOptions();
	}

	private void LangManager_OnLanuageChanged(LangType obj)
	{
		foreach (var it in _localizedTexts)
		{
			// Null entries in the serialized array are skipped.
			if (it != null)
			{
				it.UpdateText(null);
			}
		}
	}
}
