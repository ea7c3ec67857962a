/// <summary>
/// Tile colours. Every value has a tile type (Tile.ColorToTileType).
/// </summary>
public enum ColorType
{
    Red,
    Green,
    Blue,
    Yellow,
    Purple,
    Orange,
    White
}
