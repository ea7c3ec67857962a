/*
 * Fills the reward window from a RewardData through Init, or from a fixed result through
 * RewardInit, and closes it on the OK or close button. Init hides the fodder sprite and then shows
 * one view: the booster node for a bonus reward, otherwise the reward item with unlimited time or
 * with coins. RewardInit hides both the reward item and the booster node, and shows the fodder
 * sprite only for the Fodder result. The callback either method stores runs right after
 * OnWindowClose.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows what the player was given: coins, unlimited lives, boosters or the season fodder. The
/// callback runs when the window closes.
/// </summary>
public class RewardWindow : BaseInfoWindow
{
	public TextMeshController Header;

	public TextMeshController Message;

	public tk2dUIItem OkButton;

	[SerializeField]
	private RewardItem _rewardItem;

	[SerializeField]
	private BonusRewardNode _bonusNode;

	[SerializeField]
	private tk2dSprite _fodderSprite;

	private Action _callback;

	public void Init(RewardData data, Action callback)
	{
		_callback = callback;
		SetHeader();
		_fodderSprite.gameObject.SetActive(false);
		if (data.IsBonus)
		{
			_rewardItem.gameObject.SetActive(false);
			_bonusNode.Show(data.Bonuses);
			SetMessage(string.Empty);
		}
		else if (data.IsUnlim)
		{
			_bonusNode.Hide();
			_rewardItem.SetUnlim(data.Time);
			// Splits Time seconds into whole hours and leftover minutes, two digits each; 5400
			// gives "01" and "30".
			SetMessage(string.Format(LangManager.GetText(LangElement.hours_minutes_time_format), (data.Time / 3600).ToString("D2"), (data.Time % 3600 / 60).ToString("D2")));
		}
		else
		{
			_bonusNode.Hide();
			_rewardItem.SetCoins(data.Coins);
			SetMessage(string.Format(LangManager.GetText(LangElement.PurchaseSuccessMessage), data.Coins + " " + LangManager.GetText(LangElement.COINS)));
		}
	}

	public void RewardInit(RewardWindowResults result, Action callback)
	{
		_callback = callback;
		SetHeader();
		_rewardItem.gameObject.SetActive(false);
		_bonusNode.Hide();
		switch (result)
		{
			case RewardWindowResults.Fodder:
				_fodderSprite.gameObject.SetActive(true);
				_fodderSprite.SetSprite("fodder");
				break;
		}
		SetMessage(string.Empty);
	}

	private void SetHeader()
	{
		Header.Text = LangManager.GetText(LangElement.information_dialog_title);
		Header.Commit();
	}

	private void SetMessage(string text)
	{
		Message.Text = text;
		Message.Commit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The OK button uses the close handler, so it closes the window and runs the callback too.
		OkButton.OnClickUIItem += OnButtonClosePressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		OkButton.OnClickUIItem -= OnButtonClosePressed;
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback();
		}
	}
}
