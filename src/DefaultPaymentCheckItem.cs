/// <summary>
/// Item with fixed values. Its empty product id and token make the store checkers reject it as
/// ItemNotValid, and its price is 0.
/// </summary>
public class DefaultPaymentCheckItem : IPaymentCheckItem
{
    public string GetOrderId()
    {
        return "default-orderid";
    }

    public string GetPackageName()
    {
        return "com.example.Mermaid";
    }

    public float GetPrice()
    {
        return 0;
    }

    public string GetProductId()
    {
        return string.Empty;
    }

    public string GetToken()
    {
        return string.Empty;
    }
}
