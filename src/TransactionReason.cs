/// <summary>
/// Why the player went to buy coins; names the label of the transaction analytics events.
/// </summary>
public enum TransactionReason
{
	Item,
	Lives,
	Moves,
	Season,
	Simple,
	Action,
	NovicePack,
	SalePack1,
	SalePack2,
	SalePack3,
	SalePack4,
	UnlimitedMap,
	UnlimitedRetry,
	UnlimitedStore,
	Moves5,
	BribeExplosive,
	BribeSnail,
	SeasonFodder
}
