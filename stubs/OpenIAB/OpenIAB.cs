// Stand-in for the OnePF OpenIAB billing plug-in (namespace OnePF): OpenIAB, the store names of
// OpenIAB_Android / OpenIAB_iOS, Options, OptionsVerifyMode, Inventory, SkuDetails, Purchase and
// the OpenIABEventManager events. There is no store here, so it answers unpaid: init reports
// billing as supported, the inventory holds the SKUs given to mapSku (no prices: the store has
// none to give) and no owned purchases, and every purchase fails as one the user cancelled.
// Only a test's own call of OpenIAB.PayNextPurchaseForTest() makes the next purchase succeed;
// nothing in the game or the host calls it. Answers come a frame later, as from the store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
	public enum OptionsVerifyMode
	{
		VERIFY_EVERYTHING,
	}

	public class Options
	{
		public OptionsVerifyMode verifyMode;
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
		public const string STORE_AMAZON = "com.amazon.apps";
	}

	public static class OpenIAB_iOS
	{
		public const string STORE = "appstore";
	}

	public class SkuDetails
	{
		public string Sku { get; private set; }
		public string Price { get; private set; }
		public string PriceValue { get; private set; }
		public string CurrencyCode { get; private set; }
		public string Json { get; private set; }

		internal SkuDetails(string sku)
		{
			Sku = sku;
			Price = string.Empty;
			PriceValue = string.Empty;
			CurrencyCode = string.Empty;
			Json = string.Empty;
		}

		public override string ToString()
		{
			return string.Format("SkuDetails: sku={0}, price={1}", Sku, Price);
		}
	}

	public class Purchase
	{
		public string Sku { get; private set; }
		public string OrderId { get; private set; }
		public string Token { get; private set; }

		internal Purchase(string sku, string orderId, string token)
		{
			Sku = sku;
			OrderId = orderId;
			Token = token;
		}

		public string Serialize()
		{
			return new JsonObject.JSON { fields = { { "sku", Sku }, { "orderId", OrderId }, { "token", Token } } }.serialized;
		}
	}

	public class Inventory
	{
		private readonly Dictionary<string, SkuDetails> _details;
		private readonly Dictionary<string, Purchase> _purchases;

		internal Inventory(Dictionary<string, SkuDetails> details, Dictionary<string, Purchase> purchases)
		{
			_details = details;
			_purchases = purchases;
		}

		/// <summary>Null for a SKU that was not asked for.</summary>
		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails details;
			return _details.TryGetValue(sku, out details) ? details : null;
		}

		public List<string> GetAllOwnedSkus()
		{
			return _purchases.Keys.ToList();
		}

		public Purchase GetPurchase(string sku)
		{
			Purchase purchase;
			return _purchases.TryGetValue(sku, out purchase) ? purchase : null;
		}

		public override string ToString()
		{
			return string.Format("Inventory: {0} SKUs, {1} owned", _details.Count, _purchases.Count);
		}
	}

	public static class OpenIABEventManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;
		public static event Action<string> transactionRestoredEvent;
		public static event Action restoreSucceededEvent;
		public static event Action<string> restoreFailedEvent;

		internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void BillingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
		internal static void QueryInventorySucceeded(Inventory inventory) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory); }
		internal static void PurchaseSucceeded(Purchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
		internal static void PurchaseFailed(int code, string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(code, error); }
		internal static void ConsumePurchaseSucceeded(Purchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
		internal static void ConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
	}

	public static class OpenIAB
	{
		/// <summary>The code the store gives a purchase that the user cancelled.</summary>
		private const int USER_CANCELLED = -1005;

		private static readonly HashSet<string> _mappedSkus = new HashSet<string>();
		private static readonly Dictionary<string, Purchase> _owned = new Dictionary<string, Purchase>();
		private static bool _bound;
		private static int _paidPurchasesAllowed;
		private static int _orderNumber;

		static OpenIAB()
		{
			// An engine reset starts a new device: nothing bound, mapped, owned or paid for.
			StubTicker.Cleared += () =>
			{
				_mappedSkus.Clear();
				_owned.Clear();
				_bound = false;
				_paidPurchasesAllowed = 0;
			};
		}

		/// <summary>
		/// For tests only: the next purchase is paid and succeeds (purchaseSucceededEvent, and the
		/// product stays owned until consumed). Nothing in the game or the host calls this. Call it
		/// after the engine reset of the test (an engine reset forgets it).
		/// </summary>
		public static void PayNextPurchaseForTest()
		{
			StubTicker.EnsureRunning();
			_paidPurchasesAllowed++;
		}

		public static void mapSku(string sku, string storeName, string storeSku)
		{
			StubTicker.EnsureRunning();
			_mappedSkus.Add(sku);
		}

		public static void init(Options options)
		{
			StubTicker.EnsureRunning();
			_bound = true;
			StubTicker.After(0f, OpenIABEventManager.BillingSupported);
		}

		public static void unbindService()
		{
			_bound = false;
		}

		public static void queryInventory(string[] skus)
		{
			StubTicker.EnsureRunning();
			if (!_bound)
			{
				StubTicker.After(0f, () => OpenIABEventManager.BillingNotSupported("Billing service is not bound"));
				return;
			}
			var details = new Dictionary<string, SkuDetails>();
			foreach (string sku in skus)
			{
				if (_mappedSkus.Contains(sku))
					details[sku] = new SkuDetails(sku);
			}
			var inventory = new Inventory(details, new Dictionary<string, Purchase>(_owned));
			StubTicker.After(0f, () => OpenIABEventManager.QueryInventorySucceeded(inventory));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			StubTicker.EnsureRunning();
			if (_paidPurchasesAllowed > 0 && _bound && _mappedSkus.Contains(sku))
			{
				_paidPurchasesAllowed--;
				_orderNumber++;
				var purchase = new Purchase(sku, "TEST.ORDER." + _orderNumber, "test-token-" + _orderNumber);
				_owned[sku] = purchase;
				StubTicker.After(0f, () => OpenIABEventManager.PurchaseSucceeded(purchase));
				return;
			}
			StubTicker.After(0f, () => OpenIABEventManager.PurchaseFailed(USER_CANCELLED, "User cancelled"));
		}

		public static void consumeProduct(Purchase purchase)
		{
			StubTicker.EnsureRunning();
			if (purchase != null && _owned.Remove(purchase.Sku))
				StubTicker.After(0f, () => OpenIABEventManager.ConsumePurchaseSucceeded(purchase));
			else
				StubTicker.After(0f, () => OpenIABEventManager.ConsumePurchaseFailed("Item not owned"));
		}
	}
}
