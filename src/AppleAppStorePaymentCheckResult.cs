/*
 * Holds the outcome of one App Store check: the result code, the checked item, and the raw server
 * reply or HTTP error text. The parsing constructor reads an integer status from the JSON reply.
 * Status 0 maps to Success, and any other value, including a missing field, maps to
 * PurchaseStateError.
 */
using JsonObject;

public class AppleAppStorePaymentCheckResult : IPaymentCheckResult
{
    private PaymentCheckResultCode _code;
    private IPaymentCheckItem _item;
    private string _responceString = null;

    private const string STATUS = "status";
    /// <summary>
    /// Stays -1 unless a status field was parsed, so GetStatus returns -1 for error, timeout and
    /// invalid-item results.
    /// </summary>
    private int _status = -1;

    public AppleAppStorePaymentCheckResult(string inputString, IPaymentCheckItem item)
    {
        JSON aJSON = new JSON(inputString);
        _item = item;
        _responceString = inputString;

        if (aJSON.fields.ContainsKey(STATUS))
        {
            _status = aJSON.ToInt(STATUS);
        }

        if (_status == 0)
        {
            _code = PaymentCheckResultCode.Success;
        }
        else
        {
            _code = PaymentCheckResultCode.PurchaseStateError;
        }
    }

    public AppleAppStorePaymentCheckResult(PaymentCheckResultCode code, IPaymentCheckItem item)
    {
        _code = code;
        _item = item;
    }

    public AppleAppStorePaymentCheckResult(PaymentCheckResultCode code, IPaymentCheckItem item, string wwwError)
    {
        _code = code;
        _item = item;
        _responceString = wwwError;
    }

    public int GetStatus()
    {
        return _status;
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
