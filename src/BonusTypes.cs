/// <summary>
/// Boosters: plow (LineVertical), pitchfork (SingleTile) and tornado (Mixer).
/// </summary>
public enum BonusTypes
{
	LineVertical,
	SingleTile,
	Mixer
}
