/// <summary>
/// A board item that sand can cover and spread onto.
/// </summary>
public interface ISpreadable
{
    bool IsOnSpread();
    void SetSpreadState(bool enabled);
    bool CanBeTargetForSpread(Data.Seasons.SpreadInfo spreadInfo);
}
