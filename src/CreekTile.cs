/// <summary>
/// The shape of a creek cell: straight, or a corner joining the two named sides.
/// </summary>
public enum CreekTile
{
    Horizontal,
    Vertical,
    UpLeft,
    UpRight,
    DownLeft,
    DownRight
}
