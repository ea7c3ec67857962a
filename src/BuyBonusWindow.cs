/*
 * The booster shop window reads prices from UserDataHolder in Start, initialises the package
 * buttons, then shows the owned counts. Button presses reach Buy or BuyPackage, and both pass
 * through CheckCoins first. Only when the coins suffice does UserDataHolder record the purchase,
 * an analytics event go out and the counts refresh; otherwise only the message changes.
 * InitCheckpoint stores where the shop was opened from, which affects only the analytics screen
 * name.
 */
using UnityEngine;

/// <summary>
/// The booster shop: each button buys one booster or a bundle of boosters for coins, or says that
/// the coins are too few.
/// </summary>
public class BuyBonusWindow : BaseInfoWindow
{
	public tk2dUIItem BuyPitchforkButton;

	public tk2dUIItem BuyPlowButton;

	public tk2dUIItem BuyTornadoButton;

	public TextMeshController PitchforkPrice;

	public TextMeshController PlowPrice;

	public TextMeshController TornadoPrice;

	public TextMeshController PitchforkCount;

	public TextMeshController PlowCount;

	public TextMeshController TornadoCount;

	public TextMeshController Message;

	public ShopPackageButton[] Packages;

	/// <summary>
	/// Holds default(BuyBonusReasons) until InitCheckpoint runs; read only by
	/// SendBuyBonusAnalytics.
	/// </summary>
	private BuyBonusReasons _reason;

	public void InitCheckpoint(BuyBonusReasons reason)
	{
		_reason = reason;
	}

	private void Start()
	{
		SetText(PitchforkPrice, UserDataHolder.GetBonusPrice(BonusTypes.SingleTile).ToString());
		SetText(PlowPrice, UserDataHolder.GetBonusPrice(BonusTypes.LineVertical).ToString());
		SetText(TornadoPrice, UserDataHolder.GetBonusPrice(BonusTypes.Mixer).ToString());
		// Packages are set up before the counts are filled, once, when the window starts.
		foreach (ShopPackageButton package in Packages)
		{
			package.Init();
		}
		RefreshCounts();
	}

	private void RefreshCounts()
	{
		SetText(PitchforkCount, UserDataHolder.GetBonus(BonusTypes.SingleTile).ToString());
		SetText(PlowCount, UserDataHolder.GetBonus(BonusTypes.LineVertical).ToString());
		SetText(TornadoCount, UserDataHolder.GetBonus(BonusTypes.Mixer).ToString());
	}

	private void SetText(TextMeshController textMesh, string text)
	{
		textMesh.Text = text;
		textMesh.Commit();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		BuyPitchforkButton.OnClickUIItem += OnBuyPitchforkPressed;
		BuyPlowButton.OnClickUIItem += OnBuyPlowPressed;
		BuyTornadoButton.OnClickUIItem += OnBuyTornadoPressed;
		// Handlers are added on enable and removed on disable, so a window enabled again does not
		// buy twice per press.
		foreach (ShopPackageButton package in Packages)
		{
			package.OnButtonPressed += BuyPackage;
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		BuyPitchforkButton.OnClickUIItem -= OnBuyPitchforkPressed;
		BuyPlowButton.OnClickUIItem -= OnBuyPlowPressed;
		BuyTornadoButton.OnClickUIItem -= OnBuyTornadoPressed;
		foreach (ShopPackageButton package in Packages)
		{
			package.OnButtonPressed -= BuyPackage;
		}
	}

	private void OnBuyPitchforkPressed(tk2dUIItem obj)
	{
		Buy(BonusTypes.SingleTile);
	}

	private void OnBuyPlowPressed(tk2dUIItem obj)
	{
		Buy(BonusTypes.LineVertical);
	}

	private void OnBuyTornadoPressed(tk2dUIItem obj)
	{
		Buy(BonusTypes.Mixer);
	}

	private void Buy(BonusTypes type)
	{
		int price = UserDataHolder.GetBonusPrice(type);
		if (CheckCoins(price))
		{
			// A single booster per press; its price was checked just above.
			UserDataHolder.BuyBonuses(type, 1);
			SendBuyBonusAnalytics(type.ToString(), price);
			RefreshCounts();
		}
	}

	/// <summary>
	/// A bundle: its boosters are shown in the reward window.
	/// </summary>
	private void BuyPackage(BonusPackageType type)
	{
		int price = UserDataHolder.GetBonusPackagePrice(type);
		if (CheckCoins(price))
		{
			UserDataHolder.BuyBonusPackage(type);
			SendBuyBonusAnalytics(type.ToString(), price);
			RefreshCounts();
			// The reward window opens over the shop with no callback, listing the package's
			// boosters.
			_windowsController.ShowWindow<RewardWindow>(WindowType.Reward).Init(new RewardData(type), null);
		}
	}

	/// <summary>
	/// Says that the coins are too few, or clears that message.
	/// </summary>
	private bool CheckCoins(int price)
	{
		bool enough = UserDataHolder.CheckCoins(price);
		// A successful check clears any earlier shortage message by setting empty text.
		SetText(Message, enough ? string.Empty : LangManager.GetText(LangElement.NotEnoughCoinsMessage));
		return enough;
	}

	private void SendBuyBonusAnalytics(string item, int price)
	{
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_name = "buy item";
		analyticsEvent.event_category = "item store";
		analyticsEvent.event_label = item;
		analyticsEvent.coin_operations = price;
		// For example, a purchase after InitCheckpoint(FromActionOnLevel) reports "items offer
		// from checkpoint", and any other reason reports "items offer".
		analyticsEvent.screen = _reason == BuyBonusReasons.FromActionOnLevel ? "items offer from checkpoint" : "items offer";
		AppController.GetAnalyticsSender().SendEvent(analyticsEvent);
	}
}
