/*
 * Shows a sale offer window with a purchase button and a share button, and lays them out from two
 * saved flags: whether the offer was shared and whether it was bought. Init fills in the message
 * and price, sends a screen-view analytics event and lays out the buttons. OnEnable attaches
 * click, post-finished and purchase-succeeded handlers, and OnDisable removes the same ones. A
 * share builds a PostWallData and keeps it in _postWallData, and only a post-finished event
 * carrying that same object is counted. A share that succeeds after the purchase consumes the
 * bonus, opens a reward window for 1500 coins and closes this window.
 */
using UnityEngine;
using System;

public class CristmasSaleWindow : BaseInfoWindow
{
	public tk2dUIItem PurchaseButton;
	public tk2dUIItem ShareButton;

	public GameObject BonusCoins;

	public TextMeshController Message;
	public BaseShareIndication Indication;
	public TextMeshController Price;

	/// <summary>
	/// Fetched in OnEnable and used again in OnDisable to unsubscribe, so OnDisable depends on
	/// OnEnable having run first.
	/// </summary>
	private SocialWorker _socialWorker;
	/// <summary>
	/// Set by Init and read only by SendViewStoreData to pick the reported screen name.
	/// </summary>
	private bool _fromCheckpoint;
	/// <summary>
	/// The post this window last started, compared by reference in OnPostFinished; it stays null
	/// until the first share press.
	/// </summary>
	private PostWallData _postWallData;

	public void Init(bool fromCheckpoint)
	{
		// Set before SendViewStoreData runs, because that method reads it to choose the screen
		// name.
		_fromCheckpoint = fromCheckpoint;
		PaymentController pc = AppController.GetInstance().PaymentController;

		Message.Text = LangManager.GetText(LangElement.CristmasSaleMessage);
		Message.Commit();

		Price.Text = pc.GetPriceForPackage(PurchaseType.CristmasSale);
		Price.Commit();

		SendViewStoreData(PurchaseType.CristmasSale);
		// Lays out from the saved flags, so a window reopened after sharing or buying starts in
		// its reduced layout.
		RefreshButtons();
	}

	/// <summary>
	/// Reports a screen view for the offer of the given type, with its default price and the coins
	/// that type gives.
	/// </summary>
	private void SendViewStoreData(PurchaseType type)
	{
		AnalyticsSender sender = AppController.GetAnalyticsSender();

		AnalyticsEvent e = new AnalyticsEvent();
		e.event_name = "special offer";
		e.event_category = "screen view";
		if (_fromCheckpoint)
		{
			e.screen = "special offer from checkpoint";
		}
		else
		{
			e.screen = "special offer";
		}
		e.event_id = "6.3";
		e.event_label = "christmas sale";
		PaymentController pc = AppController.GetInstance().PaymentController;
		// The default price goes out in hundredths as an int, rounded to the nearest, so 4.99
		// becomes 499.
		e.event_value = (int)Math.Round(pc.GetDefaultPrice(type) * 100.0f);
		e.value3 = UserDataHolder.GetCoinsFromPurchaseType(type);
		// 8500 once shared and 7000 before, the same totals that SendStartTransactionAnalytics
		// reaches as 7000 plus 1500.
		e.coin_operations = UserDataHolder.IsChristmasSaleShared ? 8500 : 7000;

		sender.SendEvent(e);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		_socialWorker = AppController.GetInstance().SocialWorker;
		PurchaseButton.OnClickUIItem += OnPurchaseButtonPressed;
		ShareButton.OnClickUIItem += OnShareButtonPressed;
		_socialWorker.OnPostFinished += OnPostFinished;
		AppController.GetInstance().PaymentController.OnShopItemPurchaseSucceded += OnItemPurchased;
		// Each entry's GetComponent result is used directly, so every windowTexts entry must be
		// non-null and carry a TextMeshController.
		foreach (GameObject it in windowTexts)
		{
			it.GetComponent<TextMeshController>().ChangeFontOfText();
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
	/// Any successful shop purchase, whatever the item, re-runs the layout from the saved flags.
	/// </summary>
	private void OnItemPurchased(PurchaseData data)
	{
		RefreshButtons();
	}

	/// <summary>
	/// Once shared, this buys the bonus variant, otherwise the plain sale, and then sends a
	/// start-transaction event for the same type. The window closes when the shared flag is true,
	/// and otherwise stays open with its share button. Without a reachable network an info window
	/// opens instead.
	/// </summary>
	private void OnPurchaseButtonPressed(tk2dUIItem obj)
	{
		if (IsInternet())
		{
			PaymentController pc = AppController.GetInstance().PaymentController;
			if (UserDataHolder.IsChristmasSaleShared == true)
			{
				pc.PurchaseItem(PurchaseType.CristmasSaleBonus);
				SendStartTransactionAnalytics(PurchaseType.CristmasSaleBonus);
				if (UserDataHolder.IsChristmasSaleShared == true)
				{
					CloseWindow();
				}
			}
			else
			{
				pc.PurchaseItem(PurchaseType.CristmasSale);
				SendStartTransactionAnalytics(PurchaseType.CristmasSale);
				if (UserDataHolder.IsChristmasSaleShared == true)
				{
					CloseWindow();
				}
			}
		}
		else
		{
			ShowNoInternetMessage();
		}
		// Runs on every press, the offline path included.
		RefreshButtons();
	}

	/// <summary>
	/// Builds a wall post with a link, message and picture for each of Facebook, OK and VK, plus a
	/// Facebook caption, and starts the share indicator. The outcome arrives later through
	/// OnPostFinished.
	/// </summary>
	private void OnShareButtonPressed(tk2dUIItem obj)
	{
		Resources.UnloadUnusedAssets();
		string imgPath = PostWallPictures.GetCristmasSalePicture(_socialWorker.GetCurrentType());

		// Replaces the literal two characters backslash and n in the localized text with a real
		// line break. The per-network messages use this version; the constructor below gets the
		// raw text.
		string messageStr = LangManager.GetText(LangElement.CristmasSalePostMessage).Replace("\\n", '\n'.ToString());

		// Kept so OnPostFinished can match the result to this exact object. A second press
		// replaces it, and the result of the earlier post is then ignored.
		PostWallData pd = _postWallData = new PostWallData(
			LangManager.GetText(LangElement.CristmasSalePostMessage),
			"https://social-game.example/facebook/",
			imgPath);
		pd.LinkSet.Add(SocialNetworkType.Facebook, "https://social-game.example/facebook/");
		pd.LinkSet.Add(SocialNetworkType.OK, "https://social-game.example/ok/");
		pd.LinkSet.Add(SocialNetworkType.VK, "https://social-game.example/vk/");
		pd.MessageSet.Add(SocialNetworkType.Facebook, messageStr);
		pd.MessageSet.Add(SocialNetworkType.OK, messageStr);
		pd.MessageSet.Add(SocialNetworkType.VK, messageStr);
		pd.PictureSet.Add(SocialNetworkType.Facebook, PostWallPictures.GetCristmasSalePicture(SocialNetworkType.Facebook));
		pd.PictureSet.Add(SocialNetworkType.OK, PostWallPictures.GetCristmasSalePicture(SocialNetworkType.OK));
		pd.PictureSet.Add(SocialNetworkType.VK, PostWallPictures.GetCristmasSalePicture(SocialNetworkType.VK));
		pd.CaptionSet.Add(SocialNetworkType.Facebook, LangManager.GetText(LangElement.CristmasSalePostTitleFacebook));
		_socialWorker.PostWall(pd);
		Indication.StartShare();
	}

	/// <summary>
	/// Only the post this window started ends its share; posts from other windows are ignored.
	/// </summary>
	private void OnPostFinished(bool result, PostWallData data)
	{
		if (_postWallData != null && _postWallData == data)
		{
			OnShareEnds(result);
		}
	}

	/// <summary>
	/// Always tells the indicator how the share ended. On success it saves the shared flag and
	/// sends post analytics. If the offer was already bought, it also consumes the bonus, shows
	/// 1500 coins in a reward window, raises the coins-changed event and closes the window.
	/// </summary>
	public void OnShareEnds(bool result)
	{
		Indication.OnShareFinished(result);
		if (result == true)
		{
			// Saved first, so any later purchase press goes for the bonus variant.
			UserDataHolder.IsChristmasSaleShared = true;
			if (UserDataHolder.IsChristmasSalePurchased == true)
			{
				UserDataHolder.ConsumeCristmasSaleBonus();
				string rewardText = LangManager.GetText(LangElement.PurchaseSuccessMessage);
				string strCoins = string.Empty;
				strCoins = 1500 + " " + LangManager.GetText(LangElement.COINS);
				string text = string.Format(rewardText, strCoins);
				RewardWindow rewardWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
				string title = LangManager.GetText(LangElement.information_dialog_title);
				rewardWindow.Init(new RewardData(1500), null);
				UserDataHolder.FireOnCoinsChangedEvent();
				OnWindowClose();
			}
			SendCristmasPostAnalytics();
		}
		// Also runs on failure, leaving the layout as the saved flags dictate.
		RefreshButtons();
	}

	/// <summary>
	/// Only moves or hides objects and never shows a hidden one again. When both flags are true
	/// both blocks run, so the share button and the purchase button are both hidden.
	/// </summary>
	private void RefreshButtons()
	{
		if (UserDataHolder.IsChristmasSaleShared == true)
		{
			PurchaseButton.transform.localPosition = new Vector3(60, -190, -1);
			ShareButton.gameObject.SetActive(false);
			// Reparents the bonus badge under the purchase button, so the position below is
			// relative to that button and the badge moves and hides with it.
			BonusCoins.transform.parent = PurchaseButton.transform;
			BonusCoins.transform.localPosition = new Vector3(60, 60, -3);
		}
		if (UserDataHolder.IsChristmasSalePurchased == true)
		{
			ShareButton.transform.localPosition = new Vector3(90, -190, -1);
			PurchaseButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Uses Unity's reachability report, which tells only whether some network is available.
	/// </summary>
	private bool IsInternet()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	private void CloseWindow()
	{
		OnWindowClose();
	}

	protected override void OnButtonClosePressed(tk2dUIItem obj)
	{
		CloseWindow();
	}

	private void ShowNoInternetMessage()
	{
		InfoWindow infoWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
		infoWindow.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
	}

	/// <summary>
	/// Marks the static transaction reason as Action and reports the purchase start. The coin
	/// figure is 7000, raised by 1500 once shared. value3 is filled for every type but Unlimited,
	/// and the price goes out in hundredths as in SendViewStoreData.
	/// </summary>
	private void SendStartTransactionAnalytics(PurchaseType type)
	{
		AnalyticsSender.Reason = TransactionReason.Action;
		AppController controller = AppController.GetInstance();

		AnalyticsEvent eventData = new AnalyticsEvent();
		eventData.event_name = "click buy";
		eventData.event_category = "transaction";
		eventData.screen = "coins offer";
		eventData.event_label = "get coins by offer";
		eventData.event_id = "6.4";
		eventData.coin_operations = 7000;
		if (UserDataHolder.IsChristmasSaleShared == true)
		{
			eventData.coin_operations += 1500;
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
	/// Reports a successful wall post. The screen is the short code of the current network and
	/// stays empty for any other network type.
	/// </summary>
	private void SendCristmasPostAnalytics()
	{
		AnalyticsSender.Reason = TransactionReason.Action;
		AppController controller = AppController.GetInstance();

		AnalyticsEvent eventData = new AnalyticsEvent();
		eventData.event_name = "click buy";
		eventData.event_category = "wall post";
		string scr = string.Empty;
		switch (_socialWorker.GetCurrentType())
		{
			case SocialNetworkType.Facebook:
				scr = "fb";
				break;
			case SocialNetworkType.OK:
				scr = "ok";
				break;
			case SocialNetworkType.VK:
				scr = "vk";
				break;
		}
		eventData.screen = scr;
		eventData.event_label = "get coins";
		eventData.event_id = "9.15";
		// Increased before it is read, so each reported post carries a new count.
		controller.AnalyticsSender.IncreaseViralId();
		eventData.event_count = controller.AnalyticsSender.GetViralId();
		// 1500 only when the offer was already bought at the time of the share, otherwise 0.
		eventData.coin_operations = UserDataHolder.IsChristmasSalePurchased == true ? 1500 : 0;

		controller.AnalyticsSender.SendEvent(eventData);
	}
}
