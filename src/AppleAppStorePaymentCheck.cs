/*
 * Checks an App Store purchase by posting its receipt token and price as a form to a checking
 * server, then raising the finish event with a result built from the reply. CheckPayment validates
 * the item first and reports an invalid item at once, with no request. The request runs as a
 * coroutine on this component, so the component must stay active until the result fires. A request
 * that runs to its end yields one result: a parsed reply, an HTTP error or a timeout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AppleAppStorePaymentCheck : AbstractPaymentCheck
{
    private const string SERVER = "http://payments.example:3030/mobile/ipurchases/";
    private const string TEST_SERVER = "http://payments-test.example:3030/mobile/ipurchases/";

    private const float TIMEOUT = 30f;
    private const bool _debug = false;

    private const string RECEIPT = "receipt";
    private const string PRICE = "price";

    public override void Init()
    {
    }

    public override void CheckPayment(IPaymentCheckItem item)
    {
        if (IsItemValid(item))
        {
            WWWForm form = PrepareItemForm(item);
            StartCoroutine(CheckRequest(SERVER, item, form));
        }
        else
        {
            AppleAppStorePaymentCheckResult result = new AppleAppStorePaymentCheckResult(PaymentCheckResultCode.ItemNotValid, item);
            FireOnPaymentCheckFinishedEvent(result);
        }
    }

    private IEnumerator CheckRequest(string request, IPaymentCheckItem item, WWWForm form)
    {
        WWW www = new WWW(request, form);

        float timer = 0;
        // The wait is polled every half second and the timer counts waits, not real time. The loop
        // therefore polls at most 60 times (30 / 0.5) before it gives up and reports Timeout.
        while (timer < TIMEOUT)
        {
            if (www.isDone)
            {
                // An empty error string means the transfer worked. The body is then parsed, and
                // the result's own constructor decides whether it counts as Success.
                if (string.IsNullOrEmpty(www.error))
                {
                    AppleAppStorePaymentCheckResult result = new AppleAppStorePaymentCheckResult(www.text, item);
                    FireOnPaymentCheckFinishedEvent(result);
                }
                else
                {
                    AppleAppStorePaymentCheckResult result = new AppleAppStorePaymentCheckResult(PaymentCheckResultCode.HttpError, item, www.error);
                    FireOnPaymentCheckFinishedEvent(result);
                }
                yield break;
            }
            yield return new WaitForSeconds(0.5f);
            timer += 0.5f;
        }
        AppleAppStorePaymentCheckResult timout = new AppleAppStorePaymentCheckResult(PaymentCheckResultCode.Timeout, item);
        FireOnPaymentCheckFinishedEvent(timout);
    }

    /// <summary>
    /// Package name, product id and token must all be non-empty. A null or empty value in any of
    /// them makes CheckPayment report ItemNotValid.
    /// </summary>
    private bool IsItemValid(IPaymentCheckItem data)
    {
        return !string.IsNullOrEmpty(data.GetPackageName())
            && !string.IsNullOrEmpty(data.GetProductId())
            && !string.IsNullOrEmpty(data.GetToken());
    }

    /// <summary>
    /// Only two fields are sent: the token under the receipt field name, and the price as its
    /// float.ToString text.
    /// </summary>
    private WWWForm PrepareItemForm(IPaymentCheckItem item)
    {
        WWWForm result = new WWWForm();
        result.AddField(RECEIPT, item.GetToken());
        result.AddField(PRICE, item.GetPrice().ToString());

        return result;
    }
}
