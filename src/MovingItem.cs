/*
 * Base class for grid items that glide to a target cell over several frames and notify an
 * ItemsMoveController on arrival. Deactivate and Activate park and reactivate instances.
 */
using UnityEngine;

public class MovingItem : BaseItem
{
    private Vector3 _localPosTarget;
    protected bool _isNeedMove;
    private ItemsMoveController _currentController;
    protected bool _destroyReported;
    private float _additionalSpeed;

    private Vector3 _guiTarget;
    private bool _isNeedMoveGUI;
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Only records the target; Update performs the motion. The controller passed here is the one
    /// notified when this move ends.
    /// </summary>
    public virtual void Move(ItemCoords target, ItemsMoveController currentController)
    {
        _localPosTarget = GetLocalPosition(target);
        _isNeedMove = true;
        _currentController = currentController;
    }

    protected virtual void Update()
    {
        MoveUpdate();
    }

    private void MoveUpdate()
    {
        if (_isNeedMove)
        {
            var distance = (_transform.localPosition - _localPosTarget).magnitude;

            // Speed is 750 × (0.5 + boost) units per second, so it starts at 375. The boost rises
            // by 3 per second until it reaches at least 1, about 1125 units per second after
            // roughly a third of a second. MoveTowards lands exactly on the target, and the finish
            // runs on the following frame.
            if (distance > 0)
            {
                _transform.localPosition = Vector3.MoveTowards(
                    _transform.localPosition, 
                    _localPosTarget,
                    Time.deltaTime * 750 * (0.5f + _additionalSpeed)
                    );

                if (_additionalSpeed < 1)
                {
                    _additionalSpeed += Time.deltaTime * 3;
                }
            }
            else
            {
                _isNeedMove = false;
                OnMoveFinished();
            }
        }
    }

    protected virtual void OnMoveFinished()
    {
        _additionalSpeed = 0;
        _currentController.OnItemMoveFinihed();
    }

    /// <summary>
    /// Parks the item: reparents it, moves it to the world origin, hides it and clears per-use
    /// state, so a later use can report destruction again and draws untinted.
    /// </summary>
    public void Deactivate(Transform parent)
    {
        GetTransform();
        _transform.parent = parent;
        _transform.position = Vector3.zero;
        gameObject.SetActive(false);
        _destroyReported = false;
        MainSprite.color = Color.white;
    }


    public void Activate()
    {
        gameObject.SetActive(true);
        ClearType();
    }

    /// <summary>
    /// Hook for subclasses to reset type data when Activate brings an item back; empty here.
    /// </summary>
    protected virtual void ClearType()
    {
        
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        
    }
}
