/*
 * Shows one reward's icon, with a count label only for coins and for unlimited time, which is
 * given in minutes and shown in whole hours.
 */
using UnityEngine;

namespace FlowerEvent
{
	public class FlowerEventRewardNode : MonoBehaviour
	{
		private const string UNLIM_REWARD_KEY = "reward_unlim";
		private const string PITCHFORK_REWARD_KEY = "reward_pitchfork";
		private const string PLOW_REWARD_KEY = "reward_plow";
		private const string TORNADO_REWARD_KEY = "reward_tornado";
		private const string COINS_REWARD_KEY = "reward_coins";

        [SerializeField] private tk2dSprite _sprite;
		[SerializeField] private TextMeshController _countText;

		public void UpdateGUI(FlowerEventRewardType rewardType, int count)
		{
			switch (rewardType)
			{
				case FlowerEventRewardType.UnlimMinutes:
					_sprite.SetSprite(UNLIM_REWARD_KEY);
					_countText.gameObject.SetActive(true);
					// Integer division drops leftover minutes. Example: 90 gives 1 and 30 gives 0.
					var hoursCount = count / 60;
					_countText.Text = string.Format("{0} {1}", hoursCount, 
						FlowerEventGUIController.GetCorrectCounterString(hoursCount, LangElement.hours_splitted));
					_countText.Commit();
					break;
				case FlowerEventRewardType.Pitchfork:
					_sprite.SetSprite(PITCHFORK_REWARD_KEY);
					_countText.gameObject.SetActive(false);
					break;
				case FlowerEventRewardType.Plow:
					_sprite.SetSprite(PLOW_REWARD_KEY);
					_countText.gameObject.SetActive(false);
					break;
				case FlowerEventRewardType.Tornado:
					_sprite.SetSprite(TORNADO_REWARD_KEY);
					_countText.gameObject.SetActive(false);
					break;
				case FlowerEventRewardType.Coins:
					_sprite.SetSprite(COINS_REWARD_KEY);
					_countText.gameObject.SetActive(true);
					_countText.Text = count.ToString();
					_countText.Commit();
					break;
			}
		}
	}
}
