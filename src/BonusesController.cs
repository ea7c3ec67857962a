using UnityEngine;

/// <summary>
/// The booster buttons of the level screen: the pitchfork strikes one cell, the plow a column,
/// the tornado mixes the tiles. A booster is spent (UserDataHolder.UseBonus) once it has been
/// used; during its tutorial the booster is given for free.
/// </summary>
public class BonusesController : MonoBehaviour
{
    public tk2dUIItem PitchforkButton;
    public tk2dUIItem PlowButton;
    public tk2dUIItem TornadoButton;
    public TextMesh PitchforkCount;
    public TextMesh PlowCount;
    public TextMesh TornadoCount;
    public FieldController FieldController;
    public FieldTutorialsContoller TutorialsController;

    private bool _isTutorialMode;

    private void Start()
    {
        RefreshCounts();
    }

    private void OnEnable()
    {
        PitchforkButton.OnClickUIItem += OnPitchforkClick;
        PlowButton.OnClickUIItem += OnPlowClick;
        TornadoButton.OnClickUIItem += OnTornadoClick;
    }

    private void OnDisable()
    {
        PitchforkButton.OnClickUIItem -= OnPitchforkClick;
        PlowButton.OnClickUIItem -= OnPlowClick;
        TornadoButton.OnClickUIItem -= OnTornadoClick;
    }

    public void StartTutorialMode()
    {
        _isTutorialMode = true;
    }

    private void OnPitchforkClick(tk2dUIItem item)
    {
        SelectBonus(BonusTypes.SingleTile);
    }

    private void OnPlowClick(tk2dUIItem item)
    {
        SelectBonus(BonusTypes.LineVertical);
    }

    private void OnTornadoClick(tk2dUIItem item)
    {
        SelectBonus(BonusTypes.Mixer);
    }

    /// <summary>
    /// A booster can be chosen from its tutorial's level on, when the player has one (or its
    /// tutorial gives it).
    /// </summary>
    public bool SelectBonus(BonusTypes type)
    {
        if (TutorialsController != null && !TutorialsController.IsCanUseBonus(type))
        {
            return false;
        }
        if (!_isTutorialMode && !UserDataHolder.HasBonus(type))
        {
            return false;
        }
        if (!FieldController.SelectBonus(type))
        {
            return false;
        }
        if (TutorialsController != null)
        {
            TutorialsController.OnBonusSelected();
        }
        return true;
    }

    /// <summary>
    /// The booster did its work: one is spent, unless its tutorial gave it.
    /// </summary>
    public void OnBonusUsed(BonusTypes type)
    {
        if (_isTutorialMode)
        {
            _isTutorialMode = false;
        }
        else
        {
            UserDataHolder.UseBonus(type);
            UserDataHolder.UpdateSalesAnalyticsUseBonus(type);
        }
        RefreshCounts();
    }

    private void RefreshCounts()
    {
        PitchforkCount.text = UserDataHolder.GetBonus(BonusTypes.SingleTile).ToString();
        PlowCount.text = UserDataHolder.GetBonus(BonusTypes.LineVertical).ToString();
        TornadoCount.text = UserDataHolder.GetBonus(BonusTypes.Mixer).ToString();
    }
}
