// Purchase jobs through the PaymentController that the game creates, with the billing stand-in:
// an unpaid purchase fails and credits nothing; a purchase the test itself makes paid is checked,
// consumed and credited once, and reported with its id and a dot price in any culture; a failed
// check credits nothing. A booster bundle is bought for coins.
// The sale that the game server's schedule runs is offered after a win.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using OnePF;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts its own game, and the assembly runs tests one at a time, so static state
/// changed here (culture, analytics reason, payment flags) only has to be put back before the test
/// ends.
/// </summary>
public class ShopTests
{
	/// <summary>Opens the offer window for the pack, as the game does, and presses its buy button.</summary>
	private static void BuyFromOfferWindow(PurchaseType type)
	{
		// Init with the pack type, then one frame before the click, since Click only finds active
		// objects that carry a tk2dUIItem. The second of frames after the click lets the purchase
		// answer and any result window arrive before the asserts.
		new GameObject("ActionWindow").AddComponent<ActionWindow>().Init(type);
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("PurchaseButton");
		TestSupport.Run(1f);
	}

	private static bool IsWindowShown<T>() where T : Component
	{
		// Null entries are skipped and only objects active in the hierarchy count, so a window
		// that was closed by deactivation is not reported as shown.
		return Engine.Objects.Any(go => go != null && go.activeInHierarchy && go.GetComponent<T>() != null);
	}

	[Fact]
	public void UnpaidPurchaseShowsFailureAndKeepsCoins()
	{
		TestSupport.Start();
		int coins = UserDataHolder.GetCoins();

		// With no PayNextPurchaseForTest before it, this purchase stays unpaid: the failure window
		// appears and the coins stay as read above.
		BuyFromOfferWindow(PurchaseType.CoinsPack1);

		Assert.True(IsWindowShown<InfoWindow>(), "no purchase-failed window");
		Assert.False(IsWindowShown<RewardWindow>());
		Assert.Equal(coins, UserDataHolder.GetCoins());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void PaidPurchaseIsCheckedConsumedAndCreditedOnce()
	{
		var app = TestSupport.Start();
		int coins = UserDataHolder.GetCoins();
		int pitchforks = UserDataHolder.GetBonus(BonusTypes.SingleTile);
		int tornados = UserDataHolder.GetBonus(BonusTypes.Mixer);
		// Unlimited status must start off, or the check after the purchase would prove nothing.
		Assert.False(UserDataHolder.GetLocalUnlimUnlimStatus());
		PurchaseData purchased = null;
		// The handler keeps the data the controller reports; purchased stays null if the event
		// never fires.
		app.PaymentController.OnShopItemPurchaseSucceded += data => purchased = data;

		// Set before the buy, since it marks the next purchase paid. SalePack2 should then credit
		// 2000 coins, 3 SingleTile, 1 Mixer and unlimited time.
		OpenIAB.PayNextPurchaseForTest();
		BuyFromOfferWindow(PurchaseType.SalePack2);

		Assert.NotNull(purchased);
		Assert.True(purchased.Checked);
		Assert.Equal(PaymentCheckResultCode.Success, purchased.CheckResult.GetCode());
		Assert.True(IsWindowShown<RewardWindow>(), "no reward window");
		Assert.Equal(coins + 2000, UserDataHolder.GetCoins());
		Assert.Equal(pitchforks + 3, UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.Equal(tornados + 1, UserDataHolder.GetBonus(BonusTypes.Mixer));
		Assert.True(UserDataHolder.GetLocalUnlimUnlimStatus(), "no unlimited time");

		// Consumed: asking the store for owned purchases again brings nothing more.
		Assert.True(app.PaymentController.RestorePurchases());
		// After 30 frames for the restore answer, coins are still the start plus 2000, so the pack
		// was not credited a second time.
		TestSupport.Run(1f);
		Assert.Equal(coins + 2000, UserDataHolder.GetCoins());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void PaidUnlimitedAttemptsAreReportedWithTheSuccessIdAndADotPriceUnderACommaCulture()
	{
		var app = TestSupport.Start();
		// Culture and analytics reason are static; both are saved here and put back in finally.
		var culture = CultureInfo.CurrentCulture;
		var reason = AnalyticsSender.Reason;
		var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		// A clone of the invariant culture with only the decimal separator changed to a comma; a
		// price formatted with the current culture would then read 2,99.
		comma.NumberFormat.NumberDecimalSeparator = ",";
		CultureInfo.CurrentCulture = comma;
		try
		{
			// The reason is set before the purchase so that the success event is sent with it.
			AnalyticsSender.Reason = TransactionReason.UnlimitedStore;
			OpenIAB.PayNextPurchaseForTest();
			string log = TestSupport.Logged(() =>
			{
				app.PaymentController.PurchaseItem(PurchaseType.Unlimited);
				TestSupport.Run(1f);
			});

			// Single fails when no line or more than one line mentions a successful transaction,
			// so this also checks that the success is reported once.
			Assert.Contains("\"event_id\":\"6.5\"", log.Split('\n').Single(line => line.Contains("successful transaction")));
			// Both fields keep a dot even though the current culture uses a comma.
			Assert.Contains("af_revenue=2.99, af_price=2.99,", log);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
			AnalyticsSender.Reason = reason;
		}
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void FailedCheckCreditsNothing()
	{
		// On Android PaymentChecker checks through GooglePlayPaymentCheck, whose TestFail makes the
		// check answer "item not valid".
		TestSupport.Fresh();
		Application.platform = RuntimePlatform.Android;
		GooglePlayPaymentCheck.TestFail = true;
		try
		{
			var app = new GameObject("AppController").AddComponent<AppController>();
			TestSupport.Run(1f);
			int coins = UserDataHolder.GetCoins();
			PurchaseData purchased = null;
			app.PaymentController.OnShopItemPurchaseSucceded += data => purchased = data;

			OpenIAB.PayNextPurchaseForTest();
			BuyFromOfferWindow(PurchaseType.CoinsPack2);

			Assert.Null(purchased);
			Assert.False(IsWindowShown<RewardWindow>());
			Assert.Equal(coins, UserDataHolder.GetCoins());
		}
		finally
		{
			// The flag is static, so it is cleared however the test ends; Engine.Reset runs even
			// when an assert failed.
			GooglePlayPaymentCheck.TestFail = false;
			Engine.Reset();
		}
	}

	[Fact]
	public void BoosterBundleIsBoughtForCoinsOrSaysTheyAreTooFew()
	{
		TestSupport.Start();
		new GameObject("BonusesSaleWindow").AddComponent<BonusesSaleWindow>().Init(false);
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("ToShopButton");
		var shop = UnityEngine.Object.FindObjectOfType<BuyBonusWindow>();
		var texts = shop.GetComponentsInChildren<TextMesh>().Select(t => t.text).ToArray();
		// Subset passes when all three prices are among the shown texts, whatever else is shown.
		Assert.Subset(texts.ToHashSet(), new[] { "2100", "2400", "2500" }.ToHashSet());

		// A fresh player starts with 150 coins (checked in WindowsTests), which is too few for the
		// 2100 package, so the window shows the not-enough message.
		TestSupport.Click("Package1");
		Assert.Equal(LangManager.GetText(LangElement.NotEnoughCoinsMessage), shop.Message.Text);
		Assert.False(IsWindowShown<RewardWindow>());

		// Two cheat calls are what this test uses to afford the 2100 package, as the asserts after
		// the click rely on.
		UserDataHolder.CoinsCheat();
		UserDataHolder.CoinsCheat();
		int coins = UserDataHolder.GetCoins();
		int pitchforks = UserDataHolder.GetBonus(BonusTypes.SingleTile);
		int plows = UserDataHolder.GetBonus(BonusTypes.LineVertical);
		TestSupport.Click("Package1");
		// Package1 costs 2100 coins and gives 5 SingleTile and 5 LineVertical.
		Assert.Equal(coins - 2100, UserDataHolder.GetCoins());
		Assert.Equal(pitchforks + 5, UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.Equal(plows + 5, UserDataHolder.GetBonus(BonusTypes.LineVertical));
		Assert.True(IsWindowShown<RewardWindow>(), "no reward window");
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void AfterAWinTheRunningSaleOffersThePackOfThePayGroup()
	{
		var config = new JsonObject.JSON(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration.json")));
		// The port comes from Configuration.json in the build output; the server is stopped in
		// finally even if an assert fails.
		Servers.GameServer.Start(config.ToInt("game_server_port"));
		try
		{
			TestSupport.Start();
			// Waits until a sales schedule version is stored before the payment group is set and a
			// level is played.
			Assert.True(TestSupport.RunUntil(() => SaleDataHolder.GetScheduleVersion() != string.Empty), "no sales schedule");
			SaleDataHolder.PlayerPaymentGroup = 2;
			TestSupport.Click("playButton");
			Assert.True(TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>() != null));
			var result = UserDataHolder.EndBattle(new LevelEndData { IsWin = true, Season = 0, LevelNumber = 0, Stars = 3, Points = 3000 });
			// No frame runs after this call, so the offer window already exists when it returns.
			UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>().ShowVictoryWindows(result);

			var offer = UnityEngine.Object.FindObjectOfType<ActionWindow>();
			// For payment group 2 the test expects SalePack3's coin amount, shown as plain integer
			// text.
			Assert.Equal(UserDataHolder.GetCoinsFromPurchaseType(PurchaseType.SalePack3).ToString(), offer.Coins.Text);
			Assert.Null(Engine.LastException);
		}
		finally
		{
			Servers.GameServer.Stop();
		}
	}
}
