/*
 * Fills the sibling TextMeshController with the localized string for Element and turns each "<br>"
 * into a newline. This happens on Start and, if _updateOnEnable is set, on every enable.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(TextMeshController))]
public class GUILocalizedText : MonoBehaviour
{
    public LangElement Element;
    protected TextMeshController _text;

    [SerializeField] private bool _updateOnEnable;

    void Start()
    {
        _text = GetComponent<TextMeshController>();
        UpdateText();
    }

    public virtual void UpdateText(string text = null)
    {
        // _text is set in Start, so calls made earlier, including the first OnEnable, do nothing.
        if (_text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                _text.Text = text.Replace("<br>", "\n");
            }
            else
            {
                _text.Text = LangManager.GetText(Element).Replace("<br>", "\n");
            }
            _text.Commit();
        }
    }

    void OnEnable()
    {
        if (_updateOnEnable)
        {
            UpdateText();
        }
    }
}
