/// <summary>
/// The frame of an entry in the friends top.
/// </summary>
public enum EllavexPlayersVariants
{
    Default,
    Gold,
    Silver,
    Bronze,
    Player
}
