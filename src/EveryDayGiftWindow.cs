using UnityEngine;

/// <summary>
/// The daily gift: the seven days of the gift cycle with today's marked, and a take button that
/// gives today's gift and shows it as the other rewards are shown.
/// </summary>
public class EveryDayGiftWindow : BaseWindow
{
	public EveryDayGiftNode[] Nodes;

	public tk2dUIItem TakeButton;

	private int _today;

	public void Init(int today)
	{
		_today = today;
		for (int i = 0; i < Nodes.Length; i++)
		{
			Nodes[i].Initalize(i, i == today);
		}
	}

	private void OnEnable()
	{
		TakeButton.OnClickUIItem += OnTakeButtonPressed;
	}

	private void OnDisable()
	{
		TakeButton.OnClickUIItem -= OnTakeButtonPressed;
	}

	/// <summary>
	/// The moves of day 2 have no reward window: they are handed out in the next level.
	/// </summary>
	private void OnTakeButtonPressed(tk2dUIItem obj)
	{
		RewardData reward = UserDataHolder.ConsumeEveryDayGift(_today);
		OnWindowClose();
		if (reward != null)
		{
			_windowsController.ShowWindow<RewardWindow>(WindowType.Reward).Init(reward, null);
		}
	}
}
