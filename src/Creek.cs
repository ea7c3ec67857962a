/*
 * Renders one creek tile on the field grid from a CreekValue record. InitCreek stores the record,
 * and RefreshGraphics rotates or mirrors the main sprite to match the tile shape and flow
 * direction. When the record has a portal, the same pass shows a mask and a portal sprite placed
 * toward the neighbouring cell given by GetPortlalCoordsOffset. GetPortalCoords uses that same
 * offset to report the neighbouring cell's grid coordinates. Start begins a coroutine that replays
 * the straight or corner flow clip every three seconds. A leaf object can be passed between creeks
 * with DetachLeaf and AttachLeaf, which move both the reference and the transform parent.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Seasons;
using UnityEngine;

public class Creek : BaseItem
{
    /// <summary>
    /// Keeps mask sorting orders ten above the raw portal group numbers; MaskDrawOrder adds it.
    /// </summary>
    private const int OrderMaskOffset = 10;

    [SerializeField]
    private tk2dSpriteAnimator _anim;

    [SerializeField]
    private tk2dUIMask _mask;

    [SerializeField]
    private tk2dSprite _portal;

    [SerializeField]
    private GameObject _leaf;

    [SerializeField]
    private CreekValue _data;

    public CreekDirection Direction { get { return _data.direction; } }
    public int Step { get { return _data.step; } }
    public bool HasPortal { get { return _data.portalType != CreekPortalType.None; } }
    public CreekPortalType PortalType { get { return _data.portalType; } }
    public int Group { get { return _data.group; } }
    public int PortalGroup { get { return _data.portalGroup; } }
    /// <summary>
    /// Sorting order given to the mask renderer in RefreshGraphics, e.g. portalGroup 3 yields 13.
    /// </summary>
    public int MaskDrawOrder { get { return _data.portalGroup + OrderMaskOffset; } }

    private void Start()
    {
        // The coroutine loop has no exit of its own; Unity stops it only when this object is
        // disabled or destroyed.
        StartCoroutine(Animation());

        // A creek whose leaf was detached has a null reference and skips this.
        if (_leaf != null)
        { _leaf.SetActive(true); }
    }

    /// <summary>
    /// Replaces the whole record, so shape, direction and portal all come from the new data.
    /// Graphics are redrawn at once, so the sprite does not keep the previous record's orientation
    /// or portal.
    /// </summary>
    public void InitCreek(CreekValue data)
    {
        _data = data;
        RefreshGraphics();
    }

    protected override void RefreshGraphics()
    {
        // Nothing can be drawn until a record is present; PlayAnimation makes the same check.
        if (_data == null)
        { return; }

        var spriteTransform = this.MainSprite.transform;

        // The art is drawn for one orientation: rotation turns it toward the flow, and a y scale
        // of -1 mirrors corner art for the reverse flow. Straight tiles set only rotation and
        // leave localScale as it was.
        switch (_data.tile)
        {
            case CreekTile.Horizontal:
                // Example: a Horizontal tile flowing Left is turned 180 degrees; any direction
                // other than Right takes this Left orientation.
                spriteTransform.rotation = _data.direction == CreekDirection.Right ?
                    Quaternion.Euler(0, 0, 0) : Quaternion.Euler(0, 0, 180);
                break;
            case CreekTile.Vertical:
                // Any direction other than Up gets 270 degrees, the Down orientation.
                spriteTransform.rotation = _data.direction == CreekDirection.Up ?
                    Quaternion.Euler(0, 0, 90) : Quaternion.Euler(0, 0, 270);
                break;
            case CreekTile.UpLeft:
                // The two flows through an UpLeft tile are Right and Down (see
                // GetPortlalCoordsOffset). The other branch rotates and then mirrors on y, so one
                // corner sprite serves both flows; the three other corners follow the same pattern
                // with their own angles.
                if (_data.direction == CreekDirection.Right)
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 90);
                    spriteTransform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 180);
                    spriteTransform.localScale = new Vector3(1, -1, 1);
                }
                break;
            case CreekTile.UpRight:
                if (_data.direction == CreekDirection.Down)
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 0);
                    spriteTransform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 90);
                    spriteTransform.localScale = new Vector3(1, -1, 1);
                }
                break;
            case CreekTile.DownLeft:
                if (_data.direction == CreekDirection.Up)
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 180);
                    spriteTransform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 270);
                    spriteTransform.localScale = new Vector3(1, -1, 1);
                }
                break;
            case CreekTile.DownRight:
                if (_data.direction == CreekDirection.Left)
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 270);
                    spriteTransform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    spriteTransform.rotation = Quaternion.Euler(0, 0, 0);
                    spriteTransform.localScale = new Vector3(1, -1, 1);
                }
                break;
        }

        // The mask and portal sprite are active only while the record names a portal type.
        // Otherwise both are hidden below, so a record that changes from a portal to None clears
        // them.
        if (_data.portalType != CreekPortalType.None)
        {
            _mask.gameObject.SetActive(true);
            var renderer = _mask.GetComponent<Renderer>();
            // Example: portalGroup 1 gives sorting order 11.
            renderer.sortingOrder = this.MaskDrawOrder;

            // Grid offset toward the cell the portal faces. J is negated when converted to a local
            // position, so positive J maps to negative local y.
            var offsetCoords = GetPortlalCoordsOffset();
            var maskOffset = 80;

            // Example: offset (1, 0) puts the mask at local (80, 0, 0); offset (0, 1) puts it at
            // (0, -80, 0).
            _mask.transform.localPosition = new Vector3(maskOffset*offsetCoords.I, maskOffset*-offsetCoords.J, 0);
            _portal.gameObject.SetActive(true);

            switch (_data.portalType)
            {
                case CreekPortalType.In:
                    _portal.SetSprite("creek_portal_in");
                    // Example: an In portal with I < 0 gets 0 degrees and one with I > 0 gets 180.
                    // An offset that matches none of the four tests leaves the previous rotation
                    // in place.
                    if (offsetCoords.I < 0)
                    { _portal.transform.rotation= Quaternion.Euler(0, 0, 0); }
                    else if (offsetCoords.I > 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 180); }
                    else if (offsetCoords.J > 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 90); }
                    else if (offsetCoords.J < 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 270); }
                    break;
                case CreekPortalType.Out:
                    _portal.SetSprite("creek_portal_out");
                    // Out portals use the angle opposite to In for every offset, e.g. I < 0 gives
                    // 180 here against 0 for In.
                    if (offsetCoords.I < 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 180); }
                    else if (offsetCoords.I > 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 0); }
                    else if (offsetCoords.J > 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 270); }
                    else if (offsetCoords.J < 0)
                    { _portal.transform.rotation = Quaternion.Euler(0, 0, 90); }
                    break;
            }

            // The portal sits halfway toward the mask, at 40 per offset unit against the mask's
            // 80; offset (-1, 0) gives x = -40. Its z is copied back, so its depth is unchanged.
            int delta = 40;
            _portal.transform.localPosition = new Vector3(
                delta * offsetCoords.I, delta* -offsetCoords.J, _portal.transform.localPosition.z);
        }
        else
        {
            _mask.gameObject.SetActive(false);
            _portal.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Example: Coords (2, 5) on a Right-flowing Horizontal tile with an In portal gives (3, 5).
    /// </summary>
    public ItemCoords GetPortalCoords()
    {
        return (Coords + GetPortlalCoordsOffset());
    }

    public GameObject GetLeaf()
    {
        return _leaf;
    }

    /// <summary>
    /// Hands the leaf over: the field is cleared and the transform is unparented, so this creek no
    /// longer owns or moves it. Returns null when there is no leaf.
    /// </summary>
    public GameObject DetachLeaf()
    {
        if (_leaf == null)
        { return null; }

        var detachedLeaf = _leaf;
        _leaf = null;
        detachedLeaf.transform.parent = null;

        return detachedLeaf;
    }

    /// <summary>
    /// Takes ownership of the leaf and parents it here at local (0, 0, -3). A leaf already
    /// referenced is replaced in the field without being unparented.
    /// </summary>
    public void AttachLeaf(GameObject leaf)
    {
        _leaf = leaf;
        _leaf.transform.parent = this.gameObject.transform;
        _leaf.transform.localPosition = new Vector3(0, 0, -3);
    }

    private ItemCoords GetPortlalCoordsOffset()
    {
        switch (_data.tile)
        {
            case CreekTile.Horizontal:
                if (_data.direction == CreekDirection.Right)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(1, 0); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(-1, 0); }
                }
                else if (_data.direction == CreekDirection.Left)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(-1, 0); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(1, 0); }
                }
                break;
            case CreekTile.Vertical:
                // In these offsets Up is negative J and Down is positive J, matching the negated J
                // used for local positions.
                if (_data.direction == CreekDirection.Up)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(0, -1); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(0, 1); }
                }
                else if (_data.direction == CreekDirection.Down)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(0, 1); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(0, -1); }
                }
                break;
            case CreekTile.UpLeft:
                // Example: an UpLeft tile flowing Right leaves toward +I, so In gives (1, 0) and
                // Out gives the entry side (0, 1).
                if (_data.direction == CreekDirection.Right)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(1, 0); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(0, 1); }
                }
                else if (_data.direction == CreekDirection.Down)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(0, 1); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(1, 0); }
                }
                break;
            case CreekTile.UpRight:
                if (_data.direction == CreekDirection.Left)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(-1, 0); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(0, 1); }
                }
                else if (_data.direction == CreekDirection.Down)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(0, 1); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(-1, 0); }
                }
                break;
            case CreekTile.DownLeft:
                if (_data.direction == CreekDirection.Right)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(1, 0); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(0, -1); }
                }
                else if (_data.direction == CreekDirection.Up)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(0, -1); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(1, 0); }
                }
                break;
            case CreekTile.DownRight:
                if (_data.direction == CreekDirection.Left)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(-1, 0); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(0, -1); }
                }
                else if (_data.direction == CreekDirection.Up)
                {
                    if (_data.portalType == CreekPortalType.In)
                    { return new ItemCoords(0, -1); }
                    else if (_data.portalType == CreekPortalType.Out)
                    { return new ItemCoords(-1, 0); }
                }
                break;
        }

        // Reached when portalType is None, or when the direction is not one of the two flows this
        // shape supports, such as a Horizontal tile marked Up.
        return new ItemCoords();
    }

    private void PlayAnimation()
    {
        if (_data == null)
        { return; }

        // Both straight shapes share the Creek clip, and all four corners share Creek_Angle.
        switch (_data.tile)
        {
            case CreekTile.Horizontal:
            case CreekTile.Vertical:
                _anim.Play("Creek");
                break;
            case CreekTile.UpLeft:
            case CreekTile.UpRight:
            case CreekTile.DownLeft:
            case CreekTile.DownRight:
                _anim.Play("Creek_Angle");
                break;
        }
    }

    private IEnumerator Animation()
    {
        while (true)
        {
            PlayAnimation();

            // The clip is restarted every three seconds, whatever its length.
            yield return new WaitForSeconds(3);
        }
    }
}
