/// <summary>
/// Languages of the game. Column j of the languages file holds the texts of (LangType)j; column 0
/// is the element name, so the values start at 1.
/// </summary>
public enum LangType
{
	RU = 1,
	EN,
	DE,
	ES,
	FR,
	PT,
	JA,
	IT,
	AR,
	KR,
	TR
}
