/*
 * A cabbage that may carry a butterfly and records whether it was hit in the current round. Every
 * hit is passed to the butterfly, whose lives drop until it self-destructs. It then leaves the
 * cabbage and makes the field controller recount butterflies. The cabbage itself only ever reports
 * damage to the destroyer. Its own removal goes through Selfdestroy, which is put off while the
 * dolphin is in use and completed later by DelayedSelfdestroy.
 */
using UnityEngine;

public class Cabbage : BaseItem
{
    private CabbageButterfly _butterfly;
    private bool _withButterfly = false;
    private bool _wasDamaged = false;
    public static int maxOrderNumber;
    private int _orderNumber;

    public override void DamageAsNearItem(TilesDestroyer destroyer)
    {
        _wasDamaged = true;
        DamageButterfly();
        destroyer.OnSingleTileDamaged(this, false);
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        _wasDamaged = true;
        if(MyFieldController.GetHoopUsage())
        {
            if(MyFieldController.wasTargetOfHoop.I == Coords.I && MyFieldController.wasTargetOfHoop.J == Coords.J)
            {
                _wasDamaged = false;
            }
        }
        else if(MyFieldController.GetDolphinUsage() && MyFieldController.wasTargerOfDolphin.I == Coords.I)
        {
            _wasDamaged = false;
        }
        DamageButterfly();
        destroyer.OnSingleTileDamaged(this, false);
    }

    private void DamageFinal(TilesDestroyer destroyer)
    {
        Destroy(gameObject);
        destroyer.ClearMainField(Coords);
    }

    public override void DamageAsCenter(TilesDestroyer destroyer)
    {
        Damage(destroyer);
    }

    private void DamageButterfly()
    {
        if(_withButterfly)
        {
            _butterfly.HitButterfly();
            CheckButterflyState();
        }
    }

    /// <summary>
    /// A click hands this cabbage to the field controller only in selection mode.
    /// </summary>
    private void OnMouseDown()
    {
        if (MyFieldController.GetSelectionModeState())
        {
            MyFieldController.OnAnotherItemSelect(this);
        }
    }

    protected bool IsCanSelectByBonus()
    {
        return _withButterfly;
    }

    private void CheckButterflyState()
    {
        // TakeOFFButterfly still sets the fly animation on the butterfly just destroyed. Unity
        // removes destroyed objects at the end of the frame, so that object is still present here.
        if (_butterfly.CheckSelfdestroy())
        {
            _butterfly.Selfdestroy();
            TakeOFFButterfly();
            MyFieldController.cabbageButterfliesCount--;
            MyFieldController.CheckCabbageState();
        }
    }

    public void Selfdestroy(TilesDestroyer destroyer)
    {
        if (MyFieldController.GetDolphinUsage())
        {
            MyFieldController.delayCabbageDestructionByPlough = true;
        }
        else
        {
            DamageFinal(destroyer);
        }
    }

    public void DelayedSelfdestroy(TilesDestroyer destroyer)
    {
        DamageFinal(destroyer);
    }

    public void SetButterfly(CabbageButterfly butterfly)
    {
        _withButterfly = true;
        butterfly.Coords = Coords;
        _butterfly = butterfly;
    }

    public CabbageButterfly GetButterfly()
    {
        return _butterfly;
    }

    public void TakeOFFButterfly()
    {
        _butterfly.RefreshAnimation(CabbageButterflyAnimationState.Fly);
        _withButterfly = false;
        _butterfly = null;
    }

    public bool ContainsButterfly()
    {
        return _withButterfly;
    }

    public void SetOrder(int number)
    {
        _orderNumber = number;
    }

    public int GetOrderNumber()
    {
        return _orderNumber;
    }

    public void ResetHitStatus()
    {
        _wasDamaged = false;
    }

    public bool WasDamaged()
    {
        return _wasDamaged;
    }
}
