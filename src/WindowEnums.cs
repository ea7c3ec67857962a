/// <summary>
/// Why the buy-lives window was opened.
/// </summary>
public enum BuyLivesReason
{
	Retry
}

/// <summary>
/// Where the booster shop was opened from.
/// </summary>
public enum BuyBonusReasons
{
	FromActionOnLaunch,
	FromActionOnLevel
}

/// <summary>
/// The end-moves window's answer: moves were bought and the level goes on, or the player gave up.
/// </summary>
public enum EndMovesWindowResut
{
	Continue,
	Loose
}

/// <summary>
/// Rewards the reward window shows that are not coins, boosters or unlimited time.
/// </summary>
public enum RewardWindowResults
{
	Fodder
}

public enum InviteWindowMode
{
	Invite
}

/// <summary>
/// Where the invite window was opened from, for its analytics.
/// </summary>
public enum InviteWindowAnalytics
{
	StartGame
}

public enum VKInviteWindowDocking
{
	ViralQuest,
	ViralQuestTutorial
}
