using System;
using UnityEngine;

/// <summary>
/// Refills all lives for coins through UserDataHolder, or says that the coins are too few, or
/// gives a life for a watched video. A logged-in player may also ask the friends who play for a
/// life, once a day. The callback runs when the window closes, whatever was chosen.
/// </summary>
public class BuyLivesWindow : BaseInfoWindow
{
	/// <summary>
	/// What UserDataHolder.RestoreLives takes for a full refill.
	/// </summary>
	private const int LIVES_PRICE = 300;

	public BaseBuyLiveButton BuyButton;

	public tk2dUIItem VideoButton;

	public TextMeshController Message;

	public TextMeshController Lives;

	public tk2dUIItem AskButton;

	private Action _callback;

	public void Init(BuyLivesReason reason, Action callback)
	{
		_callback = callback;
		Refresh();
	}

	private void Start()
	{
		Refresh();
	}

	private void Refresh()
	{
		Message.Text = string.Format(LangManager.GetText(LangElement.BuyLivesMessage), LIVES_PRICE);
		Message.Commit();
		BuyButton.Init(true);
		Lives.Text = UserDataHolder.GetLives().ToString();
		Lives.Commit();
		AskButton.gameObject.SetActive(AppController.GetInstance().SocialWorker.IsLogined() && ViralController.IsCanSendLiveRequest());
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		BuyButton.OnButtonPressed += OnBuyButtonPressed;
		VideoButton.OnClickUIItem += OnVideoButtonPressed;
		AskButton.OnClickUIItem += OnAskButtonPressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		BuyButton.OnButtonPressed -= OnBuyButtonPressed;
		VideoButton.OnClickUIItem -= OnVideoButtonPressed;
		AskButton.OnClickUIItem -= OnAskButtonPressed;
	}

	private void OnBuyButtonPressed()
	{
		if (UserDataHolder.CheckCoins(LIVES_PRICE))
		{
			UserDataHolder.RestoreLives();
			CloseWindow();
		}
		else
		{
			// The window stays, so the player can still close it.
			Message.Text = LangManager.GetText(LangElement.NotEnoughCoinsMessage);
			Message.Commit();
		}
	}

	/// <summary>
	/// The window closes once the ad has given the life.
	/// </summary>
	private void OnVideoButtonPressed(tk2dUIItem obj)
	{
		new GameObject("AdWindowController").AddComponent<AdWindowController>().Init(AdRewardResults.Lives, (results, finished) =>
		{
			if (finished)
			{
				CloseWindow();
			}
		});
	}

	private void OnAskButtonPressed(tk2dUIItem obj)
	{
		AskButton.gameObject.SetActive(false);
		AppController.GetInstance().SocialWorker.RequestAppFriends(LangElement.FreeAttemptsHeader, ViralController.ReportLiveRequestSended);
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		CloseWindow();
	}

	private void CloseWindow()
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback();
		}
	}
}
