/// <summary>
/// Params for the spent-coins-group request; ToJsonObject writes payLogKey under "payLogKey" as the
/// only field.
/// </summary>
public class MobileGetSpentCoinsGroupParams
{
    public string payLogKey;

    public string spentСoins;

    private const string PAY_LOG_KEY = "payLogKey";

    public MobileGetSpentCoinsGroupParams()
    {
    }

    public JsonObject.JSON ToJsonObject()
    {
        return new JsonObject.JSON { fields = { { PAY_LOG_KEY, payLogKey } } };
    }
}
