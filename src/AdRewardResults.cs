/// <summary>
/// What a watched ad gives.
/// </summary>
public enum AdRewardResults
{
    Coins,
    Lives,
    Moves,
    Supertile
}
