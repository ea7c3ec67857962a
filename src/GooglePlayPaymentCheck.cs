/*
 * Checks a Google Play purchase with a GET request to a checking server, then raises the finish
 * event with a result parsed from the reply. The package name, product id, token, price and order
 * id travel as query parameters. Items that fail validation are reported as ItemNotValid with no
 * request, and so is every call while the static TestFail flag is set. The request runs as a
 * coroutine on this component and is polled every half second until it completes or 30 seconds of
 * polling have passed.
 */
using UnityEngine;
using System.Collections;

public class GooglePlayPaymentCheck : AbstractPaymentCheck
{
    /// <summary>
    /// CheckPayment fills placeholders {0} to {4} in this order: package name, product id, token,
    /// price, order id.
    /// </summary>
    private const string SERVER = "http://payments.example:3030/mobile/purchases/?packageName={0}&productId={1}&token={2}&price={3}&orderId={4}";

    private const float TIMEOUT = 30f;
    private bool _debug = false;

    public override void Init()
    {
    }

    public override void CheckPayment(IPaymentCheckItem item)
    {
        // While TestFail is true this branch is taken for every item, so every check reports
        // ItemNotValid.
        if (IsItemValid(item) && !TestFail)
        {

            string request = string.Format(SERVER,
                item.GetPackageName(),
                item.GetProductId(),
                item.GetToken(),
                item.GetPrice(),
                item.GetOrderId()
                );

            StartCoroutine(CheckRequest(request, item));
        }
        else
        {
            if (_debug)
            {
                Debug.Log("[GooglePlayPaymentCheck]: item not valid");
            }
            GooglePlayPaymentCheckResult result = new GooglePlayPaymentCheckResult(PaymentCheckResultCode.ItemNotValid, item);
            FireOnPaymentCheckFinishedEvent(result);
        }
    }

    private IEnumerator CheckRequest(string request, IPaymentCheckItem item)
    {
        WWW www = new WWW(request);
        if (_debug)
        {
            Debug.Log("[GooglePlayPaymentCheck]: start request " + request);
        }

        float timer = 0;
        // The timer grows by 0.5 per wait, so the loop polls at most 60 times before it reports
        // Timeout.
        while (timer < TIMEOUT)
        {
            if (www.isDone)
            {
                if (_debug)
                {
                    Debug.Log("[GooglePlayPaymentCheck]: request finished");
                }
                if (string.IsNullOrEmpty(www.error))
                {
                    if (_debug)
                    {
                        Debug.Log("[GooglePlayPaymentCheck]: www result: " + www.text);
                    }
                    var result = new GooglePlayPaymentCheckResult(www.text, item);
                    FireOnPaymentCheckFinishedEvent(result);
                }
                else
                {
                    if (_debug)
                    {
                        Debug.Log("[GooglePlayPaymentCheck]: http error: " + www.error);
                    }
                    var result = new GooglePlayPaymentCheckResult(PaymentCheckResultCode.HttpError, item, www.error);
                    FireOnPaymentCheckFinishedEvent(result);
                }
                yield break;
            }
            yield return new WaitForSeconds(0.5f);
            timer += 0.5f;
        }
        if (_debug)
        {
            Debug.Log("[GooglePlayPaymentCheck]: timeout");
        }
        GooglePlayPaymentCheckResult timout = new GooglePlayPaymentCheckResult(PaymentCheckResultCode.Timeout, item);
        FireOnPaymentCheckFinishedEvent(timout);
    }

    /// <summary>
    /// Package name, product id and token must all be non-empty, the same rule the App Store
    /// checker applies.
    /// </summary>
    private bool IsItemValid(IPaymentCheckItem data)
    {
        return !string.IsNullOrEmpty(data.GetPackageName())
            && !string.IsNullOrEmpty(data.GetProductId())
            && !string.IsNullOrEmpty(data.GetToken());
    }

    /// <summary>
    /// Static, so setting it affects every instance of this checker at once.
    /// </summary>
    public static bool TestFail = false;
}
