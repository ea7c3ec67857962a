/*
 * Shows a chest for one checkpoint and flies its rewards out of it. Init picks the chest skin,
 * freezes the chest animation, fills the reward nodes and hides them. The open button restarts the
 * chest and animates the filled nodes out; once the first node's sequence ends, the get-reward
 * button appears, and pressing it closes the window.
 */
using DG.Tweening;
using FlowerEvent;
using Spine.Unity;
using UnityEngine;

namespace FlowerEvent
{
	public class FlowerEventRewardWindow : BaseWindow
	{
		public Spine.Unity.SkeletonAnimation chestAnimation;
		public tk2dUIItem openChestButton;
		public tk2dUIItem getRewardButton;
		public FlowerEventRewardNode[] rewardNodes;

		private int _rewardsCount = 0;

		private const string BLUE_CHEST_KEY = "ChestBlue";
		private const string GREEN_CHEST_KEY = "ChestGreen";
		private const string RED_CHEST_KEY = "ChestRed";
		private const string ANIMATION_KEY = "animation";

		public Vector3 startPoint;
		public Vector3[] endPoints;
		public float[] maxHeight;
		public float delay;
		public float animationDuration;
		public float upMoveDuration;

		public void Init(int checkpointIndex)
		{
			// Indexes other than 0 to 2 keep the skin already set on chestAnimation.
			switch (checkpointIndex)
			{
				case 0:
					chestAnimation.initialSkinName = BLUE_CHEST_KEY;
					break;
				case 1:
					chestAnimation.initialSkinName = GREEN_CHEST_KEY;
					break;
				case 2:
					chestAnimation.initialSkinName = RED_CHEST_KEY;
					break;
			}
			chestAnimation.loop = false;
			// timeScale 0 holds the chest on its first frame until the open button sets it to 1.
			chestAnimation.timeScale = 0;
			chestAnimation.Initialize(true);
			chestAnimation.AnimationName = ANIMATION_KEY;

            int index = 0;
			var checkpoint = FlowerEventController.Instance.GetCheckpointsInfo()[checkpointIndex];
		    // Unlimited time is placed first so it always takes node 0. The other rewards follow
		    // in dictionary order, so rewardNodes needs at least as many entries as there are
		    // rewards.
		    if (checkpoint.rewards.ContainsKey(FlowerEventRewardType.UnlimMinutes))
		    {
                rewardNodes[index].UpdateGUI(FlowerEventRewardType.UnlimMinutes, checkpoint.rewards[FlowerEventRewardType.UnlimMinutes]);
                index++;
            }

			foreach (var reward in checkpoint.rewards)
		    {
		        if (reward.Key == FlowerEventRewardType.UnlimMinutes)
		        {
                    continue;
		        }
                rewardNodes[index].UpdateGUI(reward.Key, reward.Value);
                index++;
			}
            _rewardsCount = index;

            foreach (var node in rewardNodes)
			{
				node.gameObject.SetActive(false);
			}
		}

		private void OnEnable()
		{
			openChestButton.OnClick += OnOpenChestButtonClick;
			getRewardButton.OnClick += OnGetRewardButtonClick;
		}

		private void OnDisable()
		{
			openChestButton.OnClick -= OnOpenChestButtonClick;
			getRewardButton.OnClick -= OnGetRewardButtonClick;
		}

		private void OnOpenChestButtonClick()
		{
			chestAnimation.timeScale = 1;
		    var nodes = new FlowerEventRewardNode[_rewardsCount];
		    for (int i = 0; i < _rewardsCount; i++)
		    {
		        nodes[i] = rewardNodes[i];
		    }
            openChestButton.gameObject.SetActive(false);
			StartRewardAnimation(nodes);
		}

		private void OnGetRewardButtonClick()
		{
			OnWindowClose();
		}

		/// <summary>
		/// Layout slots are grouped by reward count: 2 rewards use endPoints and maxHeight 0 to 1,
		/// 3 rewards use 2 to 4, and 4 rewards use 5 to 8. Any other count keeps the zero-filled
		/// arrays from above.
		/// </summary>
		private void StartRewardAnimation(FlowerEventRewardNode[] nodes)
		{
			var endPoints = new Vector3[nodes.Length];
			var maxHeight = new float[nodes.Length];
			switch (nodes.Length)
			{
				case 2:
					endPoints = new [] {this.endPoints[0], this.endPoints[1]};
					maxHeight = new [] { this.maxHeight[0], this.maxHeight[1] };
					break;
				case 3:
					endPoints = new [] { this.endPoints[2], this.endPoints[3], this.endPoints[4] };
					maxHeight = new [] { this.maxHeight[2], this.maxHeight[3], this.maxHeight[4] };
					break;
				case 4:
					endPoints = new [] { this.endPoints[5], this.endPoints[6], this.endPoints[7], this.endPoints[8] };
					maxHeight = new [] { this.maxHeight[5], this.maxHeight[6], this.maxHeight[7], this.maxHeight[8] };
					break;
			}
			for (var i = 0; i < nodes.Length; i++)
			{
				nodes[i].gameObject.SetActive(true);
				nodes[i].transform.localPosition = startPoint;
				nodes[i].transform.localScale = new Vector3(0,0,1);
				var seq = DOTween.Sequence();
				// The vertical move rises to maxHeight, then falls to the target y in the
				// remaining time, while x and scale tween over the full duration. All of them
				// start after the same delay.
				seq.Append(nodes[i].transform.DOLocalMoveY(maxHeight[i], upMoveDuration).SetEase(Ease.OutSine));
				seq.Append(nodes[i].transform.DOLocalMoveY(endPoints[i].y, animationDuration - upMoveDuration).SetEase(Ease.InSine));
				seq.PrependInterval(delay);
				nodes[i].transform.DOLocalMoveX(endPoints[i].x, animationDuration).SetEase(Ease.OutSine).SetDelay(delay);
				nodes[i].transform.DOScale(1, animationDuration).SetEase(Ease.OutCubic).SetDelay(delay);
				// Every node shares the same timing, so the first node's finish stands for all of
				// them.
				if (i == 0)
				{
					seq.AppendCallback(OnAnimationFinished);
				}
			}
		}

		private void OnAnimationFinished()
		{
			getRewardButton.gameObject.SetActive(true);
		}
	}
}
