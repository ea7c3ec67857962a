/*
 * Package button for the special offer that adds a time-left text and refreshes it through
 * RefreshTimer on Init and whenever UserDataHolder reports a timer change.
 */
using UnityEngine;

public class SpecialOfferPackageButton : BasePackageButton
{
    [SerializeField]
    private TextMeshController timeLeft;

    public override void Init()
    {
        base.Init();
        RefreshTimer();
    }

    private void RefreshTimer()
    {
    }


    protected override void OnEnable()
    {
        base.OnEnable();
        // The static event is unsubscribed in OnDisable, so only enabled buttons react to timer
        // changes.
        UserDataHolder.OnTimersChanged += UserDataHolder_OnTimersChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UserDataHolder.OnTimersChanged -= UserDataHolder_OnTimersChanged;
    }

    private void UserDataHolder_OnTimersChanged()
    {
        RefreshTimer();
    }
}
