/// <summary>
/// A board item that a bee can land on or fly away from.
/// </summary>
public interface IBeeAvailable
{
    bool IsOnBee();
    bool CanBeTargetForBee(Data.Seasons.BeeInfo beeInfo);
    bool CanBeeFlyAway();
    void SetBeeState(bool isOnBee);
}
