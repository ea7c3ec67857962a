using System;

/// <summary>
/// Counts the items sent moving and calls back when the last one has landed.
/// </summary>
public class ItemsMoveController
{
    private int _moving;
    private bool _started;
    private bool _finished;
    private readonly Action _onAllFinished;

    public ItemsMoveController(Action onAllFinished)
    {
        _onAllFinished = onAllFinished;
    }

    public void Move(MovingItem item, ItemCoords target)
    {
        _moving++;
        item.Move(target, this);
    }

    /// <summary>
    /// Called once every move has been given: from then on the last landing finishes.
    /// </summary>
    public void Start()
    {
        _started = true;
        TryFinish();
    }

    public void OnItemMoveFinihed()
    {
        _moving--;
        TryFinish();
    }

    private void TryFinish()
    {
        if (_started && !_finished && _moving <= 0)
        {
            _finished = true;
            _onAllFinished();
        }
    }
}
