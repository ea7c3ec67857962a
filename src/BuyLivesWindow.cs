using System;
using UnityEngine;

/// <summary>
/// Refills all lives for coins through UserDataHolder, or says that the coins are too few. A
/// logged-in player may also ask the friends who play for a life, once a day. The callback runs
/// when the window closes, whatever was chosen.
/// </summary>
public class BuyLivesWindow : BaseInfoWindow
{
	/// <summary>
	/// What UserDataHolder.RestoreLives takes for a full refill.
	/// </summary>
	private const int LIVES_PRICE = 300;

	public tk2dUIItem BuyButton;

	public TextMeshController Message;

	public TextMeshController Price;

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
		Price.Text = LIVES_PRICE.ToString();
		Price.Commit();
		Lives.Text = UserDataHolder.GetLives().ToString();
		Lives.Commit();
		AskButton.gameObject.SetActive(AppController.GetInstance().SocialWorker.IsLogined() && ViralController.IsCanSendLiveRequest());
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		BuyButton.OnClickUIItem += OnBuyButtonPressed;
		AskButton.OnClickUIItem += OnAskButtonPressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		BuyButton.OnClickUIItem -= OnBuyButtonPressed;
		AskButton.OnClickUIItem -= OnAskButtonPressed;
	}

	private void OnBuyButtonPressed(tk2dUIItem obj)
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
