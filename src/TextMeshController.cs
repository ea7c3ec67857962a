/*
 * Drives a Unity TextMesh from the Text field: Commit word-wraps Text by its measured rendered
 * width and writes the result to the mesh and to every effect copy. Shadow and outline effects are
 * clones of this GameObject, stripped of this controller and any GUILocalizedText and parented
 * here. Commit, RefreshEffectMesh and ChangeFont then keep them on the same text, font and layout.
 * ChangeFontOfText swaps font and scale by the current LangManager language and needs
 * LangManager.LoadData to have filled its font array first.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(TextMesh))]
public class TextMeshController : MonoBehaviour
{
    public TextMesh TextMesh;
    public bool WordWrapEnabled = false;
    public int WordWrapPixelWidth;
    public string Text;

    public TextMeshEffect Effect;
    /// <summary>
    /// Commit and the refresh methods iterate this array, so it must be non-null before they run;
    /// TryFindTextMesh supplies an empty one.
    /// </summary>
    public TextMesh[] EffectsCopies;
    public Vector3 ShadowOffset;
    public float OutlineWidth;
    public Color EffectColor;

    void Start ()
    {
        TextMesh = GetComponent<TextMesh>();
    }

    public void TryFindTextMesh()
    {
        if (TextMesh == null)
            TextMesh = GetComponent<TextMesh>();

        if (EffectsCopies == null)
            EffectsCopies = new TextMesh[0];
    }

    void Update ()
    {

    }

    private float WidthText(string text)
    {
        if (TextMesh == null)
            return 0;

        // Measuring overwrites the displayed text, so callers such as Commit write the final
        // string afterwards.
        TextMesh.text = text;
        return TextMesh.GetComponent<Renderer>().bounds.size.x;
    }

    public float WidthTextWithoutChange(string text)
    {
        if (TextMesh == null)
            return 0;

        string prev = TextMesh.text;
        TextMesh.text = text;
        float result = TextMesh.GetComponent<Renderer>().bounds.size.x;
        TextMesh.text = prev;
        return result;
    }

    public string FormatText(string inputText)
    {
        if (!WordWrapEnabled || WordWrapPixelWidth <= 0)
            return inputText;

        // Turns a literal backslash-n in the source into a real newline before splitting.
        inputText = inputText.Replace("\\n", "\n");
        // Dropping empty entries collapses runs of spaces, and an empty input yields an empty
        // result.
        string[] words = inputText.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        string line = string.Empty;
        string result = string.Empty;
        for (int i = 0; i < words.Length; i++)
        {
            string lineWithWord = line + words[i];
            // Greedy wrap: a word moves to a new line when line plus word measures at least
            // WordWrapPixelWidth. The line.Length check lets a single word wider than the limit
            // stand alone instead of leaving an empty line. With a limit of 100, if "aa bb " plus
            // "cc" measures 110, "aa bb" is emitted and "cc " starts the next line.
            if (line.Length > 0 && WordWrapPixelWidth <= WidthText(lineWithWord))
            {
                result += line.Trim() + "\n";
                line = words[i] + " ";
                line = words[i] + " ";
            }
            else
            {
                line = line + words[i] + " ";
            }
        }
        line = line.Trim().TrimEnd('\n');
        if (line.Length > 0)
            result += line;

        return result;
    }

    public void Commit()
    {
		string output = FormatText(Text);
		// TextMesh.text here is whatever FormatText last measured, which is not necessarily the
		// previous output.
		if (TextMesh.text != output)
        {
			TextMesh.text = output;
		}

        foreach (TextMesh effect in EffectsCopies)
        {
            effect.text = output;
        }
    }

    public void RefreshEffect()
    {
        // Copies are cleared before cloning because Instantiate also copies children, and the old
        // copies are parented under this object.
        ClearEffect();
        
        switch (Effect)
        {
            case TextMeshEffect.None: break;
            case TextMeshEffect.Outline: CreateOutline(); break;
            case TextMeshEffect.Shadow: CreateShadow(); break;
            default: break;
        }
    }

    private void CreateShadow()
    {
        EffectsCopies = new TextMesh[1];
        var instance = UnityEngine.Object.Instantiate(gameObject);
        EffectsCopies[0] = instance.GetComponent<TextMesh>();

        // Removing the clone's controller and localizer keeps the copy from running its own Start,
        // localization or effects, so only this controller drives it.
        var copyController = EffectsCopies[0].GetComponent<TextMeshController>();
        var copyLocalizer = EffectsCopies[0].GetComponent<GUILocalizedText>();

        if (copyLocalizer != null)
            UnityEngine.Object.DestroyImmediate(copyLocalizer);

        UnityEngine.Object.DestroyImmediate(copyController);

        EffectsCopies[0].transform.parent = transform;
        // Set after parenting, so the offset is relative to the original text.
        EffectsCopies[0].transform.localPosition = ShadowOffset; 
        EffectsCopies[0].color = EffectColor; 
    }

    private void CreateOutline()
    {
        EffectsCopies = new TextMesh[8];

        for (int i = 0; i < EffectsCopies.Length; i++ )
        {
            var instance = UnityEngine.Object.Instantiate(gameObject);
            EffectsCopies[i] = instance.GetComponent<TextMesh>();

            var copyController = EffectsCopies[i].GetComponent<TextMeshController>();
            var copyLocalizer = EffectsCopies[i].GetComponent<GUILocalizedText>();

            if(copyLocalizer != null)
                UnityEngine.Object.DestroyImmediate(copyLocalizer);

            UnityEngine.Object.DestroyImmediate(copyController);
        }

        for (int i = 0; i < EffectsCopies.Length; i++)
        {
            EffectsCopies[i].transform.parent = transform;
            EffectsCopies[i].transform.localPosition = GetOutlineLocalPostionByIndex(i);
            EffectsCopies[i].color = EffectColor; 
        }
    }

    private Vector3 GetOutlineLocalPostionByIndex(int index)
    {
        // Diagonal copies sit at half the width on each axis. With OutlineWidth 0.1, copies 0 to 3
        // are 0.1 along x or y, and copies 4 to 7 are at (±0.05, ±0.05). Every copy takes its z
        // from ShadowOffset.z.
        float outlineOffsetK = OutlineWidth / 2;

        switch (index)
        {
            case 0: return new Vector3(OutlineWidth, 0, ShadowOffset.z);
            case 1: return new Vector3(-OutlineWidth, 0, ShadowOffset.z);
            case 2: return new Vector3(0, OutlineWidth, ShadowOffset.z);
            case 3: return new Vector3(0, -OutlineWidth, ShadowOffset.z);
            case 4: return new Vector3(outlineOffsetK, outlineOffsetK, ShadowOffset.z);
            case 5: return new Vector3(-outlineOffsetK, outlineOffsetK, ShadowOffset.z);
            case 6: return new Vector3(outlineOffsetK, -outlineOffsetK, ShadowOffset.z);
            case 7: return new Vector3(-outlineOffsetK, -outlineOffsetK, ShadowOffset.z);
            default: return Vector3.zero;
        }
    }

    public void RefreshEffectMesh()
    {
        foreach (TextMesh effect in EffectsCopies)
        {
            if (effect != null)
            {
                effect.alignment = TextMesh.alignment;
                effect.characterSize = TextMesh.characterSize;
                effect.font = TextMesh.font;
                effect.lineSpacing = TextMesh.lineSpacing;
                effect.anchor = TextMesh.anchor;
            }
        }
    }

    public void RefreshEffectColor()
    {
        foreach (TextMesh effect in EffectsCopies)
        {
            if (effect != null)
            {
                effect.color = EffectColor;
            }
        }
    }

    public void ChangeFont(Font font)
    {
        if (TextMesh.font != font)
        {
            TextMesh.font = font;
            // The renderer draws with its own material, so the font's material is switched
            // together with the font: as sharedMaterial here and through material on the copies.
            TextMesh.GetComponent<Renderer>().sharedMaterial = font.material;

            foreach (TextMesh effect in EffectsCopies)
            {
                effect.font = font;
                effect.GetComponent<Renderer>().material = font.material;
            }
        }
    }

    public void ChangeFontOfText()
    {
        // RU and any unlisted language, including EN, use font 0 at scale 1. DE, TR, ES, PT, FR
        // and IT use font 1 at 0.75, and JA, KR and AR use font 1 at 0.8. The scale replaces the
        // transform's local scale outright.
        switch (LangManager.GetCurrentLanguage())
        {
            case LangType.RU:
                ChangeFont(LangManager.LocalizationFonts[0]);
                RefreshEffectMesh();
                transform.localScale = new Vector3(1, 1, 1);
                break;
            case LangType.DE:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                break;
            case LangType.TR:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                break;
            case LangType.ES:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                break;
            case LangType.PT:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                break;
            case LangType.FR:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                break;
            case LangType.JA:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
                transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                break;
            case LangType.KR:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
                transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                break;
            case LangType.IT:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                break;
            case LangType.AR:
                ChangeFont(LangManager.LocalizationFonts[1]);
                RefreshEffectMesh();
				transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                break;
            default:
                ChangeFont(LangManager.LocalizationFonts[0]);
                RefreshEffectMesh();
                transform.localScale = new Vector3(1, 1, 1);
                break;
        }
    }

    public void RefreshShadowPostion()
    {
        // Assumes copy 0 is the shadow, so call it only after RefreshEffect has built a Shadow
        // effect.
        EffectsCopies[0].transform.localPosition = ShadowOffset;
    }

    public void RefreshOutlinePosition()
    {
        for (int i = 0; i < EffectsCopies.Length; i++)
        {
            // Recomputes positions from OutlineWidth, for use after the width changes on an
            // Outline effect.
            EffectsCopies[i].transform.localPosition = GetOutlineLocalPostionByIndex(i);
        }
    }

    private void ClearEffect()
    {
        foreach (TextMesh tm in EffectsCopies)
        {
            if (tm != null)
                UnityEngine.Object.DestroyImmediate(tm.gameObject);
        }

        EffectsCopies = new TextMesh[0];
    }

    public string GetClampedText(string displayedName, int maxChars, float maxTextLength)
    {
        bool wasClamped = false;

        if (WidthText(displayedName) > maxTextLength)
        {
            // clip from source string
            if (displayedName.Length > maxChars)
            {
                // The first cut is by character count. With maxChars 10, a 19-character name keeps
                // its first 10 characters before any width test with the ellipsis.
                displayedName = displayedName.Substring(0, maxChars);
                wasClamped = true;
            }

            // clip it more
            while (WidthText(displayedName + "...") > maxTextLength)
            {
                // Removes two characters per pass until the text plus "..." fits maxTextLength,
                // measuring again through WidthText on each pass.
                displayedName = displayedName.Substring(0, displayedName.Length - 2);
                wasClamped = true;
            }
        }

        // Any cut adds the ellipsis, even one made by maxChars alone.
        if (wasClamped)
            return displayedName + "...";
        else
            return displayedName;
    }

    public void ChangeTextClamped(string text, int maxChars, float maxTextLength)
    {
        // GetClampedText leaves measured strings on the mesh, so Commit is what puts the final
        // text back.
        Text = GetClampedText(text, maxChars, maxTextLength);
        Commit();
    }
}
