/*
 * Sets one reward cell's icon and counter text for coins, unlimited time or a bonus.
 */
using UnityEngine;

public class RewardItem : MonoBehaviour
{
	[SerializeField] private tk2dSprite _icon;
	[SerializeField] private TextMeshController _counter;

	public void SetCoins(int coins)
	{
		_icon.SetSprite("Gold");
		// Coins read as "+50" and bonuses as "x3"; the unlimited variant clears the counter, so
		// only its icon shows.
		_counter.Text = string.Format("+{0}", coins);
		_counter.Commit();
	}

	public void SetUnlim(int unlim)
	{
		_icon.SetSprite("Unlim_big");
		_counter.Text = string.Empty;
		_counter.Commit();
	}

	public void SetBonus(BonusTypes type, int count)
	{
		_icon.SetSprite(GetSpriteName(type));
		_counter.Text = string.Format("x{0}", count);
		_counter.Commit();
	}

	string GetSpriteName(BonusTypes type)
	{
		switch (type)
		{
			case BonusTypes.SingleTile:
				return "gameview_buster_hayfork";
			case BonusTypes.LineVertical:
				return "gameview_buster_plow";
			case BonusTypes.Mixer:
				return "gameview_buster_tornado";
		}

		// A bonus type that has no sprite here yields an empty sprite name.
		return string.Empty;
	}
}
