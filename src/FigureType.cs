/// <summary>
/// The super mark a tile carries after a long chain: Simple is none.
/// </summary>
public enum FigureType
{
    Simple,
    LongHorizontal,
    LongVertical,
    Cross,
    SuperLong
}
