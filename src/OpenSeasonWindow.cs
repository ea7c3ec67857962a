/*
 * Shows the season-unlock offer and reports the player's choice through a callback. Init stores
 * the season number and the callback. OnEnable hooks the close, action, sale-close, sale-buy and
 * fodder buttons, and OnDisable removes the same handlers, so a window that is enabled again never
 * holds duplicate subscriptions. Both close paths end in CloseWindow, which closes the window,
 * runs the viral follow-up chain and then hands the result to the callback. The fodder button
 * instead starts a store purchase behind the raised shared shadow and sends a click-buy analytics
 * event.
 */
using System;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;

public class OpenSeasonWindow : BaseWindow
{
	public tk2dUIItem CloseButton;

	public tk2dUIItem ActionButton;

	public GameObject CostGroup;

	public GameObject SpeechCloud;

	public GameObject FreeGroup;

	public GameObject MessageGroup;

	public TextMeshController ActionTimeLabel;

	public tk2dUIItem SaleCloseButton;

	public tk2dUIItem SaleBuyButton;

	public tk2dUIItem SaleFodderButton;

	public TextMeshController SaleFodderButtonLabel;

	private int _season;

	private Action<bool> _callback;

	private Action<bool> _viralQuestCallback;

	public GameObject[] windowTexts;

	public GameObject usualWindow;

	public GameObject specialWindow;

	private float Time;

	private string time;

	private bool timerPause;

	private float shadowZCoordsRestoration;

	private void Update()
	{
	}

	/// <summary>
	/// Pads with a leading zero any value below 10, negatives included: 7 gives "07", 12 gives
	/// "12", -3 gives "0-3".
	/// </summary>
	private string TimeForm(int value)
	{
		if (value < 10)
		{
			return "0" + value;
		}
		return value.ToString();
	}

	private void Start()
	{
		foreach (GameObject text in windowTexts)
		{
			// Each windowTexts entry must carry a TextMeshController, otherwise GetComponent
			// yields null and this call throws.
			text.GetComponent<TextMeshController>().ChangeFontOfText();
		}
	}

	/// <summary>
	/// Must run before any button is pressed, because TryViralActions reads _season and CloseWindow
	/// reads _callback.
	/// </summary>
	public void Init(int season, Action<bool> callback)
	{
		_season = season;
		_callback = callback;
	}

	private void SendStartData(int season)
	{
	}

	private void OnEnable()
	{
		CloseButton.OnClickUIItem += OnCloseButtonPressed;
		ActionButton.OnClickUIItem += OnActionButtonPressed;
		// The sale layout reuses the usual handlers, so its close and buy buttons give the same
		// results as CloseButton and ActionButton.
		SaleCloseButton.OnClickUIItem += OnCloseButtonPressed;
		SaleBuyButton.OnClickUIItem += OnActionButtonPressed;
		SaleFodderButton.OnClickUIItem += BuyFodder;
	}

	private void OnDisable()
	{
		CloseButton.OnClickUIItem -= OnCloseButtonPressed;
		ActionButton.OnClickUIItem -= OnActionButtonPressed;
		SaleCloseButton.OnClickUIItem -= OnCloseButtonPressed;
		SaleBuyButton.OnClickUIItem -= OnActionButtonPressed;
		SaleFodderButton.OnClickUIItem -= BuyFodder;
	}

	private void OnCloseButtonPressed(tk2dUIItem obj)
	{
		// The cross promo is requested before the window closes with a false result.
		CrossPromoHelper.SelectAndShowCrossPromo(CrossPromoDocking.SeasonUnlock);
		CloseWindow(false);
	}

	private void OnActionButtonPressed(tk2dUIItem obj)
	{
		// The next season is flagged for unlock before the true result reaches the callback.
		UserDataHolder.IsNeedUnlockNextSeason(true);
		CloseWindow(true);
	}

	private void SendPurchaseData(int season)
	{
	}

	private void CloseWindow(bool result)
	{
		// The window closes first, then the viral chain may open another window, and only after
		// that does the callback receive the result.
		OnWindowClose();
		TryViralActions(result);
		if (_callback != null)
		{
			_callback(result);
		}
	}

	private void TryViralActions(bool result)
	{
		// No follow-up for season 1 or when the player holds at least 1000 coins. Example: season
		// 2 with 500 coins, logged in before, quest not completed: the quest callback fires. With
		// 150 coins the bank branch runs instead.
		if (_season == 1 || UserDataHolder.GetCoins() >= 1000)
		{
			return;
		}
		if (AppController.GetInstance().SocialWorker.NeverLoginedBefore() && Application.internetReachability != NetworkReachability.NotReachable)
		{
			AuthWindow authWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Auth) as AuthWindow;
			authWindow.Init(delegate
			{
			}, AuthWindowDocking.Paywall, delegate
			{
			});
			// Records the paywall as the reason for this login prompt in shared user data.
			UserDataHolder.loginReason = AuthWindowDocking.Paywall;
		}
		else if (UserDataHolder.GetCoins() >= 300 && !ViralController.CheckViralQuest().AlreadyCompleted)
		{
			if (_viralQuestCallback != null)
			{
				_viralQuestCallback(true);
			}
		}
		else
		{
			ShowBankWindow();
		}
	}

	/// <summary>
	/// Uses the same gates as TryViralActions, but it has no 300-coin floor and no bank fallback,
	/// so an uncompleted quest alone is enough to fire the quest callback.
	/// </summary>
	private void TryViralActionsForBank()
	{
		if (_season == 1 || UserDataHolder.GetCoins() >= 1000)
		{
			return;
		}
		if (AppController.GetInstance().SocialWorker.NeverLoginedBefore() && Application.internetReachability != NetworkReachability.NotReachable)
		{
			AuthWindow authWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Auth) as AuthWindow;
			authWindow.Init(delegate
			{
			}, AuthWindowDocking.Paywall, delegate
			{
			});
			UserDataHolder.loginReason = AuthWindowDocking.Paywall;
		}
		else if (!ViralController.CheckViralQuest().AlreadyCompleted)
		{
			if (_viralQuestCallback != null)
			{
				_viralQuestCallback(true);
			}
		}
	}

	private void ShowBankWindow()
	{
	}

	private void BuyFodder(tk2dUIItem obj)
	{
		timerPause = true;
		GameObject shadow = AppController.GetInstance().WindowsController.Shadow;
		shadow.SetActive(true);
		// Saves the shadow's current depth in shadowZCoordsRestoration before the shadow is moved,
		// so the depth can be put back later.
		shadowZCoordsRestoration = shadow.transform.localPosition.z;
		// Keeps the shadow's x and y and sets only its depth, to 30.
		shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x, shadow.transform.localPosition.y, 30f);
		PaymentController paymentController = AppController.GetInstance().PaymentController;
		paymentController.PurchaseItem(PurchaseType.SaleFodder);
		SendStartTransactionAnalytics();
	}

	private void TryGetFodder(bool result)
	{
	}

	private void SendStartTransactionAnalytics()
	{
		AnalyticsSender.Reason = TransactionReason.SeasonFodder;
		AppController appController = AppController.GetInstance();
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_id = "6.4";
		analyticsEvent.event_name = "click buy";
		analyticsEvent.event_category = "transaction";
		analyticsEvent.event_label = "get season unlock";
		// The default price is scaled to hundredths and rounded: 1.99 becomes 199.
		analyticsEvent.event_value = (int)Math.Round(appController.PaymentController.GetDefaultPrice(PurchaseType.SaleFodder)*100);
		analyticsEvent.value3 = 0;
		analyticsEvent.text1 = appController.PaymentController.GetPurchaseId(PurchaseType.SaleFodder);
		analyticsEvent.text2 = "paywall";
		// The screen name tells a purchase opened from a push notification apart from one opened
		// from the unlock screen.
		analyticsEvent.screen = (UserDataHolder.seasonPaywallFodderFromNotification?"push notification":"season unlock");
		appController.AnalyticsSender.SendEvent(analyticsEvent);
	}

	private void SendFodderOpenSeasonAnalytics(int season)
	{
		AppController appController = AppController.GetInstance();
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_id = "7.11";
		analyticsEvent.event_name = "open episode";
		analyticsEvent.event_category = "screen view";
		analyticsEvent.event_label = "buy offer";
		// The season number travels in value4. The screen is always the season-unlock screen.
		analyticsEvent.value4 = season;
		analyticsEvent.screen = "season unlock";
		appController.AnalyticsSender.SendEvent(analyticsEvent);
	}
}
