/// <summary>
/// Sent as an int in the 6.8 analytics event, so the order is kept.
/// </summary>
public enum PaymentCheckResultCode
{
    Success,
    PurchaseStateError,
    ConsumptionStateError,
    ItemNotValid,
    HttpError,
    Timeout,
    ErrorsFromServer
}
