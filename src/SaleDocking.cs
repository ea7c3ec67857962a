/// <summary>
/// Where a sale offer was shown from.
/// </summary>
public enum SaleDocking
{
	AppStart,
	ClickInterface,
	EndGameToMap
}
