/// <summary>
/// A purchase handed to a payment check: what the check server needs to verify it.
/// </summary>
public interface IPaymentCheckItem
{
    string GetOrderId();
    string GetPackageName();
    float GetPrice();
    string GetProductId();
    string GetToken();
}
