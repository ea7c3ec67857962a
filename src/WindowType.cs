/// <summary>
/// The windows that WindowsController.ShowWindow opens. Treasure is only asked whether it is open.
/// </summary>
public enum WindowType
{
	Action,
	Auth,
	BuyBonus,
	BuyLives,
	CrossPromo,
	EndMoves,
	EveryDayGift,
	FlowerEventBriefing,
	FlowerEventReward,
	GameChangesInfo,
	Info,
	InviteFriends,
	LevelExit,
	LooseLevel,
	QuestTutorial,
	Rate,
	Reward,
	Settings,
	Treasure,
	VkInvite,
	WinLevel
}
