using UnityEngine;

/// <summary>
/// Sits on a language button of the language windows and names its language.
/// </summary>
public class LanguageButton : MonoBehaviour
{
	public LangType language;
}
