/*
 * Turns a Google Play reply into a result code, and also carries the checked item and the raw
 * reply or HTTP error text. A non-empty errors array takes priority and gives ErrorsFromServer.
 * Otherwise purchaseState and consumptionState are read, each defaulting to -1 when absent, and
 * mapped to a code.
 */
using JsonObject;
using UnityEngine;

public class GooglePlayPaymentCheckResult : IPaymentCheckResult
{
    private PaymentCheckResultCode _code;
    private IPaymentCheckItem _item;
    private string _responceString;

    public GooglePlayPaymentCheckResult(string inputString, IPaymentCheckItem item)
    {
        JSON aJSON = new JSON(inputString);
        var errors = aJSON.ToArray<JSON>("errors");

        _item = item;
        _responceString = inputString;

        if (errors.Length > 0)
        {
            Debug.Log("[GooglePlayPaymentCheck]: errors");
            _code = PaymentCheckResultCode.ErrorsFromServer;
        }
        else
        {
            int purchaseState = -1;
            int consumptionState = -1;

            if (aJSON.fields.ContainsKey("purchaseState"))
            {
                purchaseState = aJSON.ToInt("purchaseState");
            }

            if (aJSON.fields.ContainsKey("consumptionState"))
            {
                consumptionState = aJSON.ToInt("consumptionState");
            }

            // Worked cases: purchaseState 1 with consumptionState 0 gives PurchaseStateError. Any
            // consumptionState other than 0, including a missing one (-1), gives
            // ConsumptionStateError whatever purchaseState is. Only consumptionState 0 together
            // with purchaseState 0 gives Success.
            if (purchaseState != 0 && consumptionState == 0)
            {
                Debug.Log("[GooglePlayPaymentCheck]: purchase state error");
                _code = PaymentCheckResultCode.PurchaseStateError;
            }
            else if (consumptionState != 0)
            {
                Debug.Log("[GooglePlayPaymentCheck]: consumption state");
                _code = PaymentCheckResultCode.ConsumptionStateError;
            }
            else
            {
                Debug.Log("[GooglePlayPaymentCheck]: item purhcased");
                _code = PaymentCheckResultCode.Success;
            }
        }
    }

    /// <summary>
    /// Used for ItemNotValid and Timeout results, which have no reply text, so GetResponceString
    /// returns null for them.
    /// </summary>
    public GooglePlayPaymentCheckResult(PaymentCheckResultCode code, IPaymentCheckItem item)
    {
        _code = code;
        _item = item;
    }

    public GooglePlayPaymentCheckResult(PaymentCheckResultCode code, IPaymentCheckItem item, string wwwError)
    {
        _code = code;
        _item = item;
        _responceString = wwwError;
    }

    public PaymentCheckResultCode GetCode()
    {
        return _code;
    }

    public IPaymentCheckItem GetItem()
    {
        return _item;
    }

    public string GetResponceString()
    {
        return _responceString;
    }
}
