/*
 * A moving field item that chooses a tile to act on and tells the field controller when its move
 * finishes. SetData must run before GetRandomTile, because selection reads the stored data.
 * Selection either picks uniformly, or prefers chosen super-tile kinds and then draws a colour by
 * weight. CanJump is a static filter that rejects tiles blocked by layers, creatures or field
 * features.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using Data.Seasons;

public class Twister : MovingItem
{
	TwisterValue _data;
	ItemCoords _targetCoords;

	public Twister()
	{
	}

	public void SetData(TwisterValue data)
	{
		_data = data;
	}

	public void SetTargetCoords(ItemCoords value)
	{
		_targetCoords = value;
	}
	
	public static bool CanJump(BaseItem mainItem)
	{
		// Items that are not tiles can never jump.
		Tile tileToMove = mainItem as Tile;
		if (tileToMove == null)
		{
			return false;
		}
		else
		{
			// The tile qualifies only when every one of these checks is false.
			return !(tileToMove.IsHaveUpperLayer() || tileToMove.IsInUpperBlock() || tileToMove.IsUpperLocked()
						|| tileToMove.IsOnSpread() || tileToMove.IsExplosive() || tileToMove.IsOnLocust()
						|| tileToMove.IsOnNet() || tileToMove.IsOnRoot() || tileToMove.IsOnCocoon()
						|| tileToMove.IsTileSnail() || tileToMove.MyFieldController.IsNearSheep(tileToMove.Coords)
						|| tileToMove.IsOnBee() || tileToMove.IsTileRabbit()
						|| tileToMove.MyFieldController.IsSnailLair(tileToMove.Coords)
						|| tileToMove.MyFieldController.IsRabbitLair(tileToMove.Coords)
						|| tileToMove.MyFieldController.IsCreek(tileToMove.Coords)
						|| tileToMove.MyFieldController.IsOnCrop(tileToMove.Coords)
						|| tileToMove.MyFieldController.IsOnBeds(tileToMove.Coords));
		}
	}

	public BaseItem GetRandomTile(List<BaseItem> availableItems)
	{
		// With inactive data the pick is uniform, so the list must not be empty.
		if (!_data.active)
            return availableItems[Random.Range(0, availableItems.Count)];

        List<BaseItem> superTiles = null;

        if (_data.isSuperTileAvailable)
        {
            superTiles = new List<BaseItem>();
            // It starts empty, so the Count checks below still work when superlong priority is
            // off.
            List<BaseItem> superLongTiles = new List<BaseItem>();

            if (_data.isSuperlongPriority)
                superLongTiles = availableItems.FindAll(x => x is Tile && (x as Tile).GetSuperType() == FigureType.SuperLong);
            
            // There is a 20% chance to return a superlong tile at once. Otherwise superlongs are
            // used only if no horizontal, vertical or cross tiles were collected.
            if (superLongTiles.Count > 0 && Random.Range(0f, 1f) <= 0.2f)
                return superLongTiles[Random.Range(0, superLongTiles.Count)];
            
            if (_data.isHorizontalPriority)
                superTiles.AddRange(availableItems.FindAll(x => x is Tile && (x as Tile).GetSuperType() == FigureType.LongHorizontal));
                
            if (_data.isVerticalPriority)
                superTiles.AddRange(availableItems.FindAll(x => x is Tile && (x as Tile).GetSuperType() == FigureType.LongVertical));

            if (_data.isCrossPriority)
                superTiles.AddRange(availableItems.FindAll(x => x is Tile && (x as Tile).GetSuperType() == FigureType.Cross));

            if (superTiles.Count > 0)
                return GetWeightedRandomTile(superTiles);       

            if (superLongTiles.Count > 0)
                return superLongTiles[Random.Range(0, superLongTiles.Count)];
        }

        return GetWeightedRandomTile(availableItems);
	}

    BaseItem GetWeightedRandomTile(List<BaseItem> availableItems)
    {
        // Only colours that some item has get a weight. For example, items of just two colours
        // give two entries, so an absent colour is never drawn.
        Dictionary<ColorType, float> weights = new Dictionary<ColorType, float>();

        ColorType[] colors = (ColorType[])System.Enum.GetValues(typeof(ColorType));

        for (int i = 0; i < colors.Length; i++)
        {
            ColorType color = colors[i];
            
            if (availableItems.Exists(x => x.Type == Tile.ColorToTileType(color)))
                weights.Add(color, _data.ColorWeights[color]);
        }

        // Returns null when no item matches the tile type of any colour.
        if (weights.Count == 0)
            return null;

        WeightedRandom<ColorType> randomColor = new WeightedRandom<ColorType>(weights);
        
        ColorType currentColor = randomColor.GetRandom();

        // After the colour is drawn by weight, one tile of that colour is chosen uniformly.
        List<BaseItem> availableTilesWithColor = availableItems.FindAll(x => x.Type == Tile.ColorToTileType(currentColor));

        return availableTilesWithColor[Random.Range(0, availableTilesWithColor.Count)];
    }

    protected override void OnMoveFinished()
    {
        // The controller is notified before the base move-finished handling runs.
        MyFieldController.OnTwisterMoveFinished(this);
        
        base.OnMoveFinished();
    }
}
