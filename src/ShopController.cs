/*
 * Wraps the OpenIAB billing plugin for in-app purchases. Awake stores the single instance and
 * subscribes to plugin events, and Start maps each configured item name as its SKU on Google,
 * Amazon and iOS before calling InitBilling. A billing-supported callback sets the shared support
 * flag and queries inventory, which fills the static AllItems price table and consumes
 * already-owned products. A purchase runs from BuyItem to the purchase callback, then to the
 * consume callback, which raises OnItemPurchaseSucceded with price data. The static methods depend
 * on the instance set in Awake, so they need it to have run first.
 */
using UnityEngine;
using System;
using OnePF;
using System.Collections.Generic;
using System.Linq;

public class ShopController : MonoBehaviour
{
	#region const

	private const string GOOGLE_PLAY = "com.android.vending";
	private const string AMAZON = "com.amazon.venezia";
	private const string YANDEX_STORE = "com.yandex.com";
	private const string T_STORE = "something";
	private const string SAMSUNG_APPs = "com.sec.android.app.samsungapps";
	private const string THIS_PACKAGE_NAME = "com.brileren.KK2";
	private const string NOKIA = "com.nokia.payment.iapenabler";

	#endregion

	/// <summary>
	/// Raised after a purchase is consumed, carrying the item type, the price data found and the
	/// order id.
	/// </summary>
	public static event Action<PurchaseData> OnItemPurchaseSucceded;
	/// <summary>
	/// Raised with the type from the last BuyItem call when the store reports a failed purchase.
	/// </summary>
	public static event Action<ShopTypes> OnItemPurchaseFailed;
	public static event Action<string> OnBillingNotSupported;

	/// <summary>
	/// BuyItem sets this true before asking the store, and it starts no new purchase while it is
	/// true.
	/// </summary>
	public static bool IsProcessingPayment { get; set; }
	/// <summary>
	/// Created in Start, so it is null before Start runs, which the price getters check. Entries
	/// can be null when the store returned no details for a SKU.
	/// </summary>
	public static Dictionary<string, SkuDetails>AllItems { get; private set; }

	[SerializeField]
	private ShopItem[] Items;

	[SerializeField]
	private ItemStore[] Stores;

	/// <summary>
	/// Set in Awake. Static methods read Items, Stores and _sku through it.
	/// </summary>
	private static ShopController _singletone;
	private static ShopTypes _currentItem;

	private static bool _isSupported;

	/// <summary>
	/// Holds the SKU names in Items order. It is built in Start and passed to queryInventory.
	/// </summary>
	private string[] _sku;

	private static string _purchaseError;
	private static bool _isPriceLoaded = false;

	void Awake()
	{
		// Keeps the event subscriptions and the singleton alive across scene loads.
		DontDestroyOnLoad(gameObject);
		_singletone = this;

		OpenIABEventManager.billingSupportedEvent += onBillingSupported;
		OpenIABEventManager.billingNotSupportedEvent += onBillingNotSupported;
		OpenIABEventManager.queryInventorySucceededEvent += onQueryInventorySucceeded;
		OpenIABEventManager.queryInventoryFailedEvent += onQueryInventoryFailed;
		OpenIABEventManager.purchaseSucceededEvent += onPurchaseSucceded;
		OpenIABEventManager.purchaseFailedEvent += onPurchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent += onConsumePurchaseSucceeded;
		OpenIABEventManager.consumePurchaseFailedEvent += onConsumePurchaseFailed;
		OpenIABEventManager.transactionRestoredEvent += onTransactionRestored;
		OpenIABEventManager.restoreSucceededEvent += onRestoreSucceeded;
		OpenIABEventManager.restoreFailedEvent += onRestoreFailed;

	}

	void OnDestroy()
	{
		// mandatory
		OpenIABEventManager.billingSupportedEvent -= onBillingSupported;
		OpenIABEventManager.billingNotSupportedEvent -= onBillingNotSupported;
		OpenIABEventManager.queryInventorySucceededEvent -= onQueryInventorySucceeded;
		OpenIABEventManager.queryInventoryFailedEvent -= onQueryInventoryFailed;
		OpenIABEventManager.purchaseSucceededEvent -= onPurchaseSucceded;
		OpenIABEventManager.purchaseFailedEvent -= onPurchaseFailed;
		OpenIABEventManager.consumePurchaseSucceededEvent -= onConsumePurchaseSucceeded;
		OpenIABEventManager.consumePurchaseFailedEvent -= onConsumePurchaseFailed;
		OpenIABEventManager.transactionRestoredEvent -= onTransactionRestored;
		OpenIABEventManager.restoreSucceededEvent -= onRestoreSucceeded;
		OpenIABEventManager.restoreFailedEvent -= onRestoreFailed;

		// Releases the store service binding after every handler has been removed.
		OpenIAB.unbindService();
	}

	void Start()
	{
		_sku = new string[Items.Length];

		AllItems = new Dictionary<string, SkuDetails>(Items.Length);

		for (int i = 0; i < Items.Length; i++)
		{
			// The item name doubles as the SKU on each store, so store product ids must equal the
			// names in Items.
			OpenIAB.mapSku(Items[i].Name, OpenIAB_Android.STORE_GOOGLE, Items[i].Name);
			OpenIAB.mapSku(Items[i].Name, OpenIAB_Android.STORE_AMAZON, Items[i].Name);
			OpenIAB.mapSku(Items[i].Name, OpenIAB_iOS.STORE, Items[i].Name);

			_sku[i] = Items[i].Name;
		}

		// Runs after _sku and AllItems exist, because the billing-supported callback leads to
		// Init, which reads both.
		InitBilling();
	}

	public static void InitBilling()
	{
		Options options = new Options();
		options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;

		// Only Stores entries of type Google supply a public key, registered under the Google
		// store id.
		var googleStore = _singletone.Stores.Where(store => store.Type == StoreTypes.Google);
		foreach (var store in googleStore)
		{
			options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, store.PublicKey);
		}

		OpenIAB.init(options);
	}

	public static void Init()
	{
		if (!_isSupported)
		{
			Debug.LogWarning("========>Init: Payment system NOT SUPPORTED!");
			return;
		}

		// Queries only while nothing is cached, so a repeat Init after a successful query sends no
		// request.
		if (AllItems.Count == 0)
		{
			OpenIAB.queryInventory(_singletone._sku);
		}
	}

	/// <summary>
	/// Restarts billing setup while no inventory has loaded. The supported callback then reaches
	/// Init, which queries again because AllItems is still empty.
	/// </summary>
	public static void TryInitBilling()
	{
		// if price is not loaded - try2 init again
		if (!_isPriceLoaded)
		{
			InitBilling();
		}
	}

	private static void onBillingSupported()
	{
		_isSupported = true;
		Init();
	}

	private void onBillingNotSupported(string error)
	{
		Debug.LogWarning("ShopController. Billing not supported: " + error);
		_isSupported = false;
		_purchaseError = error;
	}

	private void onQueryInventorySucceeded(Inventory inventory)
	{
		if (inventory == null)
		{
			// Leaving the flag false lets TryInitBilling retry later.
			_isPriceLoaded = false;
			Debug.Log("onQueryInventorySucceeded: inventory is null");
			return;
		}

		_isPriceLoaded = true;

		foreach (var item in _sku)
		{
			// Skips SKUs already cached. A null details value is still stored, so that SKU is not
			// fetched again by later queries.
			if (!AllItems.ContainsKey(item))
			{
				AllItems.Add(item, inventory.GetSkuDetails(item));
				if (inventory.GetSkuDetails(item) == null)
				{
					Debug.Log(string.Format("inventory.GetSkuDetails({0}) is Null", item));
				}
				else
				{
					Debug.Log(inventory.GetSkuDetails(item).ToString());
				}
			}
		}

		var allPurchased = inventory.GetAllOwnedSkus();

		Debug.Log("Query inventory succeeded: " + inventory);

		// Each owned SKU is consumed, so each one passes through onConsumePurchaseSucceeded and
		// raises OnItemPurchaseSucceded as a new purchase would.
		foreach (var item in allPurchased)
		{
			OpenIAB.consumeProduct(inventory.GetPurchase(item));
			Debug.Log("==> Purchase restored: " + item);
		}
	}

	private void onQueryInventoryFailed(string error)
	{
		Debug.LogWarning("Query inventory failed: " + error);
	}

	private void onPurchaseSucceded(Purchase purchase)
	{
		// The game-side success event waits for the consume callback, not this one.
		OpenIAB.consumeProduct(purchase);
	}

	private void onPurchaseFailed(int errorCode, string error)
	{
		Debug.LogWarning("Purchase failed: " + error);
		if (OnItemPurchaseFailed != null)
		{
			// Reports _currentItem, the type given to the last BuyItem, rather than anything taken
			// from the error.
			OnItemPurchaseFailed(_currentItem);
		}
	}

	private void onConsumePurchaseSucceeded(Purchase purchase)
	{
		Debug.Log("Consume purchase succeded: " + purchase.Serialize());

		if (OnItemPurchaseSucceded != null)
		{
			foreach (var item in Items)
			{
				// Matches the consumed SKU to the first Items entry with that name. If nothing
				// matches, no event is raised.
				if (item.Name == purchase.Sku)
				{
					var data = new PurchaseData();
					data.Type = item.Type;

					if (AllItems.ContainsKey(item.Name))
					{
						var info = AllItems[item.Name];
						if (info != null)
						{
							// Prefers the store's raw JSON. Otherwise currency and price come from
							// the parsed fields.
							if (!string.IsNullOrEmpty(info.Json))
							{
								data.ReadDataFromJson(info.Json);
							}
							else
							{
								data.CurrencyCode = info.CurrencyCode;
								int price = 0;
								// For example, "5" gives 5,000,000 micros, while a value with a
								// fraction such as "4.99" does not parse, so PriceInMicros is not
								// set here.
								if (int.TryParse(info.PriceValue, out price))
								{
									data.PriceInMicros = price * 1000000;
								}
							}

						}
					}

					data.TransactionID = purchase.OrderId;
					OnItemPurchaseSucceded(data);
					break;
				}
			}
		}
	}

	private void onConsumePurchaseFailed(string error)
	{
		Debug.LogWarning("Consume purchase failed: " + error);
	}

	private void onTransactionRestored(string sku)
	{
		Debug.Log("Transaction restored: " + sku);
	}

	private void onRestoreSucceeded()
	{
		Debug.Log("Transactions restored successfully");
	}

	private void onRestoreFailed(string error)
	{
		Debug.Log("Transaction restore failed: " + error);
	}

	public static void BuyItem(ShopTypes type)
	{
		// Listeners receive the stored error text, which is null if no not-supported callback has
		// arrived yet.
		if (!_isSupported)
		{
			if (OnBillingNotSupported != null)
			{
				OnBillingNotSupported(_purchaseError);
			}
			return;
		}

		if (!IsProcessingPayment && _singletone.Items.Any(x => x.Type == type))
		{
			ShopItem item = _singletone.Items.FirstOrDefault(x => x.Type == type);
			if (item != null)
			{
				_currentItem = type;
				Debug.Log("BuyItem! store name: " + item.Name);
				IsProcessingPayment = true;
				// The second argument is the developer payload, left empty.
				OpenIAB.purchaseProduct(item.Name, string.Empty);
			}
			else
			{
				Debug.LogError("Unknown shop type: " + type);
			}
		}
	}

	/// <summary>
	/// Returns the store's formatted price for the first item of this type that has details, or
	/// empty if none is loaded.
	/// </summary>
	public static string GetPriceForItem(ShopTypes type)
	{
		string price = string.Empty;
		if (AllItems != null)
		{
			foreach (var item in _singletone.Items)
			{
				if (item.Type == type && AllItems.ContainsKey(item.Name) && AllItems[item.Name] != null)
				{
					price = AllItems[item.Name].Price;
					break;
				}
			}
		}
		return price;
	}

	/// <summary>
	/// This loop does not break, so the last matching item with details wins. A failed parse leaves
	/// 0, as TryParse sets it.
	/// </summary>
	public static double GetPriceValueForItem(ShopTypes type)
	{
		double price = 0.0f;
		if (AllItems != null)
		{
			foreach (var item in _singletone.Items)
			{
				if (item.Type == type && AllItems.ContainsKey(item.Name) && AllItems[item.Name] != null)
				{
					if (!double.TryParse(AllItems[item.Name].PriceValue, out price))
					{
						Debug.LogError(String.Format("cannot parse price for item {0}, priceValue: {1}", item.Name, AllItems[item.Name].PriceValue));
					}
				}
			}
		}
		return price;
	}

	public static string GetCurrencyCodeForItem (ShopTypes type)
	{
		string currencyCode = string.Empty;
		if (AllItems != null)
		{
			foreach (var item in _singletone.Items)
			{
				// Returns the currency code of the first matching item with details. The result is
				// empty when none matches.
				if (item.Type == type && AllItems.ContainsKey(item.Name) && AllItems[item.Name] != null)
				{
					return AllItems[item.Name].CurrencyCode;
				}
			}
		}
		return currencyCode;
	}

	void OnApplicationQuit()
	{
		// Unbinds on quit as well as in OnDestroy.
		OpenIAB.unbindService();
	}
}
