/*
 * Shows a language picker: a scrollable list of language buttons, plus up and down buttons that
 * scroll by one button height. On opening, the list is scrolled so the saved language is in view.
 * Choosing a language switches it, saves the options and reopens the settings window. All
 * scrolling goes through SetContainerTransform, which keeps the list between 0 and
 * maxScrollOffset.
 */
using UnityEngine;

public class MultiLanguageSelectWindow : BaseInfoWindow
{
    public tk2dUIItem UpButton;
    public tk2dUIItem DownButton;

    public GameObject containerToScroll;
    public tk2dUIScrollableArea scrolableArea;

    public int buttonSize;

    public tk2dUIItem[] buttons;

    /// <summary>
    /// Set by SetLanguagePage from the content and visible lengths before any scrolling happens.
    /// </summary>
    private float maxScrollOffset;

    protected override void OnEnable()
    {
        // The list is positioned before the handlers are added; windowTexts comes from the base
        // class.
        base.OnEnable();

        SetLanguagePage();

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnClickUIItem += OnLanguageButtonPressed;
        }

        UpButton.OnClickUIItem += OnUpButtonPressed;
        DownButton.OnClickUIItem += OnDownButtonPressed;

        foreach (var text in windowTexts)
        {
            text.GetComponent<TextMeshController>().ChangeFontOfText();
        }
    }


        void SetContainerTransform(float offset)
        {
            // Moves the content by offset and clamps y to the range 0 to maxScrollOffset. For
            // example, y 50 moved by -80 snaps to 0.
            float result = containerToScroll.transform.localPosition.y + offset;
            if (result < 0)
            {
                containerToScroll.transform.localPosition = new Vector3(containerToScroll.transform.localPosition.x, 0, containerToScroll.transform.localPosition.z);
                return;
            }

            if (result > maxScrollOffset)
            {
                containerToScroll.transform.localPosition = new Vector3(containerToScroll.transform.localPosition.x, maxScrollOffset, containerToScroll.transform.localPosition.z);
                return;
            }
            containerToScroll.transform.localPosition = new Vector3(containerToScroll.transform.localPosition.x, containerToScroll.transform.localPosition.y + offset, containerToScroll.transform.localPosition.z);
        }



        void SetLanguagePage()
    {
         // Content length minus visible length: content 800 with a visible area of 400 allows
         // scrolling up to 400.
         maxScrollOffset = scrolableArea.ContentLength - scrolableArea.VisibleAreaLength;

        // buttonSize is an int, so the halving drops any remainder: 81 gives 40.
        float halfButtonSize = buttonSize/2;


        // The list starts from the top, so a reopened window shows the current language again. With
        // buttonSize 80, EN moves 40, ES 120 and FR 520. IT, PT and TR add the full range and so
        // clamp to the end. Unlisted languages stay at the top.
        containerToScroll.transform.localPosition = new Vector3(containerToScroll.transform.localPosition.x, 0, containerToScroll.transform.localPosition.z);
        switch (UserDataHolder.Options.Language)
            {
                case LangType.RU:
                    SetContainerTransform(0);
                    break;

                case LangType.EN:
                {
                    SetContainerTransform(halfButtonSize);
                    break;
                }

                case LangType.ES:
                {
                    SetContainerTransform(halfButtonSize + buttonSize);
                    break;

                }

                case LangType.AR:
                {
                    SetContainerTransform( halfButtonSize + buttonSize * 2);
                    break;

                }

                case LangType.JA:
                {
                    SetContainerTransform( halfButtonSize + buttonSize * 3);
                    break;

                }

                case LangType.KR:
                {
                    SetContainerTransform( halfButtonSize + buttonSize * 4);
                    break;

                }
                case LangType.DE:
                {
                    SetContainerTransform( halfButtonSize + buttonSize * 5);
                    break;
                }
                case LangType.FR:
                {
                    SetContainerTransform( halfButtonSize + buttonSize * 6);
                    break;
                }
                case LangType.IT:
                    SetContainerTransform(maxScrollOffset);
                    break;

                case LangType.PT:
                    SetContainerTransform(maxScrollOffset);
                    break;

                case LangType.TR:
                    SetContainerTransform(maxScrollOffset);
                    break;
            }
    


    }

    protected override void OnDisable()
    {
        base.OnDisable();

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnClickUIItem -= OnLanguageButtonPressed;
        }

        UpButton.OnClickUIItem -= OnUpButtonPressed;
        DownButton.OnClickUIItem -= OnDownButtonPressed;
    }

    /// <summary>
    /// Moves back toward the top by one button; at y 40 with buttonSize 80 the result is clamped to
    /// 0.
    /// </summary>
    private void OnUpButtonPressed(tk2dUIItem obj)
    {

        SetContainerTransform(-buttonSize);
    }

    private void OnDownButtonPressed(tk2dUIItem obj)
    {
        // Moves toward the end by one button; at y 520 with maxScrollOffset 560 and buttonSize 80
        // it stops at 560.
        SetContainerTransform(buttonSize);
    }

    private void OnLanguageButtonPressed(tk2dUIItem button)
    {
        // Each button needs a LanguageButton component naming its language.
        LangType chosenLang = button.gameObject.GetComponent<LanguageButton>().language;

        LangManager.ChangeLanguage(chosenLang);
        // Stores the language LangManager reports after the change, not the requested one, so the
        // saved option matches the active language.
        UserDataHolder.Options.Language = LangManager.CurrentLanguage;
        UserDataHolder.SaveOptions();

        // This window closes before Settings opens again.
        OnWindowClose();
        AppController.GetInstance().WindowsController.ShowWindow(WindowType.Settings);
    }
}
