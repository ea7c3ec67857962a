using System.Collections.Generic;

/// <summary>
/// One reward: boosters (IsBonus with Bonuses), coins, or unlimited lives for Time seconds.
/// UserDataHolder.Award grants it; the reward windows show it.
/// </summary>
public class RewardData
{
	public bool IsBonus;
	public List<BonusRewardData> Bonuses;
	public int Coins;
	public bool IsUnlim;
	public int Time;

	public RewardData(int coins) : this(coins, false)
	{
	}

	/// <summary>
	/// With isUnlim the value is the unlimited time in seconds, otherwise it is coins.
	/// </summary>
	public RewardData(int value, bool isUnlim)
	{
		Bonuses = new List<BonusRewardData>();
		if (isUnlim)
		{
			IsUnlim = true;
			Time = value;
		}
		else
		{
			Coins = value;
		}
	}

	public RewardData(List<BonusRewardData> bonuses)
	{
		IsBonus = true;
		Bonuses = bonuses;
	}

	/// <summary>
	/// The boosters of a package; the coins and unlimited time of the starter and sale packs are
	/// shown as rewards of their own.
	/// </summary>
	public RewardData(BonusPackageType type) : this(GetPackageBonuses(type))
	{
	}

	private static List<BonusRewardData> GetPackageBonuses(BonusPackageType type)
	{
		switch (type)
		{
			case BonusPackageType.Package1:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 5), new BonusRewardData(BonusTypes.LineVertical, 5) };
			case BonusPackageType.Package2:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 6), new BonusRewardData(BonusTypes.Mixer, 6) };
			case BonusPackageType.Package3:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.Mixer, 7), new BonusRewardData(BonusTypes.LineVertical, 7) };
			case BonusPackageType.NewbiePack:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 3), new BonusRewardData(BonusTypes.Mixer, 3), new BonusRewardData(BonusTypes.LineVertical, 3) };
			case BonusPackageType.SalePack1:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 2), new BonusRewardData(BonusTypes.LineVertical, 2) };
			case BonusPackageType.SalePack2:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 3), new BonusRewardData(BonusTypes.LineVertical, 3), new BonusRewardData(BonusTypes.Mixer, 1) };
			case BonusPackageType.SalePack3:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 5), new BonusRewardData(BonusTypes.LineVertical, 5) };
			case BonusPackageType.SalePack4:
				return new List<BonusRewardData> { new BonusRewardData(BonusTypes.SingleTile, 10), new BonusRewardData(BonusTypes.Mixer, 5), new BonusRewardData(BonusTypes.LineVertical, 10) };
		}

		return new List<BonusRewardData>();
	}
}
