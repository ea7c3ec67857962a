using UnityEngine;

/// <summary>
/// The booster shop: each button buys one booster for coins, or says that the coins are too few.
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
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		BuyPitchforkButton.OnClickUIItem -= OnBuyPitchforkPressed;
		BuyPlowButton.OnClickUIItem -= OnBuyPlowPressed;
		BuyTornadoButton.OnClickUIItem -= OnBuyTornadoPressed;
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
		if (UserDataHolder.CheckCoins(price))
		{
			UserDataHolder.BuyBonuses(type, 1);
			SendBuyBonusAnalytics(type, price);
			SetText(Message, string.Empty);
			RefreshCounts();
		}
		else
		{
			SetText(Message, LangManager.GetText(LangElement.NotEnoughCoinsMessage));
		}
	}

	private void SendBuyBonusAnalytics(BonusTypes type, int price)
	{
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_name = "buy item";
		analyticsEvent.event_category = "item store";
		analyticsEvent.event_label = type.ToString();
		analyticsEvent.coin_operations = price;
		analyticsEvent.screen = _reason == BuyBonusReasons.FromActionOnLevel ? "items offer from checkpoint" : "items offer";
		AppController.GetAnalyticsSender().SendEvent(analyticsEvent);
	}
}
