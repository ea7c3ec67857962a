/*
 * Holds the current language and the localized text table as static state shared by every
 * instance. The table is read lazily from the tab-separated "languages" text resource on the first
 * GetText call. ChangeLanguage pushes the new language to every active object tagged localizedText
 * or localizedImage and then raises OnLanuageChanged. Awake seeds the language from MyLangToBuild
 * and records the device locale string through Android's java.util.Locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LangManager : MonoBehaviour
{
    // Текущий язык
    private static LangType _curLanguage = LangType.EN;

    /// <summary>
    /// Copied into the static current language in Awake, so the last LangManager to wake sets the
    /// starting language.
    /// </summary>
    public LangType MyLangToBuild;

    public static event Action<LangType> OnLanuageChanged;

    // Набор текстов
    private static MainGameSettings _settings = new MainGameSettings();

    /// <summary>
    /// Filled only by LoadData with the two fonts that TextMeshController.ChangeFontOfText picks by
    /// language, so the array is null until the first GetText or LoadData call.
    /// </summary>
    public static Font[] LocalizationFonts;

    public static LangType CurrentLanguage { get { return _curLanguage; } }

    public static string Lang_locale { get; private set; }

    void Awake()
    {
        _curLanguage = MyLangToBuild;

        _DetermineLangLocale();
    }

    void _DetermineLangLocale()
    {
        AndroidJavaClass localeClass = new AndroidJavaClass("java.util.Locale");
        AndroidJavaObject local = localeClass.CallStatic<AndroidJavaObject>("getDefault");
        // Locale.toString gives the Java form, such as en_US: language and country joined by an
        // underscore.
        string locale = local.Call<string>("toString");

        Lang_locale = locale.ToString();
    }

    private static bool _isLoaded = false;

    public class MainGameSettings
    {
        public MainGameSettings()
        {
            Elements = new List<TextElement>();
        }

        public List<TextElement> Elements { get; set; }

        internal void TryAddElement(ElementData data)
        {
            TextElement element = new TextElement();
            element.Element = data.Element;
            element.Elements = data.Text;

            Elements.Add(element);
        }

        internal string GetText(LangElement element)
        {
            string result = "empty";

            // Linear scan in which the first entry for the element wins; an element that was never
            // loaded yields the literal "empty".
            foreach (TextElement textE in Elements)
            {
                if (textE.Element == element)
                {
                    // Reads the language current at call time. If that language's cell was blank
                    // in the table, the key is absent and the indexer throws KeyNotFoundException.
                    result = textE.Elements[_curLanguage];
                    break;
                }
            }

            return result;
        }
    }

    public class ElementData
    {
        public LangElement Element { get; set; }
        public Dictionary<LangType, string> Text;
    }

    public static void ChangeLanguage(LangType lang)
    {
        _curLanguage = lang;
        // Runs before the event, so handlers already see the refreshed texts and images.
        SetTextForAll();

        if (OnLanuageChanged != null)
            OnLanuageChanged(_curLanguage);


    }
    public static LangType GetCurrentLanguage()
    {
        return CurrentLanguage;
    }

    public static string GetCurrentLanguageISO()
    {
        // KR maps to the ISO code ko; any language not listed falls back to en.
        switch (GetCurrentLanguage())
        {
            case LangType.RU:
                return "ru";
            case LangType.EN:
                return "en";
            case LangType.DE:
                return "de";
            case LangType.ES:
                return "es";
            case LangType.FR:
                return "fr";
            case LangType.PT:
                return "pt";
            case LangType.JA:
                return "ja";
            case LangType.IT:
                return "it";
            case LangType.AR:
                return "ar";
            case LangType.KR:
                return "ko";
            case LangType.TR:
                return "tr";
            default:
                return "en";
        }
    }

    public static void SetImage(GUILocalizedImage img)
    {
        img.ChangeLanguage(_curLanguage);
    }

    public static void SetTextForAll()
    {
        // FindGameObjectsWithTag returns only active objects, so inactive ones keep their old text
        // until something updates them, such as GUILocalizedText with _updateOnEnable.
        var textObjects = GameObject.FindGameObjectsWithTag("localizedText");

        foreach (GameObject go in textObjects)
        {
            GUILocalizedText text = go.GetComponent<GUILocalizedText>();

            if (text)
                text.UpdateText(LangManager.GetText(text.Element));
        }

        var imageObjects = GameObject.FindGameObjectsWithTag("localizedImage");

        foreach (GameObject go in imageObjects)
        {
            GUILocalizedImage img = go.GetComponent<GUILocalizedImage>();

            if (img)
                img.ChangeLanguage(_curLanguage);
        }
    }

    public static void LoadData()
    {
        List<string> lines = new List<string>();

        TextAsset asset = (TextAsset)Resources.Load("languages", typeof(TextAsset));

		string data = asset.text;
		// Each line is one row; the first row is a header and is dropped below.
		lines = data.Split('\n').ToList();

		lines.RemoveAt(0);

        LocalizationFonts = new Font[2];
        LocalizationFonts[0] = (Font)Resources.Load("Fonts/ds_goose", typeof(Font));
        LocalizationFonts[1] = (Font)Resources.Load("Fonts/pt_sans_bold", typeof(Font));

		// Rows are appended to the static table, and _isLoaded keeps GetText from loading them
		// twice.
		foreach (string line in lines)
			InitElements(line);

		_isLoaded = true;
	}

    public class TextGroup
    {
        public TextGroup()
        {
            Elements = new List<TextElement>();
        }

        public List<TextElement> Elements { get; set; }
    }

    public class TextElement
    {
        public TextElement()
        {
            Elements = new Dictionary<LangType, string>();
        }

        public LangElement Element { get; set; }
        public Dictionary<LangType, string> Elements;

        public void AddElement(LangType type, string text)
        {
            Elements.Add(type, text);
        }
    }

    private static void InitElements(string line)
    {
        List<ElementData> data = new List<ElementData>();
        string[] columns = line.Split('\t');

        ElementData elementData = new ElementData();
        elementData.Text = new Dictionary<LangType, string>();

        // Column 0 is the LangElement name, and column j holds the text for the LangType whose
        // numeric value is j, so the column order must follow the enum's numbering. Blank cells
        // are skipped and leave that language without text.
        for (int j = 1; j < columns.Length; j++)
        {
            if (columns[j].Length > 0)
            {
				// Parsed only when a row has at least one non-blank text cell; otherwise the entry
				// keeps the default LangElement. An unknown name makes Enum.Parse throw out of
				// LoadData.
				elementData.Element = (LangElement)Enum.Parse(typeof(LangElement), columns[0]);
                elementData.Text.Add((LangType)j, columns[j]);

                data.Add(elementData);
            }
        }

        _settings.TryAddElement(elementData);
    }

    public static string GetText(LangElement element)
    {
        if (!_isLoaded)
            LoadData();

        return _settings.GetText(element);
    }

    public static string GetCheckPointName(int checkPointID)
    {
        try
        {
			// For id 3 this looks up CheckPointName3. An id with no such enum member throws in
			// Enum.Parse, and the catch returns "empty".
			return GetText((LangElement)Enum.Parse(typeof(LangElement), "CheckPointName" + checkPointID));
        }
        catch
        {
            return "empty";
        }
    }

    public static LangType ChooseDefaultLanguage(SystemLanguage language)
    {
        // Languages not listed, such as Korean, Turkish and Arabic, start in EN.
        switch (language)
        {
            case SystemLanguage.English: return LangType.EN;
            case SystemLanguage.French: return LangType.FR;
            case SystemLanguage.German: return LangType.DE;
            case SystemLanguage.Japanese: return LangType.JA;
            case SystemLanguage.Portuguese: return LangType.PT;
            case SystemLanguage.Russian: return LangType.RU;
            case SystemLanguage.Spanish: return LangType.ES;
            case SystemLanguage.Italian: return LangType.IT;
            default: return LangType.EN;
        }
    }
}
