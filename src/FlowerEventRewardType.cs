/// <summary>
/// A flower event checkpoint reward, as FlowerEventCheckpointInfo reads it from the "name" key.
/// </summary>
public enum FlowerEventRewardType
{
    Coins,
    Pitchfork,
    Plow,
    Tornado,
    UnlimMinutes
}
