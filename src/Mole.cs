/*
 * Represents a mole that appears on a tile, can be hit, and hides with an animation before the
 * field controller removes it. InitMole shows the mole and re-arms its one-time destroy report.
 * CanDestroy decides which tiles a mole may take.
 */
using UnityEngine;
using Data.Seasons;

public class Mole : SelectableItem
{
    [SerializeField]
    private tk2dSpriteAnimator anim;

    public bool IsVisible;


    private void Start()
    {
        anim.AnimationCompleted += OnHideAnimEnds;
    }

    public override bool IsCanSelect()
    {
        return false;
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        // A mole is reported once per appearance even if it is damaged again; InitMole resets the
        // flag.
        if (!_destroyReported)
        {
            MyFieldController.TaskController.ReportMoleDestroyed(this);
            _destroyReported = true;
        }

        MyFieldController.DestroyMole(this.Coords, false);

        destroyer.OnSingleTileDamaged(this, false);
    }

    public override void DamageAsNearItem(TilesDestroyer destroyer)
    {
        Damage(destroyer);
    }

    public override void DamageAsCenter(TilesDestroyer destroyer)
    {
        Damage(destroyer);
    }

    /// <summary>
    /// Only a Tile with none of the listed layers, blockers or creatures qualifies. When moleInfo
    /// is active and super tiles are not available, only Simple figures pass; a null moleInfo
    /// allows any qualifying tile.
    /// </summary>
    public static bool CanDestroy(BaseItem item, MoleInfo moleInfo)
    {
        if (!(item is Tile))
        { return false; }

        var tile = item as Tile;
        if (tile.IsHaveUpperLayer() || tile.IsInUpperBlock() || tile.IsUpperLocked() || tile.IsOnSpread()
            || tile.IsExplosive()
            || tile.IsOnLocust()
            || tile.IsOnNet()
            || tile.IsOnRoot()
            || tile.IsOnCocoon()
            || tile.IsTileSnail()
            || tile.IsOnBee()
            || tile.IsTileRabbit()
           )
        {
            return false;
        }
        else
        {
            if (moleInfo != null && moleInfo.active && !moleInfo.isSuperTileAvailable)
            {
                return tile.GetSuperType() == FigureType.Simple;
            }
            return true;
        }
    }

    public void StartDestroyAnim()
    {
        anim.Play("mole_hide");
    }

    public void InitMole()
    {
        anim.Play("mole_show");
        SetVisible(true);
        _destroyReported = false;
    }

    public void OnHideAnimEnds(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Completion of mole_show is ignored; only the hide clip removes the mole.
        if (clip.name == "mole_hide")
        {
            MyFieldController.DestroyMole(Coords, true);
        }
    }

    /// <summary>
    /// Keeps IsVisible in step with whether the GameObject is active.
    /// </summary>
    public void SetVisible(bool visible)
    {
        IsVisible = visible;
        gameObject.SetActive(visible);
    }
}
