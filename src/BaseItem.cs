/*
 * Shared base for field items: it places an item on an 80-unit grid under a parent and stores its
 * coordinates, type and field controller. Init and InitAtPosition both finish with RefreshGraphics
 * so subclasses can draw their state. Every default damage method reports the item to the
 * destroyer as damaged but not destroyed.
 */
using UnityEngine;

public class BaseItem : MonoBehaviour
{
    public tk2dSprite MainSprite;
    public ItemCoords Coords;
    protected Transform _transform;
    public Transform MainGraphicsTransform;
    public ItemType Type;
    public FieldController MyFieldController;
    protected TilesDestroyer _currentDestroyer;

    /// <summary>
    /// Caches the transform. Start and both Init methods call this, so whichever runs first fills
    /// the cache.
    /// </summary>
    protected void GetTransform()
    {
        if (_transform == null)
        {
            _transform = transform;
        }
    }

    protected virtual void Start()
    {
        GetTransform();
        OnStart();
    }

    public void Init(ItemCoords coords, Transform parent, ItemType type, FieldController fieldController)
    {
        GetTransform();
        _transform.parent = parent;
        _transform.localPosition = GetLocalPosition(coords);
        Coords = coords;
        Type = type;
        MyFieldController = fieldController;
        RefreshGraphics();
    }

    public void InitAtPosition(ItemCoords coords, Vector3 localPos, Transform parent, ItemType type, FieldController fieldController)
    {
        GetTransform();
        _transform.parent = parent;
        _transform.localPosition = localPos;
        Coords = coords;
        Type = type;
        MyFieldController = fieldController;
        RefreshGraphics();
    }

    public static Vector3 GetLocalPosition(ItemCoords coords)
    {
        return new Vector3(coords.I * 80, coords.J * -80);
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void RefreshGraphics()
    {
    }

    public virtual void Damage(TilesDestroyer destroyer)
    {
        destroyer.OnSingleTileDamaged(this, false);
    }

    public virtual void DamageAsCenter(TilesDestroyer destroyer)
    {
        destroyer.OnSingleTileDamaged(this, false);
    }

    public virtual void DamageAsNearItem(TilesDestroyer destroyer)
    {
        destroyer.OnSingleTileDamaged(this, false);
    }

    public virtual bool IsCanDamageBackField()
    {
        return true;
    }

    public virtual bool IsCanDamageSubstrateField()
    {
        return true;
    }
}
