/// <summary>
/// The outcome of one payment check: its code, the checked item and the server's answer text.
/// </summary>
public interface IPaymentCheckResult
{
    PaymentCheckResultCode GetCode();
    IPaymentCheckItem GetItem();
    string GetResponceString();
}
