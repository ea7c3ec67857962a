/*
 * Runs the same purchase-and-share offer flow as CristmasSaleWindow, for the Valentine sale. Init
 * shows the price and lays out the buttons. OnEnable and OnDisable attach and detach click,
 * post-finished and purchase-succeeded handlers. A share result counts only when it carries the
 * PostWallData this window created. This window sends no screen-view or post analytics, and its
 * share bonus is 300 coins.
 */
using UnityEngine;
using System;

public class ValentineSaleWindow : BaseInfoWindow
{
	/// <summary>
	/// Set by Init but not read anywhere else in this class.
	/// </summary>
	private bool _fromCheckpoint;
	/// <summary>
	/// Fetched in OnEnable and used again in OnDisable to unsubscribe, so OnDisable depends on
	/// OnEnable having run first.
	/// </summary>
	private SocialWorker _socialWorker;
	/// <summary>
	/// The post this window last started; it stays null until the first share press.
	/// </summary>
	private PostWallData _postWallData;

	public tk2dUIItem PurchaseButton;
	public tk2dUIItem ShareButton;
	public BaseShareIndication Indication;

	public GameObject BonusCoins;

	public TextMeshController Price;

	public void Init(bool fromCheckpoint)
	{
		_fromCheckpoint = fromCheckpoint;
		PaymentController pc = AppController.GetInstance().PaymentController;

		Price.Text = pc.GetPriceForPackage(PurchaseType.ValentineSale);
		Price.Commit();
		// Lays out from the saved flags, so a window reopened after sharing or buying starts
		// reduced.
		RefreshButtons();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		_socialWorker = AppController.GetInstance().SocialWorker;
		PurchaseButton.OnClickUIItem += OnPurchaseButtonPressed;
		ShareButton.OnClickUIItem += OnShareButtonPressed;
		_socialWorker.OnPostFinished += OnPostFinished;
		AppController.GetInstance().PaymentController.OnShopItemPurchaseSucceded += OnItemPurchased;
		foreach (GameObject it in windowTexts)
		{
			// Null entries in windowTexts are skipped; every other entry must carry a
			// TextMeshController.
			if (it != null)
			{
				it.GetComponent<TextMeshController>().ChangeFontOfText();
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		PurchaseButton.OnClickUIItem -= OnPurchaseButtonPressed;
		ShareButton.OnClickUIItem -= OnShareButtonPressed;
		_socialWorker.OnPostFinished -= OnPostFinished;
		AppController.GetInstance().PaymentController.OnShopItemPurchaseSucceded -= OnItemPurchased;
	}

	/// <summary>
	/// Any successful shop purchase re-runs the layout from the saved flags.
	/// </summary>
	private void OnItemPurchased(PurchaseData data)
	{
		RefreshButtons();
	}

	/// <summary>
	/// Once shared, this buys the bonus variant, otherwise the plain sale, and then sends a
	/// start-transaction event for that type. The window closes when the shared flag is true.
	/// Offline, an info window opens instead, and the layout is refreshed on every path.
	/// </summary>
	private void OnPurchaseButtonPressed(tk2dUIItem obj)
	{
		if (IsInternet())
		{
			PaymentController pc = AppController.GetInstance().PaymentController;
			if (UserDataHolder.IsValentineSaleShared == true)
			{
				pc.PurchaseItem(PurchaseType.ValentineSaleBonus);
				SendStartTransactionAnalytics(PurchaseType.ValentineSaleBonus);
				if (UserDataHolder.IsValentineSaleShared == true)
				{
					CloseWindow();
				}
			}
			else
			{
				pc.PurchaseItem(PurchaseType.ValentineSale);
				SendStartTransactionAnalytics(PurchaseType.ValentineSale);
				if (UserDataHolder.IsValentineSaleShared == true)
				{
					CloseWindow();
				}
			}
		}
		else
		{
			ShowNoInternetMessage();
		}
		RefreshButtons();
	}

	/// <summary>
	/// Only moves or hides objects and never shows a hidden one again. BonusCoins keeps its own
	/// parent here, so its position is relative to that parent, not to the purchase button.
	/// </summary>
	private void RefreshButtons()
	{
		if (UserDataHolder.IsValentineSaleShared == true)
		{
			PurchaseButton.transform.localPosition = new Vector3(0, -200, -4);
			ShareButton.gameObject.SetActive(false);
			BonusCoins.transform.localPosition = new Vector3(79, 50, -3);
		}
		if (UserDataHolder.IsValentineSalePurchased == true)
		{
			ShareButton.transform.localPosition = new Vector3(0, -200, -4);
			PurchaseButton.gameObject.SetActive(false);
		}
	}

	private void CloseWindow()
	{
		OnWindowClose();
	}

	private void ShowNoInternetMessage()
	{
		InfoWindow infoWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
		infoWindow.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
	}

	/// <summary>
	/// Marks the static transaction reason as Action and reports the purchase start with a coin
	/// figure of 3000, raised by 300 once shared. value3 is filled for every type but Unlimited,
	/// and the price goes out in hundredths, so 4.99 becomes 499.
	/// </summary>
	private void SendStartTransactionAnalytics(PurchaseType type)
	{
		AnalyticsSender.Reason = TransactionReason.Action;
		AppController controller = AppController.GetInstance();

		AnalyticsEvent eventData = new AnalyticsEvent();
		eventData.event_name = "click buy";
		eventData.event_category = "transaction";
		eventData.screen = "coin store";
		eventData.event_label = "get coins by offer";
		eventData.event_id = "6.4";
		eventData.coin_operations = 3000;
		if (UserDataHolder.IsValentineSaleShared == true)
		{
			eventData.coin_operations += 300;
		}
		if (type != PurchaseType.Unlimited)
		{
			eventData.value3 = UserDataHolder.GetCoinsFromPurchaseType(type);
		}
		eventData.event_value = (int)Math.Round(controller.PaymentController.GetDefaultPrice(type) * 100.0f);
		if (AnalyticsSender.Reason == TransactionReason.Item)
		{
			eventData.value6 = AnalyticsSender.GetPriceOpenItem(AnalyticsSender.Item);
		}

		controller.AnalyticsSender.SendEvent(eventData);
	}

	/// <summary>
	/// Uses Unity's reachability report, which tells only whether some network is available.
	/// </summary>
	private bool IsInternet()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	/// <summary>
	/// Builds a wall post with a link, message and picture for each of Facebook, OK and VK, plus a
	/// Facebook caption, and starts the share indicator. The outcome arrives later through
	/// OnPostFinished.
	/// </summary>
	private void OnShareButtonPressed(tk2dUIItem obj)
	{
		Resources.UnloadUnusedAssets();
		string imgPath = PostWallPictures.GetValentineSalePicture(_socialWorker.GetCurrentType());

		// Replaces the literal backslash-n pair in the localized text with a real line break; only
		// the per-network messages use this version.
		string messageStr = LangManager.GetText(LangElement.ValentineSalePostMessage).Replace("\\n", '\n'.ToString());

		// Kept so OnPostFinished can match the result to this exact object. A second press
		// replaces it, and the result of the earlier post is then ignored.
		PostWallData pd = _postWallData = new PostWallData(
			LangManager.GetText(LangElement.ValentineSalePostMessage),
			"https://social-game.example/facebook/",
			imgPath);
		pd.LinkSet.Add(SocialNetworkType.Facebook, "https://social-game.example/facebook/");
		pd.LinkSet.Add(SocialNetworkType.OK, "https://social-game.example/ok/");
		pd.LinkSet.Add(SocialNetworkType.VK, "https://social-game.example/vk/");
		pd.MessageSet.Add(SocialNetworkType.Facebook, messageStr);
		pd.MessageSet.Add(SocialNetworkType.OK, messageStr);
		pd.MessageSet.Add(SocialNetworkType.VK, messageStr);
		pd.PictureSet.Add(SocialNetworkType.Facebook, PostWallPictures.GetValentineSalePicture(SocialNetworkType.Facebook));
		pd.PictureSet.Add(SocialNetworkType.OK, PostWallPictures.GetValentineSalePicture(SocialNetworkType.OK));
		pd.PictureSet.Add(SocialNetworkType.VK, PostWallPictures.GetValentineSalePicture(SocialNetworkType.VK));
		pd.CaptionSet.Add(SocialNetworkType.Facebook, LangManager.GetText(LangElement.ValentineSalePostTitleFacebook));
		_socialWorker.PostWall(pd);
		Indication.StartShare();
	}

	/// <summary>
	/// Only the post this window started ends its share; results of other posts are ignored.
	/// </summary>
	private void OnPostFinished(bool result, PostWallData data)
	{
		if (_postWallData != null && _postWallData == data)
		{
			OnShareEnds(result);
		}
	}

	/// <summary>
	/// Always tells the indicator how the share ended. On success it saves the shared flag. If the
	/// offer was already bought, it also consumes the bonus, shows 300 coins in a reward window,
	/// raises the coins-changed event and closes the window.
	/// </summary>
	public void OnShareEnds(bool result)
	{
		Indication.OnShareFinished(result);
		if (result == true)
		{
			UserDataHolder.IsValentineSaleShared = true;
			if (UserDataHolder.IsValentineSalePurchased == true)
			{
				UserDataHolder.ConsumeValentineSaleBonus();
				string rewardText = LangManager.GetText(LangElement.PurchaseSuccessMessage);
				string strCoins = string.Empty;
				strCoins = 300 + " " + LangManager.GetText(LangElement.COINS);
				string text = string.Format(rewardText, strCoins);
				RewardWindow rewardWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
				string title = LangManager.GetText(LangElement.information_dialog_title);
				rewardWindow.Init(new RewardData(300), null);
				UserDataHolder.FireOnCoinsChangedEvent();
				OnWindowClose();
			}
		}
		// Also runs on failure, leaving the layout as the saved flags dictate.
		RefreshButtons();
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		CloseWindow();
	}
}
