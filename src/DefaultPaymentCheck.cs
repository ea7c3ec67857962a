/*
 * Fallback checker that checks nothing. It logs the item's order id, package name, product id and
 * price, then at once reports a result that counts as Success.
 */
using UnityEngine;

public class DefaultPaymentCheck : AbstractPaymentCheck
{
    public override void CheckPayment(IPaymentCheckItem data)
    {
        string message = string.Format("orderId:{0}, packageName:{1}, productId: {2}, price: {3}",
                    data.GetOrderId(),
                    data.GetPackageName(),
                    data.GetProductId(),
                    data.GetPrice()
                    );

        Debug.Log("[DefaultPaymentCheck] :" + message);
        // The event is raised synchronously, before the caller's CheckPayment call returns.
        FireOnPaymentCheckFinishedEvent(new DefaultPaymentCheckResult(data));
    }

    public override void Init()
    {
    }
}
