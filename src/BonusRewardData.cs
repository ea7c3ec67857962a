/// <summary>
/// A number of boosters of one type given as a reward.
/// </summary>
public class BonusRewardData
{
	public BonusTypes Type;
	public int Count;

	public BonusRewardData(BonusTypes type, int count = 1)
	{
		Type = type;
		Count = count;
	}
}
