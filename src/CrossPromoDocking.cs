/// <summary>
/// Where a cross promotion was asked for; analytics turn it into the screen name.
/// </summary>
public enum CrossPromoDocking
{
    OpenAttemptStoreClick,
    BlockRetryLevel,
    NeedCoinsForAttempts,
    LoseGame,
    ExitGame,
    SeasonUnlock
}
