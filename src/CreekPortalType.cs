/// <summary>
/// A creek cell's portal role: none, or the In or Out end.
/// </summary>
public enum CreekPortalType
{
    None,
    In,
    Out
}
