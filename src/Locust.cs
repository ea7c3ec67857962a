/*
 * Controls a locust on the field grid; its level, 1 or 2, sets both its sprite and its jump
 * offsets. GetAllPossibleMoves gives candidate offsets, and CanStepOn and IsBlockedBy test target
 * items. AnimateJump switches to the moving sprite, and the still sprite returns when the
 * inherited move finishes. HideLocustGraphics hides the locust while the tile under it carries a
 * covering layer.
 */
using System.Collections.Generic;
using UnityEngine;


public class Locust : MovingItem
{
    /// <summary>
    /// Only 1 and 2 change the sprite or produce moves; any other value leaves the sprite as it is
    /// and gives no moves.
    /// </summary>
    public int LocustLevel;
    public bool IsMoving;

    /// <summary>
    /// Invalid coordinates and non-Tile items leave the renderer as it is.
    /// </summary>
    public void HideLocustGraphics()
    {
        if (!Coords.IsValid())
        { return; }

        var item = MyFieldController.GetBaseItem(Coords);
        if (item is Tile)
        {
            var tile = item as Tile;

            MainSprite.gameObject.GetComponent<MeshRenderer>().enabled = 
                !(tile.IsInUpperBlock() || tile.IsOnCocoon() || tile.IsOnSpread() || tile.IsOnRoot());
        }
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        destroyer.OnSingleTileDamaged(this, true);
        MyFieldController.DestroyLocust(this);
        // The task controller receives the level along with the locust.
        MyFieldController.TaskController.ReportLocustDamaged(this, LocustLevel);
    }

    /// <summary>
    /// Removes the locust in the same way as Damage but reports nothing to the task controller.
    /// </summary>
    public override void DamageAsCenter(TilesDestroyer destroyer)
    {
        destroyer.OnSingleTileDamaged(this, true);
        MyFieldController.DestroyLocust(this);

    }

    protected override void RefreshGraphics()
    {
        if (LocustLevel == 1)
        {
            if (IsMoving)
            { MainSprite.SetSprite("locust1_2"); }
            else
            { MainSprite.SetSprite("locust1_1"); }
        }

        if (LocustLevel == 2)
        {
            if (IsMoving)
            { MainSprite.SetSprite("locust2_2"); }
            else
            { MainSprite.SetSprite("locust2_1"); }
        }

        HideLocustGraphics();
    }

    /// <summary>
    /// Offsets are relative to the current cell. Level 2 covers every cell within two grid steps: 4
    /// straight steps of 1, 4 straight steps of 2 and 4 diagonals. Example: from (3, 3) the targets
    /// include (4, 3), (5, 3) and (4, 4).
    /// </summary>
    public List<ItemCoords> GetAllPossibleMoves()
    {
        var locustMoves = new List<ItemCoords>();

        if (LocustLevel == 1)
        {
            locustMoves = new List<ItemCoords>() {
                new ItemCoords(1, 0),
                new ItemCoords(-1, 0),
                new ItemCoords(0, 1),
                new ItemCoords(0, -1)};
        }

        if (LocustLevel == 2)
        {
            locustMoves = new List<ItemCoords>() {
                new ItemCoords(2, 0),
                new ItemCoords(-2, 0),
                new ItemCoords(0, 2),
                new ItemCoords(0, -2),
                new ItemCoords(1, 1),
                new ItemCoords(-1, 1),
                new ItemCoords(1, -1),
                new ItemCoords(-1, -1),
                new ItemCoords(1, 0),
                new ItemCoords(-1, 0),
                new ItemCoords(0, 1),
                new ItemCoords(0, -1)
            };
        }

        return locustMoves;
    }

    /// <summary>
    /// Accepts only a Tile, Acorn or Acorn2 that has no locust and whose back field can take
    /// damage; every other item type is refused.
    /// </summary>
    public bool CanStepOn(BaseItem item)
    {
        bool result = true;

        if (item is Tile)
        {
            var tile = item as Tile;

            if (tile.IsOnLocust())
            { result = false; }

            if (!tile.IsCanDamageBackField())
            { result = false; }
        }
        else if (item is Acorn)
        {
            var acorn = item as Acorn;

            if (acorn.IsOnLocust())
            { result = false; }

            if (!acorn.IsCanDamageBackField())
            { result = false; }
        }
        else if (item is Acorn2)
        {
            var acorn = item as Acorn2;

            if (acorn.IsOnLocust())
            { result = false; }

            if (!acorn.IsCanDamageBackField())
            { result = false; }
        }
        else
        { result = false; }

        return result;
    }

    /// <summary>
    /// Any type other than Tile, Acorn or Acorn2 counts as blocked.
    /// </summary>
    public static bool IsBlockedBy(SelectableItem item)
    {
        if (item is Tile)
        {
            var tile = (Tile)item;
            return tile.IsOnNet() || tile.IsInUpperBlock() || tile.IsUpperLocked() || tile.IsOnSpread()
                || tile.IsOnRoot() || tile.IsOnCocoon();
        }
        else if (item is Acorn)
        {
            var acorn = (Acorn)item;
            return acorn.IsOnNet() || acorn.IsInUpperBlock() || acorn.IsUpperLocked() || acorn.IsOnSpread()
                || acorn.IsOnRoot() || acorn.IsOnCocoon();
        }
        else if (item is Acorn2)
        {
            var acorn = (Acorn2)item;
            return acorn.IsOnNet() || acorn.IsInUpperBlock() ||acorn.IsUpperLocked() || acorn.IsOnSpread()
               || acorn.IsOnRoot() || acorn.IsOnCocoon();
        }
        else
        {
            return true;
        }
    }

    public void AnimateJump()
    {
        IsMoving = true;
        RefreshGraphics();
    }

    protected override void OnMoveFinished()
    {
        // The base call runs first, which resets the speed boost and notifies the move controller,
        // before the still sprite is restored.
        base.OnMoveFinished();
        IsMoving = false;
        RefreshGraphics();
    }
}
