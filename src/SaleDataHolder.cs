using System;
using UnityEngine;

/// <summary>
/// Sale offers. The game server sends the schedule of seasonal sales (a named sale for a payment
/// group between two unix times), the server time and the player's payment group; the starter pack
/// is offered to new players until they buy it. Everything is kept in PlayerPrefs.
/// </summary>
public static class SaleDataHolder
{
	public static bool debugSales = false;

	private const string PAYMENT_GROUP_KEY = "sales_payment_group";
	private const string REAL_TIME_KEY = "sales_real_time";
	private const string SCHEDULE_VERSION_KEY = "sales_schedule_version";
	private const string SCHEDULE_KEY = "sales_schedule";
	private const string CONSUMED_SALES_KEY = "sales_consumed";
	private const string NEWBIE_PACK_KEY = "sales_newbie_pack_";

	private const string NAME_KEY = "name";
	private const string PAY_GROUP_KEY = "pay_group";
	private const string START_TIME_KEY = "start_time";
	private const string END_TIME_KEY = "end_time";

	/// <summary>
	/// When LastKnownRealTime arrived, in Time.realtimeSinceStartup, so the server time moves on.
	/// </summary>
	private static float _realTimeReceivedAt;
	private static bool _isRealTimeReceived;

	/// <summary>
	/// The controller of the session in which a sale window was shown; one window a session.
	/// </summary>
	private static AppController _shownInSession;

	/// <summary>
	/// The spending group the server put the player in; the sale pack offered grows with it.
	/// </summary>
	public static int PlayerPaymentGroup
	{
		get { return PlayerPrefs.GetInt(PAYMENT_GROUP_KEY, 0); }
		set
		{
			PlayerPrefs.SetInt(PAYMENT_GROUP_KEY, value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The last server time received, in unix seconds; 0 before the first answer.
	/// </summary>
	public static int LastKnownRealTime
	{
		get { return PlayerPrefs.GetInt(REAL_TIME_KEY, 0); }
	}

	/// <summary>
	/// Keeps the server time and then asks the server for the sales schedule.
	/// </summary>
	public static void WriteUnixTimeAndGetSchedule(int unixTime)
	{
		PlayerPrefs.SetInt(REAL_TIME_KEY, unixTime);
		PlayerPrefs.Save();
		_realTimeReceivedAt = Time.realtimeSinceStartup;
		_isRealTimeReceived = true;

		AppController.GetInstance().SocialWorker.GetSalesSchedule();
	}

	public static string GetScheduleVersion()
	{
		return PlayerPrefs.GetString(SCHEDULE_VERSION_KEY, string.Empty);
	}

	public static void UpdateSchedule(SaleSchedule schedule)
	{
		JsonObject.JSON[] sales = new JsonObject.JSON[schedule.data.sales.Count];
		for (int i = 0; i < sales.Length; i++)
		{
			SaleSchedule.Sale sale = schedule.data.sales[i];
			sales[i] = new JsonObject.JSON();
			sales[i].fields.Add(NAME_KEY, sale.name);
			sales[i].fields.Add(PAY_GROUP_KEY, sale.pay_group);
			sales[i].fields.Add(START_TIME_KEY, sale.start_time);
			sales[i].fields.Add(END_TIME_KEY, sale.end_time);
		}

		JsonObject.JSON json = new JsonObject.JSON();
		json.fields.Add(SCHEDULE_KEY, sales);
		PlayerPrefs.SetString(SCHEDULE_KEY, json.serialized);
		PlayerPrefs.SetString(SCHEDULE_VERSION_KEY, schedule.data.doc_version);
		PlayerPrefs.Save();
	}

	private static bool IsNewbiePackConsumed(int packIndex)
	{
		return PlayerPrefs.GetInt(NEWBIE_PACK_KEY + packIndex, 0) == 1;
	}

	/// <summary>
	/// The starter pack was bought; it is not offered again.
	/// </summary>
	public static void ConsumeNewbiePack(int packIndex)
	{
		PlayerPrefs.SetInt(NEWBIE_PACK_KEY + packIndex, 1);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A pack of the running sale was bought; that sale is not offered again.
	/// </summary>
	public static void ConsumeSalePack(int packIndex)
	{
		SaleSchedule.Sale sale = GetCurrentSale();
		if (sale == null)
		{
			return;
		}

		string consumed = PlayerPrefs.GetString(CONSUMED_SALES_KEY, string.Empty);
		PlayerPrefs.SetString(CONSUMED_SALES_KEY, consumed + GetConsumedKey(sale, packIndex) + "|");
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Opens the offer window once a session: the running sale of the player's payment group, else
	/// the starter pack for a new player who hasn't bought it. True when a window opened.
	/// </summary>
	public static bool TryShowSaleWindow(bool fromAppStart)
	{
		AppController app = AppController.GetInstance();
		if (_shownInSession == app)
		{
			return false;
		}

		PurchaseType type;
		TransactionReason reason;
		string saleName = string.Empty;
		SaleSchedule.Sale sale = GetCurrentSale();
		if (sale != null)
		{
			saleName = sale.name;
			switch (PlayerPaymentGroup)
			{
				case 0:
					type = PurchaseType.SalePack1;
					reason = TransactionReason.SalePack1;
					break;
				case 1:
					type = PurchaseType.SalePack2;
					reason = TransactionReason.SalePack2;
					break;
				case 2:
					type = PurchaseType.SalePack3;
					reason = TransactionReason.SalePack3;
					break;
				default:
					type = PurchaseType.SalePack4;
					reason = TransactionReason.SalePack4;
					break;
			}
		}
		else if (UserDataHolder.IsNewPlayer() && !IsNewbiePackConsumed(0))
		{
			type = PurchaseType.GameStarterPack;
			reason = TransactionReason.NovicePack;
		}
		else
		{
			return false;
		}

		if (debugSales)
			Debug.Log("new sales: show " + type + " of sale '" + saleName + "'");

		SaleDocking docking = fromAppStart ? SaleDocking.AppStart : SaleDocking.EndGameToMap;
		UserDataHolder.SaleActionCheckpoint = docking;
		AnalyticsSender.ActionCheckpoint = docking;
		AnalyticsSender.seasonalSaleName = saleName;
		AnalyticsSender.Reason = reason;

		_shownInSession = app;
		ActionWindow window = app.WindowsController.ShowWindow(WindowType.Action) as ActionWindow;
		window.Init(type);
		return true;
	}

	/// <summary>
	/// Server time now: the last one received moved on by the time since; the device clock before
	/// any answer.
	/// </summary>
	private static int GetNow()
	{
		if (_isRealTimeReceived)
		{
			return LastKnownRealTime + (int)(Time.realtimeSinceStartup - _realTimeReceivedAt);
		}

		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// The sale of the player's payment group running now and not bought yet; null when none.
	/// </summary>
	private static SaleSchedule.Sale GetCurrentSale()
	{
		string saved = PlayerPrefs.GetString(SCHEDULE_KEY, string.Empty);
		if (string.IsNullOrEmpty(saved))
		{
			return null;
		}

		int now = GetNow();
		int group = PlayerPaymentGroup;
		string consumed = PlayerPrefs.GetString(CONSUMED_SALES_KEY, string.Empty);
		foreach (JsonObject.JSON json in new JsonObject.JSON(saved).ToArray<JsonObject.JSON>(SCHEDULE_KEY))
		{
			SaleSchedule.Sale sale = new SaleSchedule.Sale();
			sale.name = json.ToString(NAME_KEY);
			sale.pay_group = json.ToInt(PAY_GROUP_KEY);
			sale.start_time = json.ToInt(START_TIME_KEY);
			sale.end_time = json.ToInt(END_TIME_KEY);
			if (sale.pay_group == group && sale.start_time <= now && now < sale.end_time
				&& !consumed.Contains(GetConsumedKey(sale, 0) + "|"))
			{
				return sale;
			}
		}

		return null;
	}

	private static string GetConsumedKey(SaleSchedule.Sale sale, int packIndex)
	{
		return sale.name + ":" + sale.start_time + ":" + packIndex;
	}
}
