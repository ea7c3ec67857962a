/*
 * Builds board pieces in code and returns each one initialised on its cell. Both public methods
 * keep one order: create an inactive root, add the piece's script, and hang child graphics off it
 * through a ladder of helpers. NewChild places a child at its parent's origin, NewSprite adds a
 * renderer and tk2d sprite to it, and NewAnimator, NewNet and NewTemplate build on top of that.
 * Only then is the root activated and Init called. Every reference is assigned while the root is
 * inactive, so Awake, which Unity runs on first activation, already finds its graphics.
 */
using UnityEngine;

/// <summary>
/// The board pieces' prefabs, put together in code: each piece gets the child graphics that its
/// script reaches through GetComponent (sprites with their renderer, animators, the net's
/// animator), set on the inactive object before its Awake; the engine fills the other serialized
/// fields with blank placeholders when the piece is activated.
/// </summary>
public static class FieldPrefabs
{
    public static Tile CreateTile(ItemCoords coords, Transform parent, ItemType type, FieldController field)
    {
        // SetSelectable runs first and creates the tile's MainSprite if none is set yet. Overlays
        // that must start hidden are switched off here, before activation, so they are never shown
        // on the first frame.
        var go = NewInactive("Tile");
        var tile = go.AddComponent<Tile>();
        SetSelectable(tile, go);
        tile.SpriteSuperIndicatior = NewAnimator(go, "SpriteSuperIndicatior");
        tile.SpriteDeliveryIndicatior = NewAnimator(go, "SpriteDeliveryIndicatior");
        tile.SpriteDeliveryIndicatior.gameObject.SetActive(false);
        tile.UpperLayer = NewSprite(go, "UpperLayer").gameObject;
        tile.UpperLayer.SetActive(false);
        tile.UpperLockAnimator = NewAnimator(go, "UpperLockAnimator");
        tile.UpperBlockAnimator = NewAnimator(go, "UpperBlockAnimator");
        tile.NetGraphics = NewNet(go);
        tile.SpreadGraphics = NewSprite(go, "SpreadGraphics").gameObject;
        tile.SpreadGraphics.SetActive(false);
        tile.CocoonGraphics = NewSprite(go, "CocoonGraphics");
        tile.CocoonGraphics.gameObject.SetActive(false);
        // The cocoon death effect is an inactive template kept under the tile, not a live effect;
        // see NewTemplate.
        tile.CocoonDeathAnimation = NewTemplate<CocoonDeath>(go, "CocoonDeathAnimation");
        tile.SnailGraphics = NewChild(go, "SnailGraphics");
        // The shell sprite and rabbit animator sit under their group objects rather than the tile
        // root, so turning a group off hides its child as well.
        tile.SnailShellSprite = NewSprite(tile.SnailGraphics, "SnailShellSprite");
        tile.RabbitGraphics = NewChild(go, "RabbitGraphics");
        tile.RabbitAnimation = NewAnimator(tile.RabbitGraphics, "RabbitAnimation");
        tile.ExplosiveTextMesh = NewChild(go, "ExplosiveTextMesh").AddComponent<TextMesh>();
        tile.ExplosiveTextMesh.gameObject.SetActive(false);
        // Activation has to come before Init: Awake runs at this call with the references above in
        // place, and Init then works on an already active object.
        go.SetActive(true);
        tile.Init(coords, parent, type, field);
        return tile;
    }

    /// <summary>
    /// Any other piece of the board, made like its prefab and placed on its cell; setUp gives it
    /// what Init draws from (a locust's level).
    /// </summary>
    public static T Create<T>(ItemCoords coords, Transform parent, ItemType type, FieldController field, System.Action<T> setUp = null) where T : BaseItem
    {
        // The root and its main sprite are both named from type.ToString(); the sprite NewSprite
        // chose from the child name is then replaced by the one named after the type.
        var go = NewInactive(type.ToString());
        var item = go.AddComponent<T>();
        item.MainSprite = NewSprite(go, "MainSprite");
        item.MainSprite.SetSprite(type.ToString());
        item.MainGraphicsTransform = item.MainSprite.transform;
        // MainSprite is already set, so SetSelectable adds only the selection indicator and the
        // root and grass overlays. The cast goes through object because the compiler rejects a
        // direct cast from the type parameter to a class.
        if (item is SelectableItem)
        {
            SetSelectable((SelectableItem)(object)item, go);
        }

        // Each type check below stands alone, and `as` matches subclasses too, so a piece whose
        // class matches several checks gets every matching set of children. BottomItem gets the
        // lock, block, net and spread set without the cocoon parts.
        var acorn = item as Acorn;
        if (acorn != null)
        {
            acorn.UpperLockAnimator = NewAnimator(go, "UpperLockAnimator");
            acorn.UpperBlockAnimator = NewAnimator(go, "UpperBlockAnimator");
            acorn.NetGraphics = NewNet(go);
            acorn.SpreadGraphics = NewSprite(go, "SpreadGraphics").gameObject;
            acorn.SpreadGraphics.SetActive(false);
            acorn.CocoonGraphics = NewSprite(go, "CocoonGraphics");
            acorn.CocoonGraphics.gameObject.SetActive(false);
            acorn.CocoonDeathAnimation = NewTemplate<CocoonDeath>(go, "CocoonDeathAnimation");
        }
        var acorn2 = item as Acorn2;
        if (acorn2 != null)
        {
            acorn2.UpperLockAnimator = NewAnimator(go, "UpperLockAnimator");
            acorn2.UpperBlockAnimator = NewAnimator(go, "UpperBlockAnimator");
            acorn2.NetGraphics = NewNet(go);
            acorn2.SpreadGraphics = NewSprite(go, "SpreadGraphics").gameObject;
            acorn2.SpreadGraphics.SetActive(false);
            acorn2.CocoonGraphics = NewSprite(go, "CocoonGraphics");
            acorn2.CocoonGraphics.gameObject.SetActive(false);
            acorn2.CocoonDeathAnimation = NewTemplate<CocoonDeath>(go, "CocoonDeathAnimation");
        }
        var bottom = item as BottomItem;
        if (bottom != null)
        {
            bottom.UpperLockAnimator = NewAnimator(go, "UpperLockAnimator");
            bottom.UpperBlockAnimator = NewAnimator(go, "UpperBlockAnimator");
            bottom.NetGraphics = NewNet(go);
            bottom.SpreadGraphics = NewSprite(go, "SpreadGraphics").gameObject;
            bottom.SpreadGraphics.SetActive(false);
        }
        var sheep = item as Sheep;
        if (sheep != null)
        {
            sheep.directionArrowGO = NewSprite(go, "directionArrowGO").gameObject;
        }
        var creek = item as Creek;
        if (creek != null)
        {
            creek.AttachLeaf(NewSprite(go, "leaf").gameObject);
        }
        var butterfly = item as CabbageButterfly;
        if (butterfly != null)
        {
            // Both butterfly effects are templates parked inactive under the butterfly, ready to
            // be cloned.
            butterfly.BoomPrefab = NewTemplate<CabbageButterflyBoom>(go, "BoomPrefab");
            butterfly.DeathAnimationPrefab = NewTemplate<CocoonDeath>(go, "DeathAnimationPrefab");
        }

        go.SetActive(true);
        // The creek's portal mask draws with a renderer of its own.
        foreach (var mask in go.GetComponentsInChildren<tk2dUIMask>(true))
        {
            if (mask.GetComponent<Renderer>() == null)
            {
                mask.gameObject.AddComponent<MeshRenderer>();
            }
        }
        // setUp runs after activation and before Init, so anything it sets is in place when Init
        // reads it, although Awake has already run.
        if (setUp != null)
        {
            setUp(item);
        }
        item.Init(coords, parent, type, field);
        return item;
    }

    /// <summary>
    /// Adds the overlays each selectable piece carries, all starting hidden. A main sprite is made
    /// only when the caller has not made one, so Create never ends up with a second MainSprite
    /// child.
    /// </summary>
    private static void SetSelectable(SelectableItem item, GameObject go)
    {
        if (item.MainSprite == null)
        {
            item.MainSprite = NewSprite(go, "MainSprite");
            item.MainGraphicsTransform = item.MainSprite.transform;
        }
        item.SelectionIndicator = NewChild(go, "SelectionIndicator");
        item.SelectionIndicator.SetActive(false);
        item.RootGraphics = NewSprite(go, "RootGraphics");
        item.RootGraphics.gameObject.SetActive(false);
        item.GrassGraphics = NewSprite(go, "GrassGraphics");
        item.GrassGraphics.gameObject.SetActive(false);
    }

    private static GameObject NewInactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GameObject NewChild(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        // Setting transform.parent keeps the world position, so the local position is reset to put
        // the child on its parent's origin.
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    private static tk2dSprite NewSprite(GameObject parent, string name)
    {
        var go = NewChild(parent, name);
        go.AddComponent<MeshRenderer>();
        var sprite = go.AddComponent<tk2dSprite>();
        // The prefab's own art, until the piece sets a sprite of its own.
        sprite.SetSprite(name);
        return sprite;
    }

    private static tk2dSpriteAnimator NewAnimator(GameObject parent, string name)
    {
        // An animator is a sprite with tk2dSpriteAnimator on the same object, so before any clip
        // plays it shows the sprite named after the child.
        var sprite = NewSprite(parent, name);
        return sprite.gameObject.AddComponent<tk2dSpriteAnimator>();
    }

    private static GameObject NewNet(GameObject parent)
    {
        // The net is a tk2d sprite driven by a Unity Animator rather than a tk2d animator, and it
        // starts hidden.
        var net = NewSprite(parent, "NetGraphics").gameObject;
        net.AddComponent<Animator>();
        net.SetActive(false);
        return net;
    }

    /// <summary>
    /// A prefab to instantiate: kept inactive under its owner; its clones play their clip at once.
    /// </summary>
    private static GameObject NewTemplate<T>(GameObject owner, string name) where T : MonoBehaviour
    {
        // Only the holder is deactivated, never the template itself. A clone made from the
        // template is therefore active at once, while the template under its inactive holder never
        // runs.
        var holder = NewChild(owner, name + "Holder");
        holder.SetActive(false);
        var template = NewChild(holder, name);
        var animator = NewAnimator(template, "Animation");
        animator.playAutomatically = true;
        // The T component goes on the template root, one level above its Animation child.
        template.AddComponent<T>();
        return template;
    }
}
