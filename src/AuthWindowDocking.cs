/// <summary>
/// Why the sign-in window was opened.
/// </summary>
public enum AuthWindowDocking
{
	AppStart,
	PlayWithFriends,
	GetAttempts,
	GetMoves,
	JoinFriendsFromMap,
	ViralQuest,
	StartGame,
	WinGame,
	WinGameButton,
	TreasureWindow,
	ItemFound,
	Paywall,
	Other,
	TutorialAppTask
}
