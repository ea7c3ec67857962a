/// <summary>
/// Booster packages: the three shop packages and the boosters of the starter and sale packs.
/// </summary>
public enum BonusPackageType
{
	Package1,
	Package2,
	Package3,
	NewbiePack,
	SalePack1,
	SalePack2,
	SalePack3,
	SalePack4
}
