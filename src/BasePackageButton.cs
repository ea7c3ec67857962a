/*
 * Fills a purchase-package button for its PurchaseType with the price, the coin count and an
 * optional unlimited-time label. A click then reports that type through OnPackageButtonPressed,
 * and the subscription is held only while the object is enabled.
 */
using System;
using UnityEngine;

public class BasePackageButton : MonoBehaviour
{
	public PurchaseType Type;

	[SerializeField] protected TextMeshController price;
	[SerializeField] protected tk2dUIItem buttonPurchase;
	[SerializeField] protected TextMeshController _packageSize;
	[SerializeField] protected TextMeshController _unlimSize;

	public event Action<PurchaseType> OnPackageButtonPressed;

	public virtual void Init()
	{
		var payment = AppController.GetInstance().PaymentController;
		var lang = LangManager.GetCurrentLanguage();

		// For RUB the numeric price is rounded up and given the suffix р., so 74.5 shows as 75р.;
		// other currencies use the payment controller's ready-made price string.
		string priceText = (String.Compare(payment.GetCurrencyCodeForPackage(Type), "RUB", StringComparison.InvariantCultureIgnoreCase) == 0)
			? string.Format("{0}р.", Math.Ceiling(payment.GetPriceValueForPackage(Type)))
			: payment.GetPriceForPackage(Type);

        price.Text = priceText;
		price.Commit();

		// количество монет из пакета
		_packageSize.Text = UserDataHolder.GetCoinsFromPurchaseType(Type).ToString();
		_packageSize.Commit();

		if (_unlimSize != null)
		{
			// The unlimited duration comes in seconds and is shown in whole hours, truncated: 5400
			// s is 1.5 h and shows as 1h., or 1ч. in Russian.
			var time = TimeSpan.FromSeconds(UserDataHolder.GetUnlimFromPurchaseType(Type));
			string hours = (lang == LangType.RU) ? "ч." : "h.";
			_unlimSize.Text = ((int)time.TotalHours).ToString() + hours;
			_unlimSize.Commit();
		}
	}

	protected virtual void OnEnable()
	{
		buttonPurchase.OnClickUIItem += buttonPurchase_OnClickUIItem;
	}

	protected virtual void OnDisable()
	{
		buttonPurchase.OnClickUIItem -= buttonPurchase_OnClickUIItem;
	}

	void buttonPurchase_OnClickUIItem (tk2dUIItem obj)
	{
		if (OnPackageButtonPressed != null)
		{
			OnPackageButtonPressed(Type);
		}
	}
}
