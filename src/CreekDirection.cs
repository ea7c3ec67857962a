/// <summary>
/// The way the water of a creek cell flows.
/// </summary>
public enum CreekDirection
{
    Up,
    Down,
    Left,
    Right
}
