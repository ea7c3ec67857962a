/// <summary>
/// Carries one purchase's store details and check state; PaymentController reads its type and
/// transaction id to reward and report it.
/// </summary>
public class PurchaseData
{
    public PurchaseType Type;
    public string CurrencyCode;
    public int PriceInMicros;
    public string TransactionID;
    public string Sku;
    public string Token;
    public bool Checked;
    public IPaymentCheckResult CheckResult;

    public PurchaseData() { }

    public void ReadDataFromJson(string json)
    {
    }
}
