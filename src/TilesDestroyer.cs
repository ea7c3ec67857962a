using System;
using System.Collections.Generic;

/// <summary>
/// Applies one move's damage to the board: direct hits, near hits and blast centres. Each piece
/// reports back through OnSingleTileDamaged once (pieces that strike again report again); when
/// every hit has been reported, the destroyed pieces are taken off the main field and the field
/// is told, so that the items can fall.
/// </summary>
public class TilesDestroyer
{
    private readonly FieldController _field;
    private readonly Action<TilesDestroyer> _onFinished;
    private int _pending;
    private bool _started;
    private bool _finished;
    private readonly List<BaseItem> _destroyed = new List<BaseItem>();

    public TilesDestroyer(FieldController field, Action<TilesDestroyer> onFinished)
    {
        _field = field;
        _onFinished = onFinished;
    }

    /// <summary>
    /// Items reported as destroyed, in report order.
    /// </summary>
    public List<BaseItem> Destroyed
    {
        get { return _destroyed; }
    }

    public void Damage(BaseItem item)
    {
        _pending++;
        item.Damage(this);
    }

    public void DamageAsNearItem(BaseItem item)
    {
        _pending++;
        item.DamageAsNearItem(this);
    }

    public void DamageAsCenter(BaseItem item)
    {
        _pending++;
        item.DamageAsCenter(this);
    }

    /// <summary>
    /// Called once every hit of the move has been dealt: from then on the last report finishes
    /// the move.
    /// </summary>
    public void Start()
    {
        _started = true;
        TryFinish();
    }

    public void OnSingleTileDamaged(BaseItem item, bool destroyed)
    {
        _pending--;
        if (destroyed && item != null && !_destroyed.Contains(item))
        {
            _destroyed.Add(item);
            _field.OnItemDestroyed(item, this);
        }
        TryFinish();
    }

    /// <summary>
    /// A piece that removed itself (crow, acorn, cabbage, sheep) frees its cell here.
    /// </summary>
    public void ClearMainField(ItemCoords coords)
    {
        _field.ClearMainField(coords);
    }

    private void TryFinish()
    {
        if (_started && !_finished && _pending <= 0)
        {
            _finished = true;
            _onFinished(this);
        }
    }
}
