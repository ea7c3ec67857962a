/*
 * Labels one day of the daily gift track with its day text and reward name.
 */
using UnityEngine;

public class EveryDayGiftNode : MonoBehaviour
{
	[SerializeField] private TextMeshController _dayTextMesh;
	[SerializeField] private TextMeshController _rewardTextMesh;

	public void Initalize(int day, bool selected)
	{
		_dayTextMesh.Text = GetDayText(day, selected);
		_dayTextMesh.Commit();
		_rewardTextMesh.Text = GetRewardName(day);
		_rewardTextMesh.Commit();
	}

	string GetDayText(int day, bool selected)
	{
		if (selected)
		{
			return LangManager.GetText(LangElement.daily_reward_today);
		}

		// Days are zero-based here and shown one-based: day 3 shows the day_names pattern with 4.
		return string.Format(LangManager.GetText(LangElement.day_names), (day + 1));
	}

	string GetRewardName(int day)
	{
		// Rewards exist for days 0 to 6, and any other day gives an empty name. Day 3, for
		// example, formats daily_bonus_coins with 80, while days 4 and 6 show a bonus's title
		// instead of an amount.
		switch (day)
		{
			case 0:
				return string.Format(LangManager.GetText(LangElement.daily_bonus_coins), 10);
			case 1:
				return string.Format(LangManager.GetText(LangElement.daily_bonus_coins), 20);
			case 2:
				return string.Format(LangManager.GetText(LangElement.daily_bonus_moves), 5);
			case 3:
				return string.Format(LangManager.GetText(LangElement.daily_bonus_coins), 80);
			case 4:
				return LangManager.GetText(LangElement.bonus_pitchfork_tooltip_title);
			case 5:
				return string.Format(LangManager.GetText(LangElement.daily_bonus_coins), 150);
			case 6:
				return LangManager.GetText(LangElement.bonus_plow_tooltip_title);
		}

		return string.Empty;
	}
}
