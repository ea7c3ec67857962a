/*
 * Parses one checkpoint from JSON into a level and a reward-to-amount map, and writes it back with
 * the same keys. Unknown reward names are logged and skipped, and repeated names are summed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlowerEventCheckpointInfo
{
	public int level;
	public Dictionary<FlowerEventRewardType, int> rewards;

	private const string COINS_REWARD_KEY = "coins";
	private const string PITCHFORK_REWARD_KEY = "pitchfork";
	private const string PLOW_REWARD_KEY = "plow";
	private const string TORNADO_REWARD_KEY = "tornado";
	private const string MOVES_REWARD_KEY = "moves";
	private const string UNLIM_MINUTES_REWARD_KEY = "unlim_lives_minutes";

	private const string REWARD_TYPE_KEY = "name";
	private const string REWARD_AMOUNT_KEY = "count";
    private const string REWARDS_KEY = "rewards";

    private const string SEASON_KEY = "season";
	private const string LEVEL_KEY = "level";
    private const string IS_REWARD_TAKEN = "isRewardTaken";
    private const string WAIT_TO_TAKE_REWARD = "waitToTakeReward";

    public FlowerEventCheckpointInfo()
	{
		rewards = new Dictionary<FlowerEventRewardType, int>();
	}

    /// <summary>
    /// Example: entries coins 50, coins 100 and plow 1 become Coins 150 and Plow 1. An entry named
    /// "moves" is not mapped by GetRewardType, so it is logged and dropped.
    /// </summary>
    public FlowerEventCheckpointInfo(JsonObject.JSON json)
	{
		level = json.ToInt(LEVEL_KEY);
		rewards = new Dictionary<FlowerEventRewardType, int>();

		var rewardsJson = json.ToArray<JsonObject.JSON>(REWARDS_KEY);
		foreach (var reward in rewardsJson)
		{
			var rewardKey = reward.ToString(REWARD_TYPE_KEY);
			// Each reward is parsed on its own, so one unknown name does not stop the rest of the
			// list.
			try
			{
				var rewardType = GetRewardType(rewardKey);
				if (!rewards.ContainsKey(rewardType))
				{
					rewards.Add(rewardType, reward.ToInt(REWARD_AMOUNT_KEY));
				}
				else
				{
					rewards[rewardType] += reward.ToInt(REWARD_AMOUNT_KEY);
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	private FlowerEventRewardType GetRewardType(string key)
	{
		switch (key)
		{
			case COINS_REWARD_KEY:
				return FlowerEventRewardType.Coins;
			case PITCHFORK_REWARD_KEY:
				return FlowerEventRewardType.Pitchfork;
			case PLOW_REWARD_KEY:
				return FlowerEventRewardType.Plow;
			case TORNADO_REWARD_KEY:
				return FlowerEventRewardType.Tornado;
			case UNLIM_MINUTES_REWARD_KEY:
				return FlowerEventRewardType.UnlimMinutes;
			default:
				throw new Exception("Incorrect Chest reward type key: " + key);
		}
	}

	private string GetRewardKey(FlowerEventRewardType type)
	{
		switch (type)
		{
			case FlowerEventRewardType.Coins:
				return COINS_REWARD_KEY;
			case FlowerEventRewardType.Pitchfork:
				return PITCHFORK_REWARD_KEY;
			case FlowerEventRewardType.Plow:
				return PLOW_REWARD_KEY;
			case FlowerEventRewardType.Tornado:
				return TORNADO_REWARD_KEY;
            case FlowerEventRewardType.UnlimMinutes:
				return UNLIM_MINUTES_REWARD_KEY;
			default:
				throw new Exception("Unexpected ChestRewardType: " + type);
		}
	}

	/// <summary>
	/// If a reward type has no key, its array slot stays an empty JSON object and the remaining
	/// rewards are still written.
	/// </summary>
	public JsonObject.JSON ToJsonObject()
	{
		var json = new JsonObject.JSON();
		json.fields.Add(LEVEL_KEY, level);
		var rewardsJson = new JsonObject.JSON[rewards.Count];
		var i = 0;
		foreach (var reward in rewards)
		{
			rewardsJson[i] = new JsonObject.JSON();
			try
			{
				rewardsJson[i].fields.Add(REWARD_TYPE_KEY, GetRewardKey(reward.Key));
				rewardsJson[i].fields.Add(REWARD_AMOUNT_KEY, reward.Value);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			i++;
		}
		json.fields.Add(REWARDS_KEY, rewardsJson);
		return json;
	}
}
