/*
 * Two dialog modes: the first is zero, the second implicitly one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace NativeDialogModes {
    public enum eModes {
        WEBVIEW_DIALOG_MODE = 0
        , FAST_APP_SWITCH_SHARE_DIALOG
    }
}
