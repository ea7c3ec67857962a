/*
 * Represents a multi-cell crop whose CropType selects both its sprite and its footprint. GetCoords
 * turns the matching static pattern into absolute grid cells once and caches them until SetType
 * clears the list. Damage takes effect once per crop. After a short wait it plays the harvest
 * sound, reports to the task controller, notifies the TilesDestroyer and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crop : BaseItem
{
    private CropType _cropType;
    private TilesDestroyer _tilesDestroyer;
    /// <summary>
    /// Set on the first damage and never cleared, so later hits on the same crop are ignored while
    /// its coroutine finishes.
    /// </summary>
    private bool _inDamage;
    private List<ItemCoords> _coordsList = new List<ItemCoords>();

    public CropType CropType { get { return _cropType; } }

    protected override void RefreshGraphics()
    {
        switch (CropType)
        {
            case CropType.Beet2x2:
                MainSprite.SetSprite("Crop_Beet2x2");
                break;
            case CropType.Carrot2x3:
                MainSprite.SetSprite("Crop_Carrot2x3");
                break;
            case CropType.Carrot3x2:
                MainSprite.SetSprite("Crop_Carrot3x2");
                break;
        }
    }

    public void SetType(CropType cropType)
    {
        _cropType = cropType;
        // The cached footprint depends on the type, so it is dropped here and rebuilt on the next
        // GetCoords call.
        _coordsList.Clear();

        RefreshGraphics();
    }
    public bool UnderBlockade()
    {
        return MyFieldController.CropIsLocked(this);
    }

    public override void Damage(TilesDestroyer tilesDestroyer)
    {
        if (_inDamage)
        { return; }

        _inDamage = true;
        StartCoroutine(PlayAnimation(tilesDestroyer, true));
    }

    /// <summary>
    /// The 0.1 s wait comes before any effect. isDestroy is passed on to the destroyer and also
    /// decides whether the object is destroyed.
    /// </summary>
    IEnumerator PlayAnimation(TilesDestroyer tilesDestroyer, bool isDestroy)
    {
        yield return new WaitForSeconds(0.1f);
    
        SoundManager.PlaySound(SoundType.CropHarvest);
        MyFieldController.TaskController.ReportCropDestroyed(this);

        tilesDestroyer.OnSingleTileDamaged(this, isDestroy);
        
        if (isDestroy)
        {
            Object.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Example: a Carrot2x3 at (4, 5) yields (4, 5), (5, 5), (4, 6), (5, 6), (4, 7), (5, 7). Later
    /// calls return that same list even if Coords changes, until SetType clears it.
    /// </summary>
    public IEnumerable<ItemCoords> GetCoords()
    {
        if (_coordsList.Count > 0)
        { return _coordsList; }

        var patern = GetCoordsPattern();
        foreach (var paternItem in patern)
        {
            _coordsList.Add(new ItemCoords(Coords.I + paternItem.I, Coords.J + paternItem.J));
        }

        return _coordsList;
    }

    static readonly ItemCoords[] _coordsPattern2x2 = new ItemCoords[]
    {
        new ItemCoords(0, 0),
        new ItemCoords(1, 0),
        new ItemCoords(0, 1),
        new ItemCoords(1, 1)
    };

    static readonly ItemCoords[] _coordsPattern2x3 = new ItemCoords[]
    {
        new ItemCoords(0, 0),
        new ItemCoords(1, 0),
        new ItemCoords(0, 1),
        new ItemCoords(1, 1),
        new ItemCoords(0, 2),
        new ItemCoords(1, 2)
    };

    static readonly ItemCoords[] _coordsPattern3x2 = new ItemCoords[]
    {
        new ItemCoords(0, 0),
        new ItemCoords(1, 0),
        new ItemCoords(2, 0),
        new ItemCoords(0, 1),
        new ItemCoords(1, 1),
        new ItemCoords(2, 1)
    };

    /// <summary>
    /// Returns null for any CropType not listed here.
    /// </summary>
    ItemCoords[] GetCoordsPattern()
    {
        switch (CropType)
        {
            case CropType.Beet2x2:
                return _coordsPattern2x2;
            case CropType.Carrot3x2:
                return _coordsPattern3x2;
            case CropType.Carrot2x3:
                return _coordsPattern2x3;
        }
        return null;
    }
}
