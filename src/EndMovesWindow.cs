using System;
using UnityEngine;

/// <summary>
/// Shown when the moves run out: buy more moves for coins (the coins are taken here) and go on,
/// or watch a video for moves, or give up. A logged-in player may also ask the friends who play
/// for moves, once a level. The callback gets Continue after a purchase and Loose when the player
/// gives up.
/// </summary>
public class EndMovesWindow : BaseInfoWindow
{
	public tk2dUIItem BuyButton;

	public tk2dUIItem VideoButton;

	public TextMeshController Message;

	public TextMeshController Price;

	public tk2dUIItem AskButton;

	private int _stepsPrice;

	private Action<EndMovesWindowResut> _callback;

	public void Init(LooseReason reason, int stepsPrice, int stepsCount, int purchaseCount, Action<EndMovesWindowResut> callback)
	{
		_stepsPrice = stepsPrice;
		_callback = callback;
		switch (reason)
		{
			case LooseReason.Steps:
				Message.Text = string.Format(LangManager.GetText(LangElement.EndMovesMessage), stepsCount, stepsPrice);
				break;
		}
		Message.Commit();
		Price.Text = stepsPrice.ToString();
		Price.Commit();
		AskButton.gameObject.SetActive(AppController.GetInstance().SocialWorker.IsLogined() && ViralController.IsCanSendStepsRequest());
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		BuyButton.OnClickUIItem += OnBuyButtonPressed;
		VideoButton.OnClickUIItem += OnVideoButtonPressed;
		AskButton.OnClickUIItem += OnAskButtonPressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		BuyButton.OnClickUIItem -= OnBuyButtonPressed;
		VideoButton.OnClickUIItem -= OnVideoButtonPressed;
		AskButton.OnClickUIItem -= OnAskButtonPressed;
	}

	private void OnBuyButtonPressed(tk2dUIItem obj)
	{
		if (UserDataHolder.CheckCoins(_stepsPrice))
		{
			UserDataHolder.BuyMoves(_stepsPrice);
			CloseWindow(EndMovesWindowResut.Continue);
		}
		else
		{
			// The window stays, so the player can still give up.
			UserDataHolder.UpdatePlayerAnalyticsFailedBuyMoves();
			Message.Text = LangManager.GetText(LangElement.NotEnoughCoinsMessage);
			Message.Commit();
		}
	}

	/// <summary>
	/// The ad gives its moves to the level, which goes on; the window then closes.
	/// </summary>
	private void OnVideoButtonPressed(tk2dUIItem obj)
	{
		new GameObject("AdWindowController").AddComponent<AdWindowController>().Init(AdRewardResults.Moves, (results, finished) =>
		{
			if (finished)
			{
				OnWindowClose();
			}
		});
	}

	private void OnAskButtonPressed(tk2dUIItem obj)
	{
		AskButton.gameObject.SetActive(false);
		AppController.GetInstance().SocialWorker.RequestAppFriends(LangElement.FreeMovesHeader, ViralController.ReportStepsRequestSended);
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		CloseWindow(EndMovesWindowResut.Loose);
	}

	private void CloseWindow(EndMovesWindowResut result)
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback(result);
		}
	}
}
