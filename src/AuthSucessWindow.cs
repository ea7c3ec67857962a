/*
 * Confirms a successful social login. Init places the message at one of two preset positions,
 * shows the reward icon only on a first login, and refreshes the font of every window text. Both
 * the main button and the close button run the optional callback, then close the window.
 */
using System;
using UnityEngine;

/// <summary>
/// Window after succes auth through SN
/// </summary>
public class AuthSucessWindow : BaseInfoWindow
{
    #region field

    public Transform Message;
    /// <summary>
    /// Index 0 is used for a returning login and index 1 for a first login, so the array needs at
    /// least two entries.
    /// </summary>
    [SerializeField] private Vector3[] _mainMessagePosition;
    [SerializeField] private GameObject _rewardIcon;
    [SerializeField] private tk2dUIItem _mainButton;
    private Action onCloseCallback;

    #endregion

    /// <summary>
    /// Window init
    /// </summary>
    /// <param name="fistTimeLogin">is first login</param>
    /// <param name="onClose">action after close</param>
    public void Init(bool fistTimeLogin, Action onClose = null)
    {
        onCloseCallback = onClose;
        if (fistTimeLogin)
        {
            Message.localPosition = _mainMessagePosition[1];
        }
        else
        {
            Message.localPosition = _mainMessagePosition[0];
        }
        _rewardIcon.SetActive(fistTimeLogin);

        foreach (var item in windowTexts)
        {
            // Every entry in windowTexts needs a TextMeshController component. Otherwise
            // GetComponent yields null and this call throws.
            item.GetComponent<TextMeshController>().ChangeFontOfText();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Routing the main button to the close handler makes it act exactly like the close button.
        _mainButton.OnClickUIItem += OnButtonClosePressed;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _mainButton.OnClickUIItem -= OnButtonClosePressed;
    }

    protected override void OnButtonClosePressed(tk2dUIItem obj)
    {
        if (onCloseCallback != null)
        {
            onCloseCallback();
        }
        OnWindowClose();
    }
}
