/*
 * Drives the field's on-screen interface. On start it points the window controller at WindowPoint,
 * shows the readable level number, tells the task panel whether any offer is available, swaps
 * fonts on the listed texts and opens the start windows through FieldWindowsHelper. While the
 * component is enabled, the exit button's click opens the exit-level window.
 * PlayFiveMovesLeftAnimation fires an animator trigger and tints the step counter red for one
 * second.
 */
using UnityEngine;
using System.Collections;

public class FieldGUIController : MonoBehaviour
{
    public TextMesh LevelNumber;
    public tk2dUIItem ExitButton;
    [SerializeField]
    private TaskPanelController taskPanelController;
    private FieldWindowsHelper _windowsHelper;

    public Transform WindowPoint;
    [SerializeField]
    private Animator _fiveMovesLeftAC;
    [SerializeField]
    private Color _whiteColor, _redColor;
    [SerializeField]
    private TextMesh _stepsTM;

    public GameObject[] windowTexts;
    void Start()
    {
        AppController.GetInstance().WindowsController.SetWindowPoint(WindowPoint.position);

        LevelNumber.text = AppController.GetInstance().GetCurrentReadableLevelNubmer().ToString();
        taskPanelController.ReportActionEnabled(UserDataHolder.IsAnyOfferAvaliable());
        // The helper comes from the same GameObject and must be set before ShowStartWindows below
        // and before TryExit handles an exit click.
        _windowsHelper = GetComponent<FieldWindowsHelper>();

        foreach (var item in windowTexts)
        {
            item.GetComponent<TextMeshController>().ChangeFontOfText();
        }

        _windowsHelper.ShowStartWindows();
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps a single handler attached across
        // disable and enable cycles.
        ExitButton.OnClickUIItem += ExitButton_OnClickUIItem;
    }


    void OnDisable()
    {
        ExitButton.OnClickUIItem -= ExitButton_OnClickUIItem;
    }

    public void PlayFiveMovesLeftAnimation()
    {
        _fiveMovesLeftAC.SetTrigger("fiveMovesLeft");
        _stepsTM.color = _redColor;
        // The coroutine restores white after one second. A second call within that second starts
        // another coroutine, so the first one's reset lands first.
        StartCoroutine(SetStepsColorWhite());
    }

    private IEnumerator SetStepsColorWhite()
    {
        yield return new WaitForSeconds(1f);
        _stepsTM.color = _whiteColor;
        yield return null;
    }

    private void SettingsButton_OnClickUIItem(tk2dUIItem obj)
    {
        AppController.GetInstance().LoadSceneAsync("map");
    }

    private void ExitButton_OnClickUIItem(tk2dUIItem obj)
    {
        TryExit();
    }

    private void TryExit()
    {
        _windowsHelper.ShowExitLevelWindow();
    }

    private bool ShowActionsWindows()
    {
        WindowsController windowsController = AppController.GetInstance().WindowsController;
        ActionWindow actionWindow;
        bool showedWindow = false;
        // Only the first available offer is shown, checked in the order first, second, VIP. Each
        // opens an Action window and inits it with its purchase type and no callback.
        if (UserDataHolder.IsAnyOfferAvaliable())
        {
            if (UserDataHolder.GetFirstAction())
            {
                actionWindow = windowsController.ShowWindow(WindowType.Action) as ActionWindow;
                actionWindow.Init(PurchaseType.Action3, null);
            }
            else if (UserDataHolder.GetSecondAction())
            {
                actionWindow = windowsController.ShowWindow(WindowType.Action) as ActionWindow;
                actionWindow.Init(PurchaseType.Action4, null);
            }
            else if (UserDataHolder.GetVipAction())
            {
                actionWindow = windowsController.ShowWindow(WindowType.Action) as ActionWindow;
                actionWindow.Init(PurchaseType.ActionVip2, null);
            }
        }
        return showedWindow;
    }

    private void OfferButton_OnButtonPressed()
    {
        ShowActionsWindows();
    }
}
